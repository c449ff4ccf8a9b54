// Stand-in for the Kyozy.MiniblinkNet browser library's web view: only what Wallpaper.Maker calls.
// Instead of an embedded browser engine it shows pages with Windows Forms' own WebBrowser.
using System;
using System.Windows.Forms;

namespace Kyozy.MiniblinkNet
{
    /// <summary>
    /// A browser view shown inside a Windows Forms control. Create and use it on an STA (UI) thread.
    /// </summary>
    public class WebView : IDisposable
    {
        private WebBrowser browser;

        /// <summary>
        /// Makes the view. It shows nothing until bound to a control.
        /// </summary>
        public WebView()
        {
            browser = new WebBrowser
            {
                Dock = DockStyle.Fill,
                ScriptErrorsSuppressed = true,
            };
            browser.Navigating += Browser_Navigating;
        }

        /// <summary>
        /// Raised before each navigation, with the address being opened.
        /// </summary>
        public event EventHandler<NavigateEventArgs> OnNavigate;

        /// <summary>
        /// Puts the view into <paramref name="control"/>, filling it. Transparency is not
        /// supported, so <paramref name="isTransparent"/> is ignored.
        /// </summary>
        public void Bind(Control control, bool isTransparent)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            ThrowIfDisposed();
            control.Controls.Add(browser);
        }

        /// <summary>
        /// Opens <paramref name="url"/> in the view.
        /// </summary>
        public void LoadURL(string url)
        {
            ThrowIfDisposed();
            browser.Navigate(url);
        }

        /// <summary>
        /// Takes the view out of its control and releases the browser. Safe to call twice.
        /// </summary>
        public void Dispose()
        {
            if (browser == null)
            {
                return;
            }
            browser.Navigating -= Browser_Navigating;
            browser.Parent?.Controls.Remove(browser);
            browser.Dispose();
            browser = null;
        }

        private void Browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            string url = e.Url?.ToString() ?? string.Empty;
            OnNavigate?.Invoke(this, new NavigateEventArgs(url));
        }

        private void ThrowIfDisposed()
        {
            if (browser == null)
            {
                throw new ObjectDisposedException(nameof(WebView));
            }
        }
    }
}
