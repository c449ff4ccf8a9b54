using System.Windows.Controls;

namespace Wallpaper.Maker.View
{
    /// <summary>
    /// Interaction logic for PageDownLoad.xaml
    /// </summary>
    public partial class PageDownLoad : Page
    {
        /// <summary>
        /// This page has no content of its own; the constructor only loads its XAML.
        /// </summary>
        public PageDownLoad()
        {
            InitializeComponent();
        }
    }
}
