/*
 * Holds the file and folder locations the maker uses and creates the folders at startup. The
 * values are computed once, when the class is first used. The per-user data folder holds the INI
 * file, the database path, the thumbnails and the config. Downloads go under the user's Videos
 * folder unless the INI names another folder, and only Initialize applies that saved path.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using Wallpaper.Model;
using Wallpaper.Maker.Config;

namespace Wallpaper.Maker.Commom
{
    public class PathAPI
    {
        public static string AppDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SystemConfig.AppName);
        public static string PlayerEXE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Wallpaper.Player.exe");
        public static string MakerEXE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Wallpaper.Maker.exe");
        public static string INI = Path.Combine(AppDirectory, "config.ini");
        public static string DB = Path.Combine(AppDirectory, "DB", "Maker.db");
        public static string ThumbnailsWebDirectory = Path.Combine(AppDirectory, "Thumbnails", "Web");
        public static string ThumbnailsDirectory = Path.Combine(AppDirectory, "Thumbnails");
        public static string DownDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), SystemConfig.AppName);
        public static string ConfigDirectory = Path.Combine(AppDirectory, "Config");
        internal static void Initialize()
        {
            // Created first so that later writes to config.ini have a folder to go into.
            if (!Directory.Exists(AppDirectory))
            {
                Directory.CreateDirectory(AppDirectory);
            }
            // The saved path comes from the section named after SaveType.WebWallpaper, key
            // DownPath. A blank value keeps the Videos default.
            string downPath = INIHelper.Read(SaveType.WebWallpaper.ToString(), "DownPath");
            if (!string.IsNullOrWhiteSpace(downPath))
                DownDirectory = downPath;
            if (!Directory.Exists(DownDirectory))
            {
                Directory.CreateDirectory(DownDirectory);
            }
            // CreateDirectory also creates missing parents, so this step makes the Thumbnails
            // folder as well.
            if (!Directory.Exists(ThumbnailsWebDirectory))
            {
                Directory.CreateDirectory(ThumbnailsWebDirectory);
            }
            if (!Directory.Exists(ThumbnailsWebDirectory))
            {
                Directory.CreateDirectory(ThumbnailsWebDirectory);
            }
            if (!Directory.Exists(ConfigDirectory))
            {
                Directory.CreateDirectory(ConfigDirectory);
            }
        }
    }
}
