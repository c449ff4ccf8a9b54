// Stand-in for the DMSkin UI library's UI-thread helper: only what Wallpaper.Maker calls.
using System;
using System.Windows;

namespace DMSkin.Core
{
    /// <summary>
    /// Runs code on the WPF UI thread.
    /// </summary>
    public static class Execute
    {
        /// <summary>
        /// Runs the action on the UI thread and waits for it. It runs at once when already on
        /// that thread or when there is no Application.
        /// </summary>
        public static void OnUIThread(Action action)
        {
            Application application = Application.Current;
            if (application == null || application.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                application.Dispatcher.Invoke(action);
            }
        }
    }
}
