/*
 * Drives WallpaperSession, which runs one renderer on one host surface. It uses a FakeHost with
 * two displays and a Renderers factory whose fakes record each call in Log. The tests follow the
 * states Idle, Running, Paused and Still and back to Idle. Apply, Relayout and ApplyOptions must
 * reach the surface and renderer. Display changes must move the surface only when no target was
 * given. A lost surface, a faulted renderer, a failing display query or a failing start must stop
 * and dispose everything.
 */
namespace Wallpaper.Core.Tests;

using Microsoft.Extensions.Logging.Abstractions;

public sealed class SessionTests : IDisposable
{
    private static readonly DisplayTarget Left = new("D1", new PixelRect(0, 0, 1920, 1080), false);
    /// <summary>
    /// Right is the primary display, so applying a bare source lands there.
    /// </summary>
    private static readonly DisplayTarget Right = new("D2", new PixelRect(1920, 0, 2560, 1080), true);

    private readonly TempDir _dir = new();
    private readonly FakeHost _host = new(Left, Right);
    private readonly Renderers _renderers = new();
    private readonly WallpaperSession _session;

    /// <summary>
    /// xUnit builds a fresh instance for each test, so each test gets its own session, host and
    /// temp directory.
    /// </summary>
    public SessionTests() =>
        _session = new WallpaperSession(_host, _renderers.Create, NullLogger<WallpaperSession>.Instance);

    public void Dispose() => _dir.Dispose();

    /// <summary>
    /// Single() also asserts that exactly one surface was created.
    /// </summary>
    private FakeSurface Surface => _host.Surfaces.Single();

    /// <summary>
    /// The first renderer created; tests that restart playback read Created[1] for the second.
    /// </summary>
    private FakeRenderer Renderer => _renderers.Created[0];

    [Fact]
    public async Task AppliesPausesResumesAndStopsOnThePrimaryDisplay()
    {
        var source = _dir.Wallpaper("w");

        await _session.ApplyAsync(source, new PlaybackOptions(30));
        Assert.Equal((SessionState.Running, Right, true), (_session.State, Surface.Display, Surface.Shown));
        // Applying a bare source passes no content rectangle to the renderer.
        Assert.Equal((30, (PixelRect?)null), (Renderer.Options!.TargetFps, Renderer.Content));
        await _session.PauseAsync(PauseMode.Suspend);
        Assert.Equal(SessionState.Paused, _session.State);
        await _session.ResumeAsync();
        Assert.Equal(SessionState.Running, _session.State);
        await _session.StopAsync();

        Assert.Equal(SessionState.Idle, _session.State);
        // The log proves that each session call reached the renderer once and in order.
        Assert.Equal("start pause:Suspend resume stop", Renderer.Log);
        Assert.True(Surface.Disposed);
    }

    [Fact]
    public async Task PlacementRelayoutAndOptionsReachTheSurfaceAndRenderer()
    {
        var source = _dir.Wallpaper("w");
        var content = new PixelRect(-300, 0, 2520, 1080);
        // The placement's target goes to the surface and its content rectangle goes to the
        // renderer.
        await _session.ApplyAsync(new Placement(Left, new WallpaperVariant(new AspectRatio(7, 3), source, ""), content),
            new PlaybackOptions());
        Assert.Equal((Left, content), (Surface.Display, Renderer.Content));

        var moved = new DisplayTarget("D3", new PixelRect(0, 1080, 1280, 1024), false);
        // Relayout with null content clears the rectangle and sends the new size as
        // "layout:1280x1024" without restarting the renderer.
        _session.Relayout(new Placement(moved, new WallpaperVariant(AspectRatio.Any, source, ""), null));
        _session.ApplyOptions(new PlaybackOptions(24));

        Assert.Equal((moved, (PixelRect?)null), (Surface.Display, Renderer.Content));
        Assert.Equal("start layout:1280x1024 options:24", Renderer.Log);
        Assert.Equal(24, _session.Options.TargetFps);
    }

    /// <summary>
    /// After a bare-source apply, the primary moving to D1 moves the surface and sends D1's size; a
    /// primary that stays on D2 sends nothing. A placed apply pins D2, so the primary moving is
    /// ignored. In the "relaid" case, the layout call comes from Relayout itself, and the display
    /// change then does nothing more.
    /// </summary>
    [Theory]
    [InlineData("primary", true, "D1", "start layout:1920x1080")]
    [InlineData("primary", false, "D2", "start")]
    [InlineData("placed", true, "D2", "start")]
    [InlineData("relaid", false, "D1", "start layout:1920x1080")]
    public async Task FollowsThePrimaryDisplayOnlyWhenAppliedWithoutATarget(
        string apply, bool primaryMoves, string device, string calls)
    {
        var source = _dir.Wallpaper("w");
        if (apply == "placed")
        {
            await _session.ApplyAsync(new Placement(Right, new WallpaperVariant(AspectRatio.Any, source, ""), null),
                new PlaybackOptions());
        }
        else
        {
            await _session.ApplyAsync(source, new PlaybackOptions());
        }

        if (apply == "relaid")
        {
            _session.Relayout(new Placement(Left, new WallpaperVariant(AspectRatio.Any, source, ""), null));
        }

        // primaryMoves true makes Left the primary display and Right not.
        _host.ChangeDisplays(Left with { IsPrimary = primaryMoves }, Right with { IsPrimary = !primaryMoves });

        Assert.Equal((SessionState.Running, device, calls), (_session.State, Surface.Display.DeviceName, Renderer.Log));
    }

