namespace Wallpaper.Core;

/// <summary>An opaque sRGB color.</summary>
/// <param name="R">Red, 0-255.</param>
/// <param name="G">Green, 0-255.</param>
/// <param name="B">Blue, 0-255.</param>
public readonly record struct RgbColor(byte R, byte G, byte B)
{
    /// <summary>Pure black.</summary>
    public static RgbColor Black => new(0, 0, 0);

    /// <summary>The <c>#RRGGBB</c> hexadecimal form.</summary>
    public override string ToString() => $"#{R:X2}{G:X2}{B:X2}";
}
