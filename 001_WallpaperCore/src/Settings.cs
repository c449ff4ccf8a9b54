namespace Wallpaper.Core;

/// <summary>
/// How a wallpaper is displayed: separately on each screen, or as one wallpaper laid
/// across them.
/// </summary>
public enum DisplayMode
{
    /// <summary>
    /// The wallpaper is shown on each display on its own.
    /// </summary>
    Same,

    /// <summary>
    /// One wallpaper is laid across the whole arrangement of screens.
    /// </summary>
    Span,
}

/// <summary>
/// The persisted form of <see cref="DisplayMode"/>. It uses strings, so that a settings file
/// opened by hand stays readable.
/// </summary>
/// <remarks>
/// The casing is the stored format.
/// </remarks>
public static class DisplayModeNames
{
    /// <summary>The persisted name of <see cref="DisplayMode.Same"/>.</summary>
    public const string Same = "same";

    /// <summary>The persisted name of <see cref="DisplayMode.Span"/>.</summary>
    public const string Span = "span";

    /// <summary>Returns the persisted name for <paramref name="mode"/>; <see cref="TryParse"/> is the inverse.</summary>
    /// <param name="mode">The mode to render.</param>
    /// <returns><see cref="Span"/> for <see cref="DisplayMode.Span"/>, <see cref="Same"/> for everything else.</returns>
    public static string ToName(DisplayMode mode) => mode == DisplayMode.Span ? Span : Same;

    /// <summary>Returns the mode for <paramref name="name"/>, or false when the name is unknown.</summary>
    /// <param name="name">The persisted value.</param>
    /// <param name="mode">The mode; <see cref="DisplayMode.Same"/> when the name is unknown.</param>
    /// <remarks>Matches exact casing only.</remarks>
    public static bool TryParse(string? name, out DisplayMode mode)
    {
        // Ordinal comparison, so "Span" or "SPAN" fail. A null name also fails, and mode is left
        // as Same.
        if (!Same.Equals(name, StringComparison.Ordinal) && !Span.Equals(name, StringComparison.Ordinal))
        {
            mode = default;
            return false;
        }

        // This can only be "same" or "span" here. Anything other than "span" maps to Same.
        mode = name == Span ? DisplayMode.Span : DisplayMode.Same;
        return true;
    }
}
