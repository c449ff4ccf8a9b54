/*
 * Window that shows a web page in a browser view drawn onto pictureBox. The parameterless
 * constructor opens a fixed start page. The title constructor opens a fixed OAuth authorization
 * URL. The view is released when the window is closing.
 */
using Kyozy.MiniblinkNet;
using System.ComponentModel;

namespace Wallpaper.Maker.View
{
    /// <summary>
    /// WebWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WebWindow : DMSkin.WPF.DMSkinSimpleWindow
    {
        private WebView m_wke;

        public WebWindow()
        {
            InitializeComponent();

            m_wke = new WebView();

            m_wke.Bind(pictureBox, false);

            m_wke.LoadURL("http://www.baidu.com");
        }
        /// <summary>
        /// Same setup as the parameterless constructor, but it also sets the window title and loads
        /// the authorization page instead.
        /// </summary>
        public WebWindow(string title)
        {
            InitializeComponent();
            Title = title;
            m_wke = new WebView();

            m_wke.Bind(pictureBox, false);

            m_wke.LoadURL("https://graph.qq.com/oauth2.0/show?which=Login&display=pc&scope=get_user_info%2Cget_info%2Cadd_t%2Cadd_pic_t%2Cget_other_info%2Cget_fanslist%2Cget_idollist%2Cadd_idol%2Cadd_share&state=56496d50476d3641384e7149417266414c6463376d4d78686f596a4230477572&redirect_uri=https%3A%2F%2Fwww.zhihu.com%2Foauth%2Fcallback%2Fqqconn&response_type=code&client_id=YOUR_QQ_APP_ID");

        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is never cancelled here, so the view is disposed on every close and must not
            // be used afterwards.
            m_wke.Dispose();
        }
    }
}
