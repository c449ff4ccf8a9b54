using Microsoft.Extensions.Logging;

namespace Wallpaper.Core;

/// <summary>
/// Owns the wallpaper across however many displays the <see cref="PlacementPlan"/> asks for: one
/// <see cref="WallpaperSession"/> per display, started, paused, resumed and stopped together.
/// </summary>
/// <remarks>
/// Applying a plan replaces the previous one outright, so an "apply" is always one complete
/// transaction: if a later display fails to start, every one that did start is stopped rather
/// than left showing an inconsistent picture.
/// </remarks>
public sealed class WallpaperStage : ISessionGroup, IAsyncDisposable
{
    private readonly IDesktopHost _desktop;
    private readonly Func<WallpaperSource, IWallpaperRenderer> _rendererFactory;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger<WallpaperStage> _logger;
    /// <summary>
    /// Kept in plan order: index i always belongs to Plan.Placements[i], which TryRelayout relies
    /// on.
    /// </summary>
    private readonly List<WallpaperSession> _sessions = [];

    /// <summary>
    /// Depth of the operations currently changing the sessions (applying, stopping). While one
    /// runs, a session going idle is not treated as a failure; the operation publishes the final
    /// state when it finishes.
    /// </summary>
    private int _changing;
    private bool _disposed;

    public WallpaperStage(IDesktopHost desktop, Func<WallpaperSource, IWallpaperRenderer> rendererFactory, ILoggerFactory loggerFactory)
    {
        _desktop = desktop;
        _rendererFactory = rendererFactory;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger<WallpaperStage>();
    }

    public event EventHandler? StateChanged;

    /// <summary>The current sessions, one per display the plan covered.</summary>
    public IReadOnlyList<WallpaperSession> Sessions => _sessions;

    /// <summary>What is on which display; null when nothing is up.</summary>
    public PlacementPlan? Plan { get; private set; }

    public PlaybackOptions Options { get; private set; } = new(60);

    /// <summary>
    /// The whole stage's state: the individual sessions' states, combined.
    /// </summary>
    public SessionState State
    {
        get
        {
            if (_sessions.Count == 0)
            {
                return SessionState.Idle;
            }

            // Precedence: any transition in progress wins, then Running, then Paused; Still is
            // reported only when every session is Still. For example, Running plus Still reads as
            // Running, and Still plus Idle reads as Idle.
            var states = _sessions.Select(s => s.State).ToList();
            if (states.Contains(SessionState.Starting))
            {
                return SessionState.Starting;
            }
            if (states.Contains(SessionState.Stopping))
            {
                return SessionState.Stopping;
            }
            if (states.Contains(SessionState.Running))
            {
                return SessionState.Running;
            }
            if (states.Contains(SessionState.Paused))
            {
                return SessionState.Paused;
            }
            return states.All(s => s == SessionState.Still) ? SessionState.Still : SessionState.Idle;
        }
    }

    /// <summary>
    /// Play <paramref name="plan"/> with <paramref name="options"/> on every display it covers.
    /// Replaces whatever was playing before.
    /// </summary>
    public async Task ApplyAsync(PlacementPlan plan, PlaybackOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(options);
        ObjectDisposedException.ThrowIf(_disposed, this);

        if (plan.IsEmpty)
        {
            throw new ArgumentException("A plan with nothing to show can't be applied.", nameof(plan));
        }

        // The check is on the combined state, so one session still starting blocks the whole
        // apply; so does a change still under way, even while it stops the old sessions and the
        // list is empty.
        if (_changing > 0 || State is SessionState.Starting or SessionState.Stopping)
        {
            throw new InvalidOperationException($"Cannot apply a wallpaper while the stage is {(_changing > 0 ? "changing" : State)}.");
        }

        await ChangeAsync(async () =>
        {
            // The old sessions are gone before the first new surface is created, so two wallpapers
            // never share a display.
            await StopSessionsAsync();

            Plan = plan;
            Options = options;
            _logger.LogInformation(
                "Applying a {Mode} plan with {Count} placement(s)", plan.Mode, plan.Placements.Count);

            try
            {
                // In order, one display at a time.
                foreach (var placement in plan.Placements)
                {
                    var session = new WallpaperSession(
                        _desktop, _rendererFactory, _loggerFactory.CreateLogger<WallpaperSession>());
                    session.StateChanged += OnSessionStateChanged;
                    // Added before ApplyAsync so that a session failing part-way is in the list
                    // and is cleaned up by the catch below.
                    _sessions.Add(session);

                    await session.ApplyAsync(placement, options, cancellationToken);
                }

                // Watch for any of them having stopped again already.
                if (_sessions.Any(s => s.State == SessionState.Idle))
                {
                    await StopSessionsAsync();
                    throw new InvalidOperationException("A wallpaper session stopped while the wallpaper was being applied.");
                }
            }
            catch
            {
                await StopSessionsAsync();
                throw;
            }
        });
    }

    public async Task PauseAsync(PauseMode mode)
    {
        RequireState(SessionState.Running, "pause");
        // The list is copied first, so sessions whose state changes during the loop do not alter
        // the iteration.
        foreach (var session in InState(SessionState.Running))
        {
            await session.PauseAsync(mode);
        }
    }

    public async Task ResumeAsync()
    {
        RequireState(SessionState.Paused, "resume");
        foreach (var session in InState(SessionState.Paused))
        {
            await session.ResumeAsync();
        }
    }

