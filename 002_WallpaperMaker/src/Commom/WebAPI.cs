using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Wallpaper.Model;

namespace Wallpaper.Maker.Commom
{
    /// <summary>What the site answered: Status is false when it could not be reached.</summary>
    public class WebResult
    {
        public bool Status { get; set; }

        public List<Wallpapers> Data { get; set; }
    }

    /// <summary>
    /// The client of the wallpaper site, over HTTP and JSON. The site's address is the SiteUrl
    /// setting of the app's .config file. Every call answers through its callback, off the UI
    /// thread.
    /// </summary>
    public class WebAPI
    {
        private static readonly HttpClient Client = new HttpClient();
        private static readonly object LoginLock = new object();

        private static Uri Site => new Uri(ConfigurationManager.AppSettings["SiteUrl"]);

        /// <summary>Every wallpaper the site features, for the home page.</summary>
        public static void GetHomeWallpaper(Action<WebResult> callBack)
        {
            Task.Run(() =>
            {
                var result = new WebResult();
                try
                {
                    result.Data = Get<List<Wallpapers>>("api/home");
                    result.Status = true;
                }
                catch (Exception)
                {
                }
                callBack(result);
            });
        }

        /// <summary>One page of a category; an empty list when the site could not be reached.</summary>
        public static void GetWallpaper(Action<List<Wallpapers>, Classify> callBack, Classify classify, int page, int size)
        {
            Task.Run(() =>
            {
                List<Wallpapers> list;
                try
                {
                    list = Get<List<Wallpapers>>($"api/wallpapers?classify={classify}&page={page}&size={size}");
                }
                catch (Exception)
                {
                    list = new List<Wallpapers>();
                }
                callBack(list, classify);
            });
        }

        /// <summary>The file address behind a share link, or null when it can't be resolved.</summary>
        public static void GetLanzous(string url, Action<string> callBack)
        {
            Task.Run(() =>
            {
                string file = null;
                try
                {
                    file = (string)Get<JObject>("api/lanzous?url=" + Uri.EscapeDataString(url))["url"];
                }
                catch (Exception)
                {
                }
                callBack(file);
            });
        }

        /// <summary>Counts a download of <paramref name="wallpaper"/> on the site.</summary>
        public static void Star(Wallpapers wallpaper)
        {
            Task.Run(() =>
            {
                try
                {
                    wallpaper.Star = (int)Post("api/star?id=" + Uri.EscapeDataString(wallpaper.ID))["star"];
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Reads who signed in with this app's login token, into Auth; while nobody has, Auth.User
        /// stays as it is.
        /// </summary>
        public static Task Login()
        {
            return Task.Run(() =>
            {
                try
                {
                    var response = Client.GetAsync(new Uri(Site, "api/user?token=" + Uri.EscapeDataString(LoginToken()))).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var user = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                        Auth.Token = (string)user["token"];
                        Auth.User = new User((string)user["name"], (string)user["image"]);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>The address of the site's login page for this app's login token.</summary>
        public static void GetLogin(Action<string> callBack)
        {
            Task.Run(() =>
            {
                try
                {
                    callBack(new Uri(Site, "login?token=" + Uri.EscapeDataString(LoginToken())).ToString());
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>The token a sign-in is made for, asked of the site once.</summary>
        private static string LoginToken()
        {
            lock (LoginLock)
            {
                if (string.IsNullOrEmpty(Auth.LoginToken))
                {
                    Auth.LoginToken = (string)Post("api/login")["loginToken"];
                }
                return Auth.LoginToken;
            }
        }

        private static T Get<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(Client.GetStringAsync(new Uri(Site, path)).Result);
        }

        private static JObject Post(string path)
        {
            var response = Client.PostAsync(new Uri(Site, path), null).Result;
            response.EnsureSuccessStatusCode();
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }
}
