/*
 * Checks the file-facing helpers. WallpaperAPI reads video metadata into a Wallpapers object and
 * lists directories. ImageAPI derives thumbnail paths, and Sha1API hashes text. Sample is read
 * from the Data folder beside the test assembly.
 */
namespace Wallpaper.Core.Tests;

using System.Security.Cryptography;
using System.Text;

public class WallpaperApiTests
{
    private static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "Data", "sample.mp4");

    [Fact]
    public void GetWallpaper_ReadsTheSampleVideo()
    {
        var wallpaper = WallpaperAPI.GetWallpaper(Sample);

        Assert.NotNull(wallpaper);
        Assert.Equal(("sample.mp4", Sample, new FileInfo(Sample).Length), (wallpaper.Name, wallpaper.Url, wallpaper.Size));
        Assert.Equal((64, 36, 2, "11"), (wallpaper.FrameWidth, wallpaper.FrameHeight, wallpaper.Duration, wallpaper.TotalBitrate));
        Assert.Equal(29.97, wallpaper.FrameRate, 3);
        // The thumbnail is the path ImageAPI derives from the video path.
        Assert.Equal(ImageAPI.GetThumbnails(Sample), wallpaper.Thumbnail);
    }

    [Theory]
    [InlineData("missing.mp4")]
    [InlineData("notes.txt")]
    public void GetWallpaper_IsNullForAMissingFileOrANonVideo(string name)
    {
        using var dir = new TempDir();
        dir.Write("notes.txt", "text");

        // Both a nonexistent file and a non-video file give null rather than an exception.
        Assert.Null(WallpaperAPI.GetWallpaper(Path.Combine(dir.Root, name)));
    }

    [Fact]
    public void GetDirectorys_ListsChildrenBeforeGrandchildrenAndSkipsWhatIsInSystemFolders()
    {
        using var dir = new TempDir();
        dir.Write("a/x/f.txt");
        dir.Write("b/f.txt");
        dir.Write("$RECYCLE.BIN/y/f.txt");
        dir.Write("System Volume Information/z/f.txt");

        var found = new WallpaperAPI().GetDirectorys(dir.Root).Select(p => Path.GetRelativePath(dir.Root, p)).ToList();

        // a/x coming last shows that direct children are listed before grandchildren.
        Assert.Equal(Path.Combine("a", "x"), found[^1]);
        Assert.Contains("b", found);
        Assert.DoesNotContain(Path.Combine("$RECYCLE.BIN", "y"), found);
        Assert.DoesNotContain(Path.Combine("System Volume Information", "z"), found);
        // A root that does not exist yields an empty result.
        Assert.Empty(new WallpaperAPI().GetDirectorys(Path.Combine(dir.Root, "missing")));
    }

    [Fact]
    public void ImageApi_NamesTheThumbnailBySha1UnderLocalAppData()
    {
        const string video = "/Videos/Clip.mp4";
        // The expected path is LocalApplicationData/WallpaperMaker/Thumbnails, then the uppercase
        // SHA-1 hex of the path's UTF-8 bytes, then ".png". The thumbnail and snapshot helpers
        // resolve to this same file.
        string expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WallpaperMaker", "Thumbnails", Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(video))) + ".png");

        Assert.Equal(expected, ImageAPI.GetThumbnails(video));
        Assert.Equal(expected, ImageAPI.GetSnapPath(video));
    }

    /// <summary>
    /// The digest must be uppercase hex over UTF-8 bytes. The cases cover ASCII, the empty string
    /// and non-ASCII text.
    /// </summary>
    [Theory]
    [InlineData("abc", "A9993E364706816ABA3E25717850C26C9CD0D89D")]
    [InlineData("", "DA39A3EE5E6B4B0D3255BFEF95601890AFD80709")]
    [InlineData("壁纸 wallpaper", "4CA5AE934FFC73C61368209FC17842F81DBB77FB")]
    public void Sha1_IsUppercaseHexOfTheUtf8Bytes(string text, string digest)
    {
        Assert.Equal(digest, Sha1API.Sha1(text));
    }
}
