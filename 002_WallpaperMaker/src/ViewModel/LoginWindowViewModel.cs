using System.Windows;
using DMSkin.Core;
using Wallpaper.Maker.Commom;
using Wallpaper.Maker.View;

namespace Wallpaper.Maker.ViewModel
{
    public class LoginWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Once the site's callback has closed the login window, reads who signed in and shows
        /// them on the user page.
        /// </summary>
        public LoginWindowViewModel(Window window)
        {
            window.Closed += (sender, e) => WebAPI.Login().ContinueWith((task) => Execute.OnUIThread(() =>
            {
                (WindowAPI.MainWindow as MainWindow)?.Navigate(new PageUser());
            }));
        }
    }
}
