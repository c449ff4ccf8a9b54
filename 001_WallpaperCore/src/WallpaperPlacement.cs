namespace Wallpaper.Core;

/// <summary>Works out which painting goes on which display, and where the painting is on it.</summary>
/// <remarks>
/// One screen is simple. Several are not: displays of different ratios cannot all show the same asset well.
/// Choosing the best version for each display, and knowing which displays no version fits, is what this does.
///
/// Everything here is pure - a layout goes in, a plan comes out, nothing is opened or sent anywhere.
/// </remarks>
public static class WallpaperPlacement
{
    /// <summary>
    /// How far below a rule's <c>MinVisible</c> a share may fall and still count as meeting it. Shares are ratios
    /// of dimensions, so they carry floating-point error; without this, a display sitting at exactly the declared
    /// limit could be excluded by a few ulps.
    /// </summary>
    private const double ShareTolerance = 1e-9;

    // Absorbs floating-point error before a size is rounded up to whole pixels, so a size that is exactly whole
    // is not pushed up by one pixel.
    private const double SizeTolerance = 1e-6;

    /// <summary>
    /// The largest width or height a cropped content rectangle may have; a crop above it is never chosen.
    /// </summary>
    private const int MaxContentSide = 16_384;

    /// <summary>
    /// Plans how a wallpaper appears across <paramref name="layout"/> under <paramref name="mode"/>.
    /// </summary>
    /// <param name="wallpaper">The wallpaper, whose variants carry their ratios and crop rules.</param>
    /// <param name="layout">The attached displays.</param>
    /// <param name="mode">Whether to draw one copy across all displays, or one per display.</param>
    /// <param name="ratioOverride">
    /// A ratio to plan against instead of what the displays advertise. <see langword="null"/>, or a ratio that
    /// accepts any shape, reads each target's own bounds.
    /// </param>
    public static PlacementPlan Plan(LibraryWallpaper wallpaper, DisplayLayout layout, DisplayMode mode,
        AspectRatio? ratioOverride = null)
    {
        ArgumentNullException.ThrowIfNull(wallpaper);
        ArgumentNullException.ThrowIfNull(layout);

        if (mode == DisplayMode.Span)
        {
            // Span failing at layout level returns an empty plan carrying the layout's own problem
            // and no ratio.
            if (!layout.CanSpan)
                return new PlacementPlan(mode, [], [], layout.SpanProblem, null);

            var target = layout.SpanTarget;
            var ratio = RatioOf(target, ratioOverride);
            var placed = PlaceOn(wallpaper, target, ratio);
            // A span that fits no version still reports the ratio tried, so the UI can quote it.
            return placed is null
                ? new PlacementPlan(mode, [], [], SpanProblem.NoVersion, ratio)
                : new PlacementPlan(mode, [placed], [], SpanProblem.None, ratio);
        }

        var placements = new List<Placement>();
        var unplaced = new List<UnplacedScreen>();
        foreach (var screen in layout.Screens)
        {
            var ratio = RatioOf(screen, ratioOverride);
            if (PlaceOn(wallpaper, screen, ratio) is { } placed)
                placements.Add(placed);
            else
                unplaced.Add(new UnplacedScreen(screen, ratio));
        }

        return new PlacementPlan(mode, placements, unplaced, SpanProblem.None, null);
    }

    /// <summary>
    /// Plans <paramref name="preferred"/>, and when that plan shows nothing, plans the other mode instead - so a
    /// preview draws something, and <paramref name="fellBackFromSpan"/> tells the caller which view it is looking at.
    /// </summary>
    /// <remarks>
    /// When the other mode shows nothing either, the empty plan for <paramref name="preferred"/> is returned.
    /// </remarks>
    /// <param name="ratioOverride">A ratio to plan against instead of what the displays advertise; see <see cref="Plan"/>.</param>
    /// <param name="fellBackFromSpan">True when <paramref name="preferred"/> was Span and the per-screen plan was returned instead.</param>
    public static PlacementPlan PlanPreferring(LibraryWallpaper wallpaper, DisplayLayout layout,
        DisplayMode preferred, AspectRatio? ratioOverride, out bool fellBackFromSpan)
    {
        var plan = Plan(wallpaper, layout, preferred, ratioOverride);
        fellBackFromSpan = false;
        if (!plan.IsEmpty)
            return plan;

        var otherwise = preferred == DisplayMode.Span ? DisplayMode.Same : DisplayMode.Span;
        var other = Plan(wallpaper, layout, otherwise, ratioOverride);
        // Both empty returns the preferred mode's plan, keeping its span problem.
        if (other.IsEmpty)
            return plan;

        // When Same was preferred and Span is returned, the flag stays false; it only reports
        // falling back from Span.
        fellBackFromSpan = preferred == DisplayMode.Span;
        return other;
    }

