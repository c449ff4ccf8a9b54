namespace Wallpaper.Core;

public interface IWallpaperRenderer
{
    /// <summary>
    /// A fault makes the owning session stop, and in a stage that takes down every display.
    /// </summary>
    event EventHandler<RendererFaultedEventArgs>? Faulted;

    RendererState State { get; }

    /// <summary>
    /// Start rendering <paramref name="source"/> into <paramref name="surface"/>. <paramref name="content"/>
    /// positions the content within the surface instead of filling it — null fills it, which
    /// is what a single-display session does.
    /// </summary>
    Task StartAsync(
        IRenderSurface surface,
        WallpaperSource source,
        PlaybackOptions options,
        PixelRect? content,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// <paramref name="mode"/> picks what "holding" means: freeze on the current frame, or
    /// suspend rendering altogether.
    /// </summary>
    Task PauseAsync(PauseMode mode);

    Task ResumeAsync();

    /// <summary>
    /// Adopt a new layout — the surface resized, the content re-rectangled — without stopping.
    /// </summary>
    void SetLayout(PixelSize surfaceSize, PixelRect? content);

    /// <summary>
    /// Adopt edited playback options without starting over.
    /// </summary>
    void ApplyOptions(PlaybackOptions options);

    /// <summary>
    /// The most recently rendered frame as PNG bytes, or null if nothing has been rendered yet or
    /// capturing isn't supported by this renderer.
    /// </summary>
    Task<byte[]?> CaptureFrameAsync();

    Task StopAsync();
}

public enum RendererState
{
    NotStarted,
    Starting,
    Running,
    Paused,
    Stopped,
    Faulted
}
