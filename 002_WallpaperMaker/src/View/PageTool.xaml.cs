/*
 * Loads the tool page's XAML and binds it to a new PageToolViewModel.
 */
using System.Windows.Controls;
using Wallpaper.Maker.ViewModel;

namespace Wallpaper.Maker.View
{
    public partial class PageTool : Page
    {
        public PageTool()
        {
            InitializeComponent();
            DataContext = new PageToolViewModel();
        }
    }
}
