namespace Wallpaper.Core;

public enum SpanProblem
{
    None,
    SingleScreen,
    NotRectangular,
    NoVersion
}
