namespace Wallpaper.Core;

/// <summary>
/// Where a picture sits when scaled to cover any aspect ratio by cropping rather than
/// distorting. FocusX / FocusY name the point that should stay visible when the zoom
/// cuts a slice off: 0.5,0.5 centre, 0,0 top left, 1,1 bottom right.
/// </summary>
public sealed record CropRule(double FocusX, double FocusY, double MinVisible)
{
    public const double DefaultFocus = 0.5;
    public const double DefaultMinVisible = 0.5;

    /// <summary>
    /// The default keeps the centre in view and sets MinVisible to half.
    /// </summary>
    public static CropRule Default { get; } = new(DefaultFocus, DefaultFocus, DefaultMinVisible);
}
