/*
 * PauseMode picks how a renderer holds: keep the current frame, or suspend rendering.
 */
namespace Wallpaper.Core;

public enum PauseMode
{
    Freeze,
    Suspend
}

public enum PauseScope
{
    All,
    CoveredScreen
}
