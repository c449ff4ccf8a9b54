/*
 * Loads the user page's XAML and binds it to a new PageUserViewModel.
 */
using System.Windows.Controls;
using Wallpaper.Maker.ViewModel;

namespace Wallpaper.Maker.View
{
    public partial class PageUser : Page
    {
        public PageUser()
        {
            InitializeComponent();
            DataContext = new PageUserViewModel();
        }
    }
}
