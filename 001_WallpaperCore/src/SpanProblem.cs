namespace Wallpaper.Core;

/// <summary>
/// Why a <see cref="DisplayLayout"/> can't span, in the terms the settings copy needs.
/// </summary>
public enum SpanProblem
{
    /// <summary>The arrangement is a rectangle, so span is available.</summary>
    None,

    /// <summary>Only one display is attached.</summary>
    SingleScreen,

    /// <summary>Screens don't form one rectangle (they overlap, differ in size, or form an L-shape).</summary>
    NotRectangular,

    /// <summary>The screens can span, but no version of the wallpaper fits the whole arrangement.</summary>
    NoVersion
}
