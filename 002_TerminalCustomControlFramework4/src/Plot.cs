/*
 * Draws a two-axis chart as a templated WPF control. Named template parts supply canvases for the
 * axis grid and labels and for the series lines and markers, and all of them are flipped
 * vertically by a matrix so larger data values appear higher. AddSeries hooks each series'
 * polyline and marker canvases into the shared plot canvases and gives the series the current
 * Axis. RefreshAxis rebuilds every axis line, tick, grid line and label and then redraws each
 * series. It runs on axis display changes, on resize of the scroll viewer, and at the end of every
 * auto-range method.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TerminalCustomControl_Framework4
{
    public class Plot : Control
    {

        /// <summary>
        /// Replaced in OnApplyTemplate by an instance built on the PlotSeries viewer, so settings
        /// or handlers put on this first instance do not carry over.
        /// </summary>
        public AxisProperties Axis = new AxisProperties();
        /// <summary>
        /// Every series here feeds the auto-range scans and is redrawn by RefreshAxis.
        /// </summary>
        public SeriesList Series = new SeriesList();
        /// <summary>
        /// These canvases and the viewer below are overwritten by the named template parts in
        /// OnApplyTemplate; until then anything drawn goes to elements that are not part of the
        /// control's template.
        /// </summary>
        Canvas PlotX = new Canvas();
        Canvas PlotY = new Canvas();
        public Grid InnerFrame = new Grid();
        ScrollViewer PlotSeries = new ScrollViewer();
        Canvas LinePlot = new Canvas();
        Canvas PointPlot = new Canvas();
        /// <summary>
        /// The series canvases share the first transform source and the X and Y canvases each get
        /// their own; their origins are reset on every resize of PlotSeries.
        /// </summary>
        PlotTransformProperties PlotSeriesTransformProperties = new PlotTransformProperties();
        PlotTransformProperties PlotXTransformProperties = new PlotTransformProperties();
        PlotTransformProperties PlotYTransformProperties = new PlotTransformProperties();

        #region 依附屬性
        /// <summary>
        /// 判斷出來的自動適應。
        /// </summary>
        public static readonly DependencyProperty AxisAutoSettingProperty = DependencyProperty.Register("AxisAutoSetting",
                typeof(bool),
                typeof(Plot),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(OnXAxisAutoSettingChanged), new CoerceValueCallback(CoerceXAxisAutoSetting)));

        /// <summary>
        /// When true, the auto-range methods count every point's coordinate. When false, a point
        /// counts only if its other coordinate passes that axis's CheckPointValid. Setting true
        /// reruns AutoSettingXAxis during coercion, and any change of value reruns it again from
        /// the changed callback.
        /// </summary>
        public bool AxisAutoSetting
        {
            get { return (bool)GetValue(AxisAutoSettingProperty); }
            set { SetValue(AxisAutoSettingProperty, value); }
        }
        /// <summary>
        /// Returns the value unchanged; its only effect is to run the X auto-range whenever true is
        /// being applied.
        /// </summary>
        private static object CoerceXAxisAutoSetting(DependencyObject d, object baseValue)
        {
            Plot pt = d as Plot;
            
            if ((bool)baseValue)
            {
                pt.AutoSettingXAxis();
            }
            return (bool)baseValue;
        }

        /// <summary>
        /// Runs on every change, true to false included, so switching the flag off recomputes X
        /// with the filter applied.
        /// </summary>
        private static void OnXAxisAutoSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Plot pt = d as Plot;
            pt.AutoSettingXAxis();
        }
        /// <summary>
        /// 自動設定橫軸
        /// </summary>
        public void AutoSettingXAxis()
        {
            // Min starts at the largest double and max at the most negative, so the first counted
            // point replaces both; a NaN coordinate fails every comparison and never moves them.
            double MinValue = Double.MaxValue;
            double MaximumValue = Double.MinValue;
            // Scans every point of every series, not just the points currently drawn.
            foreach (Series ArithmeticList in Series)
            {

                foreach (System.Windows.Point item in ArithmeticList.Datas)
                {
                    if (AxisAutoSetting)
                    {
                        if (item.X > MaximumValue)
                            MaximumValue = item.X;
                        if (item.X < MinValue)
                            MinValue = item.X;
                    }
                    else
                    {
                        // In filtered mode a point counts for the X range only when its Y passes
                        // Axis.Y.CheckPointValid.
                        if (!Axis.Y.CheckPointValid(item.Y))
                            continue;
                        if (item.X > MaximumValue)
                            MaximumValue = item.X;
                        if (item.X < MinValue)
                            MinValue = item.X;
                    }
                }
            }
            // Falls back to Axis.X.Set(10, 0, 2) when no point was counted (min still
            // Double.MaxValue) or all counted X values are equal, because either case leaves no
            // span to divide.
            if (!(MinValue != MaximumValue && MinValue != Double.MaxValue) || MaximumValue == Double.MinValue)
            {
                Axis.X.Set(10, 0, 2);
            }
            else
            {
                // Aims at five steps across the span and rounds steps above 1 up to whole numbers:
                // X from 0 to 23 gives 4.6, which becomes 5, while X from 0 to 3 keeps 0.6.
                double StepValue = Math.Abs(MaximumValue - MinValue) / 5;
                if (StepValue > 1)
                    StepValue = Math.Ceiling(StepValue);
                Axis.X.Set(MaximumValue, MinValue, StepValue);
            }
            // Series are redrawn here and once more at the end of RefreshAxis.
            foreach (Series item in Series)
            {
                item.Refresh();
            }
            RefreshAxis();
        }
        /// <summary>
        /// 自動設定縱軸
        /// </summary>
        public void AutoSettingYAxis()
        {
            // Mirror of AutoSettingXAxis for Y: in filtered mode a point counts only if its X
            // passes Axis.X.CheckPointValid, and the same empty-or-flat fallback and five-step
            // rule set Axis.Y.
            double MinValue = Double.MaxValue;
            double MaximumValue = Double.MinValue;
            foreach (Series ArithmeticList in Series)
            {
                foreach (System.Windows.Point item in ArithmeticList.Datas)
                {
                    if (AxisAutoSetting)
                    {
                        if (item.Y > MaximumValue)
                            MaximumValue = item.Y;
                        if (item.Y < MinValue)
                            MinValue = item.Y;
                    }
                    else
                    {
                        if (!Axis.X.CheckPointValid(item.X))
                            continue;
                        if (item.Y > MaximumValue)
                            MaximumValue = item.Y;
                        if (item.Y < MinValue)
                            MinValue = item.Y;
                    }
                }
            }
            if (!(MinValue != MaximumValue && MinValue != Double.MaxValue) || MaximumValue == Double.MinValue)
            {
                Axis.Y.Set(10, 0, 2);
            }
            else
            {
                double StepValue = Math.Abs(MaximumValue - MinValue) / 5;
                if (StepValue > 1)
                    StepValue = Math.Ceiling(StepValue);

                Axis.Y.Set(MaximumValue, MinValue, StepValue);
            }
            foreach (Series item in Series)
            {
                item.Refresh();
            }
            RefreshAxis();
        }
        /// <summary>
        /// Sets both axes as AutoSettingXAxis and AutoSettingYAxis would, but with a single round
        /// of series refresh and RefreshAxis at the end.
        /// </summary>
        public void AutoSettingAxis()
        {
            double MinValue = Double.MaxValue;
            double MaximumValue = Double.MinValue;
            foreach (Series ArithmeticList in Series)
            {
                foreach (System.Windows.Point item in ArithmeticList.Datas)
                {
                    if (AxisAutoSetting)
                    {
                        if (item.X > MaximumValue)
                            MaximumValue = item.X;
                        if (item.X < MinValue)
                            MinValue = item.X;
                    }
                    else
                    {
                        if (!Axis.Y.CheckPointValid(item.Y))
                            continue;
                        if (item.X > MaximumValue)
                            MaximumValue = item.X;
                        if (item.X < MinValue)
                            MinValue = item.X;
                    }
                }
            }
            if (!(MinValue != MaximumValue && MinValue != Double.MaxValue) || MaximumValue == Double.MinValue)
            {
                Axis.X.Set(10, 0, 2);
            }
            else
            {
                double StepValue = Math.Abs(MaximumValue - MinValue) / 5;
                if (StepValue > 1)
                    StepValue = Math.Ceiling(StepValue);
                Axis.X.Set(MaximumValue, MinValue, StepValue);
            }            double SecondMinValue = Double.MaxValue;
            double SecondMaximumValue = Double.MinValue;
            foreach (Series ArithmeticList in Series)
            {

                foreach (System.Windows.Point item in ArithmeticList.Datas)
                {
                    if (AxisAutoSetting)
                    {
                        if (item.Y > SecondMaximumValue)
                            SecondMaximumValue = item.Y;
                        if (item.Y < SecondMinValue)
                            SecondMinValue = item.Y;
                    }
                    else
                    {
                        if (!Axis.X.CheckPointValid(item.X))
                            continue;
                        if (item.Y > SecondMaximumValue)
                            SecondMaximumValue = item.Y;
                        if (item.Y < SecondMinValue)
                            SecondMinValue = item.Y;
                    }
                }
            }
            // Same fallback as for X: no counted point, or one flat Y value, gives Axis.Y.Set(10,
            // 0, 2).
            if (!(SecondMinValue != SecondMaximumValue && SecondMinValue != Double.MaxValue) || SecondMaximumValue == Double.MinValue)
            {
                Axis.Y.Set(10, 0, 2);
            }
            else
            {
                double StepValue = Math.Abs(SecondMaximumValue - SecondMinValue) / 5;
                if (StepValue > 1)
                    StepValue = Math.Ceiling(StepValue);

                Axis.Y.Set(SecondMaximumValue, SecondMinValue, StepValue);
            }

            foreach (Series item in Series)
            {
                item.Refresh();
            }
            RefreshAxis();
        }
        /// <summary>
        /// 獲取或設定繪圖中第一個群捲動視圖寬度。
        /// </summary>
        public GridLength GridWidth0
        {
            // The four grid-length properties default to Auto and have no change callback, so this
            // class never reacts to them; they act only where something reads or binds them.
            get { return (GridLength)GetValue(GridWidth0Property); }
            set { SetValue(GridWidth0Property, value); }
        }
        /// <summary>
        /// 獲取或設定繪圖中第二個群捲動視圖寬度。
        /// </summary>
        public GridLength GridWidth1
        {
            get { return (GridLength)GetValue(GridWidth1Property); }
            set { SetValue(GridWidth1Property, value); }
        }
        /// <summary>
        /// 獲取或設定繪圖中第一個群捲動視圖高度。
        /// </summary>
        public GridLength GridHeight0
        {
            get { return (GridLength)GetValue(GridHeight0Property); }
            set { SetValue(GridHeight0Property, value); }
        }
        /// <summary>
        /// 獲取或設定繪圖中第二個群捲動視圖高度。
        /// </summary>
        public GridLength GridHeight1
        {
            get { return (GridLength)GetValue(GridHeight1Property); }
            set { SetValue(GridHeight1Property, value); }
        }
        /// <summary>
        /// 適用於繪圖中第一個群捲動視圖寬度。
        /// </summary>
        public static readonly DependencyProperty GridWidth0Property = DependencyProperty.Register("GridWidth0",
                typeof(GridLength),
                typeof(Plot),
                new PropertyMetadata(new GridLength(1, GridUnitType.Auto)));
        /// <summary>
        /// 適用於繪圖中第二個群捲動視圖寬度。
        /// </summary>
        public static readonly DependencyProperty GridWidth1Property = DependencyProperty.Register("GridWidth1",
                typeof(GridLength),
                typeof(Plot),
                new PropertyMetadata(new GridLength(1, GridUnitType.Auto)));
        /// <summary>
        /// 適用於繪圖中第一個群捲動視圖高度。
        /// </summary>
        public static readonly DependencyProperty GridHeight0Property = DependencyProperty.Register("GridHeight0",
                typeof(GridLength),
                typeof(Plot),
                new PropertyMetadata(new GridLength(1, GridUnitType.Auto)));
        /// <summary>
        /// 適用於繪圖中第二個群捲動視圖高度。
        /// </summary>
        public static readonly DependencyProperty GridHeight1Property = DependencyProperty.Register("GridHeight1",
                typeof(GridLength),
                typeof(Plot),
                new PropertyMetadata(new GridLength(1, GridUnitType.Auto)));

        /// <summary>
        /// 獲取或設定繪圖中表畫區列位置。
        /// </summary>
        public int PlotSeriesGridRow
        {
            // Stored value with default 0 and no callback; the other placement properties below
            // behave the same way.
            get { return (int)GetValue(PlotSeriesGridRowProperty); }
            set { SetValue(PlotSeriesGridRowProperty, value); }
        }
        /// <summary>
        /// 適用於繪圖群的 Grid.Row。
        /// </summary>
        public static readonly DependencyProperty PlotSeriesGridRowProperty = DependencyProperty.Register("PlotSeriesGridRow",
                typeof(int),
                typeof(Plot),
                new PropertyMetadata(0));
        /// <summary>
        /// 獲取或設定繪圖中表畫區行位置。
        /// </summary>
        public int PlotSeriesGridColumn
        {
            get { return (int)GetValue(PlotSeriesGridColumnProperty); }
            set { SetValue(PlotSeriesGridColumnProperty, value); }
        }
        /// <summary>
        /// 適用於繪圖群的 Grid.Column。
        /// </summary>
        public static readonly DependencyProperty PlotSeriesGridColumnProperty = DependencyProperty.Register("PlotSeriesGridColumn",
                typeof(int),
                typeof(Plot),
                new PropertyMetadata(0));
        /// <summary>
        /// 獲取或設定繪圖中表畫區列寬。
        /// </summary>
        public int PlotSeriesRowSpan
        {
            get { return (int)GetValue(PlotSeriesRowSpanProperty); }
            set { SetValue(PlotSeriesRowSpanProperty, value); }
        }
        /// <summary>
        /// 適用於繪圖群的 Grid.RowSpan。
        /// </summary>
        public static readonly DependencyProperty PlotSeriesRowSpanProperty = DependencyProperty.Register("PlotSeriesRowSpan",
                typeof(int),
                typeof(Plot),
                new PropertyMetadata(0));
        /// <summary>
        /// 獲取或設定繪圖中表畫區行寬。
        /// </summary>
        public int PlotSeriesColumnSpan
        {
            get { return (int)GetValue(PlotSeriesColumnSpanProperty); }
            set { SetValue(PlotSeriesColumnSpanProperty, value); }
        }
        /// <summary>
        /// 適用於繪圖群的 Grid.ColumnSpan。
        /// </summary>
        public static readonly DependencyProperty PlotSeriesColumnSpanProperty = DependencyProperty.Register("PlotSeriesColumnSpan",
                typeof(int),
                typeof(Plot),
                new PropertyMetadata(0));


        /// <summary>
        /// 獲取或設定PlotX的行位置。
        /// </summary>
        public int PlotXGridColumn
        {
            get { return (int)GetValue(PlotXGridColumnProperty); }
            set { SetValue(PlotXGridColumnProperty, value); }
        }
        /// <summary>
        /// 適用於繪圖群的 Grid.Column。
        /// </summary>
        public static readonly DependencyProperty PlotXGridColumnProperty = DependencyProperty.Register("PlotXGridColumn",
                typeof(int),
                typeof(Plot),
                new PropertyMetadata(0));
        /// <summary>
        /// 獲取或設定PlotX的行寬。
        /// </summary>
        public int PlotXColumnSpan
        {
            get { return (int)GetValue(PlotXColumnSpanProperty); }
            set { SetValue(PlotXColumnSpanProperty, value); }
        }
        /// <summary>
        /// 適用於繪圖群的 Grid.ColumnSpan。
        /// </summary>
        public static readonly DependencyProperty PlotXColumnSpanProperty = DependencyProperty.Register("PlotXColumnSpan",
                typeof(int),
                typeof(Plot),
                new PropertyMetadata(0));
        /// <summary>
        /// 獲取或設定PlotY的列位置。
        /// </summary>
        public int PlotYGridRow
        {
            get { return (int)GetValue(PlotYGridRowProperty); }
            set { SetValue(PlotYGridRowProperty, value); }
        }
        /// <summary>
        /// 適用於繪圖群的 Grid.Row。
        /// </summary>
        public static readonly DependencyProperty PlotYGridRowProperty = DependencyProperty.Register("PlotYGridRow",
                typeof(int),
                typeof(Plot),
                new PropertyMetadata(0));
        /// <summary>
        /// 獲取或設定PlotY的列寬。
        /// </summary>
        public int PlotYRowSpan
        {
            get { return (int)GetValue(PlotYRowSpanProperty); }
            set { SetValue(PlotYRowSpanProperty, value); }
        }
        /// <summary>
        /// 適用於繪圖群的 Grid.RowSpan。
        /// </summary>
        public static readonly DependencyProperty PlotYRowSpanProperty = DependencyProperty.Register("PlotYRowSpan",
                typeof(int),
                typeof(Plot),
                new PropertyMetadata(0));
        #endregion

        /// <summary>
        /// plot predefined constructor.
        /// </summary>
        public Plot()
        {
        }

        /// <summary>
        /// Points the default style key at Plot so WPF looks up the theme style keyed by this type,
        /// which supplies the template whose named parts OnApplyTemplate fetches.
        /// </summary>
        static Plot()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Plot), new FrameworkPropertyMetadata(typeof(Plot)));
        }



        /// <summary>
        /// Must run before AddSeries or RefreshAxis can draw anything visible, because it swaps the
        /// field canvases for the template's and replaces Axis; a series added earlier keeps the
        /// old Axis and canvases.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // FindName yields null for a missing part, and the SetBinding calls below would then
            // throw; note that the marker canvas is looked up under the name PointsPlot.
            PlotX = Template.FindName("PlotX", this) as Canvas;
            PlotY = Template.FindName("PlotY", this) as Canvas;
            PlotSeries = Template.FindName("PlotSeries", this) as ScrollViewer;
            InnerFrame = Template.FindName("InnerFrame", this) as Grid;
            LinePlot = Template.FindName("LinePlot", this) as Canvas;
            PointPlot = Template.FindName("PointsPlot", this) as Canvas;
            // This Axis does every data-to-canvas conversion in the control and is handed to each
            // series by AddSeries.
            Axis = new AxisProperties(PlotSeries);

            // The matrix (1, 0, 0, -1) flips Y so larger data values are drawn higher; AddText
            // flips labels back so they read upright.
            PlotSeriesTransformProperties.SetMatrixTransfer(new MatrixTransform(1, 0, 0, -1, 0, 0));
            PlotXTransformProperties.SetMatrixTransfer(new MatrixTransform(1, 0, 0, -1, 0, 0));
            PlotYTransformProperties.SetMatrixTransfer(new MatrixTransform(1, 0, 0, -1, 0, 0));

            // Both series canvases bind to one transform group, so lines and markers always move
            // and scale together.
            PointPlot.SetBinding(Canvas.RenderTransformProperty, PlotSeriesTransformProperties.TransformGroupBinding);
            LinePlot.SetBinding(Canvas.RenderTransformProperty, PlotSeriesTransformProperties.TransformGroupBinding);
            PlotX.SetBinding(Canvas.RenderTransformProperty, PlotXTransformProperties.TransformGroupBinding);
            PlotY.SetBinding(Canvas.RenderTransformProperty, PlotYTransformProperties.TransformGroupBinding);


            // Any display change on either axis rebuilds the whole axis drawing.
            Axis.X.DisplayPropertyChanged += ((sender, e) =>
            {
                RefreshAxis();
            });
            Axis.Y.DisplayPropertyChanged += ((sender, e) =>
            {
                RefreshAxis();
            });

            // Default look is set after subscribing, so any DisplayPropertyChanged these
            // assignments raise already triggers RefreshAxis.
            Axis.X.Thickness = 1;
            Axis.X.Color = Brushes.Gray;
            Axis.Y.Color = Brushes.Gray;
            Axis.Y.Thickness = 1;
            Axis.X.SubLineVisibility = Visibility.Hidden;
            Axis.Y.SubLineVisibility = Visibility.Hidden;
            Axis.X.Fonts.Color = Brushes.White;
            Axis.Y.Fonts.Color = Brushes.White;
            // On resize, the series origin moves to half the viewer's size and both axis canvases'
            // origins to its full size, and then the axes are redrawn.
            PlotSeries.SizeChanged += ((sender, e) =>
            {
                PlotSeriesTransformProperties.setOrigin(new Point(-PlotSeries.ActualWidth / 2, PlotSeries.ActualHeight / 2));
                PlotXTransformProperties.setOrigin(new Point(-PlotSeries.ActualWidth, PlotSeries.ActualHeight));
                PlotYTransformProperties.setOrigin(new Point(-PlotSeries.ActualWidth, PlotSeries.ActualHeight));

                RefreshAxis();
            });

            base.OnApplyTemplate();
        }
        /// <summary>
        /// Throws away and rebuilds every axis line, tick, grid line and label from the current
        /// Axis, then redraws every series. Nothing is updated in place, so each call creates new
        /// Line and TextBlock elements.
        /// </summary>
        public void RefreshAxis()
        {
            PlotX.Children.Clear();
            PlotY.Children.Clear();
            double[] XVals = Axis.X.AxisArray;
            double[] YVals = Axis.Y.AxisArray;
            double AxisXActualY;
            // Picks the X value where the vertical axis line stands: 0 when the X range spans
            // zero, the maximum when the range lies below zero, and otherwise the minimum. X from
            // -5 to 10 gives 0, from -10 to -2 gives -2, and from 3 to 8 gives 3.
            if (Axis.X.Minimum < 0 && Axis.X.Maximum > 0)
            {
                AxisXActualY = 0;

            }
            else if (Axis.X.Minimum < 0 && Axis.X.Maximum <= 0)
            {
                AxisXActualY = Axis.X.Maximum;
            }
            else
            {
                AxisXActualY = Axis.X.Minimum;

            }
            double AxisYActualX;
            // The same rule on the Y range gives the Y value where the horizontal axis line
            // stands.
            if (Axis.Y.Minimum < 0 && Axis.Y.Maximum > 0)
            {
                AxisYActualX = 0;

            }
            else if (Axis.Y.Minimum < 0 && Axis.Y.Maximum <= 0)
            {
                AxisYActualX = Axis.Y.Maximum;
            }
            else
            {
                AxisYActualX = Axis.Y.Minimum;

            }
            // Draws the vertical axis line at that X across the Y range, on PlotX with the X axis
            // color and thickness but Axis.Y's visibility; the next call draws the horizontal line
            // with the roles swapped.
            AddLine(PlotX, Axis.X.ColorBinding, Axis.X.ThicknessBinding, Axis.Y.VisibilityBinding, new Point(Axis.ActualX(AxisXActualY), Axis.ActualY(Axis.Y.Minimum)), new Point(Axis.ActualX(AxisXActualY), Axis.ActualY(Axis.Y.Maximum)));
            AddLine(PlotY, Axis.Y.ColorBinding, Axis.Y.ThicknessBinding, Axis.X.VisibilityBinding, new Point(Axis.ActualX(Axis.X.Minimum), Axis.ActualY(AxisYActualX)), new Point(Axis.ActualX(Axis.X.Maximum), Axis.ActualY(AxisYActualX)));
            // Each X tick gets a 5-unit mark at the horizontal axis line. Unless the tick
            // coincides with the vertical axis, it also gets a full-height grid line, controlled
            // by SubLineVisibility, which OnApplyTemplate hides by default.
            foreach (double val in XVals)
            {
                //outlier line
                AddLine(PlotX, Axis.X.ColorBinding, Axis.X.ThicknessBinding, Axis.X.VisibilityBinding, new Point(Axis.ActualX(val), Axis.ActualY(AxisYActualX)), new Point(Axis.ActualX(val), Axis.ActualY(AxisYActualX) - 5));
                if (val != AxisXActualY)
                {
                    //subline
                    AddLine(PlotX, Axis.X.ColorBinding, Axis.X.ThicknessBinding, Axis.X.SubLineVisibilityBinding, new Point(Axis.ActualX(val), Axis.ActualY(Axis.Y.Minimum)), new Point(Axis.ActualX(val), Axis.ActualY(Axis.Y.Maximum)));
                }

            }
            foreach (double val in YVals)
            {
                // A Y grid line runs from the X minimum to PlotSeries.ActualWidth and is skipped
                // where it would lie on the horizontal axis; the tick mark sits 5 units left of
                // the vertical axis line.
                if (val != AxisYActualX)
                {
                    //subline
                    AddLine(PlotY, Axis.Y.ColorBinding, Axis.Y.ThicknessBinding, Axis.Y.SubLineVisibilityBinding, new Point(Axis.ActualX(Axis.X.Minimum), Axis.ActualY(val)), new Point(PlotSeries.ActualWidth, Axis.ActualY(val)));
                }
                //outlier line
                AddLine(PlotY, Axis.Y.ColorBinding, Axis.Y.ThicknessBinding, Axis.Y.VisibilityBinding, new Point(Axis.ActualX(AxisXActualY) - 5, Axis.ActualY(val)), new Point(Axis.ActualX(AxisXActualY), Axis.ActualY(val)));
            }

            // Labels sit 6 units off the axis line, one unit past the tick marks. X labels are
            // centered on their tick, Y labels end at their offset, and each is formatted with its
            // axis's Fonts.Format.
            foreach (double val in XVals)
            {

                AddText(PlotX, Axis.X, new Point(Axis.ActualX(val), Axis.ActualY(AxisYActualX) - 6), VerticalAlignment.Bottom, HorizontalAlignment.Center, val.ToString(Axis.X.Fonts.Format));

            }
            foreach (double val in YVals)
            {
                AddText(PlotY, Axis.Y, new Point(Axis.ActualX(AxisXActualY) - 6, Axis.ActualY(val)), VerticalAlignment.Center, HorizontalAlignment.Left, val.ToString(Axis.Y.Fonts.Format));
            }



            // Redraws each series against the current Axis once the grid is rebuilt.
            foreach (Series item in Series)
            {
                item.Refresh();
            }
        }
        /// <summary>
        /// Stroke, thickness and visibility follow the given bindings, while the end points are
        /// fixed when the line is created.
        /// </summary>
        private void AddLine(Canvas Plot, Binding ColorBinding, Binding ThicknessBinding, Binding LineVisibilityBinding, Point P1, Point P2)
        {
            Line _line = new Line();
            _line.SetBinding(Line.StrokeProperty, ColorBinding);
            _line.SetBinding(Line.StrokeThicknessProperty, ThicknessBinding);
            _line.SetBinding(Line.VisibilityProperty, LineVisibilityBinding);
            _line.X1 = P1.X;
            _line.Y1 = P1.Y;
            _line.X2 = P2.X;
            _line.Y2 = P2.Y;
            Plot.Children.Add(_line);
        }
        /// <summary>
        /// Places a label relative to the anchor P1 once its size is known; positions are set in
        /// SizeChanged because ActualWidth and ActualHeight stay zero until layout has measured the
        /// text.
        /// </summary>
        private void AddText(Canvas Plot, AxisProperties.Properties Axis, Point P1, VerticalAlignment verticalAlignment, HorizontalAlignment horizontalAlignment, String text)
        {
            TextBlock _text = new TextBlock();
            _text.VerticalAlignment = VerticalAlignment.Center;
            _text.HorizontalAlignment = HorizontalAlignment.Right;
            _text.SetBinding(TextBlock.ForegroundProperty, Axis.Fonts.ColorBinding);
            _text.SetBinding(TextBlock.FontSizeProperty, Axis.Fonts.SizeBinding);
            _text.SetBinding(TextBlock.FontFamilyProperty, Axis.Fonts.FontFamilyBinding);
            _text.SetBinding(TextBlock.VisibilityProperty, Axis.Fonts.TextVisibilityBinding);
            // Flips the text about its own top-left corner to cancel the canvas flip; that flip is
            // why the vertical offsets below add the text height.
            _text.RenderTransform = new MatrixTransform(1, 0, 0, -1, 0, 0);
            _text.Text = text;
            // With Center, P1.Y of 100 and a text 20 units high, Top becomes 110 and the flip
            // makes the text cover 90 to 110, centered on the anchor. Top shifts by a full height
            // and Bottom by none. Stretch attaches no handler and leaves the default position.
            switch (verticalAlignment)
            {

                case VerticalAlignment.Top:
                    _text.SizeChanged += ((sender, e) =>
                    {
                        Canvas.SetTop(_text, P1.Y + _text.ActualHeight);
                    });
                    break;
                case VerticalAlignment.Center:
                    _text.SizeChanged += ((sender, e) =>
                    {
                        Canvas.SetTop(_text, P1.Y + _text.ActualHeight / 2);
                    });
                    break;
                case VerticalAlignment.Bottom:
                    _text.SizeChanged += ((sender, e) =>
                    {
                        Canvas.SetTop(_text, P1.Y);
                    });

                    break;

            }
            // Left ends the text at P1.X and Right starts it there. With Center, P1.X of 50 and a
            // width of 30 gives Left 35. Stretch attaches no handler.
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    _text.SizeChanged += ((sender, e) =>
                    {

                        Canvas.SetLeft(_text, P1.X - _text.ActualWidth);

                    });
                    break;
                case HorizontalAlignment.Center:
                    _text.SizeChanged += ((sender, e) =>
                    {
                        Canvas.SetLeft(_text, P1.X - _text.ActualWidth / 2);

                    }

                    );

                    break;
                case HorizontalAlignment.Right:
                    _text.SizeChanged += ((sender, e) =>
                    {
                        Canvas.SetLeft(_text, P1.X);

                    });
                    break;
            }
            Plot.Children.Add(_text);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Gives the new series separate line and point display settings plus the current Axis, and
        /// redraws it whenever its label setting changes. Its polyline and marker canvases are
        /// added to the shared, transformed plot canvases, so call this after the template is
        /// applied.
        /// </summary>
        public void AddSeries()
        {
            Series item = new Series(new DisplayProperties(), new DisplayProperties(), new FontProperties(), Axis);
            item.Fonts.LabelContainChanged += (sender, e) =>
            {
                item.Refresh();
            };
            this.Series.AddLast(item);
            LinePlot.Children.Add(item.Polylines);
            PointPlot.Children.Add(item.PointGs);
        }
    }
}
