/*
 * Exposes the signed-in user; the first read copies Auth.User and keeps it, so later changes to
 * Auth.User show only if the setter is used.
 */
using Wallpaper.Maker.Commom;
using Wallpaper.Model;
using DMSkin.Core;

namespace Wallpaper.Maker.ViewModel
{
    public class PageUserViewModel : ViewModelBase
    {
        private User user;

        public User User
        {
            get
            {
                if (user == null)
                    user = Auth.User;
                return user;
            }
            set { user = value; OnPropertyChanged("User"); }
        }

    }
}
