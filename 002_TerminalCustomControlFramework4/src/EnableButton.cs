/*
 * Implements a toggle switch control whose look comes from a default style keyed to its own type.
 * Clicking the template's InnerGrid flips IsChecked and raises the bubbling Checked event. Setting
 * IsChecked runs OnChecked or OffChecked, which start a 100 ms storyboard that slides
 * EllipseCanvaxLeft between -30 and -5 and fades LineOnOpacity between 0 and 1, and copy OnColor
 * or OffColor into EllipseStroke. Clicks have no effect until OnApplyTemplate has hooked the
 * grid's MouseDown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TerminalCustomControl_Framework4
{
    public class EnableButton : Control
    {
        /// <summary>
        /// Set by OnApplyTemplate from the current template, and the MouseDown handler is attached
        /// to whichever grid is found there.
        /// </summary>
        private Grid InnerGrid;
        private bool IsHandlerAdded = false;

        /// <summary>
        /// Written by OnChecked, OffChecked and the two color callbacks, so a value set directly is
        /// replaced on the next toggle or on a change to the color for the current state.
        /// </summary>
        public static readonly DependencyProperty EllipseStrokeProperty = DependencyProperty.Register(
            "EllipseStroke",
            typeof(Brush),
            typeof(EnableButton),
            new PropertyMetadata(Brushes.Gray));
            
        public Brush EllipseStroke
        {
            get { return (Brush)GetValue(EllipseStrokeProperty); }
            set { SetValue(EllipseStrokeProperty, value); }
        }

        public static readonly DependencyProperty OnColorProperty = DependencyProperty.Register(
            "OnColor",
            typeof(Brush),
            typeof(EnableButton),
            new PropertyMetadata(Brushes.Green,new PropertyChangedCallback(OnColorChanged)));
            
        public Brush OnColor
        {
            get { return (Brush)GetValue(OnColorProperty); }
            set { SetValue(OnColorProperty, value); }
        }

        /// <summary>
        /// Applies the new on-color at once only while checked. While unchecked, the brush is just
        /// stored and OnChecked picks it up at the next check.
        /// </summary>
        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EnableButton _Button = d as EnableButton;
            if (_Button.IsChecked)
                _Button.EllipseStroke = (Brush)e.NewValue;
        }
        
        public static readonly DependencyProperty OffColorProperty = DependencyProperty.Register(
            "OffColor",
            typeof(Brush),
            typeof(EnableButton),
            new PropertyMetadata(Brushes.Gray,new PropertyChangedCallback(OffColorChanged)));
            
        public Brush OffColor
        {
            get { return (Brush)GetValue(OffColorProperty); }
            set { SetValue(OffColorProperty, value); }
        }
        
        /// <summary>
        /// Mirror of OnColorChanged: the new off-color shows at once only while unchecked.
        /// </summary>
        private static void OffColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EnableButton _Button = d as EnableButton;
            if (!_Button.IsChecked)
                _Button.EllipseStroke = (Brush)e.NewValue;
        }
        
        /// <summary>
        /// Horizontal position of the ellipse, driven by the storyboards. The -30 default equals
        /// the unchecked end of the slide, so an unchecked control starts in the off position
        /// without any animation.
        /// </summary>
        public static readonly DependencyProperty EllipseCanvaxLeftProperty = DependencyProperty.Register(
            "EllipseCanvaxLeft",
            typeof(double),
            typeof(EnableButton),
            new PropertyMetadata(-30.0));
        public double EllipseCanvaxLeft
        {
            get { return (double)GetValue(EllipseCanvaxLeftProperty); }
            set { SetValue(EllipseCanvaxLeftProperty, value); }
        }
        
        /// <summary>
        /// The 0.0 default matches the unchecked end of the fade.
        /// </summary>
        public static readonly DependencyProperty LineOnOpacityProperty = DependencyProperty.Register(
            "LineOnOpacity",
            typeof(double),
            typeof(EnableButton),
            new PropertyMetadata(0.0));
            
        public double LineOnOpacity
        {
            get { return (double)GetValue(LineOnOpacityProperty); }
            set { SetValue(LineOnOpacityProperty, value); }
        }

        /// <summary>
        /// Changing the value invalidates measure. Both a coercion callback and a change callback
        /// are attached, and both start the state animation.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
                "IsChecked",
                typeof(bool),
                typeof(EnableButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(OnIsChecked),new CoerceValueCallback(CoerceIsChecked)));
            
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        /// <summary>
        /// Coercion runs on every SetValue, even one that repeats the current value. The matching
        /// animation and stroke update therefore start here even when no change notification
        /// follows, and the value itself is returned unchanged.
        /// </summary>
        private static Object CoerceIsChecked(DependencyObject d, Object baseValue)
        {
            if ((bool)baseValue)
            {
                OnChecked(d);
            }
            else
            {
                OffChecked(d);
            }
            return (bool)baseValue;
        }

        private static void OnIsChecked(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue != (bool)e.OldValue)
            {
                if ((bool)e.NewValue)
                {
                    OnChecked(d);
                }
                else
                {
                    OffChecked(d);
                }
            }
        }

        /// <summary>
        /// Raised only by the InnerGrid MouseDown handler, after IsChecked is flipped. It therefore
        /// fires for both checking and unchecking, and never when IsChecked is set from code.
        /// </summary>
        public static RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EnableButton));
        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        protected virtual void OnCheckChanged()
        {
            RaiseEvent(new RoutedEventArgs(EnableButton.CheckedEvent, this));
        }
        
        static EnableButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EnableButton), new FrameworkPropertyMetadata(typeof(EnableButton)));
        }
        
        /// <summary>
        /// Builds a new storyboard on each call: the ellipse moves 25 units, from -30 to -5, and
        /// LineOnOpacity rises from 0 to 1, both in 100 ms. With the default HoldEnd fill, the end
        /// values override the base values until a later storyboard on the same properties replaces
        /// them.
        /// </summary>
        private static void OnChecked(DependencyObject d)
        {
            EnableButton _Self = d as EnableButton;
            Storyboard _storyboard = new Storyboard();
            DoubleAnimation ToggleAnime = new DoubleAnimation();
            ToggleAnime.From = -30;
            ToggleAnime.To = -5;
            ToggleAnime.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTarget(ToggleAnime, _Self);
            Storyboard.SetTargetProperty(ToggleAnime, new PropertyPath(EllipseCanvaxLeftProperty));
            _storyboard.Children.Add(ToggleAnime);

            ToggleAnime = new DoubleAnimation();
            ToggleAnime.From = 0.0;
            ToggleAnime.To = 1;
            ToggleAnime.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTarget(ToggleAnime, _Self);
            Storyboard.SetTargetProperty(ToggleAnime, new PropertyPath(LineOnOpacityProperty));
            _storyboard.Children.Add(ToggleAnime);
            _storyboard.Begin(_Self);
            _Self.EllipseStroke = _Self.OnColor;
        }

        /// <summary>
        /// Reverse of OnChecked: it sets the off-color first, then runs the ellipse from -5 back to
        /// -30 and LineOnOpacity from 1 to 0. Because From is fixed, a call in the middle of an
        /// animation restarts the motion from -5.
        /// </summary>
        private static void OffChecked(DependencyObject d)
        {
            EnableButton _Self = d as EnableButton;
            Storyboard _storyboard = new Storyboard();
            _Self.EllipseStroke = _Self.OffColor;
            DoubleAnimation ToggleAnime = new DoubleAnimation();
            ToggleAnime.From = -5;
            ToggleAnime.To = -30;
            ToggleAnime.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTarget(ToggleAnime, _Self);
            Storyboard.SetTargetProperty(ToggleAnime, new PropertyPath(EllipseCanvaxLeftProperty));
            _storyboard.Children.Add(ToggleAnime);

            ToggleAnime = new DoubleAnimation();
            ToggleAnime.From = 1;
            ToggleAnime.To = 0.0;
            ToggleAnime.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTarget(ToggleAnime, _Self);
            Storyboard.SetTargetProperty(ToggleAnime, new PropertyPath(LineOnOpacityProperty));
            _storyboard.Children.Add(ToggleAnime);
            _storyboard.Begin(_Self);
        }
        
        public override void OnApplyTemplate()
        {
            // The template must contain a Grid named InnerGrid. A MouseDown handler is added to
            // each grid found this way.
            InnerGrid = Template.FindName("InnerGrid", this) as Grid;
            InnerGrid.MouseDown += (sender, e) =>
            {
                // Flipping before raising the event lets Checked handlers read the new state.
                IsChecked = !IsChecked;
                OnCheckChanged();
            };
            // The handler is on the control itself, so a later template does not add it again.
            if (!IsHandlerAdded)
            {
                // Any size change resets the control to a fixed 50 by 30, with matching minimums,
                // so sizes set by layout or by callers do not stick.
                SizeChanged += (sender, e) =>
                {
                    MinHeight = 30.0;
                    MinWidth = 50.0;
                    Height = 30.0;
                    Width = 50.0;
                };
                IsHandlerAdded = true;
            }
            base.OnApplyTemplate();
        }
    }
}
