/*
 * Checks three model behaviours: change notification, the thumbnail fallback and video-extension
 * matching. One test sets every writable property of WallpaperDown through reflection. It requires
 * a PropertyChanged event that carries that property's own name. Another test shows
 * Wallpapers.Image staying null until its thumbnail file exists on disk. After that, setting Url
 * again raises Image as well.
 */
namespace Wallpaper.Core.Tests;

using System.ComponentModel;
using Wallpaper.Model;

public class ModelTests
{
    [Fact]
    public void EverySetterNotifiesItsOwnName()
    {
        var wallpaper = new WallpaperDown();
        var raised = new List<string?>();
        wallpaper.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        // Read-only properties are skipped because SetValue could not assign them.
        foreach (var property in typeof(WallpaperDown).GetProperties().Where(p => p.CanWrite))
        {
            raised.Clear();
            Type type = property.PropertyType;
            // Strings get "x", enums get their second value, and everything else gets 7 converted
            // to the property type. The enum branch therefore needs each enum property type to
            // have at least two members.
            property.SetValue(wallpaper, type == typeof(string) ? "x"
                : type.IsEnum ? Enum.GetValues(type).GetValue(1)
                : Convert.ChangeType(7, type));

            // Contains rather than an exact match lets a setter also raise dependent names. The
            // failure message lists every name that was raised.
            Assert.True(raised.Contains(property.Name), $"{property.Name} raised [{string.Join(", ", raised)}]");
        }
    }

    [Fact]
    public void ImageFallsBackToTheThumbnailOnceItsFileExistsAndUrlRefreshesIt()
    {
        using var dir = new TempDir();
        string thumbnail = Path.Combine(dir.Root, "thumb.png");
        var wallpaper = new Wallpapers { Url = "clip.mp4", Thumbnail = thumbnail };
        Assert.Null(wallpaper.Image);
        var raised = new List<string?>();
        wallpaper.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        dir.Write("thumb.png", "png");
        // Url is assigned the same value again, yet this raises both Url and Image once the
        // thumbnail file has been written.
        wallpaper.Url = "clip.mp4";

        Assert.Contains(nameof(Wallpapers.Url), raised);
        Assert.Contains(nameof(Wallpapers.Image), raised);
        Assert.Equal(thumbnail, wallpaper.Image);
        wallpaper.Image = "chosen.png";
        Assert.Equal("chosen.png", wallpaper.Image);
        // A URL thumbnail does not count as an existing file, so Image stays null.
        Assert.Null(new Wallpapers { Thumbnail = "https://example.invalid/pic.png" }.Image);
    }

    [Theory]
    [InlineData(".mp4", true)]
    [InlineData(".MP4", true)]
    [InlineData(".Mkv", true)]
    [InlineData(".wmv", true)]
    [InlineData(".txt", false)]
    [InlineData("mp4", false)]
    [InlineData("", false)]
    public void WallpaperType_KnowsVideoExtensionsInAnyCase(string extension, bool expected)
    {
        // Matching ignores case but needs the leading dot, so "mp4" and the empty string are
        // rejected.
        Assert.Equal(expected, WallpaperType.Contains(extension));
    }
}
