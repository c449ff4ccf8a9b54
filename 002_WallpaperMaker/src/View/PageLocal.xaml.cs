using System.Windows.Controls;
using Wallpaper.Maker.ViewModel;

namespace Wallpaper.Maker.View
{
    public partial class PageLocal : Page
    {
        public PageLocal()
        {
            InitializeComponent();
            // Each new page gets its own view model; none is shared.
            DataContext = new PageLocalViewModel();
        }
    }
}
