using System.Windows;
using Wallpaper.Maker.ViewModel;
using Wallpaper.Model;

namespace Wallpaper.Maker.View
{
    /// <summary>
    /// PageLocalSelect.xaml 的交互逻辑
    /// </summary>
    public partial class PageLocalSelect : DMSkin.DMSkinWindow
    {
        public PageLocalSelect(WallpaperGroup wallpaperGroup)
        {
            InitializeComponent();
            // Shown modally by PageGroupViewModel, which reloads the group's files once this
            // closes.
            this.DataContext = new LocalSelectViewModel(wallpaperGroup); 
        }
    }
}
