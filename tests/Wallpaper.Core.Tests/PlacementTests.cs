/*
 * Exercises WallpaperPlacement, which matches a wallpaper's aspect-ratio versions to screens. Plan
 * and PlanPreferring build a PlacementPlan in one of two modes. Same mode places one version per
 * screen and lists screens that match nothing in Unplaced. Span mode places one version across the
 * union of all screens. PlaceOn chooses a version for a single target, and CoverContent and
 * VisibleShare compute where a cropped version sits and how much of it shows. Make builds test
 * wallpapers from a short text spec.
 */
namespace Wallpaper.Core.Tests;

using System.Globalization;

public class PlacementTests
{
    [Fact]
    public void Plan_PutsAVersionOnEachScreenOrOneAcrossThem()
    {
        using var dir = new TempDir();
        var wallpaper = Make(dir, "16:9 32:9");

        // The second screen is 1280x1024, which reduces to 5:4. No version matches it, so it lands
        // in Unplaced with that ratio.
        var perScreen = WallpaperPlacement.Plan(wallpaper, Screens.Layout("*0,0,1920,1080 1920,0,1280,1024"), DisplayMode.Same);
        // Two 1920x1080 screens side by side form a 3840x1080 span, which reduces to 32:9 and
        // matches the 32:9 version exactly.
        var span = WallpaperPlacement.Plan(wallpaper, Screens.Layout("*0,0,1920,1080 1920,0,1920,1080"), DisplayMode.Span);

        var placed = Assert.Single(perScreen.Placements);
        Assert.Equal(("D1", "16:9"), (placed.Target.DeviceName, placed.Variant.Ratio.ToString()));
        var unplaced = Assert.Single(perScreen.Unplaced);
        Assert.Equal(("D2", new AspectRatio(5, 4)), (unplaced.Screen.DeviceName, unplaced.Ratio));
        var spanned = Assert.Single(span.Placements);
        // The span target is the union rectangle of both screens, with IsPrimary false. An exact
        // match needs no crop, so Content is null.
        Assert.Equal(new DisplayTarget("span", new PixelRect(0, 0, 3840, 1080), false), spanned.Target);
        Assert.Equal((new AspectRatio(32, 9), new AspectRatio(32, 9)), (spanned.Variant.Ratio, span.SpanRatio));
        Assert.Null(spanned.Content);
    }

    /// <summary>
    /// Each expected string reads "Mode fellBack ratios SpanProblem". Span preferred on unequal
    /// screens ends in Same with fellBack True. Same preferred with only a 32:9 version ends in
    /// Span with fellBack False. Span with only a 4:3 version places nothing and reports NoVersion,
    /// or SingleScreen when there is one screen. A "4:3" override picks the 4:3 version on a 16:9
    /// screen, while "any" keeps the 16:9 one.
    /// </summary>
    [Theory]
    [InlineData(DisplayMode.Span, "*0,0,1920,1080 1920,0,1280,1024", "16:9", "", "Same True 16:9 None")]
    [InlineData(DisplayMode.Same, "*0,0,1920,1080 1920,0,1920,1080", "32:9", "", "Span False 32:9 None")]
    [InlineData(DisplayMode.Same, "*0,0,1920,1080 1920,0,1920,1080", "16:9 32:9", "", "Same False 16:9,16:9 None")]
    [InlineData(DisplayMode.Span, "*0,0,1920,1080 1920,0,1920,1080", "4:3", "", "Span False  NoVersion")]
    [InlineData(DisplayMode.Span, "*0,0,1920,1080", "4:3", "", "Span False  SingleScreen")]
    [InlineData(DisplayMode.Same, "*0,0,1920,1080", "16:9 4:3", "4:3", "Same False 4:3 None")]
    [InlineData(DisplayMode.Same, "*0,0,1920,1080", "16:9 4:3", "any", "Same False 16:9 None")]
    public void PlanPreferring_FallsBackToTheOtherModeOnlyWhenNothingShows(
        DisplayMode preferred, string screens, string variants, string ratioOverride, string expected)
    {
        using var dir = new TempDir();
        // An empty string fails to parse, which means there is no ratio override.
        AspectRatio? ratio = AspectRatio.TryParse(ratioOverride, out var parsed) ? parsed : null;

        var plan = WallpaperPlacement.PlanPreferring(Make(dir, variants), Screens.Layout(screens), preferred, ratio,
            out bool fellBack);

        Assert.Equal(expected,
            $"{plan.Mode} {fellBack} {string.Join(',', plan.Placements.Select(p => p.Variant.Ratio))} {plan.SpanProblem}");
    }

