/*
 * Keeps a 1-based page position as dependency properties. The navigation buttons change PageIndex,
 * so anything bound to it sees the new page. Next and Previous keep PageIndex between 1 and
 * PageCount. First and Last assign their value directly. Count is held for bindings but is not
 * read by this code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Wallpaper.Maker.Helper;

namespace Wallpaper.Maker.Control
{
    /// <summary>
    /// Pager.xaml 的交互逻辑
    /// </summary>
    public partial class Pager : UserControl
    {
        public Pager()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Pages are numbered from 1, so the default is 1.
        /// </summary>
        public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register("PageIndex", typeof(int), typeof(Pager), new PropertyMetadata(1));
        /// <summary>
        /// 当前页码
        /// </summary>
        public int PageIndex
        {
            get { return (int)this.GetValue(PageIndexProperty); }
            set { SetValue(PageIndexProperty, value); }
        }
        /// <summary>
        /// PageCount also defaults to 1, so a fresh pager has exactly one page and Next does
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty PageCountProperty = DependencyProperty.Register("PageCount", typeof(int), typeof(Pager), new PropertyMetadata(1));

        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            get { return (int)this.GetValue(PageCountProperty); }
            set { SetValue(PageCountProperty, value); }
        }
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register("Count", typeof(int), typeof(Pager), new PropertyMetadata(0));

        /// <summary>
        /// 数据总数
        /// </summary>
        public int Count
        {
            get { return (int)this.GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // The index stops at the last page. With PageCount 5 and PageIndex 5, Next leaves it
            // at 5.
            if (this.PageIndex < this.PageCount)
            {
                this.PageIndex++;
            }
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            // The index stops at page 1 and never goes below it through this button.
            if (this.PageIndex > 1)
            {
                this.PageIndex--;
            }
        }

        private void First_Click(object sender, RoutedEventArgs e)
        {
            this.PageIndex = 1;
        }

        private void Last_Click(object sender, RoutedEventArgs e)
        {
            // PageCount is copied with no check. A PageCount of 0 therefore sets PageIndex to 0,
            // below the range Previous keeps.
            this.PageIndex = this.PageCount;
        }

        private void GO_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
