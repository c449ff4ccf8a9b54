// Stand-in for the online wallpaper site, serving a local folder: this file finds the wallpapers
// in the folder's category sub-folders and keeps their download counts in stars.json.

using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Wallpaper.Core;
using Wallpaper.Model;

namespace WallpaperSite;

/// <summary>One video of the served folder, with its picture if it has one.</summary>
public sealed record WallpaperFile(string Id, Classify Category, string Path, string? ThumbnailPath);

/// <summary>The wallpapers of the served folder and how often each was downloaded.</summary>
public sealed class Library
{
    private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png" };

    private readonly ConcurrentDictionary<string, (DateTime Written, long Length, Wallpapers? Details)> details = new();
    private readonly Dictionary<string, int> stars;
    private readonly object starsLock = new();
    private readonly string starsPath;
    private readonly ILogger logger;

    public Library(string root, ILogger logger)
    {
        Root = Path.GetFullPath(root);
        starsPath = Path.Combine(Root, "stars.json");
        this.logger = logger;
        stars = LoadStars();
    }

    public string Root { get; }

    /// <summary>
    /// The wallpapers of one category, or of every one for <see cref="Classify.All"/>, ordered by
    /// category (in the enum's order) and then by file name. The folder is read again each call,
    /// so files added or removed show at once.
    /// </summary>
    public List<WallpaperFile> List(Classify classify = Classify.All)
    {
        var result = new List<WallpaperFile>();
        foreach (Classify category in Enum.GetValues<Classify>())
        {
            if (category == Classify.All || (classify != Classify.All && classify != category))
            {
                continue;
            }

            string folder = Path.Combine(Root, category.ToString());
            if (!Directory.Exists(folder))
            {
                continue;
            }

            string[] files = Directory.GetFiles(folder);
            IEnumerable<string> videos = files
                .Where(f => WallpaperType.Contains(Path.GetExtension(f)))
                .OrderBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(Path.GetFileName, StringComparer.Ordinal);

            foreach (string video in videos)
            {
                string baseName = Path.GetFileNameWithoutExtension(video);
                string? thumbnail = files
                    .Where(f => Path.GetFileNameWithoutExtension(f) == baseName
                        && PictureExtensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .FirstOrDefault();
                result.Add(new WallpaperFile(MakeId(category, Path.GetFileName(video)), category, video, thumbnail));
            }
        }

        return result;
    }

    public WallpaperFile? Find(string id) => List().FirstOrDefault(w => w.Id == id);

    /// <summary>
    /// What Wallpaper.Core reads from the video (frame size, rate, length, bitrate); read once
    /// and again only when the file's size or time changes. Null if Core could not read it.
    /// </summary>
    public Wallpapers? Details(WallpaperFile file)
    {
        var info = new FileInfo(file.Path);
        if (details.TryGetValue(file.Path, out var cached)
            && cached.Written == info.LastWriteTimeUtc && cached.Length == info.Length)
        {
            return cached.Details;
        }

        Wallpapers? read = null;
        try
        {
            read = WallpaperAPI.GetWallpaper(file.Path);
        }
        catch (Exception e)
        {
            logger.LogWarning(e, "Could not read the video details of {Path}", file.Path);
        }

        details[file.Path] = (info.LastWriteTimeUtc, info.Length, read);
        return read;
    }

    public int Stars(string id)
    {
        lock (starsLock)
        {
            return stars.GetValueOrDefault(id);
        }
    }

    /// <summary>Counts one more download and saves every count to stars.json.</summary>
    public int AddStar(string id)
    {
        lock (starsLock)
        {
            int count = stars.GetValueOrDefault(id) + 1;
            stars[id] = count;
            string temp = starsPath + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(stars, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, starsPath, overwrite: true);
            return count;
        }
    }

    /// <summary>A short hex hash of "Category/FileName": the same for the same file on every run.</summary>
    private static string MakeId(Classify category, string fileName)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{category}/{fileName}"));
        return Convert.ToHexStringLower(hash, 0, 6);
    }

    private Dictionary<string, int> LoadStars()
    {
        if (!File.Exists(starsPath))
        {
            return new Dictionary<string, int>();
        }

        try
        {
            return JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(starsPath))
                ?? new Dictionary<string, int>();
        }
        catch (JsonException e)
        {
            // Starting empty would overwrite the counts at the next download, so refuse instead.
            throw new InvalidOperationException($"{starsPath} is not a JSON object of counts: {e.Message}", e);
        }
    }
}
