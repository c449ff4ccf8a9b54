/*
 * Tests WallpaperStage, which runs one WallpaperSession per placement of a PlacementPlan and
 * reports a combined State. Each call goes to all sessions, and one failing display stops every
 * session and clears Plan. An apply arriving while another is still stopping the old sessions is
 * refused. TryRelayout moves existing sessions in place only when mode, source and placement count
 * are unchanged.
 */
namespace Wallpaper.Core.Tests;

using Microsoft.Extensions.Logging.Abstractions;

public sealed class StageTests : IDisposable
{
    private static readonly DisplayTarget Left = new("D1", new PixelRect(0, 0, 1920, 1080), true);
    private static readonly DisplayTarget Right = new("D2", new PixelRect(1920, 0, 1920, 1080), false);

    private readonly TempDir _dir = new();
    private readonly FakeHost _host = new(Left, Right);
    /// <summary>
    /// Each renderer captures a one-byte frame, so StopToStillAsync stops the renderers and
    /// PlayAsync later creates new ones.
    /// </summary>
    private readonly Renderers _renderers = new() { Setup = (r, _) => r.Frame = [1] };
    private readonly WallpaperStage _stage;
    private readonly WallpaperSource _source;

    public StageTests()
    {
        _stage = new WallpaperStage(_host, _renderers.Create, NullLoggerFactory.Instance);
        _source = _dir.Wallpaper("w");
    }

    public void Dispose() => _dir.Dispose();

    [Fact]
    public async Task RunsPausesStillsAndStopsEveryDisplayTogether()
    {
        await _stage.ApplyAsync(Plan(DisplayMode.Same, _source, Left, Right), new PlaybackOptions(30));
        Assert.Equal((SessionState.Running, 2), (_stage.State, _stage.Sessions.Count));
        // Surfaces are created in the plan's placement order.
        Assert.Equal([Left, Right], _host.Surfaces.Select(s => s.Display));
        await _stage.PauseAsync(PauseMode.Freeze);
        Assert.Equal(SessionState.Paused, _stage.State);
        await _stage.ResumeAsync();
        _stage.ApplyOptions(new PlaybackOptions(24));
        await _stage.StopToStillAsync();
        Assert.Equal(SessionState.Still, _stage.State);
        await _stage.PlayAsync();
        Assert.Equal(SessionState.Running, _stage.State);
        await _stage.StopAsync();

        Assert.Equal((SessionState.Idle, 0, (PlacementPlan?)null), (_stage.State, _stage.Sessions.Count, _stage.Plan));
        Assert.All(_host.Surfaces, s => Assert.True(s.Disposed));
        // The first two renderers, the original pair, each log the full sequence up to the capture
        // that stops them.
        Assert.Equal(["start pause:Freeze resume options:24 capture stop"],
            _renderers.Created.Take(2).Select(r => r.Log).Distinct());
        // The renderers that PlayAsync started only see start and stop.
        Assert.Equal(["start stop"], _renderers.Created.Skip(2).Select(r => r.Log).Distinct());
    }

    [Theory]
    [InlineData("lost")]
    [InlineData("faulted")]
    [InlineData("start")]
    public async Task OneFailingDisplayTakesEveryDisplayDown(string failure)
    {
        // Index 1 is the second renderer, the one for Right.
        _renderers.Setup = (r, i) => r.FailStart = failure == "start" && i == 1;
        int changes = 0;
        _stage.StateChanged += (_, _) => changes++;

        // For "lost" and "faulted" the apply succeeds, and the failure is raised afterwards.
        var error = await Record.ExceptionAsync(() => _stage.ApplyAsync(Plan(DisplayMode.Same, _source, Left, Right),
            new PlaybackOptions()));
        if (failure == "lost")
        {
            _host.Surfaces[1].RaiseLost();
        }
        else if (failure == "faulted")
        {
            _renderers.Created[1].RaiseFaulted();
        }

        Assert.Equal(failure == "start", error is InvalidOperationException);
        Assert.Equal((SessionState.Idle, 0, (PlacementPlan?)null), (_stage.State, _stage.Sessions.Count, _stage.Plan));
        Assert.All(_host.Surfaces, s => Assert.True(s.Disposed));
        Assert.All(_renderers.Created, r => Assert.EndsWith("stop", r.Log));
        // StateChanged fires at least twice in every case.
        Assert.True(changes >= 2);
    }

    [Fact]
    public async Task AnApplyWhileAnotherStopsTheOldSessionsIsRefused()
    {
        await _stage.ApplyAsync(Plan(DisplayMode.Same, _source, Left, Right), new PlaybackOptions());
        var stopping = new TaskCompletionSource();
        // Stop on the first renderer is held open, so the first re-apply is still stopping the old
        // sessions when the second apply arrives.
        _renderers.Created[0].Stopping = stopping.Task;

        Task first = _stage.ApplyAsync(Plan(DisplayMode.Same, _source, Left, Right), new PlaybackOptions());
        // The second apply is refused with an exception rather than queued.
        var second = await Record.ExceptionAsync(() => _stage.ApplyAsync(Plan(DisplayMode.Same, _source, Left), new PlaybackOptions()));
        stopping.SetResult();
        await first;

        Assert.IsType<InvalidOperationException>(second);
        // Only the first re-apply ran: two original renderers plus two new ones make four, across
        // two sessions.
        Assert.Equal((SessionState.Running, 2, 4), (_stage.State, _stage.Sessions.Count, _renderers.Created.Count));
    }

    /// <summary>
    /// With running sessions, a wider Right is moved in place. Once the stage is stilled, a wider
    /// display is refused but a smaller one is accepted. Changing the mode, the source or the
    /// number of placements is always refused.
    /// </summary>
    [Theory]
    [InlineData("wider", false, true)]
    [InlineData("wider", true, false)]
    [InlineData("smaller", true, true)]
    [InlineData("mode", false, false)]
    [InlineData("source", false, false)]
    [InlineData("count", false, false)]
    public async Task TryRelayout_MovesSettledSessionsWhenThePlanStillFits(string change, bool still, bool expected)
    {
        var before = Plan(DisplayMode.Same, _source, Left, Right);
        await _stage.ApplyAsync(before, new PlaybackOptions());
        if (still)
        {
            await _stage.StopToStillAsync();
        }

        var moved = Right with
        {
            Bounds = change == "smaller" ? new PixelRect(1920, 0, 1280, 720) : new PixelRect(1920, 0, 2560, 1080),
        };
        var after = change switch
        {
            "mode" => Plan(DisplayMode.Span, _source, Left, moved),
            "source" => Plan(DisplayMode.Same, _dir.Wallpaper("other"), Left, moved),
            "count" => Plan(DisplayMode.Same, _source, moved),
            _ => Plan(DisplayMode.Same, _source, Left, moved),
        };

        Assert.Equal(expected, _stage.TryRelayout(after));

        // Plan is replaced only when TryRelayout returns true.
        Assert.Same(expected ? after : before, _stage.Plan);
        Assert.Equal(expected ? moved : Right, _host.Surfaces[1].Display);
    }

    /// <summary>
    /// Each placement uses the Any ratio and no content, and the plan has no unplaced screens, no
    /// span problem and no span ratio.
    /// </summary>
    private static PlacementPlan Plan(DisplayMode mode, WallpaperSource source, params DisplayTarget[] targets) =>
        new(mode, [.. targets.Select(t => new Placement(t, new WallpaperVariant(AspectRatio.Any, source, ""), null))],
            [], SpanProblem.None, null);
}
