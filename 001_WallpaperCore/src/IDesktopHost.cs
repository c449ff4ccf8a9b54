namespace Wallpaper.Core;

public interface IDesktopHost : IDisposable
{
    event EventHandler DisplaysChanged;

    /// <summary>
    /// DisplayLayout.Primary is read from this result each time it is needed; it is not cached by
    /// the sessions.
    /// </summary>
    DisplayLayout GetDisplays();

    /// <summary>
    /// Creates the wallpaper surface for <paramref name="display"/>: a window covering that display,
    /// sized to it.
    /// </summary>
    Task<IDesktopSurface> CreateSurfaceAsync(
        DisplayTarget display,
        RgbColor? background = null,
        CancellationToken cancellationToken = default);
}
