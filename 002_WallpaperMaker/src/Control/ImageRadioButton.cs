/*
 * A radio button variant that exposes a geometry image plus its width and height as dependency
 * properties for templates to bind. The image defaults to null and both sizes default to 15.0 when
 * unset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wallpaper.Maker.Control
{
    public class ImageRadioButton : RadioButton
    {
            public static readonly DependencyProperty ImageProperty =
           DependencyProperty.Register("Image", typeof(Geometry), typeof(ImageRadioButton));

            /// <summary>
            /// Styles and bindings set the value through the dependency property directly and skip
            /// this setter, so any logic placed here would not run for them.
            /// </summary>
            public Geometry Image
            {
                get { return (Geometry)GetValue(ImageProperty); }
                set { SetValue(ImageProperty, value); }
            }

            public static readonly DependencyProperty ImageWidthProperty =
              DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageRadioButton), new PropertyMetadata(15.0));

            public double ImageWidth
            {
                get { return (double)GetValue(ImageWidthProperty); }
                set { SetValue(ImageWidthProperty, value); }
            }

            public static readonly DependencyProperty ImageHeightProperty =
              DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageRadioButton), new PropertyMetadata(15.0));

            public double ImageHeight
            {
                get { return (double)GetValue(ImageHeightProperty); }
                set { SetValue(ImageHeightProperty, value); }
            }
        }
}
