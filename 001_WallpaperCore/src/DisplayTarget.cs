namespace Wallpaper.Core;

/// <summary>One monitor, in the terms we need: what it's called and where it is.</summary>
/// <remarks><para>
/// Bounds are in virtual screen coordinates: the origin is at the primary screen's top-left,
/// other screens sit at their offsets, and the offsets are negative for monitors up or left of it.
/// </para></remarks>
public sealed record DisplayTarget(string DeviceName, PixelRect Bounds, bool IsPrimary);