    /// <summary>
    /// When capture yields a frame, the renderer is stopped, the still is shown, and PlayAsync
    /// starts a second renderer. With no frame or a throwing capture, the same renderer is frozen
    /// with pause:Freeze and later resumed. A session already suspended captures without pausing
    /// again.
    /// </summary>
    [Theory]
    [InlineData("frame", false, "start capture stop", "start")]
    [InlineData("none", false, "start capture pause:Freeze resume", "")]
    [InlineData("throws", false, "start capture pause:Freeze resume", "")]
    [InlineData("none", true, "start pause:Suspend capture resume", "")]
    public async Task StopsToAStillAndPlaysAgain(string capture, bool pausedFirst, string firstCalls, string secondCalls)
    {
        byte[] frame = [1, 2, 3];
        // Setup runs for each created renderer; its second argument, the renderer's index, is
        // unused here.
        _renderers.Setup = (r, _) => (r.Frame, r.FailCapture) = (capture == "frame" ? frame : null, capture == "throws");
        await _session.ApplyAsync(_dir.Wallpaper("w"), new PlaybackOptions());
        if (pausedFirst)
        {
            await _session.PauseAsync(PauseMode.Suspend);
        }

        await _session.StopToStillAsync();
        Assert.Equal(SessionState.Still, _session.State);
        Assert.Equal(capture == "frame" ? frame : null, Surface.Still);
        // After a captured still the session holds no renderer; otherwise it keeps the original
        // one.
        Assert.Same(capture == "frame" ? null : Renderer, _session.Renderer);
        await _session.PlayAsync();

        Assert.Equal(SessionState.Running, _session.State);
        Assert.Null(Surface.Still);
        Assert.Equal(firstCalls, Renderer.Log);
        Assert.Equal(secondCalls, _renderers.Created.Count > 1 ? _renderers.Created[1].Log : "");
    }

    [Theory]
    [InlineData("lost")]
    [InlineData("faulted")]
    [InlineData("displays")]
    public async Task StopsWhenTheSurfaceOrRendererFails(string failure)
    {
        await _session.ApplyAsync(_dir.Wallpaper("w"), new PlaybackOptions());

        switch (failure)
        {
            case "lost": Surface.RaiseLost(); break;
            case "faulted": Renderer.RaiseFaulted(); break;
            // The host's display query fails while handling the change, and the session treats
            // that as fatal.
            default: _host.FailGetDisplays = true; _host.RaiseDisplaysChanged(); break;
        }

        Assert.Equal(SessionState.Idle, _session.State);
        // Stop reaches the renderer exactly once after start.
        Assert.Equal("start stop", Renderer.Log);
        Assert.True(Surface.Disposed);
    }

    [Fact]
    public async Task AFailedStartTearsDownAndRethrows()
    {
        _renderers.Setup = (r, _) => r.FailStart = true;
        var source = _dir.Wallpaper("w");

        await Assert.ThrowsAsync<InvalidOperationException>(() => _session.ApplyAsync(source, new PlaybackOptions()));

        // State returns to Idle, but Source still holds the source that failed to start.
        Assert.Equal((SessionState.Idle, source), (_session.State, _session.Source));
        Assert.Equal("start stop", Renderer.Log);
        Assert.True(Surface.Disposed);
    }

    [Fact]
    public async Task AFailedRestartKeepsTheStill()
    {
        // Renderer 0 captures the frame [9], and renderer 1 (the restart) fails to start.
        _renderers.Setup = (r, i) => (r.Frame, r.FailStart) = (new byte[] { 9 }, i == 1);
        await _session.ApplyAsync(_dir.Wallpaper("w"), new PlaybackOptions());
        await _session.StopToStillAsync();

        await Assert.ThrowsAsync<InvalidOperationException>(() => _session.PlayAsync());

        // Unlike a failed first start, the still and its surface survive; only the new renderer is
        // stopped.
        Assert.Equal((SessionState.Still, false), (_session.State, Surface.Disposed));
        Assert.Equal([9], Surface.Still);
        Assert.Equal("start stop", _renderers.Created[1].Log);
    }

    [Fact]
    public async Task ASurfaceLostWhileStartingEndsTheApplyCleanly()
    {
        // The surface is lost from inside the renderer's start.
        _renderers.Setup = (r, _) => r.DuringStart = () => Surface.RaiseLost();

        // Record.ExceptionAsync is used because only the presence of an error is asserted, not its
        // type.
        var error = await Record.ExceptionAsync(() => _session.ApplyAsync(_dir.Wallpaper("w"), new PlaybackOptions()));

        Assert.Equal(SessionState.Idle, _session.State);
        Assert.True(Surface.Disposed);
        Assert.Equal("start stop", Renderer.Log);
        Assert.NotNull(error);
    }

    /// <summary>
    /// After StopAsync the state is Idle, so pause, still, play and relayout must throw. In the
    /// "resume" case the session stays Running, where resume is not allowed.
    /// </summary>
    [Theory]
    [InlineData("pause")]
    [InlineData("resume")]
    [InlineData("still")]
    [InlineData("play")]
    [InlineData("relayout")]
    public async Task RejectsActionsTheStateDoesNotAllow(string action)
    {
        await _session.ApplyAsync(_dir.Wallpaper("w"), new PlaybackOptions());
        if (action != "resume")
        {
            await _session.StopAsync();
        }

        Func<Task> act = action switch
        {
            "pause" => () => _session.PauseAsync(PauseMode.Freeze),
            "resume" => _session.ResumeAsync,
            "still" => _session.StopToStillAsync,
            "play" => () => _session.PlayAsync(),
            _ => () =>
            {
                // Source is still readable after the session stops.
                _session.Relayout(new Placement(Left, new WallpaperVariant(AspectRatio.Any, _session.Source!, ""), null));
                return Task.CompletedTask;
            },
        };

        await Assert.ThrowsAsync<InvalidOperationException>(act);
    }
}
