/*
 * Holds one data series as a linked list of points and turns it into drawing elements: markers in
 * PointGs and polyline pieces in Polylines, which Plot.AddSeries places on shared canvases. Every
 * mutator ends in Refresh, which clears both and rebuilds them from Datas. Only points inside both
 * axis ranges are kept, and the line is cut where the data leaves the range. Datas is public, so
 * editing it directly skips Refresh until one is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TerminalCustomControl_Framework4
{
    public class Series : Canvas
    {
        /// <summary>
        /// [數學類]用以直接存儲座標列表。
        /// </summary>
        public LinkedList<System.Windows.Point> Datas = new LinkedList<System.Windows.Point>();
        /// <summary>
        /// [作圖用]用以存儲點繪成折線。
        /// </summary>
        public Canvas PointGs = new Canvas();
        /// <summary>
        /// [作圖用]用以存儲線繪成折線。
        /// </summary>
        public Polylines Polylines = new Polylines();
        /// <summary>
        /// Lines屬性[作圖用]
        /// </summary>
        public DisplayProperties Lines;
        /// <summary>
        /// Points屬性[作圖用]
        /// </summary>
        public DisplayProperties Points;
        /// <summary>
        /// Fonts屬性[作圖用]
        /// </summary>
        public FontProperties Fonts;
        /// <summary>
        /// 軸[作圖用]
        /// </summary>
        public AxisProperties Axis;
        /// <summary>
        /// 預設建構子
        /// </summary>
        public Series()
        {
            Initialization(new LinkedList<System.Windows.Point>(), new DisplayProperties(), new DisplayProperties(), new FontProperties(), new AxisProperties());
        }
        /// <summary>
        /// 繪圖參數建構子
        /// </summary>
        /// <param name="displayProperties"></param>
        /// <param name="fontProperties"></param>
        /// <param name="Axis"></param>
        public Series(DisplayProperties displayProperties, FontProperties fontProperties, AxisProperties Axis)
        {
            // Lines and points share one DisplayProperties object here, so a change to one shows
            // in both.
            Initialization(new LinkedList<System.Windows.Point>(), displayProperties, displayProperties, fontProperties, Axis);
        }
        /// <summary>
        /// 繪圖參數建構子
        /// </summary>
        /// <param name="lineProperties"></param>
        /// <param name="pointsProperties"></param>
        /// <param name="fontProperties"></param>
        /// <param name="Axis"></param>
        public Series(DisplayProperties lineProperties, DisplayProperties pointsProperties, FontProperties fontProperties, AxisProperties Axis)
        {
            Initialization(new LinkedList<System.Windows.Point>(), lineProperties, pointsProperties, fontProperties, Axis);
        }
        /// <summary>
        /// 數學運算子建構子
        /// </summary>
        /// <param name="pointGs"></param>
        public Series(LinkedList<System.Windows.Point> pointGs, DisplayProperties lineProperties, DisplayProperties pointsProperties, FontProperties fontProperties, AxisProperties Axis)
        {
            Initialization(pointGs, lineProperties, pointsProperties, fontProperties, Axis);
        }


        /// <summary>
        /// Display and axis objects are assigned before any point is added, because each Add calls
        /// Refresh, which reads Axis, Points and Fonts; the Polylines created at declaration is
        /// replaced by one built from the line settings.
        /// </summary>
        private void Initialization(LinkedList<System.Windows.Point> pointGs, DisplayProperties lineProperties, DisplayProperties pointsProperties, FontProperties fontProperties, AxisProperties Axis)
        {
            Lines = lineProperties;
            Points = pointsProperties;
            Fonts = fontProperties;
            this.Axis = Axis;
            this.Polylines = new Polylines(lineProperties);
            // Points are copied into Datas one by one, each Add redrawing; the passed list itself
            // is not kept.
            foreach (System.Windows.Point item in pointGs)
            {
                this.Add(item);
            }
            Refresh();
        }
        public void Add(double X, double Y)
        {
            Datas.AddLast(new System.Windows.Point(X, Y));
            Refresh();
        }
        /// <summary>
        /// Delegates to Add(X, Y), which already refreshes, then refreshes again.
        /// </summary>
        public void Add(System.Windows.Point point)
        {
            Add(point.X, point.Y);
            Refresh();
        }
        public bool Remove(double X, double Y)
        {
            bool tmp = Remove(new System.Windows.Point(X, Y));
            Refresh();
            return tmp;
        }
        public void RemoveFirst()
        {
            // On an empty series nothing is removed, but the series is still redrawn.
            if (Datas.Count >= 1)
                Datas.RemoveFirst();
            Refresh();
        }
        public void Clear()
        {
            Datas.Clear();
            Refresh();
        }
        /// <summary>
        /// Removes only the first node equal to the point, so duplicates remain; returns false when
        /// nothing matches, and redraws either way.
        /// </summary>
        public bool Remove(System.Windows.Point point)
        {
            bool tmp = false;
            if (Datas.Contains(point))
                tmp=Datas.Remove(point);
            Refresh();
            return tmp;
        }
        /// <summary>
        /// 根據繪圖屬性和資料的狀態，更新數學運算並繪製。
        /// </summary>
        public void Refresh()
        {
            // Rebuilds both drawing collections from scratch on every call.
            PointGs.Children.Clear();
            Polylines.Children.Clear();
            // WasTotalContain records whether the previous point lay inside both axis ranges; pts
            // holds the polyline piece being built, in converted coordinates.
            Boolean WasTotalContain = false;
            //選取兩個絕對座標之間的折線，存到LinkedList中。
            LinkedList<System.Windows.Point> pts = new LinkedList<System.Windows.Point>();
            for (int i = 0; i < Datas.Count(); i++)
            {
                // With A in range, B out, C out, D in and E in, the pieces are A–B and C–D–E. Each
                // inside run is extended by its outside neighbour on either side, and a step
                // between two outside points is never drawn.
                if (Axis.X.CheckPointValid(Datas.ElementAt(i).X) && Axis.Y.CheckPointValid(Datas.ElementAt(i).Y))
                {
                    if (i != 0 && WasTotalContain == false)
                    {
                        pts.Clear();
                        pts.AddLast(Axis.ActualPoint(Datas.ElementAt(i - 1)));
                    }
                    // Markers are skipped only when Hidden, so Visible and Collapsed both create
                    // them; PointG receives the raw data point, not the converted one.
                    if (Points.Visibility !=System.Windows.Visibility.Hidden)
                    PointGs.Children.Add(new PointG(Datas.ElementAt(i), Axis, Points, Fonts));
                    pts.AddLast(Axis.ActualPoint(Datas.ElementAt(i)));
                    // The last point closes the open piece, since no later outside point will.
                    if (i == Datas.Count() - 1)
                    {
                        Polylines.Add(pts.ToArray());
                    }
                    WasTotalContain = true;
                }
                else
                {
                    // On leaving the range, this outside point is appended so the line continues
                    // to it, and the piece is emitted; the next inside point resets pts.
                    if (WasTotalContain)
                    {
                        pts.AddLast(Axis.ActualPoint(Datas.ElementAt(i)));
                        Polylines.Add(pts.ToArray());
                    }
                    WasTotalContain = false;
                }
            }
        }
    }
}
