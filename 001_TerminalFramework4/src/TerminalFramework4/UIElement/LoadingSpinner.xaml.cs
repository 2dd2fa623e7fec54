/*
 * Code-behind for a loading spinner control; its constructor only builds the visual tree defined
 * in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Timers;

namespace TerminalFramework4.UIElement
{
    /// <summary>
    /// LoadingSpinner.xaml 的互動邏輯
    /// </summary>
    public partial class LoadingSpinner : UserControl
    {
        public LoadingSpinner()
        {
            InitializeComponent();
        }
    }
}
