/*
 * Tests WallpaperLibrary.Scan over temp folders: which subfolders count as wallpapers, how
 * wallpaper.json fields are read, and how variants are chosen. A variants map with at least one
 * usable entry wins. Otherwise aspectRatios is used, and otherwise the resolution if it reduces to
 * a known shape. Variants whose folder lacks index.html or lies outside the wallpaper are dropped,
 * as are repeats of a shape already listed.
 */
namespace Wallpaper.Core.Tests;

public class LibraryTests
{
    [Fact]
    public void Scan_FindsWallpaperFoldersWithTheirManifestVariantsAndPreview()
    {
        using var dir = new TempDir();
        dir.Write("Vortex/index.html");
        const string manifest =
            """{ "name": "Vortex Deluxe", "category": "Space", "resolution": "2560x1440", "fps": 30, "version": 7 }""";
        dir.Write("Vortex/wallpaper.json", manifest);
        dir.Write("Vortex/preview.png", "png");
        dir.Write("Vortex/preview.jpg", "jpg");
        dir.Write("aurora/wallpaper.json", """{ "variants": { "16:9": "wide" } }""");
        dir.Write("aurora/wide/index.html");
        dir.Write("broken/index.html");
        dir.Write("broken/wallpaper.json", "{ not json");
        dir.Write("notes/readme.txt", "not a wallpaper");

        // notes has no index.html at any level and is skipped. broken's unreadable manifest still
        // gives a wallpaper named after its folder.
        var found = WallpaperLibrary.Scan(dir.Root);

        // The order ignores case, which puts Vortex after the lowercase names.
        Assert.Equal(["aurora", "broken", "Vortex"], found.Select(w => w.Id));
        var vortex = found[2];
        Assert.Equal(("Vortex Deluxe", "Space", "2560x1440", 30, 7),
            (vortex.Name, vortex.Category, vortex.Resolution, vortex.Fps, vortex.Version));
        // With both preview.png and preview.jpg present, the jpg is picked.
        Assert.Equal("preview.jpg", vortex.PreviewFileName);
        Assert.Equal(Path.Combine(dir.Root, "Vortex"), vortex.Source.FolderPath);
        // Vortex's one variant comes from its 2560x1440 resolution, which reduces to 16:9.
        Assert.Equal(new AspectRatio(16, 9), Assert.Single(vortex.Variants).Ratio);
        // Size counts every file in the folder, including the manifest and both previews, whose
        // contents together are "pngjpg".
        Assert.Equal("<html></html>".Length + manifest.Length + "pngjpg".Length, vortex.SizeBytes);
        // No root index.html: the first version is the main source.
        Assert.Equal(Path.Combine(dir.Root, "aurora", "wide"), found[0].Source.FolderPath);
        Assert.Equal("broken", found[1].Name);
    }

