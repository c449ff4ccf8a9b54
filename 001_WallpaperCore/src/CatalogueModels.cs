/*
 * Holds catalogue records for downloadable wallpapers, with static rules that choose an install
 * action and test aspect-ratio fit against the active display.
 */
namespace Wallpaper.Core;

public sealed record CatalogueEntry(
    string Id,
    int Version,
    string Name,
    string Category,
    string Resolution,
    int? Fps,
    IReadOnlyList<AspectRatio> Ratios,
    long SizeBytes,
    long UnpackedBytes,
    string Sha256,
    string PackagePath,
    string ThumbnailPath,
    string PreviewPath);

public sealed record CatalogueDocument(IReadOnlyList<CatalogueEntry> Wallpapers);

public static class CatalogueRules
{
    /// <summary>
    /// A missing local version counts as outdated, so it gives Update. For example, local 2 against
    /// catalogue 3 gives Update, and local 3 gives InLibrary.
    /// </summary>
    public static CatalogueInstallAction Action(bool inLibrary, int? localVersion, int catalogueVersion) =>
        !inLibrary ? CatalogueInstallAction.Download
        : localVersion is not int l || l < catalogueVersion ? CatalogueInstallAction.Update
        : CatalogueInstallAction.InLibrary;

    public static bool Fits(IReadOnlyList<AspectRatio> ratios, AspectRatio active)
    {
        // An empty ratio list never fits.
        if (ratios.Count == 0)
        {
            return false;
        }

        foreach (var r in ratios)
        {
            // An entry whose IsAny is set matches any active ratio.
            if (r.Equals(active) || r.IsAny)
            {
                return true;
            }
        }

        return false;
    }
}
