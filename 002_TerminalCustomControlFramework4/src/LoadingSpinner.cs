/*
 * Declares a control with no behaviour of its own: its look comes from a default style keyed to
 * its type. The code only adds CornerRadius (default 0 on every corner) and BorderOpacity (default
 * 1.0) as dependency properties that a template can bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace TerminalCustomControl_Framework4
{
    public class LoadingSpinner : Control
    {
        public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register(
            "CornerRadius",
            typeof(CornerRadius),
            typeof(LoadingSpinner),
            new PropertyMetadata(new CornerRadius(0)));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public static readonly DependencyProperty BorderOpacityProperty =
            DependencyProperty.Register(
                "BorderOpacity",
                typeof(double),
                typeof(LoadingSpinner),
                new PropertyMetadata(1.0));
        public double BorderOpacity
        {
            get { return (double)GetValue(BorderOpacityProperty); }
            set { SetValue(BorderOpacityProperty, value); }
        }

        /// <summary>
        /// Runs once for the type and points default style lookup at LoadingSpinner instead of the
        /// inherited key.
        /// </summary>
        static LoadingSpinner()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LoadingSpinner), new FrameworkPropertyMetadata(typeof(LoadingSpinner)));
        }
    }
}
