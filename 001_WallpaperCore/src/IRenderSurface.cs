namespace Wallpaper.Core;

/// <summary>
/// A bare rendering target: a window handle plus its current size.
/// </summary>
public interface IRenderSurface
{
    /// <summary>
    /// A native window handle for the renderer to draw into.
    /// </summary>
    nint Handle { get; }

    PixelSize Size { get; }
}