    /// <summary>
    /// Adopt a new plan for a wallpaper that is already up — a different display arrangement, or
    /// different framing — without restarting anything. Every session just moves.
    /// </summary>
    /// <returns>
    /// True when every session moved. False when the plan does not fit the sessions that are up —
    /// a different mode or count, a changed source, or a still session whose display changes
    /// shape — and the wallpaper has to be applied again the long way.
    /// </returns>
    /// <remarks>
    /// A session <b>stopped to a still</b> shows an image stretched over its whole display, so
    /// only its display's <i>aspect</i> has to stay the same. A <b>running</b> session's renderer
    /// is given the new layout.
    /// </remarks>
    public bool TryRelayout(PlacementPlan plan)
    {
        // The mode, placement count and session count must all match, because sessions are paired
        // with placements by index.
        if (Plan is null || Plan.Mode != plan.Mode || Plan.Placements.Count != plan.Placements.Count
            || _sessions.Count != plan.Placements.Count)
        {
            return false;
        }

        // Only settled wallpaper can be moved around. A change that is still starting or
        // shutting down has to be applied all over again.
        var state = State;
        if (state is not (SessionState.Running or SessionState.Paused or SessionState.Still))
        {
            return false;
        }

        for (var i = 0; i < _sessions.Count; i++)
        {
            // The source folder is compared case-insensitively, so a different casing of the same
            // path still counts as unchanged.
            if (!string.Equals(
                    Plan.Placements[i].Variant.Source.FolderPath,
                    plan.Placements[i].Variant.Source.FolderPath,
                    StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (_sessions[i].State == SessionState.Still)
            {
                // Held still: only a display of a different shape is too much to ask of it.
                var before = AspectRatio.FromPixels(Plan.Placements[i].Target.Bounds.Width, Plan.Placements[i].Target.Bounds.Height);
                var after = AspectRatio.FromPixels(plan.Placements[i].Target.Bounds.Width, plan.Placements[i].Target.Bounds.Height);
                if (!before.Equals(after))
                {
                    return false;
                }
            }
        }

        try
        {
            // If a Relayout throws part-way, the sessions before it have already moved while Plan
            // is left unchanged.
            for (var i = 0; i < _sessions.Count; i++)
            {
                _sessions[i].Relayout(plan.Placements[i]);
            }

            Plan = plan;
            StateChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to relayout sessions");
            return false;
        }
    }

    public async Task StopToStillAsync()
    {
        if (State is not (SessionState.Running or SessionState.Paused))
        {
            throw new InvalidOperationException($"Cannot stop to a still frame while the stage is {State}.");
        }

        // The sessions are captured as a list before the tasks start, and all of them stop to a
        // still at once rather than one after another.
        await Task.WhenAll(_sessions.Where(s => s.State is SessionState.Running or SessionState.Paused).ToList().Select(s => s.StopToStillAsync()));
    }

    public async Task PlayAsync(CancellationToken cancellationToken = default)
    {
        RequireState(SessionState.Still, "play");
        foreach (var session in InState(SessionState.Still))
        {
            await session.PlayAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Let every session pick up an edited <see cref="PlaybackOptions"/> without stopping anything.
    /// </summary>
    public void ApplyOptions(PlaybackOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        // No state check: settings may be edited whatever the stage is doing.
        Options = options;
        foreach (var session in _sessions)
        {
            session.ApplyOptions(options);
        }
    }

    public Task StopAsync() => ChangeAsync(StopSessionsAsync);

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        await StopAsync();
    }

    /// <summary>
    /// Runs an operation that replaces the sessions, and publishes the state once it is done.
    /// </summary>
    private async Task ChangeAsync(Func<Task> change)
    {
        // A counter rather than a flag, so nested changes (a stop run from inside an apply) do not
        // end suppression early.
        _changing++;
        try
        {
            await change();
        }
        finally
        {
            _changing--;
            // Raised even when the change throws, so listeners always see the final state.
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Stops whatever is playing, tidily: clears the sessions so nothing can see a half-stopped
    /// list, unsubscribes so a session winding down cannot be mistaken for an unexpected stop,
    /// then disposes each.
    /// </summary>
    private async Task StopSessionsAsync()
    {
        var sessions = _sessions.ToList();
        // The list is emptied and handlers detached before any disposal, so sessions going Idle
        // here are neither seen in Sessions nor taken as failures.
        _sessions.Clear();
        Plan = null;

        foreach (var session in sessions)
        {
            session.StateChanged -= OnSessionStateChanged;
        }

        await Task.WhenAll(sessions.Select(async session =>
        {
            try
            {
                // One session failing to dispose is logged and does not stop the others from being
                // disposed.
                await session.DisposeAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "A wallpaper session failed to stop cleanly");
            }
        }));
    }

    private List<WallpaperSession> InState(SessionState state) => _sessions.Where(s => s.State == state).ToList();

    private void RequireState(SessionState required, string action)
    {
        if (State != required)
        {
            throw new InvalidOperationException($"Cannot {action} while the stage is {State}.");
        }
    }

    private void OnSessionStateChanged(object? sender, EventArgs e)
    {
        // A session that goes idle while no operation of ours is running stopped on its own
        // (a lost surface, a faulted renderer): take the wallpaper off every screen.
        if (_changing == 0 && sender is WallpaperSession session
            && session.State == SessionState.Idle
            && _sessions.Contains(session))
        {
            _logger.LogWarning("A wallpaper session stopped on its own; taking the wallpaper off every screen");
            // Stopping every session keeps displays consistent: one failed display takes the whole
            // wallpaper down.
            StopAfterFailure();
        }

        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private async void StopAfterFailure()
    {
        try
        {
            await StopAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to stop the wallpaper after an error");
        }
    }
}
