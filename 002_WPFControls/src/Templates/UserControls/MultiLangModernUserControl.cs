/*
 * UserControl base that refreshes localized text on load and whenever TranslationManager raises
 * TranslationChanged, running the subclass's ApplyTranslationsAction before
 * LoadTranslationsForElement. Elements in ResizebleElementsList at first load resize the control
 * by their own size change. OnInitialized merges a scroll viewer dictionary and the English
 * strings before the base initialization.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Shared.Localizations;

namespace WPFControls.Templates.UserControls
{
    public class MultiLangModernUserControl : UserControl
    {
        private TranslationManager translationManager;
        /// <summary>
        /// Set on the first load that finds elements in the list.
        /// </summary>
        private bool resizeHandlersAttached;

        protected List<FrameworkElement> ResizebleElementsList = new List<FrameworkElement>();
        protected Action ApplyTranslationsAction;

        public MultiLangModernUserControl() : base()
        {
            this.InitializeTranslations();
        }

        protected override void OnInitialized(EventArgs e)
        {
            ResourceDictionary resources = new ResourceDictionary();
            resources.Source = new System.Uri("pack://application:,,,/WPFControls;component/Templates/RibbonScrollViewer.xaml", System.UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(resources);

            resources = new ResourceDictionary();
            // Merged second, so English.xaml wins any key it shares with RibbonScrollViewer.xaml.
            resources.Source = new System.Uri("pack://application:,,,/Shared;component/Localizations/English.xaml", System.UriKind.Absolute);
            this.Resources.MergedDictionaries.Add(resources);

            base.OnInitialized(e);
        }
        private void InitializeTranslations()
        {
            translationManager = TranslationManager.Instance;

            translationManager.TranslationChanged += (s, e) =>
            {
                if (ApplyTranslationsAction != null)
                    ApplyTranslationsAction();
                TranslationManager.Instance.LoadTranslationsForElement(this);
            };

            // Elements added to ResizebleElementsList after the first load are not tracked. Handlers
            // are attached to the elements only once.
            this.Loaded += (s, e) =>
            {
                if (!resizeHandlersAttached && this.ResizebleElementsList.Count > 0)
                {
                    resizeHandlersAttached = true;
                    foreach (FrameworkElement frameworkElement in ResizebleElementsList)
                        frameworkElement.SizeChanged += (s2, e2) =>
                        {
                            // No gate applies here, so every size change counts. Example: an
                            // element widening from 120 to 150 turns a control 400 wide into 430.
                            if (e2.PreviousSize.Height != e2.NewSize.Height)
                            {
                                this.Height -= e2.PreviousSize.Height;
                                this.Height += e2.NewSize.Height;
                            }
                            if (e2.PreviousSize.Width != e2.NewSize.Width)
                            {
                                this.Width -= e2.PreviousSize.Width;
                                this.Width += e2.NewSize.Width;
                            }
                        };
                }

                // This runs on every Loaded, not only the first, so translations are reapplied
                // each time the control is loaded.
                if (ApplyTranslationsAction != null)
                    ApplyTranslationsAction();
                TranslationManager.Instance.LoadTranslationsForElement(this);
            };
        }


    }
}
