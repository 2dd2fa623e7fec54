using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace TerminalCustomControl_Framework4
{
    /// <summary>
    /// Stroke colour, thickness and visibility of what a series or an axis draws. Each property
    /// has a Binding with this object as its source, so drawn shapes follow later changes.
    /// </summary>
    public class DisplayProperties : ObservableObject
    {
        private Brush _Color = Brushes.Black;
        private double _Thickness = 1;
        private Visibility _Visibility = Visibility.Visible;

        public Binding ColorBinding;
        public Binding ThicknessBinding;
        public Binding VisibilityBinding;

        public Brush Color { get { return _Color; } set { _Color = value; OnPropertyChanged("Color"); } }
        public double Thickness { get { return _Thickness; } set { _Thickness = value; OnPropertyChanged("Thickness"); } }
        public Visibility Visibility { get { return _Visibility; } set { _Visibility = value; OnPropertyChanged("Visibility"); } }

        public DisplayProperties()
        {
            ColorBinding = new Binding("Color") { Source = this };
            ThicknessBinding = new Binding("Thickness") { Source = this };
            VisibilityBinding = new Binding("Visibility") { Source = this };
        }
    }

    /// <summary>
    /// Text look of axis tick labels and point labels, bound the same way as DisplayProperties.
    /// Format is the ToString format of the numbers, VerticalAligment places a point label above,
    /// on or below its point, and LabelContain says what a point label shows.
    /// </summary>
    public class FontProperties : ObservableObject
    {
        /// <summary>
        /// Y shows the point's Y value; Value shows the whole point as "X, Y".
        /// </summary>
        public enum LabelContains
        {
            Y,
            Value
        }

        private Brush _Color = Brushes.Black;
        private double _Size = 12;
        private FontFamily _FontFamily = SystemFonts.MessageFontFamily;
        private Visibility _TextVisibility = Visibility.Visible;
        private LabelContains _LabelContain = LabelContains.Y;

        public Binding ColorBinding;
        public Binding SizeBinding;
        public Binding FontFamilyBinding;
        public Binding TextVisibilityBinding;
        public string Format = "G";
        public VerticalAlignment VerticalAligment = VerticalAlignment.Top;
        public event EventHandler LabelContainChanged;

        public Brush Color { get { return _Color; } set { _Color = value; OnPropertyChanged("Color"); } }
        public double Size { get { return _Size; } set { _Size = value; OnPropertyChanged("Size"); } }
        public FontFamily FontFamily { get { return _FontFamily; } set { _FontFamily = value; OnPropertyChanged("FontFamily"); } }
        public Visibility TextVisibility { get { return _TextVisibility; } set { _TextVisibility = value; OnPropertyChanged("TextVisibility"); } }

        public LabelContains LabelContain
        {
            get { return _LabelContain; }
            set
            {
                _LabelContain = value;
                LabelContainChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public FontProperties()
        {
            ColorBinding = new Binding("Color") { Source = this };
            SizeBinding = new Binding("Size") { Source = this };
            FontFamilyBinding = new Binding("FontFamily") { Source = this };
            TextVisibilityBinding = new Binding("TextVisibility") { Source = this };
        }
    }

    /// <summary>
    /// The two axes of a plot and the mapping of data onto the pixels of the viewer that shows the
    /// series: X.Minimum..X.Maximum onto 0..ActualWidth and Y.Minimum..Y.Maximum onto
    /// 0..ActualHeight, with Y growing upward in the flipped canvases of Plot. Without a viewer
    /// the area has no size and every point maps to 0.
    /// </summary>
    public class AxisProperties
    {
        /// <summary>
        /// One axis: its line look (raising DisplayPropertyChanged on every change), its tick
        /// labels' fonts, and its range, from Minimum to Maximum with a tick every step.
        /// </summary>
        public class Properties : DisplayProperties
        {
            private Visibility _SubLineVisibility = Visibility.Visible;
            private double Step = 2;

            public Binding SubLineVisibilityBinding;
            public FontProperties Fonts = new FontProperties();
            public double Maximum { get; private set; } = 10;
            public double Minimum { get; private set; } = 0;
            public event EventHandler DisplayPropertyChanged;

            public Visibility SubLineVisibility { get { return _SubLineVisibility; } set { _SubLineVisibility = value; OnPropertyChanged("SubLineVisibility"); } }

            /// <summary>
            /// The tick values: Minimum, Minimum + step, ... up to Maximum. Example: Set(10, -10, 2)
            /// gives -10, -8, ..., 8, 10.
            /// </summary>
            public double[] AxisArray
            {
                get
                {
                    // The small margin keeps Maximum in when the division falls just short of a
                    // whole number, as with steps like 0.1.
                    int count = (int)Math.Floor((Maximum - Minimum) / Step + 1e-9) + 1;
                    double[] values = new double[count];
                    for (int i = 0; i < count; i++)
                    {
                        values[i] = Minimum + i * Step;
                    }
                    return values;
                }
            }

            public Properties()
            {
                SubLineVisibilityBinding = new Binding("SubLineVisibility") { Source = this };
                PropertyChanged += (sender, e) => DisplayPropertyChanged?.Invoke(this, EventArgs.Empty);
            }

            public void Set(double maximum, double minimum, double step)
            {
                Maximum = maximum;
                Minimum = minimum;
                Step = step;
            }

            public bool CheckPointValid(double value)
            {
                return value >= Minimum && value <= Maximum;
            }
        }

        public Properties X = new Properties();
        public Properties Y = new Properties();
        private readonly ScrollViewer Viewer;

        public AxisProperties() : this(new ScrollViewer())
        {
        }

        public AxisProperties(ScrollViewer viewer)
        {
            Viewer = viewer;
        }

        public double ActualX(double x)
        {
            return (x - X.Minimum) / (X.Maximum - X.Minimum) * Viewer.ActualWidth;
        }

        public double ActualY(double y)
        {
            return (y - Y.Minimum) / (Y.Maximum - Y.Minimum) * Viewer.ActualHeight;
        }

        public Point ActualPoint(Point point)
        {
            return new Point(ActualX(point.X), ActualY(point.Y));
        }
    }

    /// <summary>
    /// The render transform of one of Plot's canvases: the matrix given to SetMatrixTransfer
    /// (Plot gives the Y flip), then a move by the origin given to setOrigin. The group is one
    /// object for the plot's lifetime, so elements bound once follow every later change.
    /// </summary>
    public class PlotTransformProperties
    {
        private readonly TranslateTransform Origin = new TranslateTransform();

        public TransformGroup TransformGroup { get; } = new TransformGroup();
        public Binding TransformGroupBinding;

        public PlotTransformProperties()
        {
            TransformGroup.Children.Add(new MatrixTransform());
            TransformGroup.Children.Add(Origin);
            TransformGroupBinding = new Binding("TransformGroup") { Source = this };
        }

        public void SetMatrixTransfer(MatrixTransform matrixTransform)
        {
            TransformGroup.Children[0] = matrixTransform;
        }

        public void setOrigin(Point origin)
        {
            Origin.X = origin.X;
            Origin.Y = origin.Y;
        }
    }
}
