/*
 * Page that shows one wallpaper group, binding its view to a PageGroupViewModel built for the
 * group passed in.
 */
using System.Windows;
using System.Windows.Controls;
using Wallpaper.Maker.ViewModel;
using Wallpaper.Model;

namespace Wallpaper.Maker.View
{
    /// <summary>
    /// PageGroup.xaml 的交互逻辑
    /// </summary>
    public partial class PageGroup : Page
    {
        public PageGroup(WallpaperGroup group)
        {
            InitializeComponent();
            this.DataContext = new PageGroupViewModel(group);



        }
    }
}
