namespace Wallpaper.Core;

/// <summary>One wallpaper of the library folder, as <see cref="WallpaperLibrary.Scan"/> found it.</summary>
/// <param name="Id">The name of its folder.</param>
/// <param name="Name">The manifest's name, else the folder's.</param>
/// <param name="Source">Its main source: the folder itself, or its first version.</param>
public sealed record LibraryWallpaper(string Id, string Name, WallpaperSource Source)
{
    public string? Category { get; init; }

    public string? Resolution { get; init; }

    public int? Fps { get; init; }

    /// <summary>The manifest's version, compared with the catalogue's to offer updates.</summary>
    public int? Version { get; init; }

    /// <summary>Bytes of every file in the folder, versions included.</summary>
    public long SizeBytes { get; init; }

    /// <summary>The preview picture's file name in <see cref="FolderPath"/>, or null.</summary>
    public string? PreviewFileName { get; init; }

    public string FolderPath { get; init; } = "";

    /// <summary>The versions by aspect ratio; empty when the wallpaper names none.</summary>
    public IReadOnlyList<WallpaperVariant> Variants { get; init; } = [];
}

/// <summary>One version of a wallpaper, made for one aspect ratio.</summary>
/// <param name="Ratio">The shape it is made for, or "any".</param>
/// <param name="Source">The folder it renders from.</param>
/// <param name="RelativeFolder">Its sub-folder's name; empty when it is the wallpaper's own folder.</param>
public sealed record WallpaperVariant(AspectRatio Ratio, WallpaperSource Source, string RelativeFolder)
{
    /// <summary>How it may be cropped to cover other shapes; null when it may not.</summary>
    public CropRule? Crop { get; init; }
}