    /// <summary>
    /// Chooses the rendering asset for one display, in preference order.
    /// </summary>
    /// <remarks>
    /// A version built for exactly this display's ratio wins outright. Failing that, a ratio-agnostic version is
    /// used, stretched over the whole display.
    ///
    /// Otherwise the versions with a crop rule are tried in display-rank order. One is placeable only when the
    /// share of the display it keeps reaches its rule's <c>MinVisible</c> and its cover rectangle stays within
    /// <see cref="MaxContentSide"/> on both sides. Among placeable versions, the one showing the larger fraction
    /// of the display wins; on a tie the earlier one in rank order stays. When none is placeable, the result is
    /// <see langword="null"/>.
    /// </remarks>
    public static Placement? PlaceOn(LibraryWallpaper wallpaper, DisplayTarget target, AspectRatio ratio)
    {
        ArgumentNullException.ThrowIfNull(wallpaper);
        ArgumentNullException.ThrowIfNull(target);

        // Exact-ratio versions are searched in stored order, not rank order, and ignore any crop
        // rule.
        if (wallpaper.Variants.FirstOrDefault(v => !v.Ratio.IsAny && v.Ratio.Equals(ratio)) is { } exact)
            return new Placement(target, exact, null);

        if (wallpaper.Variants.FirstOrDefault(v => v.Ratio.IsAny) is { } agnostic)
            return new Placement(target, agnostic, null);

        Placement? best = null;
        var bestShare = 0.0;
        foreach (var variant in wallpaper.Variants.OrderBy(v => AspectRatio.DisplayRank(v.Ratio)))
        {
            if (variant.Ratio.IsAny || variant.Crop is not { } crop)
                continue;

            var share = VisibleShare(target.Bounds.Size, variant.Ratio);
            // The tolerance lets a share a few ulps under MinVisible still pass. Ties with the
            // current best are skipped, so the earlier rank wins.
            if (share + ShareTolerance < crop.MinVisible || share <= bestShare)
                continue;

            var rect = CoverContent(target.Bounds.Size, variant.Ratio, crop);
            // Checked after the share test, so an oversized crop is dropped without displacing a
            // smaller placeable one already kept.
            if (rect.Width > MaxContentSide || rect.Height > MaxContentSide)
                continue;

            best = new Placement(target, variant, rect);
            bestShare = share;
        }

        return best;
    }

    /// <summary>
    /// The fraction of <paramref name="target"/> a painting of ratio <paramref name="painting"/> keeps visible once
    /// cover-cropped onto the whole display. Exactly 1 when its proportions already match, and less whenever they
    /// do not, which is exactly when the fill has to crop.
    /// </summary>
    public static double VisibleShare(PixelSize target, AspectRatio painting)
    {
        var display = (double)target.Width / target.Height;
        var shown = (double)painting.Width / painting.Height;
        // Example: a 16:9 display (1.778) with a 4:3 painting (1.333) keeps 1.333 / 1.778 = 0.75
        // of the painting's width.
        return Math.Min(display, shown) / Math.Max(display, shown);
    }

    /// <summary>
    /// Where a painting of ratio <paramref name="painting"/> sits once it is cover-cropped onto the display - the
    /// smallest rectangle of that ratio that keeps the display filled, positioned by the crop rule's focus point
    /// and never leaving a gap at any edge.
    /// </summary>
    /// <remarks>
    /// Never smaller than the target, and rounded up rather than rounded, so the content never falls short of the
    /// display.
    /// </remarks>
    public static PixelRect CoverContent(PixelSize target, AspectRatio painting, CropRule crop)
    {
        ArgumentNullException.ThrowIfNull(crop);
        var shown = (double)painting.Width / painting.Height;
        var display = (double)target.Width / target.Height;

        int width, height;
        // A wider painting keeps the display height and overhangs sideways; a taller one keeps the
        // width and overhangs vertically.
        if (shown >= display)
        {
            height = target.Height;
            // Example: height 1080 at 21:9 (2.333) gives 2520; subtracting the tolerance before
            // Ceiling keeps an exact 2520 from becoming 2521.
            width = Math.Max(target.Width, (int)Math.Ceiling(target.Height * shown - SizeTolerance));
        }
        else
        {
            width = target.Width;
            height = Math.Max(target.Height, (int)Math.Ceiling(target.Width / shown - SizeTolerance));
        }

        return new PixelRect(Offset(target.Width, width, crop.FocusX), Offset(target.Height, height, crop.FocusY), width, height);
    }

    /// <summary>
    /// Centres the focus point on the display, then clamps between target minus content and 0 so no
    /// edge shows a gap. Example: target 1920, content 2520, focus 0.5 gives 960 - 1260 = -300.
    /// </summary>
    private static int Offset(int targetLength, int contentLength, double focus) =>
        Math.Clamp((int)Math.Round(targetLength / 2.0 - focus * contentLength), targetLength - contentLength, 0);

    /// <summary>The ratio to plan <paramref name="target"/> under: an explicit override, else its own advertised ratio.</summary>
    private static AspectRatio RatioOf(DisplayTarget target, AspectRatio? ratioOverride)
    {
        // An override that accepts any shape is ignored here, so each target falls back to its own
        // bounds.
        if (ratioOverride is { IsAny: false } explicitRatio)
            return explicitRatio;

        return AspectRatio.FromPixels(target.Bounds.Width, target.Bounds.Height);
    }
}
