/*
 * Lifecycle states of a session; Still means a captured frame or a frozen renderer is showing.
 */
namespace Wallpaper.Core;

public enum SessionState
{
    Idle,
    Starting,
    Running,
    Paused,
    Stopping,
    Still
}
