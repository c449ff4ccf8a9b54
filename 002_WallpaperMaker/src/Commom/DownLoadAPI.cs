/*
 * Caches thumbnails locally and runs wallpaper downloads, reporting to the UI only through the
 * static callbacks below. Start records a WallpaperDown in the shared Downlist, resolves the real
 * file address and starts a FileDownloader. The two event handlers match each event back to its
 * list entry by ID. On success the server-named file is renamed to the wallpaper's FileName inside
 * PathAPI.DownDirectory, so PathAPI.Initialize should have run first.
 */
using DMSkin.Core;
using FileDownloader;
using Wallpaper.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace Wallpaper.Maker.Commom
{
    class DownLoadAPI
    {
        /// <summary>
        /// Hooks for the UI, each invoked with ?. so an unset hook is skipped. DownLoadCallBack
        /// gets every progress or state change. DownNewCallBack fires once a real address is known.
        /// StartCallBack gets true when a download is queued, and false when it ends or its address
        /// cannot be resolved.
        /// </summary>
        public static Action<WallpaperDown> DownLoadCallBack;
        public static Action<WallpaperDown> DownNewCallBack;
        public static Action<bool> StartCallBack;
        public static Action DownOKCallBack;
        public static Action NotifyCallBack;
        public static void DownImage(string url, Action<string> callBack)
        {
            // The cache key is only the last segment of the URL, so two URLs ending in the same
            // file name share one cached thumbnail.
            string fileLocalPath = Path.Combine(PathAPI.ThumbnailsWebDirectory, Path.GetFileName(url));
            if (File.Exists(fileLocalPath))
            {
                callBack(fileLocalPath);
                return;
            }
            Task.Run(() =>
            {
                HTTP http = new HTTP();
                DMSkin.Core.HttpItem item = new DMSkin.Core.HttpItem()
                {
                    URL = url,
                    ResultType =DMSkin.Core.ResultType.Byte,
                };
                HttpResult result = http.GetHtml(item);
                // Only a 200 response is saved, but the continuation below runs whether the fetch
                // succeeded, failed or threw, so the callback still receives the path when nothing
                // was written.
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    File.WriteAllBytes(fileLocalPath, result.ResultByte);
                }
            }).ContinueWith((task) =>
            {
                DMSkin.Core.Execute.OnUIThread(() =>
                {
                    callBack(fileLocalPath);
                });
            });
        }
        public static List<WallpaperDown> Downlist = new List<WallpaperDown>();
        private static bool IsInDownDirectory(string fileName)
        {
            // The trailing separator is trimmed and then added back so that a sibling folder with
            // a longer name fails. With a base of C:\V\App, C:\V\AppX\a.mp4 does not start with
            // C:\V\App\. GetFullPath resolves .. segments, and Path.Combine returns a rooted
            // fileName unchanged, so both paths are compared by their real location.
            string baseDir = Path.GetFullPath(PathAPI.DownDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(PathAPI.DownDirectory, fileName));
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// <paramref name="done"/>, when given, runs once the file is in the download folder.
        /// </summary>
        internal static void Start(Wallpapers wallpaper, Action done = null)
        {
            // A non-blank FileName that resolves outside the download folder drops the request
            // silently. A blank FileName skips both this check and the already-exists check.
            if (!string.IsNullOrWhiteSpace(wallpaper.FileName) && !IsInDownDirectory(wallpaper.FileName))
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(wallpaper.FileName) && File.Exists(Path.Combine(PathAPI.DownDirectory, wallpaper.FileName)))
            {
                MessageBox.Show("已经下载过此壁纸!");
                return;
            }
            WallpaperDown down = new WallpaperDown
            {
                Thumbnail = wallpaper.Thumbnail,
                FrameWidth = wallpaper.FrameWidth,
                FrameHeight = wallpaper.FrameHeight,
                Size = wallpaper.Size,
                FrameRate = wallpaper.FrameRate,
                ID = wallpaper.ID,
                Name = wallpaper.Name,
                FileName = wallpaper.FileName,
            };
            // Duplicates are detected by ID. In this class, entries leave Downlist only when
            // address resolution fails, so a finished or failed download still blocks restarting
            // the same ID for the rest of the process.
            if (Downlist.FindIndex(p => p.ID == wallpaper.ID) == -1)
            {
                StartCallBack?.Invoke(true);
                Downlist.Add(down);
                if (wallpaper.DownLoadUrl.Contains("lanzous.com"))
                {
                    WebAPI.GetLanzous(wallpaper.DownLoadUrl, url =>
                    {
                        WebAPI.Star(wallpaper);
                        if (string.IsNullOrWhiteSpace(url))
                        {
                            Downlist.Remove(down);
                            StartCallBack?.Invoke(false);
                            return;
                        }
                        down.DownLoadUrl = url;
                        DownNewCallBack?.Invoke(down);
                        FileDownloader.FileDownloader client = new FileDownloader.FileDownloader();
                        // The downloader is keyed by the wallpaper ID, which is how the shared
                        // handlers find the entry. The file first lands under the server's own
                        // name.
                        client.DownloadFileAsyncPreserveServerFileName(down.ID, new Uri(url), PathAPI.DownDirectory);
                        client.DownloadProgressChanged += DownloadProgressChanged;
                        client.DownloadFileCompleted += DownloadFileCompleted;
                        // This per-request handler runs done only on an OK completion, whether or
                        // not the rename in DownloadFileCompleted takes place.
                        client.DownloadFileCompleted += (sender, e) => { if (e.State == CompletedState.OK) done?.Invoke(); };
                    });
                }
            }
            else
            {
                MessageBox.Show("壁纸已经在下载中!");
                return;
            }
        }

        private static void DownloadFileCompleted(object sender, DownloadFileCompletedArgs e)
        {
            var down = Downlist.FirstOrDefault(p => p.ID == e.Id);
            if (down != null)
            {
                switch (e.State)
                {
                    case FileDownloader.CompletedState.OK:
                        down.Progress = 100;
                        down.DownState = DownState.OK;
                        break;
                    case FileDownloader.CompletedState.Cancelled:
                        down.Progress = 0;
                        down.DownState = DownState.Error;
                        break;
                    case FileDownloader.CompletedState.Failed:
                        down.Progress = 0;
                        down.DownState = DownState.Error;
                        break;
                    default:
                        break;
                }

                DownLoadCallBack?.Invoke(down);
                // The file is renamed only when FileName is set and stays inside DownDirectory.
                // File.Move throws if a file with that name already exists there.
                if (e.State == FileDownloader.CompletedState.OK && !string.IsNullOrWhiteSpace(down.FileName) && IsInDownDirectory(down.FileName))
                {
                    File.Move(e.FileName, Path.Combine(PathAPI.DownDirectory, down.FileName));
                    DownOKCallBack?.Invoke();
                }
                StartCallBack?.Invoke(false);
            }
        }

        /// <summary>
        /// Copies the percentage onto the entry and pushes it to the UI hook. Events for IDs not in
        /// Downlist are dropped.
        /// </summary>
        private static void DownloadProgressChanged(object sender, DownloadFileProgressChangedArgs e)
        {
            var down = Downlist.FirstOrDefault(p => p.ID == e.Id);
            if (down != null)
            {
                down.Progress = e.ProgressPercentage;
                DownLoadCallBack?.Invoke(down);
            }
        }

        internal static void Notify()
        {
            NotifyCallBack?.Invoke();
        }
    }
}
