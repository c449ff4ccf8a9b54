namespace Wallpaper.Core;

/// <summary>A width and height in pixels.</summary>
/// <remarks><para>
/// A plain size, tied to no UI framework. "Pixel" names the unit.
/// </para></remarks>
public readonly record struct PixelSize(int Width, int Height)
{
    /// <summary>True when either dimension is zero or negative.</summary>
    public bool IsEmpty => Width <= 0 || Height <= 0;

    /// <summary>Formats the size as "{Width}x{Height}".</summary>
    public override string ToString() => $"{Width}x{Height}";
}

/// <summary>A rectangle in pixels, in whatever coordinate space it was made in.</summary>
/// <remarks><para>An axis-aligned rectangle: the geometry has no rotation or other transform. Y grows downward.</para></remarks>
public readonly record struct PixelRect(int X, int Y, int Width, int Height)
{
    /// <summary>The rectangle's dimensions, without its position.</summary>
    public PixelSize Size => new(Width, Height);

    /// <summary>
    /// Right and Bottom are exclusive: a rectangle at X 0, width 1920 has Right 1920. That is where
    /// the next screen starts.
    /// </summary>
    public int Right => X + Width;

    public int Bottom => Y + Height;

    /// <summary>
    /// Computed as long, so large sizes can't overflow int. Negative dimensions count as zero.
    /// </summary>
    public long Area => (long)Math.Max(0, Width) * Math.Max(0, Height);

    /// <summary>
    /// A strict test: rectangles that only share an edge (Right == other.X) don't intersect.
    /// </summary>
    public bool IntersectsWith(PixelRect other) =>
        X < other.Right && other.X < Right && Y < other.Bottom && other.Y < Bottom;

    /// <summary>
    /// The smallest rectangle containing both. Example: (0,0) 1920x1080 united with (1920,0)
    /// 1280x1024 gives (0,0) 3200x1080.
    /// </summary>
    public PixelRect Union(PixelRect other)
    {
        int left = Math.Min(X, other.X);
        int top = Math.Min(Y, other.Y);
        return new PixelRect(left, top, Math.Max(Right, other.Right) - left, Math.Max(Bottom, other.Bottom) - top);
    }

    /// <summary>Formats the rectangle as "({X},{Y}) {Width}x{Height}": position first, then size.</summary>
    public override string ToString() => $"({X},{Y}) {Width}x{Height}";
}
