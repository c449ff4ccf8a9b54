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

        /// <summary>
        /// Edits the saved wallpaper folders (PageLocalViewModel rescans when they changed).
        /// </summary>
        public PageLocalSelect() : this(SaveType.WallpapersDirectory)
        {
        }

        protected PageLocalSelect(SaveType saveType)
        {
            InitializeComponent();
            this.DataContext = new LocalSelectViewModel(saveType);
        }
    }
}
