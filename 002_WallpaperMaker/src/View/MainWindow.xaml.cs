/*
 * Main application window; its constructor registers the instance in WindowAPI.MainWindow so other
 * code can reach it.
 */
using System.Windows;
using System.Windows.Controls;
using Wallpaper.Maker.Commom;

namespace Wallpaper.Maker.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : DMSkin.WPF.DMSkinSimpleWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            WindowAPI.MainWindow = this;
        }
    }
}
