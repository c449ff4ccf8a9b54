using Microsoft.Extensions.Logging;

namespace Wallpaper.Core;

/// <summary>
/// Owns a single wallpaper lifecycle on one display: create surface, attach renderer, run, pause, resume, stop.
/// A <see cref="WallpaperStage"/> runs one of these per display.
/// </summary>
public sealed class WallpaperSession : ISessionGroup, IAsyncDisposable
{
    /// <summary>
    /// The session subscribes to display changes for its whole life and unsubscribes only in
    /// DisposeAsync, so an undisposed session stays reachable from the desktop host.
    /// </summary>
    private readonly IDesktopHost _desktop;
    private readonly Func<WallpaperSource, IWallpaperRenderer> _rendererFactory;
    private readonly ILogger<WallpaperSession> _logger;

    private IDesktopSurface? _surface;
    private IWallpaperRenderer? _renderer;
    private PixelRect? _content;
    /// <summary>
    /// True only when the session was applied without a target and not moved by Relayout since;
    /// only then does a display change move it onto the new primary display.
    /// </summary>
    private bool _followsPrimary;
    private bool _disposed;

    public WallpaperSession(
        IDesktopHost desktop,
        Func<WallpaperSource, IWallpaperRenderer> rendererFactory,
        ILogger<WallpaperSession> logger)
    {
        _desktop = desktop;
        _rendererFactory = rendererFactory;
        _logger = logger;
        _desktop.DisplaysChanged += OnDisplaysChanged;
    }

    public event EventHandler? StateChanged;

    public SessionState State { get; private set; } = SessionState.Idle;

    public WallpaperSource? Source { get; private set; }

    public PlaybackOptions Options { get; private set; } = new(60);

    public IWallpaperRenderer? Renderer => _renderer;

    public IDesktopSurface? Surface => _surface;

    /// <summary>One session is a one-element group; this lets it stand in for a <see cref="WallpaperStage"/>.</summary>
    IReadOnlyList<WallpaperSession> ISessionGroup.Sessions => [this];

    /// <summary>
    /// Stop whatever is running and put <paramref name="source"/> up on the primary display — which
    /// follows the primary display as the layout changes.
    /// </summary>
    public Task ApplyAsync(
        WallpaperSource source,
        PlaybackOptions options,
        CancellationToken cancellationToken = default) =>
        ApplyCoreAsync(source, options, target: null, content: null, cancellationToken);

    /// <summary>
    /// Put a <see cref="Placement"/> up on its own display. The session stays on that display.
    /// </summary>
    public Task ApplyAsync(Placement placement, PlaybackOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(placement);
        return ApplyCoreAsync(placement.Variant.Source, options, placement.Target, placement.Content, cancellationToken);
    }

    private async Task ApplyCoreAsync(
        WallpaperSource source,
        PlaybackOptions options,
        DisplayTarget? target,
        PixelRect? content,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(options);
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Starting and Stopping are in-flight transitions; applying over them would interleave two
        // teardowns or two starts on the same fields.
        if (State is SessionState.Starting or SessionState.Stopping)
        {
            throw new InvalidOperationException($"Cannot apply a wallpaper while the session is {State}.");
        }

        // Applying a new wallpaper always replaces the current one outright.
        await StopAsync();

        // Source and Options are set before anything can fail, so after a failed apply they still
        // name the wallpaper that was attempted even though the state is back to Idle.
        SetState(SessionState.Starting);
        Source = source;
        Options = options;

        _logger.LogInformation("Applying wallpaper {Folder} (target {TargetFps} fps)", source.FolderPath, options.TargetFps);

        try
        {
            // The primary display is read once here; later primary changes are handled by
            // OnDisplaysChanged, not by this method.
            var display = target ?? _desktop.GetDisplays().Primary;
            _followsPrimary = target is null;
            _content = content;

            _logger.LogInformation(
                "Target display {Device} bounds {Bounds}, content {Content}",
                display.DeviceName, display.Bounds, content?.ToString() ?? "fills it");

            _surface = await _desktop.CreateSurfaceAsync(display, cancellationToken: cancellationToken);
            // Handlers are attached before StartAsync so a loss or fault during start already
            // triggers a stop.
            _surface.Lost += OnSurfaceLost;

            _renderer = _rendererFactory(source);
            _renderer.Faulted += OnRendererFaulted;

            await _renderer.StartAsync(_surface, source, options, _content, cancellationToken);

            // Reveal the window only once the renderer actually has something to draw.
            _surface.Show();

            SetState(SessionState.Running);
            _logger.LogInformation("Wallpaper is running");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to apply wallpaper {Folder}", source.FolderPath);
            // The failure path tears down whatever part was created, which may be just the
            // surface, then rethrows so the caller still sees the original exception.
            await TearDownAsync();
            SetState(SessionState.Idle);
            throw;
        }
    }

