/*
 * Implements a play/pause button whose look comes from a default style keyed to its type. Each
 * Click flips IsStart. Both the coercion callback and the change callback of IsStart then show
 * either the triangle (false) or the two bars (true) by setting PolygonVisibility and
 * LineVisibility. On each size change, the triangle's points and the bars' endpoints are
 * recomputed from ActualHeight and PlaySignStrokThickness. OnApplyTemplate has to find the named
 * parts first, because the size handler writes to them through the fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TerminalCustomControl_Framework4
{
    public class PlayButton : Button
    {
        /// <summary>
        /// Template parts found by name in OnApplyTemplate and reshaped by the SizeChanged handler.
        /// </summary>
        private Polygon polygon;
        private Line line1;
        private Line line2;
        /// <summary>
        /// The handlers on the button itself are added on the first template only.
        /// </summary>
        private bool IsHandlerAdded = false;

        public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register(
            "CornerRadius",
            typeof(CornerRadius),
            typeof(PlayButton),
            new PropertyMetadata(new CornerRadius()));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public static readonly DependencyProperty InnerBorderOpacityProperty =
        DependencyProperty.Register(
            "InnerBorderOpacity",
            typeof(double),
            typeof(PlayButton),
            new PropertyMetadata(1.0));
            
        public double InnerBorderOpacity
        {
            get { return (double)GetValue(InnerBorderOpacityProperty); }
            set { SetValue(InnerBorderOpacityProperty, value); }
        }

        public static readonly DependencyProperty PlaySignColorProperty =
            DependencyProperty.Register(
                "PlaySignColor",
                typeof(Brush),
                typeof(PlayButton),
                new PropertyMetadata(Brushes.White));
                
        public Brush PlaySignColor
        {
            get { return (Brush)GetValue(PlaySignColorProperty); }
            set { SetValue(PlaySignColorProperty, value); }
        }

        public static readonly DependencyProperty PlaySignOpacityProperty =
        DependencyProperty.Register(
            "PlaySignOpacity",
            typeof(double),
            typeof(PlayButton),
            new PropertyMetadata(1.0));
        public double PlaySignOpacity
        {
            get { return (double)GetValue(PlaySignOpacityProperty); }
            set { SetValue(PlaySignOpacityProperty, value); }
        }

        /// <summary>
        /// Read only inside the SizeChanged handler, so a new thickness moves the bars' X positions
        /// at the next size change, not immediately.
        /// </summary>
        public static readonly DependencyProperty PlaySignStrokThicknessProperty =
        DependencyProperty.Register(
            "PlaySignStrokThickness",
            typeof(double),
            typeof(PlayButton),
            new PropertyMetadata(10.0));
        public double PlaySignStrokThickness
        {
            get { return (double)GetValue(PlaySignStrokThicknessProperty); }
            set { SetValue(PlaySignStrokThicknessProperty, value); }
        }

        /// <summary>
        /// The defaults match IsStart = false: triangle shown and bars hidden. Hidden rather than
        /// Collapsed, so the bars still take layout space.
        /// </summary>
        public static readonly DependencyProperty PolygonVisibilityProperty =
        DependencyProperty.Register(
            "PolygonVisibility",
            typeof(Visibility),
            typeof(PlayButton),
            new PropertyMetadata(Visibility.Visible));
        public Visibility PolygonVisibility
        {
            get { return (Visibility)GetValue(PolygonVisibilityProperty); }
            set { SetValue(PolygonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty LineVisibilityProperty =
        DependencyProperty.Register(
            "LineVisibility",
            typeof(Visibility),
            typeof(PlayButton),
            new PropertyMetadata(Visibility.Hidden));
        public Visibility LineVisibility
        {
            get { return (Visibility)GetValue(LineVisibilityProperty); }
            set { SetValue(LineVisibilityProperty, value); }
        }

        public static readonly DependencyProperty IsStartProperty = DependencyProperty.Register(
                "IsStart",
                typeof(bool),
                typeof(PlayButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(OnIsStartChanged), new CoerceValueCallback(CoerceIsStart)));

        public bool IsStart
        {
            get { return (bool)GetValue(IsStartProperty); }
            set { SetValue(IsStartProperty, value); }
        }

        /// <summary>
        /// Coercion runs on every SetValue, so the visibilities are set even when the new value
        /// equals the old one and no change callback follows. The value passes through unchanged.
        /// </summary>
        private static Object CoerceIsStart(DependencyObject d, Object baseValue)
        {
            PlayButton _Self = d as PlayButton;
            if ((bool)baseValue)
            {
                _Self.PolygonVisibility = Visibility.Hidden;
                _Self.LineVisibility = Visibility.Visible;
            }
            else
            {
                _Self.PolygonVisibility = Visibility.Visible;
                _Self.LineVisibility = Visibility.Hidden;
            }
            return (bool)baseValue;
        }

        /// <summary>
        /// Same mapping as CoerceIsStart for changes that reach this callback: true hides the
        /// triangle and shows the bars, and false does the reverse.
        /// </summary>
        private static void OnIsStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlayButton _Self = d as PlayButton;
            if ((bool)e.NewValue)
            {
                _Self.PolygonVisibility = Visibility.Hidden;
                _Self.LineVisibility = Visibility.Visible;
            }
            else
            {
                _Self.PolygonVisibility = Visibility.Visible;
                _Self.LineVisibility = Visibility.Hidden;
            }
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must provide a Polygon named polygon and Lines named line1 and line2,
            // because the size handler dereferences all three.
            polygon = Template.FindName("polygon", this) as Polygon;
            line1 = Template.FindName("line1", this) as Line;
            line2 = Template.FindName("line2", this) as Line;
            // A later template only needs its parts found again: the handlers below read them
            // through the fields.
            if (IsHandlerAdded)
                return;
            IsHandlerAdded = true;
            // Recomputes the shapes from the new ActualHeight. For example, at ActualHeight 100
            // the triangle is (0,0), (40,25), (0,50), placed at Canvas left -100/6.5 ≈ -15.4 and
            // top -25.
            SizeChanged += (sender, e) =>
            {
                PointCollection _PtCollection = new PointCollection();
                _PtCollection.Add(new Point(0.0, 0.0));
                _PtCollection.Add(new Point(ActualHeight * 2.0 / 5.0, ActualHeight / 4.0));
                _PtCollection.Add(new Point(0.0, ActualHeight / 2.0));
                polygon.Points = _PtCollection;
                Canvas.SetLeft(polygon, -ActualHeight / 6.5);
                Canvas.SetTop(polygon, -ActualHeight / 4.0);
                // Bar X positions scale with the stroke thickness, not the height, so the bar
                // centres are 2.5 thicknesses apart. With thickness 10 and height 100, the bars
                // sit at X = -12.5 and 12.5 and run from Y -20 to 20.
                line1.X1 = -PlaySignStrokThickness * 5.0 / 4.0;
                line1.Y1 = -(ActualHeight / 5.0);
                line1.X2 = -PlaySignStrokThickness * 5.0 / 4.0;
                line1.Y2 = ActualHeight / 5.0;
                line2.X1 = PlaySignStrokThickness * 5.0 / 4.0;
                line2.Y1 = -(ActualHeight / 5.0);
                line2.X2 = PlaySignStrokThickness * 5.0 / 4.0;
                line2.Y2 = ActualHeight / 5.0;
            };
            // Setting IsStart here runs CoerceIsStart, and also OnIsStartChanged when the value
            // changes, which swaps the visible shape.
            Click += (sender, e) =>
            {
                IsStart = !IsStart;
            };
        }
        
        /// <summary>
        /// Directs default style lookup to PlayButton rather than to the inherited Button key.
        /// </summary>
        static PlayButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PlayButton), new FrameworkPropertyMetadata(typeof(PlayButton)));
        }
    }
}
