/*
 * Tests FullscreenPauseCoordinator against a stage of two side-by-side screens that run the same
 * wallpaper, driven through FakeMonitor. States lists the session states in screen order, and each
 * renderer's log shows which pause mode was used. Scope decides whether only the covered screen or
 * every screen pauses. The coordinator resumes only what it paused itself, and its pause follows
 * an app that moves between screens.
 */
namespace Wallpaper.Core.Tests;

using Microsoft.Extensions.Logging.Abstractions;

public sealed class FullscreenPauseTests : IAsyncLifetime
{
    private static readonly DisplayTarget Left = new("D1", new PixelRect(0, 0, 1920, 1080), true);
    private static readonly DisplayTarget Right = new("D2", new PixelRect(1920, 0, 1920, 1080), false);

    private readonly TempDir _dir = new();
    private readonly Renderers _renderers = new();
    private readonly FakeMonitor _monitor = new();
    private readonly WallpaperStage _stage;
    private readonly FullscreenPauseCoordinator _coordinator;

    public FullscreenPauseTests()
    {
        // The factory keeps the renderers in creation order, so Created[0] and Created[1] belong
        // to the Left and Right sessions, which the plan lists in that order.
        _stage = new WallpaperStage(new FakeHost(Left, Right), _renderers.Create, NullLoggerFactory.Instance);
        _coordinator = new FullscreenPauseCoordinator(_stage, _monitor, NullLogger<FullscreenPauseCoordinator>.Instance);
    }

    private string States => string.Join(' ', _stage.Sessions.Select(s => s.State));

    public Task InitializeAsync()
    {
        var source = _dir.Wallpaper("w");
        var plan = new PlacementPlan(DisplayMode.Same,
            [.. new[] { Left, Right }.Select(t => new Placement(t, new WallpaperVariant(AspectRatio.Any, source, ""), null))],
            [], SpanProblem.None, null);
        return _stage.ApplyAsync(plan, new PlaybackOptions());
    }

    public Task DisposeAsync()
    {
        _coordinator.Dispose();
        _dir.Dispose();
        return Task.CompletedTask;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PausesTheCoveredDisplayWhileAnAppIsFullscreen(bool disabledWhilePaused)
    {
        _coordinator.Scope = PauseScope.CoveredScreen;

        _monitor.Set(true, Right.Bounds);
        Assert.Equal(("Running Paused", true), (States, _coordinator.IsPausedByPolicy));
        // Turning the coordinator off while its pause is active must not strand the session: the
        // later clear still resumes it.
        _coordinator.Enabled = !disabledWhilePaused;
        // No bounds are passed here, which ends the fullscreen state.
        _monitor.Set(false);

        Assert.Equal(("Running Running", false), (States, _coordinator.IsPausedByPolicy));
        Assert.Equal("start pause:Suspend resume", _renderers.Created[1].Log);
    }

    [Theory]
    [InlineData(true, PauseScope.All, "1920,0,1920,1080", "Paused Paused")]
    [InlineData(true, PauseScope.CoveredScreen, "", "Paused Paused")]
    [InlineData(true, PauseScope.CoveredScreen, "1900,0,100,100", "Paused Paused")]
    [InlineData(true, PauseScope.CoveredScreen, "0,0,10,10", "Paused Running")]
    [InlineData(false, PauseScope.All, "", "Running Running")]
    public void PausesWhatTheScopeCovers(bool enabled, PauseScope scope, string bounds, string expected)
    {
        (_coordinator.Enabled, _coordinator.Scope) = (enabled, scope);

        // With CoveredScreen, missing bounds pause both screens, and so does a rectangle from 1900
        // to 2000 that crosses the boundary at 1920. A rectangle inside the left screen pauses
        // only that screen.
        _monitor.Set(true, bounds == "" ? null : Screens.Parse(bounds)[0].Bounds);

        Assert.Equal(expected, States);
    }

    [Fact]
    public async Task ResumesOnlyItsOwnPauses()
    {
        // Session 0 is paused separately, with Freeze, before the app goes fullscreen.
        await _stage.Sessions[0].PauseAsync(PauseMode.Freeze);
        _coordinator.Scope = PauseScope.All;

        _monitor.Set(true);
        Assert.Equal(("Paused Paused", false), (States, _coordinator.IsPausedByPolicy));
        _monitor.Set(false);

        // Only the session the coordinator paused resumes. Session 0 keeps its Freeze pause, and
        // its renderer saw no further pause or resume.
        Assert.Equal("Paused Running", States);
        Assert.Equal("start pause:Freeze", _renderers.Created[0].Log);
    }

    [Fact]
    public void FollowsTheAppFromOneDisplayToAnother()
    {
        _coordinator.Scope = PauseScope.CoveredScreen;
        _monitor.Set(true, Right.Bounds);

        // Moving to the left screen resumes the right one and pauses the left one, and the right
        // renderer gets only one pause and one resume.
        _monitor.Set(true, Left.Bounds);

        Assert.Equal("Paused Running", States);
        Assert.Equal("start pause:Suspend resume", _renderers.Created[1].Log);
    }
}
