/*
 * Maps a file path to a PNG path under the local application data folder. The file name is the
 * SHA-1 hex of the input path, so the same path string always yields the same image path.
 */
using System;
using System.IO;

namespace Wallpaper.Core
{
    public class ImageAPI
    {
        /// <summary>
        /// 获取预览图
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetSnapPath(string path)
        {
            // Both methods build the identical path. The name depends only on the exact path
            // string, so two spellings of one file give different names.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WallpaperMaker", "Thumbnails", Sha1API.Sha1(path) + ".png");
        }


        /// <summary>
        /// 获取预览图(用于选择)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetThumbnails(string path)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WallpaperMaker", "Thumbnails", Sha1API.Sha1(path) + ".png");
        }

    }
}
