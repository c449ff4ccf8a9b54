/*
 * Main window of the dark view; it loads its XAML layout, then stores itself in
 * Commom.WindowAPI.MainWindow.
 */
using DMSkin.WPF;
using System.Windows.Controls;

namespace Wallpaper.Maker.View.Dark
{

    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : DMSkinSimpleWindow
    {
        #region 成员属性
        #endregion
        #region 构造函数
        public MainWindow()
        {
            InitializeComponent();
            // Set after InitializeComponent, so the stored window already has its XAML controls
            // built.
            Commom.WindowAPI.MainWindow = this;
        }
        #endregion
    }
}
