namespace Wallpaper.Core;

using System.Collections.Generic;
using Microsoft.Extensions.Logging;

/// <summary>
/// Pauses wallpapers while another application is fullscreen, and remembers exactly which
/// pauses it made, so resuming can't undo one the user took themselves.
/// </summary>
/// <remarks>
/// The coordinator subscribes to the sessions and to the monitor in its constructor, so it is
/// <see cref="IDisposable"/>. Disposing it unsubscribes.
/// </remarks>
public sealed class FullscreenPauseCoordinator : IDisposable
{
    private readonly ISessionGroup _sessions;
    private readonly IForegroundAppMonitor _monitor;
    private readonly ILogger<FullscreenPauseCoordinator> _logger;

    /// <summary>
    /// Holds only sessions this coordinator paused. Resumes draw from this set, so a pause the user
    /// made is never resumed here.
    /// </summary>
    private readonly HashSet<WallpaperSession> _pausedByPolicy = [];

    private bool _disposed;

    public FullscreenPauseCoordinator(
        ISessionGroup sessions,
        IForegroundAppMonitor monitor,
        ILogger<FullscreenPauseCoordinator> logger)
    {
        _sessions = sessions;
        _monitor = monitor;
        _logger = logger;
        _sessions.StateChanged += OnSessionStateChanged;
        _monitor.FullscreenAppChanged += OnFullscreenAppChanged;
    }

    /// <summary>
    /// Whether this coordinator reacts at all; on by default. When it is off, it makes no new
    /// pauses, but still resumes its own pauses once the fullscreen application is gone.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>Which displays count as covered; see <see cref="PauseScope"/>.</summary>
    public PauseScope Scope { get; set; }

    /// <summary>
    /// Whether <see cref="ReevaluateAsync"/> currently has anything to do: the coordinator
    /// is on, and a fullscreen application is active.
    /// </summary>
    public bool WouldReevaluate => Enabled && _monitor.IsFullscreenAppActive;

    /// <summary>
    /// True when this coordinator holds pauses and every paused session is one it paused.
    /// </summary>
    public bool IsPausedByPolicy
    {
        get
        {
            // False if any paused session was paused by someone else. A user's pause takes
            // precedence.
            return _pausedByPolicy.Count > 0
                   && _sessions.Sessions.Where(s => s.State == SessionState.Paused).All(_pausedByPolicy.Contains);
        }
    }

    private void OnSessionStateChanged(object? sender, EventArgs e)
    {
        // Forget sessions that are no longer paused or no longer part of the group.
        _pausedByPolicy.RemoveWhere(s => s.State != SessionState.Paused || !_sessions.Sessions.Contains(s));
    }

    /// <summary>
    /// Resumes policy pauses on screens the fullscreen application no longer covers, then pauses
    /// running sessions it does cover.
    /// </summary>
    /// <remarks>
    /// Does nothing when disposed, when disabled, or when no fullscreen application is active.
    /// </remarks>
    public async Task ReevaluateAsync()
    {
        // Resumes that follow the fullscreen app going away happen in OnFullscreenAppChanged, not
        // here.
        if (_disposed || !Enabled || !_monitor.IsFullscreenAppActive)
        {
            return;
        }

        // Resumes go first, then pauses, each awaited in turn.
        foreach (WallpaperSession released in _pausedByPolicy
            .Where(s => !IsCovered(s))
            .ToList())
        {
            _logger.LogInformation(
                "The fullscreen application moved off {Bounds}; resuming the wallpaper there",
                released.Surface?.Display.Bounds);
            await released.ResumeAsync();
        }

        foreach (WallpaperSession session in _sessions.Sessions
            .Where(s => s.State == SessionState.Running && IsCovered(s))
            .ToList())
        {
            _logger.LogInformation(
                "Fullscreen application detected in the foreground; pausing the wallpaper on {Bounds}", session.Surface?.Display.Bounds);
            await session.PauseAsync(PauseMode.Suspend);
            // Recorded only after PauseAsync finishes. If it throws, the session is never recorded
            // as a policy pause.
            _pausedByPolicy.Add(session);
        }
    }

    /// <summary>
    /// async void: an exception that escaped would not reach any caller, so everything is caught
    /// and logged below.
    /// </summary>
    private async void OnFullscreenAppChanged(object? sender, EventArgs e)
    {
        // Nothing awaits this handler, so failures are logged here.
        if (!Enabled && _monitor.IsFullscreenAppActive)
        {
            return;
        }

        try
        {
            if (_monitor.IsFullscreenAppActive)
            {
                await ReevaluateAsync();
                return;
            }

            // Resume what this policy paused and what is still paused. A copy is iterated,
            // because resuming removes from the set via StateChanged.
            foreach (WallpaperSession owed in _pausedByPolicy.ToList())
            {
                if (owed.State == SessionState.Paused)
                {
                    _logger.LogInformation("Fullscreen application is gone; resuming the wallpaper on {Bounds}", owed.Surface?.Display.Bounds);
                    await owed.ResumeAsync();
                }
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to react to a fullscreen application change");
        }
    }

    /// <summary>Whether the session's screen counts as covered by the fullscreen application, per <see cref="Scope"/>.</summary>
    /// <remarks>With <see cref="PauseScope.All"/>, every screen is covered. Otherwise a screen is covered when its bounds intersect the fullscreen monitor's bounds. A screen also counts as covered when either set of bounds is unknown.</remarks>
    private bool IsCovered(WallpaperSession session)
    {
        // Unknown monitor bounds or a session without a surface fall through to covered. Such
        // sessions get paused instead of being left running.
        if (Scope != PauseScope.All)
        {
            PixelRect? monitorBounds = _monitor.FullscreenMonitorBounds;
            if (monitorBounds is { } bounds && session.Surface is { } surface)
            {
                return surface.Display.Bounds.IntersectsWith(bounds);
            }
        }

        return true;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Set before unsubscribing, so an in-flight handler that calls ReevaluateAsync afterwards
        // does nothing.
        _disposed = true;
        _sessions.StateChanged -= OnSessionStateChanged;
        _monitor.FullscreenAppChanged -= OnFullscreenAppChanged;
    }
}
