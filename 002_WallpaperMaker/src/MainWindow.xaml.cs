/*
 * The main window builds its view model with a reference to itself. Through it, pages are shown in
 * the window's Frame and dialogs are opened as owned modal windows.
 */
using System.Windows;
using System.Windows.Controls;
using Wallpaper.Maker.ViewModel;
using Wallpaper.Model;

namespace Wallpaper.Maker
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel(this);
        }

        /// <summary>
        /// 展示页面
        /// </summary>
        /// <param name="page"></param>
        public void Navigate(Page page)
        {
            Frame.Navigate(page);
        }

        /// <summary>
        /// 显示窗口
        /// </summary>
        /// <param name="window"></param>
        public void ShowWindow(Window window)
        {
            // Owner is set before ShowDialog so the dialog stays above this window. ShowDialog
            // blocks until the dialog closes.
            window.Owner = this;
            window.ShowDialog();
        }
    }
}
