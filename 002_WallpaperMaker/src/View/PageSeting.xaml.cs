/*
 * Loads the settings page's XAML and binds it to a new PageSetingViewModel.
 */
using System.Windows.Controls;
using Wallpaper.Maker.ViewModel;

namespace Wallpaper.Maker.View
{
    public partial class PageSeting : Page
    {
        public PageSeting()
        {
            InitializeComponent();
            DataContext = new PageSetingViewModel();
        }
    }
}
