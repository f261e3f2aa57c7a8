/*
 * Extension that fades a UIElement's Opacity with a DoubleAnimation over the given duration.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Linq;
namespace WPFControls.Utilities
{
    public static class AnimationUtilities
    {
        #region Managing opacity with animations
        public static void AnimateOpacity(this UIElement uiElement, double? from, double? to, TimeSpan duration)
        {
            DoubleAnimation doubleAnimation = new DoubleAnimation();

            // A null From starts at the current opacity; a null To ends at the property's base
            // value.
            doubleAnimation.From = from;
            doubleAnimation.To = to;
            doubleAnimation.Duration = new Duration(duration);

            // BeginAnimation replaces any animation already running on Opacity.
            uiElement.BeginAnimation(UIElement.OpacityProperty, doubleAnimation);
        }

        #endregion
    }
}
