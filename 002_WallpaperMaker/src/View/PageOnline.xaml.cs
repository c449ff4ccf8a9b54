/*
 * Loads the online page's XAML and binds it to a new PageOnlineViewModel.
 */
using System.Windows.Controls;
using Wallpaper.Maker.ViewModel;

namespace Wallpaper.Maker.View
{
    public partial class PageOnline : Page
    {
        public PageOnline()
        {
            InitializeComponent();
            DataContext = new PageOnlineViewModel();
        }
    }
}
