using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TerminalCustomControl_Framework4
{
    /// <summary>
    /// The series of a plot in the order they were added; Series[0] is the first.
    /// </summary>
    public class SeriesList : LinkedList<Series>
    {
        public Series this[int index]
        {
            get { return this.ElementAt(index); }
        }
    }

    /// <summary>
    /// Canvas of polylines that all take their stroke from one DisplayProperties.
    /// </summary>
    public class Polylines : Canvas
    {
        private readonly DisplayProperties Display;

        public Polylines() : this(new DisplayProperties())
        {
        }

        public Polylines(DisplayProperties displayProperties)
        {
            Display = displayProperties;
        }

        /// <summary>
        /// Adds one polyline through the given points, which are already in canvas pixels.
        /// </summary>
        public void Add(Point[] points)
        {
            Polyline line = new Polyline();
            line.Points = new PointCollection(points);
            line.SetBinding(Shape.StrokeProperty, Display.ColorBinding);
            line.SetBinding(Shape.StrokeThicknessProperty, Display.ThicknessBinding);
            line.SetBinding(VisibilityProperty, Display.VisibilityBinding);
            Children.Add(line);
        }
    }

    /// <summary>
    /// One data point drawn at its mapped position: a round marker as wide as the display
    /// thickness and a label as LabelContain says. The label undoes the Y flip of Plot's canvases
    /// and is placed the way Plot.AddText places tick labels: VerticalAligment Top puts it above
    /// the marker, Bottom below it, anything else centres it on the point.
    /// </summary>
    public class PointG : Canvas
    {
        public PointG(Point point, AxisProperties axis, DisplayProperties display, FontProperties fonts)
        {
            Point actual = axis.ActualPoint(point);
            SetLeft(this, actual.X);
            SetTop(this, actual.Y);

            Ellipse marker = new Ellipse();
            marker.SetBinding(Shape.FillProperty, display.ColorBinding);
            marker.SetBinding(WidthProperty, display.ThicknessBinding);
            marker.SetBinding(HeightProperty, display.ThicknessBinding);
            marker.SetBinding(VisibilityProperty, display.VisibilityBinding);
            marker.SizeChanged += (sender, e) =>
            {
                SetLeft(marker, -marker.ActualWidth / 2);
                SetTop(marker, -marker.ActualHeight / 2);
            };
            Children.Add(marker);

            TextBlock label = new TextBlock();
            if (fonts.LabelContain == FontProperties.LabelContains.Value)
                label.Text = point.X.ToString(fonts.Format) + ", " + point.Y.ToString(fonts.Format);
            else
                label.Text = point.Y.ToString(fonts.Format);
            label.SetBinding(TextBlock.ForegroundProperty, fonts.ColorBinding);
            label.SetBinding(TextBlock.FontSizeProperty, fonts.SizeBinding);
            label.SetBinding(TextBlock.FontFamilyProperty, fonts.FontFamilyBinding);
            label.SetBinding(VisibilityProperty, fonts.TextVisibilityBinding);
            label.RenderTransform = new MatrixTransform(1, 0, 0, -1, 0, 0);
            label.SizeChanged += (sender, e) =>
            {
                // With the flip the label spans canvas y from Top - ActualHeight to Top.
                double radius = display.Thickness / 2;
                SetLeft(label, -label.ActualWidth / 2);
                switch (fonts.VerticalAligment)
                {
                    case VerticalAlignment.Top:
                        SetTop(label, radius + label.ActualHeight);
                        break;
                    case VerticalAlignment.Bottom:
                        SetTop(label, -radius);
                        break;
                    default:
                        SetTop(label, label.ActualHeight / 2);
                        break;
                }
            };
            Children.Add(label);
        }
    }
}
