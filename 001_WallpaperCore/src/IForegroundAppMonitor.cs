namespace Wallpaper.Core;

/// <summary>
/// Watches whether an app currently covers the whole desktop — the cue to hold the wallpaper still
/// while something full-screen (a game, a video, a presentation) is on top of it.
/// </summary>
public interface IForegroundAppMonitor : IDisposable
{
    /// <summary>
    /// True while a full-screen app owns the desktop.
    /// </summary>
    bool IsFullscreenAppActive { get; }

    /// <summary>
    /// The bounds of the display the full-screen app covers, while one is active.
    /// </summary>
    PixelRect? FullscreenMonitorBounds { get; }

    /// <summary>
    /// Raised when the full-screen state — or which display it covers — changes.
    /// </summary>
    event EventHandler? FullscreenAppChanged;
}
