using System.Windows;
using Wallpaper.Maker.Helper;
using Wallpaper.Model;

namespace Wallpaper.Maker.Commom
{
    public class WindowAPI
    {
        /// <summary>The open main window; the same one App keeps.</summary>
        public static Window MainWindow
        {
            get => AppManager.Window;
            set => AppManager.Window = value;
        }

        /// <summary>Set by a dialog that changed the saved wallpaper files or folders.</summary>
        public static bool NeedUpdateWallpaper { get; set; }

        /// <summary>Shows a dialog owned by the main window while that is open, and waits for it.</summary>
        public static void ShowDialogWindow(Window window)
        {
            if (AppManager.Alive && MainWindow is Maker.MainWindow main)
            {
                main.ShowWindow(window);
            }
            else
            {
                window.ShowDialog();
            }
        }

        public static void Play(Wallpapers wallpapers)
        {
            PlayerHelper.Play(wallpapers);
        }
    }
}
