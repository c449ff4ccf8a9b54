/*
 * Builds Wallpapers records from media files using Windows shell properties, and lists every
 * directory beneath a folder recursively. GetWallpaper returns null for a missing file or an
 * extension WallpaperType does not contain. Otherwise it fills the name, path and thumbnail path
 * before reading metadata, so a record is still returned if that reading fails partway.
 * GetDirectorys walks depth-first and returns an empty list for any folder it cannot read.
 */
using Microsoft.WindowsAPICodePack.Shell;
using Wallpaper.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;


namespace Wallpaper.Core
{
    public class WallpaperAPI
    {
        public static Wallpapers GetWallpaper(string filepath)
        {
            if (File.Exists(filepath))
            {
                Wallpapers wallpaper = new Wallpapers();

                FileInfo fileinfo = new FileInfo(filepath);

                // Extension includes the leading dot, for example ".mp4".
                if (WallpaperType.Contains(fileinfo.Extension))
                {
                    wallpaper.Thumbnail = ImageAPI.GetThumbnails(filepath);
                    wallpaper.Name = fileinfo.Name;
                    wallpaper.Url = filepath;
                    try
                    {
                        //设置视频参数
                        using ShellObject shell = ShellObject.FromParsingName(filepath);

                        ShellProperty<uint?> frameRate = shell.Properties.GetProperty<uint?>("System.Video.FrameRate");   //帧速率
                        int frameHeight = Convert.ToInt32(shell.Properties.GetProperty<uint?>("System.Video.FrameHeight").Value);  //视频高度
                        int frameWidth = Convert.ToInt32(shell.Properties.GetProperty<uint?>("System.Video.FrameWidth").Value);    //视频宽度
                        ShellProperty<uint?> totalBitrate = shell.Properties.GetProperty<uint?>("System.Video.TotalBitrate"); //总比特率

                        //值转换
                        long totalSeconds = Convert.ToInt64(shell.Properties.GetProperty("System.Media.Duration").ValueAsObject) / 10000000;  //总时长

                        // Size is set inside the try, so it keeps its default if an earlier
                        // property read throws.
                        wallpaper.Size = fileinfo.Length;
                        // The shell value is divided by 1000, so 29970 gives 29.97.
                        wallpaper.FrameRate = Convert.ToDouble(frameRate.Value / 1000.0);
                        wallpaper.FrameHeight = frameHeight;
                        wallpaper.FrameWidth = frameWidth;
                        // The duration is read in 100-nanosecond units and divided by 10,000,000,
                        // so 1,200,000,000 gives 120 seconds, with any fraction dropped.
                        wallpaper.Duration = Convert.ToInt32(totalSeconds);  //秒
                        // This uses integer division, so 2,500,900 becomes "2500".
                        wallpaper.TotalBitrate = (totalBitrate.Value / 1000u).ToString();
                    }
                    catch (Exception)
                    {

                    }
                    return wallpaper;
                }
            }

            return null;
        }

        /// <summary>
        /// 获取子目录
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public List<string> GetDirectorys(string path)
        {
            // This is a substring test on the whole path, so every folder beneath these names is
            // skipped as well.
            if (!path.Contains("RECYCLE.BIN") && !path.Contains("System Volume Information"))
            {
                try
                {
                    List<string> list = new List<string>();

                    string[] childDirectories = Directory.GetDirectories(path);

                    list.AddRange(childDirectories);

                    // Each child is already in the list before recursion. A child whose read fails
                    // still appears here but contributes no descendants.
                    foreach (var directory in childDirectories)
                    {
                        list.AddRange(GetDirectorys(directory));
                    }
                    return list;
                }
                catch (Exception)
                {

                }
            }
            return new List<string>();
        }
    }
}
