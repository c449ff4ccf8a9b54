/*
 * Tests how DisplayLayout orders screens and decides whether they form one rectangle that can be
 * spanned, and how SpanLayoutCopy words the result. Screens come from text through Screens.Layout,
 * with '*' marking the primary. Offsets of up to 16 pixels are snapped and reported as slack,
 * while larger offsets, overlaps, mixed sizes and L-shapes cannot span.
 */
namespace Wallpaper.Core.Tests;

public class DisplayLayoutTests
{
    private const string LineUp = " Line them up in Windows Settings → System → Display.";

    [Fact]
    public void Layout_OrdersScreensFindsThePrimaryAndSpansASnappedRow()
    {
        // The screens are given out of order and come back sorted by position. Names follow the
        // text order, so the primary, written third, is D3.
        var layout = Screens.Layout("1920,8,1920,1080 0,0,1920,1080 *0,0,1920,1080");

        Assert.Equal([new PixelRect(0, 0, 1920, 1080), new PixelRect(1920, 8, 1920, 1080)],
            layout.Screens.Select(s => s.Bounds));
        Assert.Equal(("D3", "D3"), (layout.Primary.DeviceName, layout.Screens[0].DeviceName));
        Assert.True(layout.CanSpan);
        // The span covers the union of both screens: 1920 + 1920 wide and 1080 + 8 tall, so the
        // 8-pixel drop is included.
        Assert.Equal(new DisplayTarget("span", new PixelRect(0, 0, 3840, 1088), false), layout.SpanTarget);
        Assert.Equal("8 pixels off — close enough to span.", SpanLayoutCopy.TogetherWhenSpannable(layout));
    }

    [Theory]
    [InlineData("*0,0,1920,1080", SpanProblem.SingleScreen, 0)]
    [InlineData("*0,0,1920,1080 1920,0,1920,1080 3840,0,1920,1080", SpanProblem.None, 0)]
    [InlineData("*0,0,1920,1080 0,1080,1920,1080", SpanProblem.None, 0)]
    [InlineData("*0,0,1920,1080 1920,16,1920,1080", SpanProblem.None, 16)]
    [InlineData("*0,0,1920,1080 10,1080,1920,1080", SpanProblem.None, 10)]
    [InlineData("*0,0,1920,1080 1920,10,1920,1080 3840,20,1920,1080", SpanProblem.None, 10)]
    [InlineData("*0,0,1920,1080 1920,17,1920,1080", SpanProblem.NotRectangular, 0)]
    [InlineData("*0,0,1920,1080 1920,0,1280,1024", SpanProblem.NotRectangular, 0)]
    [InlineData("*0,0,1920,1080 1920,10,1920,1080 0,1080,1920,1080", SpanProblem.NotRectangular, 0)]
    [InlineData("*0,0,1920,1080 1900,0,1920,1080", SpanProblem.NotRectangular, 0)]
    public void Layout_SpansOnlyARectangleAfterSnapping(string screens, SpanProblem problem, int slack)
    {
        var layout = Screens.Layout(screens);

        // Screens at heights 0, 10 and 20 report a slack of 10, not 20. An offset of 17 is past
        // the snapping limit.
        Assert.Equal((problem, slack, slack > 0), (layout.SpanProblem, layout.SlackPixels, layout.AlignedBySlack));
    }

    [Theory]
    [InlineData("*0,0,1920,1080 1920,0,1920,1080", "Wallpapers can span across them.")]
    [InlineData("*0,0,1920,1080 1900,0,1920,1080", "Your screens overlap in Windows display settings.")]
    [InlineData("*0,0,1920,1080 1920,100,1920,1080", "Screen 2 is 100 pixels lower than the main one." + LineUp)]
    [InlineData("0,0,1920,1080 1920,-100,1920,1080", "Screen 2 is 100 pixels higher than the main one." + LineUp)]
    [InlineData("-1920,-50,1920,1080 *0,0,1920,1080", "Screen 1 is 50 pixels higher than the main one." + LineUp)]
    [InlineData("*0,0,1920,1080 300,1080,1920,1080", "Screen 2 is 300 pixels to the right of the main one." + LineUp)]
    [InlineData("*0,0,1920,1080 1920,40,1920,1080 -200,1080,1920,1080",
        "Screen 3 is 40 pixels lower than the main one." + LineUp)]
    [InlineData("*0,0,1920,1080 1920,0,1280,1024",
        "Your screens don't form one rectangle (different sizes or an L-shape).")]
    public void Copy_TellsTheUserWhySpanningWorksOrNot(string screens, string expected)
    {
        var layout = Screens.Layout(screens);

        // Spannable layouts get the positive wording and the rest get the not-rectangular wording.
        // In the three-screen case only one misaligned screen is named, even though another is
        // also off.
        string text = layout.CanSpan
            ? SpanLayoutCopy.TogetherWhenSpannable(layout)
            : SpanLayoutCopy.NotRectangular(layout);

        Assert.Equal(expected, text);
    }
}
