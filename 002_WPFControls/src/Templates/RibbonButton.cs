/*
 * Button that opens its ContextMenu as a dropdown below itself on a left mouse press, and closes
 * it on the next press. On first load it hooks the menu's Opened and Closed events to keep
 * fContextMenuOpened current, and OnCloseLeft reads that flag to decide whether to open or close.
 * A button with no ContextMenu at load time gets no hooks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace WPFControls.Templates
{
    public class RibbonButton : Button
    {
        /// <summary>
        /// An image source that templates can bind to.
        /// </summary>
        public static readonly DependencyProperty ButtonImageSourceProperty = DependencyProperty.Register("ButtonImageSource", typeof(ImageSource), typeof(RibbonButton));
        public ImageSource ButtonImageSource
        {
            get { return (ImageSource)GetValue(ButtonImageSourceProperty); }
            set { SetValue(ButtonImageSourceProperty, value); }
        }

        public RibbonButton()
        {
            this.Loaded += RibbonButton_Loaded;
        }
        private bool fContextMenuOpened;
        private void RibbonButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ContextMenu != null)
            {
                this.ContextMenu.PlacementTarget = this;
                this.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

                this.PreviewMouseLeftButtonDown += OnCloseLeft;

                this.ContextMenu.Opened += OnContextOpened;
                this.ContextMenu.Closed += OnContextClosed;
            }
            // Unsubscribing means the hooks are attached only once, even if Loaded fires again.
            this.Loaded -= RibbonButton_Loaded;
        }

        private void OnContextClosed(object sender, RoutedEventArgs e)
        {
            this.fContextMenuOpened = false;
        }
        private void OnContextOpened(object sender, RoutedEventArgs e)
        {
            this.fContextMenuOpened = true;
        }

        /// <summary>
        /// Handles the tunnelling PreviewMouseLeftButtonDown, so it runs before the button's own
        /// handling of the press. The placement is set again on every open.
        /// </summary>
        private void OnCloseLeft(object sender, MouseButtonEventArgs e)
        {
            var button = sender as Button;

            if (!fContextMenuOpened)
            {
                button.ContextMenu.IsEnabled = true;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = PlacementMode.Bottom;
                button.ContextMenu.IsOpen = true;
            }
            else
                button.ContextMenu.IsOpen = false;
        }
    }
}
