using System.Windows;
using System.Windows.Controls;

namespace TerminalCustomControl_Framework4
{
    /// <summary>
    /// The button DisplayPanel shows in its Reload state. Its look comes from the theme style
    /// keyed on this type.
    /// </summary>
    public class ReloadButtton : Button
    {
        static ReloadButtton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReloadButtton), new FrameworkPropertyMetadata(typeof(ReloadButtton)));
        }
    }
}
