using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace Wallpaper.Core;

/// <summary>
/// Lets someone build the wallpaper library just by copying a folder onto the device — no UI needed.
/// Each immediate sub-folder that holds a wallpaper is one entry in the settings gallery. A wallpaper is a
/// folder with an <c>index.html</c> at its root, and additionally:
/// <list type="bullet">
/// <item><description>optional <c>wallpaper.json</c> (all fields optional) → display name, category,
///   resolution, fps, <c>version</c>, plus an optional aspect-ratio / sub-folder manifest;</description></item>
/// <item><description>optional <c>preview.jpg</c> / <c>preview.jpeg</c> / <c>preview.png</c> / <c>preview.webp</c>
///   (first one wins) → a thumbnail shown in the settings gallery.</description></item>
/// </list>
///
/// <para>Multiple versions of one piece of content — the same HTML document re-laid-out for a
/// different aspect ratio — live as sub-folders inside that folder, each a variant with its OWN complete
/// <c>index.html</c>. Priority, from highest to lowest:</para>
/// <list type="number">
/// <item><description>A variant explicitly listed in <c>wallpaper.json</c> (<c>"variants": { "16:9": "name",
///   … }</c>), OR an <c>"aspectRatios": ["16:9", …]</c> list meaning "this same folder's index.html handles
///   every listed ratio" — whichever is present; if BOTH are present, <c>variants</c> wins and a warning is
///   logged (not a hard error).</description></item>
/// <item><description>Otherwise, the ratio is inferred from the manifest's <c>resolution</c> when it matches a
///   known shape via <see cref="AspectRatio.TryMatchKnownShape"/>.</description></item>
/// </list>
///
/// <para>Typed manifest of a folder with sub-folder variants (<c>wallpaper.json</c>):
/// <c>{ "fps": 30, "resolution": "2560x1440", "category": "Vortex", "version": 7, "variants": { "16:9": "vortex" } }</c>
/// or <c>{ "aspectRatios": ["16:9", "3:2"] }</c> (both omitted entirely when there's only one
/// version, the common case).</para>
///
/// <para>Optional cropping metadata goes at the top level of a single-version manifest, or into a variant's
/// object entry:</para>
/// <code>
/// {
///   "variants": {
///     "16:9": {
///       "folder": "vortex",
///       "crop": {
///         "focus": [0.7, 0.5],
///         "minVisible": 0.45
///       }
///     }
///   }
/// }
/// </code>
/// <para>Coordinates and values are normalized, range 0–1. <c>focus</c> is a point that should stay visible
/// while the wallpaper is cropped for each display. In the example above, that point is at about 70% across
/// (focus[0]) and 50% down (focus[1]) the image. <c>minVisible</c> is optional and defaults to 0.5.
/// </para>
/// </summary>
public static class WallpaperLibrary
{
    public const string ManifestFileName = "wallpaper.json";

    private static readonly string[] PreviewFileNames = ["preview.jpg", "preview.jpeg", "preview.png", "preview.webp"];
    private static readonly Regex ResolutionPattern = new(@"^\s*(\d{1,5})\s*[×xX]\s*(\d{1,5})\s*$", RegexOptions.Compiled);

