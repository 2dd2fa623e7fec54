using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace TerminalCustomControl_Framework4.Librarys
{
    /// <summary>
    /// Helpers that build and start a one-animation storyboard on a named element.
    /// </summary>
    public static class UIAnimation 
    {
        /// <summary>
        ///         在指定時間內同時讓起始值與終止值在指定物件中的特定屬性變化
        ///         (依照物件名稱和屬性來尋找指定目標)
        /// </summary>
        /// <param name="element">指定物件</param>
        /// <param name="property">物件屬性</param>
        /// <param name="From">起始值</param>
        /// <param name="To">終止值</param>
        /// <param name="Duration">變換總時間</param>
        /// <param name="Completed">Runs when the animation ends, if given.</param>
        public static void DoubleAnimation(FrameworkElement element, DependencyProperty property,
                double From, double To, TimeSpan Duration, EventHandler Completed = null)
        {
            DoubleAnimation a = new DoubleAnimation();
            a.From = From;
            a.To = To;
            a.Duration = new Duration(Duration);

            // The target is looked up by name from the element passed to Begin, so element.Name
            // must be a non-empty registered name or the storyboard cannot find it.
            Storyboard.SetTargetName(a, element.Name);
            Storyboard.SetTargetProperty(a, new PropertyPath(property));

            Storyboard s = new Storyboard();
            s.Children.Add(a);
            // Added before Begin, because the clock that Begin makes takes the handlers then.
            if (Completed != null)
                s.Completed += Completed;
            // The element acts as the containing object for that name lookup.
            s.Begin(element);
        }
        /// <summary>
        ///         在指定時間內同時讓起始值與終止值在指定物件中的特定屬性變化
        ///         (依照物件名稱和屬性來尋找指定目標)
        /// </summary>
        /// <param name="element">指定物件</param>
        /// <param name="property">物件屬性</param>
        /// <param name="From">起始值</param>
        /// <param name="To">終止值</param>
        /// <param name="Duration">變換總時間</param>
        /// <param name="AutoReverse">是否返回起始值繼續延續動畫</param>
        public static void DoubleAnimation(FrameworkElement element, DependencyProperty property,
            double From, double To, TimeSpan Duration ,bool AutoReverse)
        {
                DoubleAnimation a = new DoubleAnimation();
                a.From = From;
                a.To = To;
                a.Duration = new Duration(Duration);

                // With AutoReverse the value runs From to To and back once, so total time is 2 ×
                // Duration.
                a.AutoReverse = AutoReverse;

                Storyboard.SetTargetName(a, element.Name);
                Storyboard.SetTargetProperty(a, new PropertyPath(property));

                Storyboard s = new Storyboard();
                s.Children.Add(a);
                s.Begin(element);
        }
    }
}
