// Stand-in for the FileDownloader library's completion state: only what Wallpaper.Maker calls.
namespace FileDownloader
{
    /// <summary>
    /// How a download ended.
    /// </summary>
    public enum CompletedState
    {
        /// <summary>The file was saved in full.</summary>
        OK,

        /// <summary>The download was cancelled. This stand-in has no way to cancel, so never reports it.</summary>
        Cancelled,

        /// <summary>The download failed and no file was left.</summary>
        Failed,
    }
}