    /// <summary>
    /// An exact ratio wins, then an "any" version, then the cropped version showing the largest
    /// share, and only if that share reaches its MinVisible. On 1920x1080, 4:3 shows 0.75, so ~0.75
    /// passes and ~0.8 fails. 3:2 shows 1080/1280 ≈ 0.84, so it beats 4:3. 16:10 shows 1080/1200 =
    /// 0.9. A 1366x768 screen takes 16:9 with no crop.
    /// </summary>
    [Theory]
    [InlineData(1920, 1080, "7:3~0.5 any 16:9", "16:9")]
    [InlineData(1920, 1080, "7:3~0.5 any", "any")]
    [InlineData(1920, 1080, "4:3~0.5 3:2~0.5", "3:2 cropped")]
    [InlineData(1920, 1080, "16:10~0.5 4:3~0.5", "16:10 cropped")]
    [InlineData(1920, 1080, "4:3~0.75", "4:3 cropped")]
    [InlineData(1920, 1080, "4:3~0.8", "none")]
    [InlineData(1920, 1080, "4:3", "none")]
    [InlineData(1366, 768, "4:3~0.5 16:9", "16:9")]
    [InlineData(17000, 1000, "16:9~0.1", "none")]
    public void PlaceOn_PrefersExactThenAnyThenTheLargestVisibleCrop(
        int width, int height, string variants, string expected)
    {
        using var dir = new TempDir();
        var target = new DisplayTarget("D1", new PixelRect(0, 0, width, height), true);

        var placement = WallpaperPlacement.PlaceOn(Make(dir, variants), target, AspectRatio.FromPixels(width, height));

        Assert.Equal(expected, placement is null ? "none" : placement.Variant.Ratio + (placement.Content is null ? "" : " cropped"));
        // When a crop was used, Content must equal what CoverContent gives for the same size,
        // ratio and rule.
        if (placement is { Content: not null, Variant.Crop: { } crop })
        {
            Assert.Equal(WallpaperPlacement.CoverContent(target.Bounds.Size, placement.Variant.Ratio, crop), placement.Content);
        }
    }

    /// <summary>
    /// For 21:9 on 1920x1080, the height fills 1080, so the width becomes 2520 and 600 px are
    /// hidden. A focus of 0.5 shifts the content by -300, 0 keeps its left edge at 0, and 1 shifts
    /// it by -600. For 4:3, the width fills 1920 and the height becomes 1440, so focus 0.5 gives a
    /// y of -180. The share is 1920/2520 ≈ 0.7619.
    /// </summary>
    [Theory]
    [InlineData(1920, 1080, "21:9", 0.5, 0.5, -300, 0, 2520, 1080, 0.7619)]
    [InlineData(1920, 1080, "21:9", 0, 0, 0, 0, 2520, 1080, 0.7619)]
    [InlineData(1920, 1080, "21:9", 1, 1, -600, 0, 2520, 1080, 0.7619)]
    [InlineData(1920, 1080, "4:3", 0.5, 0.5, 0, -180, 1920, 1440, 0.75)]
    [InlineData(1920, 1080, "16:9", 0.5, 0.5, 0, 0, 1920, 1080, 1)]
    [InlineData(1366, 768, "16:9", 0.5, 0.5, 0, 0, 1366, 769, 0.9995)]
    public void CoverContent_FillsTheDisplayAroundTheFocus(int width, int height, string ratio, double focusX, double focusY,
        int x, int y, int contentWidth, int contentHeight, double share)
    {
        // The parse result is ignored, so every ratio in the data must parse.
        AspectRatio.TryParse(ratio, out var painting);
        var size = new PixelSize(width, height);

        Assert.Equal(new PixelRect(x, y, contentWidth, contentHeight),
            WallpaperPlacement.CoverContent(size, painting, new CropRule(focusX, focusY, 0.5)));
        Assert.Equal(share, WallpaperPlacement.VisibleShare(size, painting), 4);
    }

    /// <summary>"16:9 4:3~0.6 any": one version per ratio, "~n" gives it a centred crop rule with MinVisible n.</summary>
    private static LibraryWallpaper Make(TempDir dir, string variants)
    {
        // Token i becomes a variant whose file and name are "v"+i. A "~n" suffix adds a centred
        // CropRule with MinVisible n.
        var list = variants.Split(' ').Select((token, i) =>
        {
            string[] parts = token.Split('~');
            AspectRatio.TryParse(parts[0], out var ratio);
            // The invariant culture makes "0.5" parse the same way under any locale.
            var crop = parts.Length > 1 ? new CropRule(0.5, 0.5, double.Parse(parts[1], CultureInfo.InvariantCulture)) : null;
            return new WallpaperVariant(ratio, dir.Wallpaper("v" + i), "v" + i) { Crop = crop };
        }).ToList();
        // The first variant's source doubles as the wallpaper's main source.
        return new LibraryWallpaper("w", "w", list[0].Source) { Variants = list };
    }
}
