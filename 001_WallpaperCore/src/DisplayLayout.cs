namespace Wallpaper.Core;

using System.Linq;

/// <summary>
/// The screens in their arrangement, as one unit: what they look like together and
/// whether they can be treated as one larger screen.
/// </summary>
/// <remarks><para>
/// Spanning is purely geometric. Offsets no larger than <see cref="AlignmentSlackPx"/> are
/// first snapped together. The screens then form a span when none of them overlap and together
/// they fill their bounding rectangle with no gaps. Three monitors in a row or two stacked ones
/// qualify. An L-shape or a side-by-side pair of different heights does not.
/// </para><para>
/// Bounds are what Windows reports, in virtual screen coordinates: the origin is at the
/// primary screen's top-left, other screens sit at their offsets, and the offsets are negative
/// for screens up or left of it.
/// </para><para>
/// The primary screen is the one Windows flags as primary, or the first in origin order when
/// none is flagged.
/// </para></remarks>
public sealed class DisplayLayout
{
    /// <summary>
    /// The device name <see cref="SpanTarget"/> uses. There is no such adapter: the name is
    /// synthetic, marking a surface that covers <see cref="CombinedBounds"/> rather than one
    /// monitor.
    /// </summary>
    public const string SpanDeviceName = "span";

    /// <summary>
    /// Offsets no larger than this, on either axis, are treated as aligned when deciding whether
    /// the screens can span.
    /// </summary>
    public const int AlignmentSlackPx = 16;

    /// <summary>
    /// Screens are deduplicated by bounds, ordered by X then Y, and must leave at least one screen;
    /// otherwise an ArgumentException is thrown. Example: screens at (1920,0) and (0,0) are held in
    /// the order (0,0), (1920,0).
    /// </summary>
    public DisplayLayout(IEnumerable<DisplayTarget> screens)
    {
        ArgumentNullException.ThrowIfNull(screens);

        // Two screens can report the same bounds. Only one screen per position is kept: the
        // primary one if it is among them, otherwise the first.
        Screens = [.. screens
            .GroupBy(s => s.Bounds)
            .Select(g => g.FirstOrDefault(s => s.IsPrimary) ?? g.First())
            .OrderBy(s => s.Bounds.X).ThenBy(s => s.Bounds.Y)];

        if (Screens.Count == 0)
        {
            throw new ArgumentException("A display layout needs at least one screen.", nameof(screens));
        }

        Primary = Screens.FirstOrDefault(s => s.IsPrimary) ?? Screens[0];

        PixelRect combined = Screens[0].Bounds;
        foreach (DisplayTarget screen in Screens.Skip(1))
        {
            combined = combined.Union(screen.Bounds);
        }

        CombinedBounds = combined;

        // The snapped copy lines up one-to-one with Screens by index. The loop below depends on
        // that to measure how far each screen moved.
        IReadOnlyList<PixelRect> snapped = SnapBounds([.. Screens.Select(s => s.Bounds)]);

        AlignedBySlack = false;
        SlackPixels = 0;
        for (int i = 0; i < Screens.Count; i++)
        {
            int lateralSlack = Math.Abs(Screens[i].Bounds.X - snapped[i].X);
            int verticalSlack = Math.Abs(Screens[i].Bounds.Y - snapped[i].Y);
            // The larger of the two per-axis moves counts. A screen moved 3 px across and 10 px
            // down contributes 10.
            int gap = Math.Max(lateralSlack, verticalSlack);
            if (gap > SlackPixels)
            {
                SlackPixels = gap;
            }

            if (gap > 0)
            {
                AlignedBySlack = true;
            }
        }

        SpanProblem = FindSpanProblem(snapped);

        // Slack only describes an arrangement that spans. Clearing it here keeps SlackPixels at
        // zero, as documented, for layouts that can't span.
        if (!CanSpan)
        {
            AlignedBySlack = false;
            SlackPixels = 0;
        }
    }

    public IReadOnlyList<DisplayTarget> Screens
    {
        get;
    }

    /// <summary>
    /// The primary screen, per Windows, or the first in origin order when no screen carries
    /// the primary flag. Never null: a layout always holds at least one screen.
    /// </summary>
    public DisplayTarget Primary
    {
        get;
    }

    /// <summary>The bounding box of all screens, which is the plane a span wallpaper covers.</summary>
    public PixelRect CombinedBounds
    {
        get;
    }

    /// <summary>Whether the screens can span only after snapping neighbours that sit within the snap tolerance.</summary>
    /// <remarks>False for screens that can't span at all and for arrangements that need no snapping.</remarks>
    public bool AlignedBySlack
    {
        get;
    }

    /// <summary>The largest per-screen distance from its snapped position on either axis. It is zero when the screens can't span or are already aligned.</summary>
    public int SlackPixels
    {
        get;
    }