    /// <summary>
    /// Put the wallpaper on hold instead of stopping it; <paramref name="mode"/> tells the
    /// renderer how to hold.
    /// </summary>
    public async Task PauseAsync(PauseMode mode)
    {
        if (State != SessionState.Running || _renderer is null)
        {
            throw new InvalidOperationException($"Cannot pause while the session is {State}.");
        }

        // The state changes only after the renderer has paused; if PauseAsync throws, the session
        // stays Running.
        await _renderer.PauseAsync(mode);
        SetState(SessionState.Paused);
        _logger.LogInformation("Wallpaper paused ({Mode})", mode);
    }

    public async Task ResumeAsync()
    {
        if (State != SessionState.Paused || _renderer is null)
        {
            throw new InvalidOperationException($"Cannot resume while the session is {State}.");
        }

        await _renderer.ResumeAsync();
        SetState(SessionState.Running);
        _logger.LogInformation("Wallpaper resumed");
    }

    /// <summary>
    /// Move this session onto another display without restarting it: the surface is moved and
    /// the renderer, if there is one, is given the new layout.
    /// </summary>
    public void Relayout(Placement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);

        var surface = _surface;
        if (surface is null || !surface.IsAlive)
        {
            throw new InvalidOperationException("No live surface to move.");
        }

        // The surface is moved before the renderer is told the new size, so the renderer never
        // lays out for a size the window does not yet have.
        surface.MoveTo(placement.Target);
        _content = placement.Content;
        // Now placed on an explicit display, it no longer follows the primary one.
        _followsPrimary = false;

