/*
 * Checks how AspectRatio parses text, turns pixel sizes into shapes and ranks shapes for display.
 * Parsed ratios keep the numbers as written rather than reducing them, yet equality and hashing
 * compare by shape.
 */
namespace Wallpaper.Core.Tests;

public class AspectRatioTests
{
    [Theory]
    [InlineData("16:9", "16:9")]
    [InlineData(" 32 : 18 ", "32:18")]
    [InlineData("ANY", "any")]
    [InlineData("16x9", null)]
    [InlineData("0:9", null)]
    [InlineData("16:-9", null)]
    [InlineData("16:9:1", null)]
    [InlineData("a:b", null)]
    [InlineData("", null)]
    [InlineData(null, null)]
    public void TryParse_ReadsRatiosAsWrittenOrAny(string? text, string? expected)
    {
        bool ok = AspectRatio.TryParse(text, out var ratio);

        // A failed parse maps to null, so the expected string also serves as the verdict: null
        // cases must fail, and the others must print back trimmed, with ANY lowercased to any.
        Assert.Equal(expected, ok ? ratio.ToString() : null);
        Assert.Equal(expected == "any", ok && ratio.IsAny);
    }

    [Theory]
    [InlineData(1920, 1080, "16:9")]
    [InlineData(1366, 768, "16:9")]
    [InlineData(3440, 1440, "7:3")]
    [InlineData(2560, 1600, "16:10")]
    [InlineData(1080, 1920, "9:16")]
    [InlineData(3840, 1080, "64:18")]
    [InlineData(2000, 1998, "1000:999")]
    public void FromPixels_EqualsTheSameShapeHoweverWritten(int width, int height, string shape)
    {
        Assert.True(AspectRatio.TryParse(shape, out var ratio));

        var fromPixels = AspectRatio.FromPixels(width, height);

        Assert.Equal(ratio, fromPixels);
        // Hash codes are compared too, because equal values must hash alike. For example,
        // 3840x1080 reduces to 32:9 and must still match 64:18.
        Assert.Equal(ratio.GetHashCode(), fromPixels.GetHashCode());
    }

    [Fact]
    public void DisplayRank_PutsKnownShapesCommonestFirstAndOthersLast()
    {
        int[] ranks = [.. new[] { (16, 9), (16, 10), (21, 9), (4, 3), (9, 16), (7, 5) }
            .Select(r => AspectRatio.DisplayRank(new AspectRatio(r.Item1, r.Item2)))];

        // The shapes are listed in the expected order, so the sorted ranks equal the originals
        // only if no rank drops. Distinct rules out ties.
        Assert.Equal(ranks.Order(), ranks);
        Assert.Equal(ranks.Length, ranks.Distinct().Count());
        Assert.Equal(ranks[^1], AspectRatio.DisplayRank(AspectRatio.Any));
        // 32:18 shares 16:9's rank, so rank follows shape and not the written numbers. Any ranks
        // with the unlisted 7:5 at the end.
        Assert.Equal(ranks[0], AspectRatio.DisplayRank(new AspectRatio(32, 18)));
    }
}
