using System.Windows;
using System.Windows.Controls;
using Wallpaper.Maker.Helper;

namespace Wallpaper.Maker.Control
{
    /// <summary>
    /// AsyncImageMini.xaml 的交互逻辑
    /// </summary>
    public partial class AsyncImageMini : UserControl
    {
        public AsyncImageMini()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(string), typeof(AsyncImageMini), new PropertyMetadata(string.Empty));

        /// <summary>
        /// 图片
        /// </summary>
        public string Image
        {
            get { return (string)this.GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(string), typeof(AsyncImageMini), new PropertyMetadata(string.Empty, UrlValueCallback));

        /// <summary>
        /// 图片地址
        /// </summary>
        public string Url
        {
            get { return (string)this.GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        /// <summary>
        /// Runs on every Url change. A null, empty or whitespace Url starts no download and leaves
        /// Image unchanged, so the previous picture stays on screen.
        /// </summary>
        private static void UrlValueCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var asyncImage = d as AsyncImageMini;
            if (asyncImage != null && !string.IsNullOrWhiteSpace(asyncImage.Url))
            {
                // Image is set to the string DownLoadAPI.DownImage hands to this callback. The Image
                // element in the XAML uses that string as its source.
                Commom.DownLoadAPI.DownImage(asyncImage.Url, (url) => {
                    asyncImage.Image = url;
                });
            }
        }
    }
}
