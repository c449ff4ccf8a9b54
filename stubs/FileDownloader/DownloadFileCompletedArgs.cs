// Stand-in for the FileDownloader library's completion event data: only what Wallpaper.Maker calls.
using System;

namespace FileDownloader
{
    /// <summary>
    /// Data of <see cref="FileDownloader.DownloadFileCompleted"/>.
    /// </summary>
    public class DownloadFileCompletedArgs : EventArgs
    {
        /// <summary>
        /// Makes the event data.
        /// </summary>
        public DownloadFileCompletedArgs(string id, CompletedState state, string fileName)
        {
            Id = id;
            State = state;
            FileName = fileName;
        }

        /// <summary>The id the download was started with.</summary>
        public string Id { get; }

        /// <summary>How the download ended.</summary>
        public CompletedState State { get; }

        /// <summary>Full path of the saved file when the state is OK; otherwise null.</summary>
        public string FileName { get; }
    }
}