    /// <summary>
    /// Scans <paramref name="libraryFolder"/>'s immediate sub-folders for wallpapers, alphabetically.
    /// Robust to a missing folder, bad input, and individual malformed manifests — non-wallpapers and
    /// unreadable entries are skipped and logged, never fatal.
    /// </summary>
    public static IReadOnlyList<LibraryWallpaper> Scan(string libraryFolder, ILogger? logger = null)
    {
        if (string.IsNullOrWhiteSpace(libraryFolder) || !Directory.Exists(libraryFolder))
        {
            return [];
        }

        List<LibraryWallpaper> results = [];
        // Sorting with an ordinal, case-insensitive comparer keeps the gallery order the same on
        // every file system, whatever order the OS enumerates folders in.
        foreach (string folder in Directory.EnumerateDirectories(libraryFolder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
        {
            WallpaperSource? rootSource;
            // A folder without a root index.html can still be a wallpaper through its variant
            // sub-folders, so a failed root check is recorded as null rather than ending this
            // entry.
            try
            {
                rootSource = WallpaperSource.FromFolder(folder);
            }
            catch (InvalidWallpaperException)
            {
                rootSource = null;
            }
            Manifest manifest = ReadManifest(folder, logger);
            IReadOnlyList<WallpaperVariant> variants = BuildVariants(folder, rootSource, manifest, logger);

            // An entry is kept only if it has a usable root or at least one variant that resolved;
            // a manifest alone does not make a wallpaper.
            if (rootSource is null && variants.Count == 0)
            {
                logger?.LogDebug("Skipping '{Folder}' in the wallpaper library: no index.html at its root and no valid version subfolder", folder);
                continue;
            }

            string id = Path.GetFileName(folder);
            // With no root index.html, the first surviving variant becomes the main source, which
            // is why the check above guarantees variants is non-empty here.
            results.Add(new LibraryWallpaper(id, manifest.Name ?? id, rootSource ?? variants[0].Source)
            {
                Category = manifest.Category,
                Resolution = manifest.Resolution,
                Fps = manifest.Fps,
                Version = manifest.Version,
                SizeBytes = FolderSize(folder),
                PreviewFileName = PreviewFileNames.FirstOrDefault(name => File.Exists(Path.Combine(folder, name))),
                FolderPath = folder,
                Variants = variants,
            });
        }

        return results;
    }

    private static List<WallpaperVariant> BuildVariants(string entryFolder, WallpaperSource? rootSource, Manifest manifest, ILogger? logger)
    {
        List<WallpaperVariant> variants = [];

        // Explicit variants take precedence over every other source of ratios; this branch always
        // returns, even when no variant resolves, so aspectRatios and resolution are never
        // consulted as a fallback.
        if (manifest.Variants is { Count: > 0 } explicitVariants)
        {
            if (manifest.AspectRatios is { Count: > 0 })
            {
                logger?.LogWarning("'{Folder}' has both 'variants' and 'aspectRatios' in its manifest; using 'variants'", entryFolder);
            }

            if (manifest.Crop is not null)
            {
                // Top level crop needs to be moved into each variant entry
                logger?.LogWarning("'{Folder}' has a top-level 'crop' and 'variants'; a top-level 'crop' only applies to single-version wallpapers", entryFolder);
            }

            foreach (VariantEntry entry in explicitVariants)
            {
                // A variant must name a concrete ratio, because "any" is meant for a root that
                // fits every screen, not for a sub-folder.
                if (!AspectRatio.TryParse(entry.RatioText, out AspectRatio ratio) || ratio.IsAny)
                {
                    logger?.LogWarning("Ignoring invalid aspect ratio '{Ratio}' in '{Folder}'", entry.RatioText, entryFolder);
                    continue;
                }
                // Duplicates are compared by parsed ratio, not by text, so two spellings of the
                // same ratio count as one and the earlier entry wins.
                if (variants.Any(v => v.Ratio.Equals(ratio)))
                {
                    logger?.LogWarning("Duplicate aspect ratio '{Ratio}' in '{Folder}'; keeping the first", entry.RatioText, entryFolder);
                    continue;
                }
                WallpaperSource? source = ResolveVariantSource(entryFolder, entry.RelativeFolder, logger);
                if (source is not null)
                {
                    variants.Add(new WallpaperVariant(ratio, source, entry.RelativeFolder) { Crop = entry.Crop });
                }
            }

            return variants;
        }

        if (manifest.AspectRatios is { Count: > 0 } declaredRatios)
        {
            // aspectRatios means the root index.html serves each listed ratio, so without a root
            // there is nothing to attach them to and the list yields no variants.
            if (rootSource is null)
            {
                logger?.LogWarning("'{Folder}' has 'aspectRatios' in its manifest but no index.html at its root", entryFolder);
                return variants;
            }

            foreach (string text in declaredRatios)
            {
                if (!AspectRatio.TryParse(text, out AspectRatio ratio))
                {
                    logger?.LogWarning("Ignoring invalid aspect ratio '{Ratio}' in '{Folder}'", text, entryFolder);
                    continue;
                }
                if (variants.Any(v => v.Ratio.Equals(ratio)))
                {
                    continue;
                }
                // An empty relative folder marks a variant served from the entry folder itself;
                // unlike the explicit branch, "any" is accepted here and has its crop dropped by
                // CropFor.
                variants.Add(new WallpaperVariant(ratio, rootSource, "") { Crop = CropFor(ratio, manifest.Crop, entryFolder, logger) });
            }

            return variants;
        }

        // Fallback: infer the aspect ratio from "resolution", e.g. "2560x1440"
        if (rootSource is not null)
        {
            // Only a resolution that fits the pattern and a known shape yields a variant; for
            // example "2560x1440" qualifies only if TryMatchKnownShape accepts 2560 by 1440, and
            // otherwise the list stays empty.
            if (manifest.Resolution is { } resolution)
            {
                Match match = ResolutionPattern.Match(resolution);
                if (match.Success
                    && AspectRatio.TryMatchKnownShape(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), out AspectRatio inferred))
                {
                    variants.Add(new WallpaperVariant(inferred, rootSource, "") { Crop = manifest.Crop });
                }
            }
        }
        return variants;
    }

    private static CropRule? CropFor(AspectRatio ratio, CropRule? crop, string entryFolder, ILogger? logger)
    {
        // A crop only matters when the content has to be trimmed for a fixed ratio, and an "any"
        // version never needs trimming.
        if (crop is not null && ratio.IsAny)
        {
            logger?.LogInformation("Ignoring 'crop' for the \"any\" version in '{Folder}': it already fits every screen", entryFolder);
            return null;
        }
        return crop;
    }

    /// <summary>
    /// A variant only counts if its folder passes <see cref="WallpaperSource.FromFolder"/> — i.e. it
    /// has an <c>index.html</c> at its own root, which makes it a complete, self-contained wallpaper.
    /// Symlinks and junctions are rejected.
    /// </summary>
    private static WallpaperSource? ResolveVariantSource(string entryFolder, string relativeFolder, ILogger? logger)
    {
        // The name comes from the manifest, so it is checked to be exactly one path segment before
        // it is combined with the entry folder, which keeps the variant inside that folder.
        if (!IsSafeVariantFolderName(relativeFolder))
        {
            logger?.LogWarning("Ignoring variant folder '{Name}' in '{Folder}': not a valid folder name", relativeFolder, entryFolder);
            return null;
        }

        string variantFolder = Path.Combine(entryFolder, relativeFolder);
        if (!Directory.Exists(variantFolder))
        {
            logger?.LogDebug("Skipping variant '{Name}' in '{Folder}': folder does not exist", relativeFolder, entryFolder);
            return null;
        }
        // A reparse point could lead outside the entry folder even when the name itself is a
        // single segment, so links are refused before any validation.
        if (new DirectoryInfo(variantFolder).Attributes.HasFlag(FileAttributes.ReparsePoint))
        {
            logger?.LogWarning("Ignoring variant folder '{Name}' in '{Folder}': it's a symlink or junction", relativeFolder, entryFolder);
            return null;
        }

        try
        {
            return WallpaperSource.FromFolder(variantFolder);
        }
        catch (InvalidWallpaperException ex)
        {
            logger?.LogDebug("Skipping variant '{Name}' in '{Folder}': {Reason}", relativeFolder, entryFolder, ex.Message);
            return null;
        }
    }

    private const int MaxFolderNameLength = 100;

    /// <summary>True when <paramref name="name"/> is safe as a single path segment directly under another folder.</summary>
    private static bool IsSafeVariantFolderName(string? name) =>
        !string.IsNullOrWhiteSpace(name)
        && name is not ("." or "..")
        && name.Length <= MaxFolderNameLength
        && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
        && !name.Contains('/')
        && !name.Contains('\\');

    /// <summary>
    /// Files above 64 KiB, which is 65,536 bytes, are refused before being read, so a huge file is
    /// never loaded into memory.
    /// </summary>
    private const int MaxManifestBytes = 64 * 1024;
    private const int MaxTextLength = 120;

    private sealed record VariantEntry(string RatioText, string RelativeFolder, CropRule? Crop);

    private sealed record Manifest(
        string? Name,
        string? Category,
        string? Resolution,
        int? Fps,
        IReadOnlyList<VariantEntry>? Variants,
        IReadOnlyList<string>? AspectRatios,
        CropRule? Crop,
        int? Version)
    {
        public static readonly Manifest Empty = new(null, null, null, null, null, null, null, null);
    }

    private static Manifest ReadManifest(string folder, ILogger? logger)
    {
        string file = Path.Combine(folder, ManifestFileName);
        if (!File.Exists(file))
        {
            return Manifest.Empty;
        }

        try
        {
            // The length check and the read are both inside the try block because either one can
            // throw an IO or access error.
            if (new FileInfo(file).Length > MaxManifestBytes)
            {
                logger?.LogWarning("Ignoring oversized {Manifest} in '{Folder}'", ManifestFileName, folder);
                return Manifest.Empty;
            }

            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(file));
            JsonElement root = document.RootElement;
            // Valid JSON whose root is an array or a scalar is treated the same as having no
            // manifest.
            if (root.ValueKind != JsonValueKind.Object)
            {
                return Manifest.Empty;
            }

            return new Manifest(
                Text(root, "name"),
                Text(root, "category"),
                Text(root, "resolution"),
                Number(root, "fps"),
                VariantList(root, folder, logger),
                StringArray(root, "aspectRatios"),
                ParseCrop(root, folder, logger),
                Number(root, "version"));
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            logger?.LogWarning("Ignoring unreadable {Manifest} in '{Folder}': {Reason}", ManifestFileName, folder, ex.Message);
            return Manifest.Empty;
        }
    }

