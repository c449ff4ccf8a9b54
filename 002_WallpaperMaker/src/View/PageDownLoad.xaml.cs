using System.Windows.Controls;
using Wallpaper.Maker.Commom;

namespace Wallpaper.Maker.View
{
    /// <summary>
    /// Interaction logic for PageDownLoad.xaml
    /// </summary>
    public partial class PageDownLoad : Page
    {
        /// <summary>
        /// Lists this session's downloads as they stand when the page is opened.
        /// </summary>
        public PageDownLoad()
        {
            InitializeComponent();
            DataContext = DownLoadAPI.Downlist;
        }
    }
}
