/*
 * Application settings held in one static Instance and stored in the database through DBHelper.
 * Read replaces Instance with the stored object, and Save writes Instance back. Initialize fills
 * defaults on an instance: version, screen mode, first screen and download folder.
 */
using System;
using Wallpaper.Maker.Commom;
using Wallpaper.Maker.Helper;
using Wallpaper.Model;
using System.Windows;

namespace Wallpaper.Maker.Config
{
    public class SystemConfig : BaseConfig
    {

        /// <summary>应用程序名称</summary>
        public static string AppName = "WallpaperMaker";

        /// <summary>系统配置</summary>
        public static SystemConfig Instance { get; set; }

        public bool AutoRun { get; set; }

        public string AutoRunUrl { get; set; }

        public ScreenMode ScreenMode { get; set; }

        public string ScreenName { get; set; }

        public int ScreenIndex { get; set; }

        public string Version { get; set; }

        public string Language { get; set; }

        public int Volume { get; set; }

        /// <summary>
        /// PathHelper.Initialize checks this folder and creates it if it does not exist.
        /// </summary>
        public string DownDirectory { get; set; } 

        public override void Initialize()
        {
            // Taken from the running assembly, so it reflects the current build rather than a
            // stored value.
            Version = Application.ResourceAssembly.GetName().Version.ToString();
            ScreenMode = ScreenMode.IsScreen;
            ScreenIndex = 0;
            DownDirectory = PathHelper.DefaultDownDirectory;
        }

        internal static void Save()
        {
            DBHelper.UpdateConfig(Instance);
        }

        internal static void Read()
        {
            Instance = DBHelper.GetConfig<SystemConfig>();
        }
    }
}
