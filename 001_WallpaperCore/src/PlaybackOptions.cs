namespace Wallpaper.Core;

/// <summary>Per-wallpaper playback settings.</summary>
public sealed record PlaybackOptions
{
    /// <summary>The lowest accepted frame rate.</summary>
    public const int MinFps = 1;

    /// <summary>The highest accepted frame rate.</summary>
    public const int MaxFps = 240;

    /// <summary>Creates a settings value.</summary>
    /// <param name="targetFps">The desired frame rate, in frames per second.</param>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="targetFps"/> is outside
    /// <see cref="MinFps"/>..<see cref="MaxFps"/>.</exception>
    public PlaybackOptions(int targetFps = 60)
    {
        // The bounds are inclusive: 1 and 240 are accepted, 0 and 241 throw, so a default of 60
        // always passes.
        ArgumentOutOfRangeException.ThrowIfLessThan(targetFps, MinFps);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(targetFps, MaxFps);
        TargetFps = targetFps;
    }

    /// <summary>
    /// The frame rate each surface is driven to, in frames per second.
    /// </summary>
    public int TargetFps { get; }
}
