/*
 * Window that edits a wallpaper group's name, bound to a PageMenuManagerViewModel that copies the
 * group given and saves it when asked.
 */
using System.Windows;
using Wallpaper.Maker.ViewModel;
using Wallpaper.Model;

namespace Wallpaper.Maker.View
{
    /// <summary>
    /// PageMenuManager.xaml 的交互逻辑
    /// </summary>
    public partial class PageMenuManager : DMSkin.DMSkinWindow
    {
        public PageMenuManager(WallpaperGroup item)
        {
            InitializeComponent();
            this.DataContext = new PageMenuManagerViewModel(item);
        }
    }
}
