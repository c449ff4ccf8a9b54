using System;
using System.Linq;

namespace Wallpaper.Model
{
    /// <summary>How the site hands out a wallpaper's file.</summary>
    public enum DownLoadType
    {
        /// <summary>A plain address of the file.</summary>
        Download,

        /// <summary>A share link that has to be resolved to the file's address first.</summary>
        LanZouCloud,
    }

    public enum DownState
    {
        Downloading,
        OK,
        Error,
    }

    /// <summary>The files SaveAPI keeps, one a name.</summary>
    public enum SaveType
    {
        WebWallpaper,
        LastWallpaper,
        Hot,
        Wallpapers,
        WallpapersDirectory,
        WallpapersFile,
        Language,
    }

    /// <summary>Where the player plays.</summary>
    public enum ScreenMode
    {
        /// <summary>On the chosen screen only.</summary>
        IsScreen,

        /// <summary>On every screen, one window each.</summary>
        All,

        /// <summary>In one window stretched across all screens.</summary>
        Span,
    }

    /// <summary>The site's categories; the names are what the site is asked for.</summary>
    public enum Classify
    {
        All,
        Landscape,
        Anime,
        Game,
        Movie,
        Other,
    }

    public enum ViewType
    {
        Grid,
        List,
    }

    public class WallpaperGroup
    {
        /// <summary>0 for a group not saved yet.</summary>
        public long Id { get; set; }

        public string Name { get; set; }
    }

    public class User
    {
        public User(string name, string image)
        {
            Name = name;
            Image = image;
        }

        public string Name { get; set; }

        public string Image { get; set; }
    }

    /// <summary>The video files the player plays.</summary>
    public static class WallpaperType
    {
        public static readonly string[] Extensions = { ".mp4", ".m4v", ".mov", ".wmv", ".avi", ".mkv" };

        /// <summary>True for a video extension such as ".mp4" or ".MP4".</summary>
        public static bool Contains(string extension)
        {
            return Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }
    }
}
