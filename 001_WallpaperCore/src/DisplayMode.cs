namespace Wallpaper.Core;

/// <summary>
/// How a wallpaper is divided among the displays.
/// </summary>
public enum DisplayMode
{
    /// <summary>
    /// The same wallpaper, whole, on every display.
    /// </summary>
    SameOnEvery,

    /// <summary>
    /// One wallpaper stretched across the whole desktop, each display showing its own part of it.
    /// </summary>
    Span,
}
