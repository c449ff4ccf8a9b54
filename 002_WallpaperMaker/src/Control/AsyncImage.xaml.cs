/*
 * Shows an image whose source string comes from a lookup on Url. Setting Url runs
 * UrlValueCallback, which hands the Url to Commom.DownLoadAPI.DownImage. Whatever string DownImage
 * later passes to its callback is stored in Image, which the XAML reads.
 */
using System.Windows;
using System.Windows.Controls;
using Wallpaper.Maker.Helper;

namespace Wallpaper.Maker.Control
{
    /// <summary>
    /// AsyncImage.xaml 的交互逻辑
    /// </summary>
    public partial class AsyncImage : UserControl
    {
        public AsyncImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Image has no change callback and defaults to an empty string. In this file only the
        /// DownImage callback writes it.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(string), typeof(AsyncImage), new PropertyMetadata(string.Empty));

        /// <summary>
        /// 图片
        /// </summary>
        public string Image
        {
            get { return (string)this.GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// Url is registered with UrlValueCallback, so each change of its value starts a new
        /// DownImage call.
        /// </summary>
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(string), typeof(AsyncImage), new PropertyMetadata(string.Empty, UrlValueCallback));

        /// <summary>
        /// 图片地址
        /// </summary>
        public string Url
        {
            get { return (string)this.GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        private static void UrlValueCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var asyncImage = d as AsyncImage;
            // A null, empty or whitespace Url is skipped, and Image keeps whatever it held before.
            // Clearing Url therefore does not clear the shown picture.
            if (asyncImage != null && !string.IsNullOrWhiteSpace(asyncImage.Url))
            {
                Commom.DownLoadAPI.DownImage(asyncImage.Url, (url) => {
                    asyncImage.Image = url;
                });
            }
        }
    }
}
