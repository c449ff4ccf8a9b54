/*
 * Computes the application's folder and file locations as static fields and creates those folders
 * on demand. The database, cached images and config live under the per-user local application data
 * folder. Downloads and temporary files default to the user's Videos folder. Initialize reads
 * SystemConfig.Instance.DownDirectory, so the configuration must be loaded before it runs.
 */
using System;
using Wallpaper.Maker.Config;
using System.IO;
using System.Windows;

namespace Wallpaper.Maker.Commom
{
    public class PathHelper
    {
        public static string AppDirectory =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                SystemConfig.AppName);

        public static string MakerEXE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Wallpaper.Maker.exe");

        public static string DB = Path.Combine(AppDirectory, "Maker.db");

        public static string ImageDirectory = Path.Combine(AppDirectory,  "Images");

        public static string DefaultDownDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
        SystemConfig.AppName, "Download");

        public static string TempDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                        SystemConfig.AppName, "Temp");

        public static string ConfigDirectory = Path.Combine(AppDirectory, "Config");

        internal static void Initialize()
        {
            if (!Directory.Exists(AppDirectory))
                Directory.CreateDirectory(AppDirectory);

            if (!Directory.Exists(TempDirectory))
                Directory.CreateDirectory(TempDirectory);

            if (!Directory.Exists(ImageDirectory))
                Directory.CreateDirectory(ImageDirectory);

            // The download folder comes from the loaded settings, so a user-chosen path is created
            // rather than DefaultDownDirectory.
            if (!Directory.Exists(SystemConfig.Instance.DownDirectory))
                Directory.CreateDirectory(SystemConfig.Instance.DownDirectory);

            if (!Directory.Exists(ConfigDirectory))
                Directory.CreateDirectory(ConfigDirectory);
        }

        /// <summary>
        /// Keeps only the last path segment of the web address, so a URL ending in /a/b.jpg maps to
        /// ImageDirectory\b.jpg. Different URLs with the same file name share one cache file.
        /// </summary>
        public static string GetLocalImage(string webImage)
        {
            return Path.Combine(ImageDirectory, Path.GetFileName(webImage));
        }
    }
}
