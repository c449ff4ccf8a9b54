/*
 * Process-wide login state: a placeholder user shown before sign-in, plus two tokens that only
 * code inside this assembly can set.
 */
using Wallpaper.Model;

namespace Wallpaper.Maker.Commom
{
    public class Auth
    {
        public static User User = new User("请登录", "pack://application:,,,/Wallpaper.Maker;component/image/logo.png");

        public static string LoginToken { get; internal set; }

        public static string Token { get; internal set; }
    }
}
