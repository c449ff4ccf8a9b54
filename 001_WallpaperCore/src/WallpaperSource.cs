namespace Wallpaper.Core;

/// <summary>
/// Identifies a single-folder wallpaper: a folder whose root contains an entry HTML file.
/// </summary>
public sealed class WallpaperSource
{
    public const string DefaultEntryFile = "index.html";

    private WallpaperSource(string folderPath, string entryFile)
    {
        FolderPath = folderPath;
        EntryFile = entryFile;
    }

    /// <summary>Absolute, normalized path of the wallpaper folder.</summary>
    public string FolderPath { get; }

    /// <summary>File name of the entry HTML file at the folder root.</summary>
    public string EntryFile { get; }

    /// <summary>
    /// Validates that <paramref name="folderPath"/> is a wallpaper folder and normalizes it.
    /// </summary>
    public static WallpaperSource FromFolder(string folderPath)
    {
        // Blank input throws ArgumentException, not InvalidWallpaperException, so callers that
        // only catch the latter will not catch it.
        ArgumentException.ThrowIfNullOrWhiteSpace(folderPath);

        // Trimming the trailing separator makes "C:\w\" and "C:\w" give the same FolderPath, so
        // the stored paths can be compared and shown consistently.
        string fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folderPath));
        if (!Directory.Exists(fullPath))
        {
            throw new InvalidWallpaperException("Wallpaper folder does not exist: " + fullPath);
        }

        // Only the fixed DefaultEntryFile name is looked for, so a folder whose entry page has any
        // other name is never a wallpaper.
        if (!File.Exists(Path.Combine(fullPath, DefaultEntryFile)))
        {
            throw new InvalidWallpaperException("Wallpaper folder has no " + DefaultEntryFile + ": " + fullPath);
        }

        return new WallpaperSource(fullPath, DefaultEntryFile);
    }

    public override string ToString() => FolderPath;
}

public sealed class InvalidWallpaperException : Exception
{
    public InvalidWallpaperException(string message) : base(message) { }
}
