namespace Wallpaper.Core;

/// <summary>Which wallpaper renders on which display.</summary>
/// <param name="Target">The display being covered.</param>
/// <param name="Variant">The rendering asset chosen for it.</param>
/// <param name="Content">
/// The pixel rectangle the asset is stretched over, relative to <paramref name="Target"/>'s top-left corner - it
/// can overhang <paramref name="Target"/>, and what overhangs is what the crop rule agreed to lose. Only a
/// cropped variant produces one; for an exact-ratio or ratio-agnostic variant it is null.
/// </param>
public sealed record Placement(DisplayTarget Target, WallpaperVariant Variant, PixelRect? Content);

/// <summary>A display that no version of a wallpaper could be placed on, and why.</summary>
/// <param name="Screen">The display that went unclaimed.</param>
/// <param name="Ratio">Its aspect ratio, the one piece of information that usually explains the failure.</param>
public sealed record UnplacedScreen(DisplayTarget Screen, AspectRatio Ratio);

/// <summary>What would appear, where, when a wallpaper is applied under a chosen display mode.</summary>
public sealed record PlacementPlan
{
    /// <summary>Creates a plan.</summary>
    public PlacementPlan(DisplayMode Mode, IReadOnlyList<Placement> Placements, IReadOnlyList<UnplacedScreen> Unplaced,
        SpanProblem SpanProblem, AspectRatio? SpanRatio)
    {
        // The lists are stored as given, not copied, so a caller that keeps and changes its list
        // changes the plan too.
        this.Mode = Mode;
        this.Placements = Placements;
        this.Unplaced = Unplaced;
        this.SpanProblem = SpanProblem;
        this.SpanRatio = SpanRatio;
    }

    /// <summary>The mode this plan was made for.</summary>
    public DisplayMode Mode { get; init; }

    /// <summary>Every display that can show the wallpaper, with the version it would use there.</summary>
    public IReadOnlyList<Placement> Placements { get; init; }

    /// <summary>Every display no version could be placed on, with its aspect ratio.</summary>
    public IReadOnlyList<UnplacedScreen> Unplaced { get; init; }

    /// <summary>
    /// Why spanning was unavailable, when it was the mode that was asked for. <see cref="SpanProblem.None"/> for a
    /// per-screen plan, and for a span that worked.
    /// </summary>
    /// <remarks>
    /// It stays at <see cref="SpanProblem.None"/> when a span failed and the caller fell back to per screen - the
    /// caller that did the falling back is the one with the reason.
    /// </remarks>
    public SpanProblem SpanProblem { get; init; }

    /// <summary>The ratio a spanned plan was built for, so the UI can quote it back. Null for a per-screen plan.</summary>
    public AspectRatio? SpanRatio { get; init; }

    /// <summary>True when nothing could be shown.</summary>
    public bool IsEmpty => Placements.Count == 0;

    /// <summary>
    /// True when <paramref name="other"/> has the same mode and puts the same wallpaper folders on the same display
    /// bounds with the same content rectangles, in the same order.
    /// </summary>
    public bool IsEquivalentTo(PlacementPlan? other) =>
        other is not null && Mode == other.Mode && Placements.Count == other.Placements.Count &&
        Placements.Zip(other.Placements).All(pair =>
            pair.First.Target.Bounds == pair.Second.Target.Bounds &&
            pair.First.Content == pair.Second.Content &&
            string.Equals(pair.First.Variant.Source.FolderPath, pair.Second.Variant.Source.FolderPath,
                StringComparison.OrdinalIgnoreCase));

    /// <summary>Splits the plan into its parts.</summary>
    public void Deconstruct(out DisplayMode Mode, out IReadOnlyList<Placement> Placements,
        out IReadOnlyList<UnplacedScreen> Unplaced, out SpanProblem SpanProblem, out AspectRatio? SpanRatio)
    {
        // Hands back the stored list references, the same ones the properties expose.
        Mode = this.Mode;
        Placements = this.Placements;
        Unplaced = this.Unplaced;
        SpanProblem = this.SpanProblem;
        SpanRatio = this.SpanRatio;
    }
}
