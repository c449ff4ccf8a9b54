using Wallpaper.Model;

namespace Wallpaper.Maker.View
{
    /// <summary>
    /// Edits the single video files saved beside the wallpaper folders.
    /// </summary>
    public class PageLocalSelectFile : PageLocalSelect
    {
        public PageLocalSelectFile() : base(SaveType.WallpapersFile)
        {
            Title = "选择视频文件";
        }
    }
}