    /// <summary>
    /// Crop data that is out of range or incomplete drops the crop entirely, as with a single focus
    /// value, focus 1.5 or minVisible 0. An empty crop object gives the defaults 0.5, 0.5, 0.5.
    /// </summary>
    [Theory]
    // Explicit variants: shorthand and {folder, crop}; missing, unsafe, "any" and duplicate entries dropped.
    [InlineData("""{ "variants": { "16:9": "wide", "4:3": "box" } }""", "16:9@wide 4:3@box")]
    [InlineData("""{ "variants": { "16:9": { "folder": "wide", "crop": { "focus": [0.7, 0.2], "minVisible": 0.45 } } } }""",
        "16:9@wide(0.7,0.2,0.45)")]
    [InlineData("""{ "variants": { "16:9": { "folder": "wide", "crop": { "focus": [0.7] } }, "4:3": { "folder": "box", "crop": {} } } }""",
        "16:9@wide 4:3@box(0.5,0.5,0.5)")]
    [InlineData("""{ "variants": { "16:9": "wide", "32:18": "box", "any": "box", "4:3": "gone", "16:10": "../w/box", "5:4": "box" } }""",
        "16:9@wide 5:4@box")]
    [InlineData("""{ "variants": { "16:9": "gone" }, "aspectRatios": ["4:3"], "resolution": "1920x1080" }""", "")]
    [InlineData("""{ "variants": { "16:9": "wide" }, "aspectRatios": ["4:3"] }""", "16:9@wide")]
    // A variants map with no usable entry falls through to aspectRatios.
    [InlineData("""{ "variants": { "16:9": "" }, "aspectRatios": ["4:3", "bad", "any"], "crop": { "minVisible": 0.6 } }""",
        "4:3@(0.5,0.5,0.6) any@")]
    // Resolution fallback through the known shapes.
    [InlineData("""{ "resolution": "1366 × 768", "crop": { "focus": [0, 1], "minVisible": 1 } }""", "16:9@(0,1,1)")]
    [InlineData("""{ "resolution": "3440x1440", "crop": { "minVisible": 0 } }""", "21:9@")]
    [InlineData("""{ "resolution": "3000x1000" }""", "")]
    [InlineData("""{ "resolution": "1920x1080", "crop": { "focus": [1.5, 0.5] } }""", "16:9@")]
    public void Scan_BuildsVariantsByPriority(string manifest, string expected)
    {
        using var dir = new TempDir();
        dir.Write("w/index.html");
        dir.Write("w/wide/index.html");
        dir.Write("w/box/index.html");
        dir.Write("w/gone/readme.txt", "no index.html");
        dir.Write("w/wallpaper.json", manifest);

        // In the fall-through case, the empty folder string leaves the map with no usable entry,
        // so aspectRatios is used. 4:3 takes the manifest crop with focus defaulting to 0.5,0.5
        // and minVisible 0.6, "bad" is skipped, and any is kept without a crop.
        var variants = Assert.Single(WallpaperLibrary.Scan(dir.Root)).Variants;

        // Each variant prints as ratio@folder, adding focus x, focus y and minimum visible when it
        // has a crop. Nothing after @ means the wallpaper's own folder.
        Assert.Equal(expected, string.Join(' ', variants.Select(v => v.Crop is { } c
            ? FormattableString.Invariant($"{v.Ratio}@{v.RelativeFolder}({c.FocusX},{c.FocusY},{c.MinVisible})")
            : $"{v.Ratio}@{v.RelativeFolder}")));
        // Every variant must point at a folder holding index.html, so gone, which has only a
        // readme, never appears.
        Assert.All(variants, v => Assert.True(File.Exists(Path.Combine(v.Source.FolderPath, "index.html"))));
    }

    [Theory]
    [InlineData("""{ "NAME": "  Tidy  ", "Fps": 0, "version": "3" }""", "Tidy", null, null)]
    [InlineData("""{ "name": "   ", "fps": 2.5, "version": -1 }""", "w", null, null)]
    [InlineData("""["name"]""", "w", null, null)]
    [InlineData("""{ "fps": 240, "version": 2 }""", "w", 240, 2)]
    public void Scan_ReadsManifestFieldsLeniently(string manifest, string name, int? fps, int? version)
    {
        using var dir = new TempDir();
        dir.Write("w/index.html");
        dir.Write("w/wallpaper.json", manifest);

        var wallpaper = Assert.Single(WallpaperLibrary.Scan(dir.Root));

        // Keys match in any case, and the name is trimmed, falling back to the folder name when
        // blank. An fps of 0 or 2.5, a version written as a string or as -1, and a root that is
        // not an object all come out as absent.
        Assert.Equal((name, fps, version), (wallpaper.Name, wallpaper.Fps, wallpaper.Version));
    }

    [Fact]
    public void Scan_OfAMissingFolderIsEmpty()
    {
        // A folder that doesn't exist gives an empty list rather than an exception.
        Assert.Empty(WallpaperLibrary.Scan(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
    }
}
