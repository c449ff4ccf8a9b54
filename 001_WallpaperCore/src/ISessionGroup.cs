namespace Wallpaper.Core;

/// <summary>
/// What the active wallpaper (or its preview) is made of: one <see cref="WallpaperSession"/> on
/// one screen, or a <see cref="WallpaperStage"/> with one session per display. Watching it through
/// this interface alone means never having to know how many screens are involved.
/// </summary>
public interface ISessionGroup
{
    event EventHandler? StateChanged;

    /// <summary>Every session, in display order.</summary>
    IReadOnlyList<WallpaperSession> Sessions { get; }
}
