/*
 * Turns a DisplayLayout into the sentence shown to the user about whether and why the screens can
 * span. NotRectangular tries, in order, an overlap of raw bounds, a side-by-side pair offset
 * vertically beyond the slack, and a stacked pair offset horizontally, then falls back to a
 * general message. Adjacency is judged on raw bounds with the same AlignmentSlackPx tolerance that
 * DisplayLayout uses for snapping. Screen numbers in messages are 1-based positions in
 * layout.Screens, which is ordered by X, then Y.
 */
namespace Wallpaper.Core;

using System.Collections.Generic;

/// <summary>
/// User-facing copy for span layout detection.
/// </summary>
public static class SpanLayoutCopy
{
    /// <summary>Copy for a layout that spans once nearby edges are snapped together; it states the offset in pixels.</summary>
    /// <param name="layout">The layout whose offset is described.</param>
    public static string CloseEnough(DisplayLayout layout) => $"{layout.SlackPixels} pixels off — close enough to span.";

    /// <summary>
    /// Copy for a layout that can span: the close-enough text when snapping was needed,
    /// otherwise a plain message.
    /// </summary>
    /// <param name="layout">Arrangement to describe.</param>
    public static string TogetherWhenSpannable(DisplayLayout layout)
    {
        // AlignedBySlack is also false for layouts that can't span, so such a layout gets this
        // plain message too.
        if (!layout.AlignedBySlack)
        {
            return "Wallpapers can span across them.";
        }

        return CloseEnough(layout);
    }

    /// <summary>Copy for a layout that doesn't form one rectangle. It names an overlap, or the screen that is offset and by how much, when one can be found.</summary>
    /// <param name="layout">The arrangement to describe.</param>
    public static string NotRectangular(DisplayLayout layout)
    {
        ArgumentNullException.ThrowIfNull(layout);

        // Overlap is tested on the raw bounds before any offset, so an overlapping layout gets
        // this message even when one of its pairs is also misaligned.
        if (Overlaps(layout))
        {
            return "Your screens overlap in Windows display settings.";
        }

        if (TrySideBySideOffset(layout, out string sideBySideMessage))
        {
            return sideBySideMessage;
        }

        if (TryStackedOffset(layout, out string stackedMessage))
        {
            return stackedMessage;
        }

        return "Your screens don't form one rectangle (different sizes or an L-shape).";
    }

    private static bool Overlaps(DisplayLayout layout)
    {
        for (int i = 0; i < layout.Screens.Count; i++)
        {
            for (int j = i + 1; j < layout.Screens.Count; j++)
            {
                if (layout.Screens[i].Bounds.IntersectsWith(layout.Screens[j].Bounds))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool TrySideBySideOffset(DisplayLayout layout, out string message)
    {
        message = string.Empty;
        // Only a slack above AlignmentSlackPx can replace bestSlack, so offsets small enough for
        // snapping are never reported. On a tie, the first pair found is kept.
        int bestSlack = 0;
        DisplayTarget? bestScreen = null;

        foreach ((DisplayTarget a, DisplayTarget b) in AdjacentPairs(layout, horizontal: true))
        {
            // For side-by-side screens the offset is the difference between their top edges.
            // Example: tops at Y 0 and Y 40 give a slack of 40, which is above 16 and is reported
            // as 40 pixels.
            int slack = Math.Abs(a.Bounds.Y - b.Bounds.Y);
            if (slack > DisplayLayout.AlignmentSlackPx && slack > bestSlack)
            {
                bestSlack = slack;
                bestScreen = NonPrimary(layout, a, b);
            }
        }

        if (bestScreen == null)
        {
            return false;
        }

        // Direction is judged against the primary screen, not against the neighbour the offset was
        // measured from.
        bool higher = bestScreen.Bounds.Y < layout.Primary.Bounds.Y;
        message = OffsetSentence(layout, bestScreen, bestSlack, higher ? "higher than" : "lower than");
        return true;
    }

    private static bool TryStackedOffset(DisplayLayout layout, out string message)
    {
        message = string.Empty;
        int bestSlack = 0;
        DisplayTarget? bestScreen = null;

        foreach ((DisplayTarget a, DisplayTarget b) in AdjacentPairs(layout, horizontal: false))
        {
            int slack = Math.Abs(a.Bounds.X - b.Bounds.X);
            if (slack > DisplayLayout.AlignmentSlackPx && slack > bestSlack)
            {
                bestSlack = slack;
                bestScreen = NonPrimary(layout, a, b);
            }
        }

        if (bestScreen == null)
        {
            return false;
        }

        bool toLeft = bestScreen.Bounds.X < layout.Primary.Bounds.X;
        message = OffsetSentence(layout, bestScreen, bestSlack, toLeft ? "to the left of" : "to the right of");
        return true;
    }

    private static IEnumerable<(DisplayTarget A, DisplayTarget B)> AdjacentPairs(
        DisplayLayout layout,
        bool horizontal)
    {
        for (int i = 0; i < layout.Screens.Count; i++)
        {
            for (int j = i + 1; j < layout.Screens.Count; j++)
            {
                DisplayTarget a = layout.Screens[i];
                DisplayTarget b = layout.Screens[j];
                bool adjacent = horizontal
                    ? HorizontallyAdjacent(a.Bounds, b.Bounds)
                    : VerticallyAdjacent(a.Bounds, b.Bounds);
                if (adjacent)
                {
                    yield return (a, b);
                }
            }
        }
    }

    private static bool HorizontallyAdjacent(PixelRect a, PixelRect b)
    {
        // Edges within AlignmentSlackPx count as touching, and the vertical ranges must strictly
        // overlap. Example: a at X 0 with width 1920 and b at X 1930 give |1920 − 1930| = 10,
        // which is 16 or less, so they are adjacent if their rows overlap.
        return (EdgesTouch(a.Right, b.X) || EdgesTouch(b.Right, a.X)) && a.Y < b.Bottom && b.Y < a.Bottom;
    }

    private static bool VerticallyAdjacent(PixelRect a, PixelRect b)
    {
        return (EdgesTouch(a.Bottom, b.Y) || EdgesTouch(b.Bottom, a.Y)) && a.X < b.Right && b.X < a.Right;
    }

    private static bool EdgesTouch(int edge, int start) => Math.Abs(edge - start) <= DisplayLayout.AlignmentSlackPx;

    private static DisplayTarget NonPrimary(DisplayLayout layout, DisplayTarget a, DisplayTarget b)
    {
        if (!a.IsPrimary && !b.IsPrimary)
        {
            // With no flag set, Primary is the first screen in origin order. It is matched by
            // bounds, which DisplayLayout keeps unique, and the other screen of the pair is
            // returned.
            return layout.Primary.Bounds == a.Bounds ? b : a;
        }

        return a.IsPrimary ? b : a;
    }

    private static string OffsetSentence(DisplayLayout layout, DisplayTarget screen, int pixels, string relation)
    {
        // Matching by bounds finds at most one screen, because DisplayLayout keeps one per
        // position. The third screen in X order reads as "Screen 3". If no screen matches, the
        // number stays 1.
        int number = 1;
        for (int i = 0; i < layout.Screens.Count; i++)
        {
            if (layout.Screens[i].Bounds == screen.Bounds)
            {
                number = i + 1;
                break;
            }
        }

        return $"Screen {number} is {pixels} pixels {relation} the main one. Line them up in Windows Settings → System → Display.";
    }
}