        // A session stopped to a still has no renderer to relayout.
        _renderer?.SetLayout(placement.Target.Bounds.Size, placement.Content);
    }

    /// <summary>
    /// Adopt edited playback options and hand them to the renderer, if there is one.
    /// </summary>
    public void ApplyOptions(PlaybackOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        Options = options;
        _renderer?.ApplyOptions(options);
    }

    /// <summary>
    /// Freeze the current frame onto the desktop and release the renderer.
    /// </summary>
    public async Task StopToStillAsync()
    {
        // Paused is accepted as well as Running; a paused renderer is not paused again below.
        if (State is not (SessionState.Running or SessionState.Paused) || _renderer is not { } renderer || _surface is not { } surface)
        {
            throw new InvalidOperationException($"Cannot stop to a still frame while the session is {State}.");
        }

        byte[]? frame = null;
        try
        {
            // A null result (nothing rendered yet, or capture unsupported) and a thrown exception
            // both lead to the frozen-renderer path.
            frame = await renderer.CaptureFrameAsync();
        }
        catch (Exception ex)
        {
            // Not being able to capture a frame (e.g. the renderer faulted) falls back to the
            // "keep the renderer and just freeze it" path below.
            _logger.LogWarning(ex, "Capturing the current frame failed");
        }

        // In the frozen path the session reports Still while _renderer is kept, which is what
        // PlayAsync uses to decide between resuming and recreating.
        if (frame is null)
        {
            // No frame to put in the still: keep the renderer alive but frozen instead.
            _logger.LogWarning("No frame could be captured; keeping the renderer alive but frozen instead");
            if (State == SessionState.Running)
            {
                await renderer.PauseAsync(PauseMode.Freeze);
            }
        }
        else
        {
            // The still image is put up before the renderer is released, so the display never goes
            // blank between them.
            surface.ShowStillImage(frame);
            await ReleaseRendererAsync();
        }

        SetState(SessionState.Still);
        _logger.LogInformation(
            "Wallpaper stopped to a still frame ({Mode})",
            frame is null ? "renderer kept frozen" : "renderer released");
    }

    /// <summary>
    /// Get the wallpaper moving again after a stop-to-still: resumes the kept renderer when there
    /// is one, otherwise recreates it from the source and clears the still once it has started.
    /// </summary>
    public async Task PlayAsync(CancellationToken cancellationToken = default)
    {
        if (State != SessionState.Still || _surface is not { } surface || Source is not { } source)
        {
            throw new InvalidOperationException($"Cannot play while the session is {State}.");
        }

        // A kept renderer was frozen by StopToStillAsync (or was already paused), so resuming it
        // is enough; no new start is needed.
        if (_renderer is not null)
        {
            await _renderer.ResumeAsync();
            SetState(SessionState.Running);
            _logger.LogInformation("Wallpaper playing again (resumed the frozen renderer)");
            return;
        }

        // Start a fresh renderer first, so the still keeps showing until it has started.
        SetState(SessionState.Starting);
        var renderer = _rendererFactory(source);
        renderer.Faulted += OnRendererFaulted;
        // Stored before StartAsync so that a fault raised during start reaches the same stop path
        // as any other renderer fault.
        _renderer = renderer;

        try
        {
            await renderer.StartAsync(surface, source, Options, _content, cancellationToken);
            surface.ClearStillImage();
            SetState(SessionState.Running);
            _logger.LogInformation("Wallpaper playing again");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to restart the wallpaper; keeping the still frame");
            // On failure only the new renderer is released; the surface and its still image stay,
            // so the session returns to Still rather than Idle.
            await ReleaseRendererAsync();
            SetState(SessionState.Still);
            throw;
        }
    }

    public async Task StopAsync()
    {
        // Stopping from Stopping returns at once, so a re-entrant stop (e.g. from a failure
        // handler during teardown) does nothing instead of tearing down twice.
        if (State is SessionState.Idle or SessionState.Stopping)
        {
            return;
        }

        SetState(SessionState.Stopping);
        _logger.LogInformation("Stopping wallpaper");

        await TearDownAsync();

        SetState(SessionState.Idle);
        _logger.LogInformation("Wallpaper stopped");
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
        {
            return;
        }

        // Set before stopping so that an apply started while disposal is under way throws instead
        // of bringing up a new surface.
        _disposed = true;
        _desktop.DisplaysChanged -= OnDisplaysChanged;
        await StopAsync();
    }

    private async Task TearDownAsync()
    {
        // The renderer is stopped before the surface it draws into is disposed.
        await ReleaseRendererAsync();

        if (_surface is not null)
        {
            var surface = _surface;
            // The field is cleared and the handler detached before Dispose, so a Lost event raised
            // by the disposal itself cannot start another stop.
            _surface = null;
            surface.Lost -= OnSurfaceLost;
            try
            {
                surface.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Desktop surface failed to dispose cleanly");
            }
        }
    }

    private async Task ReleaseRendererAsync()
    {
        if (_renderer is null)
        {
            return;
        }

        var renderer = _renderer;
        // Cleared and unsubscribed before StopAsync, so a fault raised while stopping does not
        // re-enter the stop path.
        _renderer = null;
        renderer.Faulted -= OnRendererFaulted;

        try
        {
            await renderer.StopAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Renderer failed to stop cleanly");
        }
    }

    private void OnDisplaysChanged(object? sender, EventArgs e)
    {
        // Sessions placed on an explicit display ignore layout changes; their placement is changed
        // only through Relayout.
        if (!_followsPrimary || _surface is not { IsAlive: true } surface)
        {
            return;
        }

        try
        {
            var primary = _desktop.GetDisplays().Primary;
            if (primary == surface.Display)
            {
                return;
            }

            _logger.LogInformation("Primary display changed to {Bounds}; resizing wallpaper", primary.Bounds);
            surface.MoveTo(primary);
            // Null content means the renderer fills the whole surface, matching how a
            // primary-following session was started.
            _renderer?.SetLayout(primary.Bounds.Size, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to follow a display change; stopping wallpaper");
            StopAfterFailure();
        }
    }

    private void OnSurfaceLost(object? sender, EventArgs e)
    {
        _logger.LogWarning("Desktop surface was lost; stopping wallpaper");
        StopAfterFailure();
    }

    private void OnRendererFaulted(object? sender, RendererFaultedEventArgs e)
    {
        _logger.LogError(e.Exception, "Renderer faulted: {Reason}; stopping wallpaper", e.Reason);
        StopAfterFailure();
    }

    /// <summary>
    /// async void because it is called from event handlers; every exception is caught here, since
    /// an escaping one could not be observed by any caller.
    /// </summary>
    private async void StopAfterFailure()
    {
        try
        {
            await StopAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to stop wallpaper after an error");
        }
    }

    private void SetState(SessionState state)
    {
        // Repeated identical states raise no event, so listeners see only real transitions.
        if (State == state)
        {
            return;
        }

        State = state;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }
}
