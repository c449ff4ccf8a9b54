/*
 * Hosts the login page in an embedded browser view drawn onto pictureBox. The login URL arrives
 * through a WebAPI.GetLogin callback and is loaded on the UI thread. Each navigation is checked,
 * and once the browser reaches the app's callback address the window closes after a short delay.
 * Closing the window disposes the browser view.
 */
using DMSkin.Core;
using Kyozy.MiniblinkNet;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Wallpaper.Maker.Commom;
using Wallpaper.Maker.ViewModel;

namespace Wallpaper.Maker.View
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : DMSkin.WPF.DMSkinSimpleWindow
    {
        private WebView m_wke;
        public LoginWindow()
        {
            InitializeComponent();

            DataContext = new LoginWindowViewModel(this);

            m_wke = new WebView();

            m_wke.Bind(pictureBox, false);

            // The callback may run off the UI thread, so loading the URL is marshalled back to it.
            WebAPI.GetLogin(
                (url) =>
                {
                    Execute.OnUIThread(() =>
                    {
                        m_wke.LoadURL(url);
                    });                        
                });                        

            m_wke.OnNavigate += OnNavigate;            
            Closed += (sender, e) => m_wke.Dispose();
        }

        private void OnNavigate(object sender, NavigateEventArgs e)
        {
            // Matches only a callback address outside the provider's own host, so the provider's
            // internal pages that also carry the marker text do not close the window.
            if (e.URL.Contains("QQCallback") && !e.URL.Contains("qq.com"))
            {
                // The one-second wait runs on a worker task so the UI thread stays free, and Close
                // is then sent back to the UI thread because a WPF window may only be closed
                // there.
                Task.Run(async () =>
                {
                    await Task.Delay(1000);
                    Execute.OnUIThread(() =>
                    {
                        Close();
                    });
                });
            }
        }

        private void QQLogin_Click(object sender, RoutedEventArgs e)
        {
        }

        private void WXLogin_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
