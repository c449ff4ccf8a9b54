// Stand-in for the DMSkin.WPF UI library's simple skinned window: only what Wallpaper.Maker calls.
// It is a plain WPF window with no skin of its own.
using System.Windows;

namespace DMSkin.WPF
{
    /// <summary>
    /// A plain window used as the base of the program's XAML windows.
    /// </summary>
    public class DMSkinSimpleWindow : Window
    {
    }
}