    /// <summary>Why this arrangement can't span, or <see cref="Wallpaper.Core.SpanProblem.None"/>.</summary>
    public SpanProblem SpanProblem
    {
        get;
    }

    /// <summary>
    /// SpanProblem.None is the only value that allows spanning. Single-screen layouts are excluded.
    /// </summary>
    public bool CanSpan => SpanProblem == SpanProblem.None;

    /// <summary>
    /// The <see cref="DisplayTarget"/> that represents a span across the whole
    /// layout, named <see cref="SpanDeviceName"/>.
    /// </summary>
    public DisplayTarget SpanTarget => new DisplayTarget(SpanDeviceName, CombinedBounds, IsPrimary: false);

    /// <summary>
    /// Whether both layouts hold the same screens in the same order. Name, bounds and
    /// primary flag are all compared.
    /// </summary>
    public bool HasSameScreens(DisplayLayout other) =>
        other != null && Screens.SequenceEqual(other.Screens);

    /// <summary>
    /// A layout is rejected when any pair overlaps, either as reported or after snapping. Snapping
    /// can push two close screens into each other, so both forms are checked.
    /// </summary>
    private SpanProblem FindSpanProblem(IReadOnlyList<PixelRect> snapped)
    {
        if (Screens.Count < 2)
        {
            // One screen is already the whole; spanning it adds nothing.
            return SpanProblem.SingleScreen;
        }

        for (int i = 0; i < Screens.Count; i++)
        {
            for (int j = i + 1; j < Screens.Count; j++)
            {
                if (Screens[i].Bounds.IntersectsWith(Screens[j].Bounds) || snapped[i].IntersectsWith(snapped[j]))
                {
                    // IntersectsWith is strict, so screens that only share an edge do not count as
                    // overlapping. Only real overlap ends up here.
                    return SpanProblem.NotRectangular;
                }
            }
        }

        PixelRect extent = snapped[0];
        for (int i = 1; i < snapped.Count; i++)
        {
            extent = extent.Union(snapped[i]);
        }

        // Once overlaps are ruled out, the areas add up to the bounding box's area only when there
        // are no gaps. Example: two 1920x1080 screens side by side give 4,147,200, which equals
        // 3840x1080. An L-shape leaves a hole and comes up short.
        long sum = snapped.Sum(s => s.Area);
        if (sum != extent.Area)
        {
            return SpanProblem.NotRectangular;
        }

        return SpanProblem.None;
    }

    private static List<PixelRect> SnapBounds(IReadOnlyList<PixelRect> bounds)
    {
        int[] xs = SnapAxis([.. bounds.Select(b => b.X)]);
        int[] ys = SnapAxis([.. bounds.Select(b => b.Y)]);
        var result = new List<PixelRect>(bounds.Count);
        for (int i = 0; i < bounds.Count; i++)
        {
            result.Add(new PixelRect(xs[i], ys[i], bounds[i].Width, bounds[i].Height));
        }

        return result;
    }

    /// <summary>
    /// Values within AlignmentSlackPx of each other are chained into groups (union-find), and each
    /// group moves to its median. Chaining is transitive: 0, 10 and 20 form one group even though 0
    /// and 20 are 20 apart.
    /// </summary>
    private static int[] SnapAxis(IReadOnlyList<int> values)
    {
        int n = values.Count;
        var parent = new int[n];
        int Find(int x)
        {
            while (parent[x] != x)
            {
                // Path halving: each node is pointed at its grandparent, which keeps later Find
                // calls short.
                parent[x] = parent[parent[x]];
                x = parent[x];
            }

            return x;
        }

        for (int i = 0; i < n; i++)
        {
            parent[i] = i;
        }

        for (int i = 0; i < n; i++)
        {
            for (int j = i + 1; j < n; j++)
            {
                if (Math.Abs(values[i] - values[j]) <= AlignmentSlackPx)
                {
                    parent[Find(i)] = Find(j);
                }
            }
        }

        var snapped = new int[n];
        for (int i = 0; i < n; i++)
        {
            if (Find(i) == i)
            {
                var members = new List<int>();
                for (int k = 0; k < n; k++)
                {
                    if (Find(k) == i)
                    {
                        members.Add(values[k]);
                    }
                }

                members.Sort();
                // The median is the upper middle of the sorted members. With {0, 10} it is 10;
                // with {0, 4, 30} it is 4.
                int median = members[members.Count / 2];
                for (int k = 0; k < n; k++)
                {
                    if (Find(k) == i)
                    {
                        snapped[k] = median;
                    }
                }
            }
        }

        return snapped;
    }
}

public class DesktopHostException : Exception
{
    public DesktopHostException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
