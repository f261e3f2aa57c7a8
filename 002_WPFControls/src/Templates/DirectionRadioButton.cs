/*
 * A RadioButton that carries a Direction value and has its own default style key. A theme style
 * that targets this type therefore applies in place of the plain RadioButton style.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPFControls.Templates
{
    public class DirectionRadioButton : RadioButton
    {
        public enum Directions { ToOutlook, TowWay, ToGoogle };

        static DirectionRadioButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DirectionRadioButton), new FrameworkPropertyMetadata(typeof(DirectionRadioButton)));
        }

        /// <summary>
        /// The property is registered without metadata, so Direction defaults to the first enum
        /// member, ToOutlook.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(DirectionRadioButton.Directions), typeof(DirectionRadioButton));

        public DirectionRadioButton.Directions Direction
        {
            get
            {
                return (DirectionRadioButton.Directions)GetValue(DirectionProperty);
            }

            set
            {
                SetValue(DirectionProperty, value);
            }
        }
    }
}
