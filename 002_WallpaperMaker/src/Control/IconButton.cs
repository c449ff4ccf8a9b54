/*
 * A radio button that carries extra styling values as dependency properties: corner radius, a
 * vector geometry icon and the icon's size. Templates and bindings read these values. Each CLR
 * property only wraps GetValue and SetValue on its registered field, so styling and binding go
 * through the dependency property system.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wallpaper.Maker.Control
{
    public class IconButton : RadioButton
    {
        /// <summary>
        /// No metadata is given, so CornerRadius defaults to a zero radius and Icon defaults to
        /// null.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
           DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(IconButton));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public static readonly DependencyProperty IconProperty =
          DependencyProperty.Register("Icon", typeof(Geometry), typeof(IconButton));

        /// <summary>
        /// 图标
        /// </summary>
        [System.ComponentModel.Category("DMSkin")]
        [System.ComponentModel.Description("图标")]
        public Geometry Icon
        {
            get { return (Geometry)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Icon width and height both default to 12.0 device-independent units when not set.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty =
          DependencyProperty.Register("IconWidth", typeof(double), typeof(IconButton), new PropertyMetadata(12.0));

        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register("IconHeight", typeof(double), typeof(IconButton), new PropertyMetadata(12.0));

        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }
    }
}
