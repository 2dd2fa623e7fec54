/*
 * Builds the serial-port detection overlay and fills its title, Retry and Skip texts from the
 * language pack held by the given settings.
 */
using MVVMGUITest.MVVM.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TerminalFramework4.UIElement
{
    /// <summary>
    /// COMDetectView.xaml 的互動邏輯
    /// </summary>
    public partial class COMDetectView : UserControl
    {
        public COMDetectView(SettingClass settingClass)
        {
            InitializeComponent();
            // These labels are set once here rather than bound, so MainViewModel rewrites them
            // when the language changes.
            MainTitle.Text = settingClass.language.MainWindow_COMDectection_MainTitle.Object;
            COMDetacRetry.Content = settingClass.language.MainWindow_COMDectection_button_Retry.Object;
            COMDetactCancelButton.Content = settingClass.language.MainWindow_COMDectection_button_Skip.Object;
        }

    }
}