    private static string? Text(JsonElement root, string property)
    {
        if (!TryGetProperty(root, property, out JsonElement element) || element.ValueKind != JsonValueKind.String)
        {
            return null;
        }
        // Text is trimmed before the empty check, so a value of only whitespace counts as missing;
        // longer text is cut to 120 characters rather than rejected.
        string? value = element.GetString()?.Trim();
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }
        return value.Length <= MaxTextLength ? value : value[..MaxTextLength];
    }

    private static int? Number(JsonElement root, string property)
    {
        if (TryGetProperty(root, property, out JsonElement element)
            && element.ValueKind == JsonValueKind.Number
            && element.TryGetInt32(out int value)
            && value > 0)
        {
            return value;
        }
        return null;
    }

    private static IReadOnlyList<VariantEntry>? VariantList(JsonElement root, string entryFolder, ILogger? logger)
    {
        if (!TryGetProperty(root, "variants", out JsonElement element) || element.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        List<VariantEntry> entries = [];
        foreach (JsonProperty property in element.EnumerateObject())
        {
            // The shorthand maps a ratio straight to a folder name; an empty string or a value
            // that is neither a string nor an object is dropped without any log message.
            if (property.Value.ValueKind == JsonValueKind.String && property.Value.GetString() is { Length: > 0 } shorthand)
            {
                // Shorthand version for when we do not need to adjust the crop rule
                entries.Add(new VariantEntry(property.Name, shorthand.Trim(), null));
                continue;
            }
            if (property.Value.ValueKind == JsonValueKind.Object
                && TryGetProperty(property.Value, "folder", out JsonElement folderElement)
                && folderElement.ValueKind == JsonValueKind.String
                && folderElement.GetString() is { Length: > 0 } folder)
            {
                // Longhand version, when we need a crop rule
                entries.Add(new VariantEntry(property.Name, folder.Trim(), ParseCrop(property.Value, entryFolder, logger)));
                continue;
            }

            if (property.Value.ValueKind == JsonValueKind.Object)
            {
                logger?.LogWarning("Ignoring variant '{Ratio}' in '{Folder}': it has no 'folder'", property.Name, entryFolder);
            }
        }

        // An object that produced no usable entries yields null, so BuildVariants falls through to
        // aspectRatios or the resolution fallback instead of returning an empty list.
        return entries.Count > 0 ? entries : null;
    }

    /// <summary>
    /// Parses an optional <c>"crop"</c> member from <paramref name="container"/> (the root manifest object, or
    /// a single <c>variants</c> entry's object). Validates ranges (0..1) and falls back to 0.5
    /// when <c>minVisible</c> isn't specified. Returns null when absent OR invalid (the whole <c>crop</c>
    /// block is ignored with a warning rather than trusted half-way).
    /// </summary>
    private static CropRule? ParseCrop(JsonElement container, string entryFolder, ILogger? logger)
    {
        if (!TryGetProperty(container, "crop", out JsonElement element))
        {
            return null;
        }
        if (element.ValueKind != JsonValueKind.Object)
        {
            return Ignore("it must be an object like { \"focus\": [0.5, 0.5] }");
        }

        // A missing focus defaults to the centre, and only a focus that is present but malformed
        // rejects the whole crop.
        double focusX = CropRule.DefaultFocus;
        double focusY = CropRule.DefaultFocus;
        if (TryGetProperty(element, "focus", out JsonElement focusElement))
        {
            if (focusElement.ValueKind != JsonValueKind.Array || focusElement.GetArrayLength() != 2
                || !TryUnitInterval(focusElement[0], out focusX) || !TryUnitInterval(focusElement[1], out focusY))
            {
                return Ignore("'focus' must be two numbers from 0 to 1");
            }
        }

        double minVisible = CropRule.DefaultMinVisible;
        if (TryGetProperty(element, "minVisible", out JsonElement minVisibleElement))
        {
            // Zero is allowed by the unit-interval check but refused here, because a minimum
            // visible share of nothing is meaningless.
            if (!TryUnitInterval(minVisibleElement, out minVisible) || minVisible <= 0)
            {
                return Ignore("'minVisible' must be a number above 0 and at most 1");
            }
        }

        return new CropRule(focusX, focusY, minVisible);

        CropRule? Ignore(string reason)
        {
            logger?.LogWarning("Ignoring invalid 'crop' in '{Folder}': {Reason}", entryFolder, reason);
            return null;
        }
    }

    private static bool TryUnitInterval(JsonElement element, out double value)
    {
        // value is set before the checks so the out parameter is assigned even when the element is
        // not a number.
        value = 0;
        return element.ValueKind == JsonValueKind.Number && element.TryGetDouble(out value) && value >= 0 && value <= 1;
    }

    private static IReadOnlyList<string>? StringArray(JsonElement root, string property)
    {
        if (!TryGetProperty(root, property, out JsonElement element) || element.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        List<string> values = [];
        foreach (JsonElement item in element.EnumerateArray())
        {
            if (item.ValueKind == JsonValueKind.String && item.GetString() is { Length: > 0 } text)
            {
                // Emptiness is checked before trimming, so an entry of only spaces survives as an
                // empty string and is then rejected as an invalid ratio.
                values.Add(text.Trim());
            }
        }
        return values.Count > 0 ? values : null;
    }

    private static bool TryGetProperty(JsonElement root, string name, out JsonElement value)
    {
        // Property names match case-insensitively, so "FPS" and "fps" are both accepted; when a
        // name appears in more than one casing, the first one wins.
        foreach (JsonProperty property in root.EnumerateObject())
        {
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }
        value = default;
        return false;
    }

    private static long FolderSize(string folder)
    {
        try
        {
            // Files in every nested folder, variants included, are counted; any IO or access
            // failure makes the whole size 0 rather than a partial total.
            return new DirectoryInfo(folder)
                .EnumerateFiles("*", SearchOption.AllDirectories)
                .Sum(file => file.Length);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return 0;
        }
    }
}
