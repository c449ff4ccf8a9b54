// Stand-in for the Kyozy.MiniblinkNet browser library's navigation event data: only what
// Wallpaper.Maker calls.
using System;

namespace Kyozy.MiniblinkNet
{
    /// <summary>
    /// Data of <see cref="WebView.OnNavigate"/>.
    /// </summary>
    public class NavigateEventArgs : EventArgs
    {
        /// <summary>
        /// Makes the event data for a navigation to <paramref name="url"/>.
        /// </summary>
        public NavigateEventArgs(string url)
        {
            URL = url;
        }

        /// <summary>The address being navigated to; never null.</summary>
        public string URL { get; }
    }
}
