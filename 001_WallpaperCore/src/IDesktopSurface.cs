namespace Wallpaper.Core;

public interface IDesktopSurface : IRenderSurface, IDisposable
{
    event EventHandler? Lost;

    /// <summary>
    /// Compared with the current primary display to decide whether a display change needs a move.
    /// </summary>
    DisplayTarget Display { get; }

    /// <summary>
    /// Relayout and the display-change handler act only on a surface that reports itself alive.
    /// </summary>
    bool IsAlive { get; }

    /// <summary>
    /// Reveal the surface. Kept separate from creation so a surface is only shown once the
    /// renderer has something to draw into it.
    /// </summary>
    void Show();

    /// <summary>Move the surface onto <paramref name="display"/>, sized to it.</summary>
    void MoveTo(DisplayTarget display);

    /// <summary>Show <paramref name="png"/> as a still picture on the surface.</summary>
    void ShowStillImage(byte[] png);

    /// <summary>Take the still picture off the surface again.</summary>
    void ClearStillImage();
}
