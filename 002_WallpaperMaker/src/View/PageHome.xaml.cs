using System.Windows.Controls;
using Wallpaper.Maker.ViewModel;

namespace Wallpaper.Maker.View
{
    public partial class PageHome : Page
    {
        public PageHome()
        {
            InitializeComponent();
            // Each new page gets its own view model; none is shared.
            DataContext = new HomeViewModel();
        }
    }
}
