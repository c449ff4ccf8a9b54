namespace Wallpaper.Core;

/// <summary>
/// Why a wallpaper's drawing stopped.
/// </summary>
/// <param name="reason">A short, human-readable description of what failed.</param>
/// <param name="exception">The underlying exception, when there is one.</param>
public sealed class RendererFaultedEventArgs(string reason, Exception? exception = null) : EventArgs
{
    /// <summary>A short, human-readable description of what failed.</summary>
    public string Reason { get; } = reason;

    /// <summary>The underlying exception, or <see langword="null"/> when there is none.</summary>
    public Exception? Exception { get; } = exception;
}
