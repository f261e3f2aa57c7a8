/*
 * A ComboBox with a Modern flag, false by default, held in a dependency property so styles and
 * triggers can read it.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPFControls.Templates
{
    public class ModernComboBox : ComboBox
    {
        public static readonly DependencyProperty ModernProperty = DependencyProperty.Register(nameof(Modern), typeof(bool), typeof(ModernComboBox), new UIPropertyMetadata(false));

        public bool Modern
        {
            get { return (bool)this.GetValue(ModernProperty); }
            set { SetValue(ModernProperty, value); }
        }
    }
}
