using System.Windows;

namespace Wallpaper.Maker.Helper
{
    /// <summary>
    /// What the app knows of its main window.
    /// </summary>
    public class AppManager
    {
        /// <summary>True while the main window is open.</summary>
        public static bool Alive { get; set; }

        /// <summary>The main window last opened; dialogs get it as their owner.</summary>
        public static Window Window { get; set; }
    }
}
