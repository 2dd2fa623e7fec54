using System.Windows;
using TerminalFramework4.ViewModels;

namespace TerminalFramework4
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The view model loads the settings and starts the port scan; its close command ends
        /// the program through this window's Close.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            MainViewModel viewModel = new MainViewModel();
            viewModel.Close = Close;
            DataContext = viewModel;
        }
    }
}
