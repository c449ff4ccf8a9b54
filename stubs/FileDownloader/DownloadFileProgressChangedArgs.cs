// Stand-in for the FileDownloader library's progress event data: only what Wallpaper.Maker calls.
using System;

namespace FileDownloader
{
    /// <summary>
    /// Data of <see cref="FileDownloader.DownloadProgressChanged"/>.
    /// </summary>
    public class DownloadFileProgressChangedArgs : EventArgs
    {
        /// <summary>
        /// Makes the event data.
        /// </summary>
        public DownloadFileProgressChangedArgs(string id, int progressPercentage)
        {
            Id = id;
            ProgressPercentage = progressPercentage;
        }

        /// <summary>The id the download was started with.</summary>
        public string Id { get; }

        /// <summary>How much of the file has arrived, 0 to 100.</summary>
        public int ProgressPercentage { get; }
    }
}
