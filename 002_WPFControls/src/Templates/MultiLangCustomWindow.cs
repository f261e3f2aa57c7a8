/*
 * Base window that reloads localized text on first load and whenever the shared TranslationManager
 * reports a change. Subclasses set ApplyTranslationsAction and register elements with
 * AddResizableElement. On load, each registered element gets a SizeChanged handler that grows or
 * shrinks the window by the element's own size change. SkipResizableElementsSizeChanged gates
 * those handlers and stays true except during a translation change, so only retranslated text
 * resizes the window. OnInitialized merges the English strings and a tooltip style into the
 * window's resources before the base initialization runs.
 */
using System;
using Shared.Localizations;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace WPFControls.Templates
{
    public class MultiLangCustomWindow : CustomizedWindow.CustomizedWindow
    {
        private TranslationManager translationManager;
        /// <summary>
        /// Elements whose size changes are added to the window's size.
        /// </summary>
        private List<FrameworkElement> ResizableElementsList = new List<FrameworkElement>();
        protected bool SkipResizableElementsSizeChanged { get; set; }
        /// <summary>
        /// Runs on load and on every translation change, in both cases before
        /// LoadTranslationsForElement.
        /// </summary>
        protected Action ApplyTranslationsAction;

        public MultiLangCustomWindow() : base()
        {
            this.InitializeTranslations();
            this.UseLayoutRounding = true;
        }
        public MultiLangCustomWindow(bool isWindowOnFront) : base(isWindowOnFront)
        {
            this.InitializeTranslations();
            this.UseLayoutRounding = true;
        }

        /// <summary>
        /// Registration is skipped when SizeToContent is Height or WidthAndHeight. The Loaded
        /// handler hooks only the elements already in the list when it runs, so call this before
        /// the window loads.
        /// </summary>
        protected void AddResizableElement(FrameworkElement element)
        {
            if (this.SizeToContent != SizeToContent.Height && this.SizeToContent != SizeToContent.WidthAndHeight)
                this.ResizableElementsList.Add(element);
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Each Source is loaded into its own dictionary object, so both entries keep their
            // own content.
            ResourceDictionary resources = new ResourceDictionary();

            this.LogExtended("MultiLangCustom.OnInitialized: initialize English.xaml ...");
            resources.Source = new System.Uri("pack://application:,,,/Shared;component/Localizations/English.xaml", System.UriKind.Absolute);
            // Dictionaries merged later take precedence on key conflicts, so ToolTipStyle entries
            // override English.xaml entries that have the same key.
            this.Resources.MergedDictionaries.Add(resources);

            this.LogExtended("MultiLangCustom.OnInitialized: initialize ToolTipStyle.xaml ...");
            resources = new ResourceDictionary();
            resources.Source = new System.Uri("pack://application:,,,/WPFControls;component/Templates/CustomizedWindow/ToolTipStyle.xaml", System.UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(resources);

            this.LogExtended("MultiLangCustom.OnInitialized: initialize CustomizedWindow ...");
            // Both dictionaries are in Resources by the time the base initialization runs.
            base.OnInitialized(e);
            this.LogExtended("MultiLangCustom.OnInitialized: complete successfully.");
        }
        private void InitializeTranslations()
        {
            // The gate starts closed, so size changes during the initial layout and load never
            // resize the window.
            this.SkipResizableElementsSizeChanged = true;

            this.LogExtended("MultiLangCustom.InitializeTranslations: initialize TranslationManager instance ...");
            this.translationManager = TranslationManager.Instance;

            this.LogExtended("MultiLangCustom.InitializeTranslations: initialize TranslationChanged event ...");
            translationManager.TranslationChanged += (s, e) =>
            {
                // The mode is cached and switched to Manual while the handlers set Width and
                // Height directly, then restored at the end.
                SizeToContent cachedSizeToContent = this.SizeToContent;
                if (this.ResizableElementsList.Count > 0)
                {
                    // The gate opens only for the duration of this retranslation.
                    this.SkipResizableElementsSizeChanged = false;
                    this.SizeToContent = SizeToContent.Manual;
                }

                this.LogExtended("MultiLangCustom.TranslationChanged: applying translations ...");
                if (ApplyTranslationsAction != null)
                    ApplyTranslationsAction();

                this.LogExtended("MultiLangCustom.TranslationChanged: loading translations for element ...");
                TranslationManager.Instance.LoadTranslationsForElement(this);

                this.LogExtended("MultiLangCustom.TranslationChanged: Update Layout ...");
                // UpdateLayout runs layout now, so SizeChanged events from the new text fire while
                // the gate is still open.
                this.UpdateLayout();

                this.LogExtended("MultiLangCustom.TranslationChanged: complete successfully.");
                if (this.ResizableElementsList.Count > 0)
                {
                    // Each registered element is laid out before the gate closes again, so its own
                    // size change is still counted.
                    foreach (FrameworkElement frameworkElement in ResizableElementsList)
                        frameworkElement.UpdateLayout();
                    this.SizeToContent = cachedSizeToContent;
                    this.SkipResizableElementsSizeChanged = true;
                }
            };

            this.Loaded += (s, e) =>
            {
                this.LogExtended("MultiLangCustom.Loaded: checking Resizeble Elements ...");
                if (this.ResizableElementsList.Count > 0)
                {
                    if (fSMLEvents)
                        InstallHelpers.InstallLogger.LogExtended("MultiLangCustom.Loaded: updating Resizeble Elements ...", false);
                    foreach (FrameworkElement frameworkElement in ResizableElementsList)
                        frameworkElement.SizeChanged += (sender, changedargs) =>
                        {
                            if (this.SkipResizableElementsSizeChanged) return;

                            PresentationSource source = PresentationSource.FromVisual(this);
                            double dpiWidthFactor = source != null && source.CompositionTarget != null ? source.CompositionTarget.TransformFromDevice.M11 : 1.0;
                            dpiWidthFactor = 1.0;

                            var element = sender as FrameworkElement;

                            this.LogExtended($"MultiLangCustom.SizeChanged: {element.Name}");

                            // Example: an element grows from 40.6 to 55.2 high; the floors are 40
                            // and 55, so a 300-high window becomes 315.
                            if (changedargs.PreviousSize.Height != changedargs.NewSize.Height)
                            {
                                var PreviousSize = (int)Math.Floor(changedargs.PreviousSize.Height * dpiWidthFactor);
                                var NewSize = (int)Math.Floor(changedargs.NewSize.Height * dpiWidthFactor);
                                this.LogExtended($"MultiLangCustom.SizeChanged: Height - {PreviousSize}, {NewSize}, {element.Name}");
                                this.Height = this.Height - PreviousSize + NewSize;
                            }

                            if (changedargs.PreviousSize.Width != changedargs.NewSize.Width)
                            {
                                var PreviousSize = (int)Math.Floor(changedargs.PreviousSize.Width * dpiWidthFactor);
                                var NewSize = (int)Math.Floor(changedargs.NewSize.Width * dpiWidthFactor);
                                this.LogExtended($"MultiLangCustom.SizeChanged: Width - {PreviousSize}, {NewSize}, {element.Name}");
                                this.Width = this.Width - PreviousSize + NewSize;
                            }
                        };

                    this.LogExtended("MultiLangCustom.Loaded: updating Resizeble Elements - done.");
                }

                // The same order as the change handler: the subclass action runs first, then the
                // manager loads the element's translations.
                this.LogExtended("MultiLangCustom.Loaded: applying translations ...");
                if (ApplyTranslationsAction != null)
                    ApplyTranslationsAction();

                this.LogExtended("MultiLangCustom.Loaded: loading translations for element ...");
                TranslationManager.Instance.LoadTranslationsForElement(this);

                this.LogExtended("MultiLangCustom.Loaded: complete successfully.");
            };
        }
    }
}
