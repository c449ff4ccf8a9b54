namespace Wallpaper.Core;

/// <summary>
/// The shape of a picture or a display: width to height. Equal shapes are equal however they are
/// written, so 1920x1080 and "16:9" are. The default value is "any", the shape of content that
/// fits every display.
/// </summary>
public readonly record struct AspectRatio
{
    /// <summary>
    /// How far, relatively, a pixel size may stray from a known shape and still count as it:
    /// 1366x768 is 16:9, and 3440x1440 and 2560x1080 are 21:9.
    /// </summary>
    private const double KnownShapeTolerance = 0.025;

    /// <summary>The shapes displays are sold in, commonest first; this order is the display rank.</summary>
    private static readonly AspectRatio[] KnownShapes =
    [
        new(16, 9), new(16, 10), new(21, 9), new(4, 3), new(5, 4), new(3, 2), new(32, 9),
        new(9, 16), new(10, 16), new(3, 4),
    ];

    /// <summary>A concrete ratio, kept as written ("21:9" stays 21:9).</summary>
    public AspectRatio(int width, int height)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(width);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(height);
        Width = width;
        Height = height;
    }

    /// <summary>The ratio that accepts every shape.</summary>
    public static AspectRatio Any => default;

    public int Width { get; }

    public int Height { get; }

    /// <summary>True for <see cref="Any"/>.</summary>
    public bool IsAny => Width == 0 && Height == 0;

    /// <summary>Reads "16:9" (any whole numbers) or "any", ignoring case and surrounding spaces.</summary>
    public static bool TryParse(string? text, out AspectRatio ratio)
    {
        ratio = default;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        if (text.Trim().Equals("any", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        string[] parts = text.Split(':');
        if (parts.Length != 2
            || !int.TryParse(parts[0].Trim(), out int width) || !int.TryParse(parts[1].Trim(), out int height)
            || width <= 0 || height <= 0)
        {
            return false;
        }

        ratio = new AspectRatio(width, height);
        return true;
    }

    /// <summary>The known shape nearest to <paramref name="width"/> by <paramref name="height"/>, when one is close enough.</summary>
    public static bool TryMatchKnownShape(int width, int height, out AspectRatio ratio)
    {
        ratio = default;
        if (width <= 0 || height <= 0)
        {
            return false;
        }

        double actual = (double)width / height;
        double bestDistance = double.MaxValue;
        foreach (AspectRatio shape in KnownShapes)
        {
            double wanted = (double)shape.Width / shape.Height;
            double distance = Math.Abs(actual - wanted) / wanted;
            if (distance <= KnownShapeTolerance && distance < bestDistance)
            {
                bestDistance = distance;
                ratio = shape;
            }
        }

        return bestDistance != double.MaxValue;
    }

    /// <summary>The shape of a display's pixels: a known shape when it is close to one, else the exact ratio in lowest terms.</summary>
    public static AspectRatio FromPixels(int width, int height)
    {
        if (TryMatchKnownShape(width, height, out AspectRatio known))
        {
            return known;
        }

        var exact = new AspectRatio(width, height);
        int divisor = Gcd(width, height);
        return new AspectRatio(exact.Width / divisor, exact.Height / divisor);
    }

    /// <summary>Same shape: 32:18 equals 16:9.</summary>
    public bool Equals(AspectRatio other) =>
        IsAny || other.IsAny ? IsAny && other.IsAny : (long)Width * other.Height == (long)other.Width * Height;

    public override int GetHashCode()
    {
        int divisor = IsAny ? 1 : Gcd(Width, Height);
        return HashCode.Combine(Width / divisor, Height / divisor);
    }

    /// <summary>Where a shape stands among the known ones, commonest first; other shapes come after them all.</summary>
    public static int DisplayRank(AspectRatio ratio)
    {
        int index = Array.IndexOf(KnownShapes, ratio);
        return index < 0 ? KnownShapes.Length : index;
    }

    /// <summary>"16:9", or "any".</summary>
    public override string ToString() => IsAny ? "any" : $"{Width}:{Height}";

    private static int Gcd(int a, int b)
    {
        while (b != 0)
        {
            (a, b) = (b, a % b);
        }

        return a;
    }
}
