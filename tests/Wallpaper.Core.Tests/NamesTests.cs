/*
 * Pins the persisted names of DisplayMode and PauseScope. ToName must map the members, in
 * GetValues order, to "same"/"span" and to "all"/"covered". TryParse must turn each name back into
 * the same member.
 */
namespace Wallpaper.Core.Tests;

public class NamesTests
{
    [Fact]
    public void PersistedNamesRoundTrip()
    {
        Assert.Equal(["same", "span"], Enum.GetValues<DisplayMode>().Select(DisplayModeNames.ToName));
        Assert.Equal(["all", "covered"], Enum.GetValues<PauseScope>().Select(PauseScopeNames.ToName));
        Assert.All(Enum.GetValues<DisplayMode>(), mode =>
            Assert.Equal((true, mode), (DisplayModeNames.TryParse(DisplayModeNames.ToName(mode), out var back), back)));
        Assert.All(Enum.GetValues<PauseScope>(), scope =>
            Assert.Equal((true, scope), (PauseScopeNames.TryParse(PauseScopeNames.ToName(scope), out var back), back)));
    }

    [Theory]
    [InlineData("Span")]
    [InlineData("SAME")]
    [InlineData("All")]
    [InlineData("Covered")]
    [InlineData(" span")]
    [InlineData("coveredscreen")]
    [InlineData("")]
    [InlineData(null)]
    public void UnknownOrMiscasedNamesAreRejected(string? name)
    {
        // Parsing is exact, so wrong case, a leading space, a longer word, empty and null all
        // fail. In each case the out value is left at Same or All.
        Assert.Equal((false, DisplayMode.Same), (DisplayModeNames.TryParse(name, out var mode), mode));
        Assert.Equal((false, PauseScope.All), (PauseScopeNames.TryParse(name, out var scope), scope));
    }
}
