// Places every wallpaper of a library folder on a made-up set of displays, printing what would
// be shown instead of opening windows.
// Usage: Wallpaper.Example <library folder> <same|span> <WIDTHxHEIGHT@X,Y> [<WIDTHxHEIGHT@X,Y> ...]
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging.Abstractions;
using Wallpaper.Core;

const string Usage =
    "usage: Wallpaper.Example <library folder> <same|span> <WIDTHxHEIGHT@X,Y> [<WIDTHxHEIGHT@X,Y> ...]  (the first display is primary)";

// Exit code 2 means bad arguments: fewer than three, a library folder that does not exist, or a
// mode that DisplayModeNames cannot parse.
if (args.Length < 3 || !Directory.Exists(args[0]) || !DisplayModeNames.TryParse(args[1], out DisplayMode mode))
{
    Console.Error.WriteLine(Usage);
    return 2;
}

string library = Path.GetFullPath(args[0]);
var screens = new List<DisplayTarget>();
foreach (string text in args[2..])
{
    // X and Y may be negative for screens left of or above the origin, e.g. 1920x1080@-1920,0.
    Match m = Regex.Match(text, @"^(\d+)x(\d+)@(-?\d+),(-?\d+)$");
    // TryParse still fails on digit runs too large for int, which the regex admits. A zero width
    // or height is rejected too.
    if (!m.Success || !int.TryParse(m.Groups[1].Value, out int w) || !int.TryParse(m.Groups[2].Value, out int h)
        || !int.TryParse(m.Groups[3].Value, out int x) || !int.TryParse(m.Groups[4].Value, out int y) || w <= 0 || h <= 0)
    {
        Console.Error.WriteLine($"bad display '{text}'");
        Console.Error.WriteLine(Usage);
        return 2;
    }

    // Names run DISPLAY1, DISPLAY2 and on in argument order. Only the first display is primary,
    // because Count is 0 only then.
    screens.Add(new DisplayTarget($"DISPLAY{screens.Count + 1}", new PixelRect(x, y, w, h), IsPrimary: screens.Count == 0));
}

var layout = new DisplayLayout(screens);
Console.WriteLine($"Displays: {string.Join(", ", layout.Screens.Select(s => $"{s.DeviceName} {s.Bounds}{(s.IsPrimary ? " primary" : "")}"))}");
// A non-rectangular arrangement gets its own explanation. Any other span problem is printed by its
// enum name.
Console.WriteLine(layout.CanSpan ? SpanLayoutCopy.TogetherWhenSpannable(layout)
    : layout.SpanProblem == SpanProblem.NotRectangular ? SpanLayoutCopy.NotRectangular(layout)
    : $"Can't span: {layout.SpanProblem}.");

// Exit code 1 means the folder held no wallpapers.
IReadOnlyList<LibraryWallpaper> wallpapers = WallpaperLibrary.Scan(library, NullLogger.Instance);
if (wallpapers.Count == 0)
{
    Console.WriteLine($"No wallpapers in {library}.");
    return 1;
}

var host = new PrintingDesktopHost(layout);
PlacementPlan? current = null;
// The renderer factory looks up the variant in the plan held in current by matching the source
// folder. The null-forgiving current! relies on the stage asking for renderers only during
// ApplyAsync, after current is set.
await using var stage = new WallpaperStage(
    host,
    source => new PrintingRenderer(library, current!.Placements.First(p => p.Variant.Source.FolderPath == source.FolderPath).Variant),
    NullLoggerFactory.Instance);

foreach (LibraryWallpaper wallpaper in wallpapers)
{
    Console.WriteLine();
    Console.WriteLine($"{wallpaper.Name}: versions {string.Join(", ", wallpaper.Variants.Select(v => v.Ratio + (v.Crop is null ? "" : " (crops)")))}");
    // fellBackFromSpan drives the note printed below. SpanRatio is printed only when the plan
    // carries one.
    current = WallpaperPlacement.PlanPreferring(wallpaper, layout, mode, null, out bool fellBackFromSpan);
    // Two cases for a fallback. If the layout can span, no version matched the combined ratio; for
    // example, two 1920x1080 screens side by side give 3840x1080. Otherwise the layout's span
    // problem is named.
    Console.WriteLine($"  plan: {DisplayModeNames.ToName(current.Mode)}"
        + (current.SpanRatio is { } spanRatio ? $" at {spanRatio}" : "")
        + (!fellBackFromSpan ? ""
            : layout.CanSpan ? $" (fell back from span: no version fits {AspectRatio.FromPixels(layout.CombinedBounds.Width, layout.CombinedBounds.Height)})"
            : $" (fell back from span: {layout.SpanProblem})"));
    // Lists screens the plan leaves without a wallpaper, with the ratio each would need.
    foreach (UnplacedScreen unplaced in current.Unplaced)
    {
        Console.WriteLine($"  unplaced: {unplaced.Screen.DeviceName} {unplaced.Screen.Bounds}, ratio {unplaced.Ratio}");
    }

    // An empty plan is reported and never reaches the stage.
    if (current.IsEmpty)
    {
        Console.WriteLine($"  nothing to show ({current.SpanProblem})");
        continue;
    }

    // Apply, then stop, so that each wallpaper starts from an emptied stage. The state is printed
    // after each step.
    await stage.ApplyAsync(current, new PlaybackOptions());
    Console.WriteLine($"  stage: {stage.State}");
    await stage.StopAsync();
    Console.WriteLine($"  stage: {stage.State}");
}

return 0;

/// <summary>A desktop that hands out printing surfaces instead of windows.</summary>
sealed class PrintingDesktopHost(DisplayLayout layout) : IDesktopHost
{
    /// <summary>
    /// Pre-incremented in CreateSurfaceAsync, so handles start at 1 and each surface gets its own.
    /// </summary>
    private int _handles;

    /// <summary>
    /// The made-up displays never change, so subscribers are dropped and the event never fires.
    /// </summary>
    public event EventHandler DisplaysChanged { add { } remove { } }

    public DisplayLayout GetDisplays() => layout;

    public Task<IDesktopSurface> CreateSurfaceAsync(DisplayTarget display, RgbColor? background = null, CancellationToken cancellationToken = default) =>
        Task.FromResult<IDesktopSurface>(new PrintingSurface(display, ++_handles));

    public void Dispose() { }
}

sealed class PrintingSurface(DisplayTarget display, nint handle) : IDesktopSurface
{
    public event EventHandler? Lost { add { } remove { } }
    public DisplayTarget Display { get; private set; } = display;
    public bool IsAlive { get; private set; } = true;
    public nint Handle => handle;
    public PixelSize Size => Display.Bounds.Size;
    public void Show() { }
    /// <summary>
    /// Size is read from Display, so it follows a move.
    /// </summary>
    public void MoveTo(DisplayTarget display) => Display = display;
    public void ShowStillImage(byte[] png) { }
    public void ClearStillImage() { }
    public void Dispose() => IsAlive = false;
}

/// <summary>Prints, for its display, which version it would render and where.</summary>
sealed class PrintingRenderer(string library, WallpaperVariant variant) : IWallpaperRenderer
{
    public event EventHandler<RendererFaultedEventArgs>? Faulted { add { } remove { } }
    public RendererState State { get; private set; } = RendererState.NotStarted;

    public Task StartAsync(IRenderSurface surface, WallpaperSource source, PlaybackOptions options, PixelRect? content, CancellationToken cancellationToken = default)
    {
        // The cast holds because every surface comes from PrintingDesktopHost.
        DisplayTarget display = ((IDesktopSurface)surface).Display;
        // A null content rectangle means the video fills the whole display.
        Console.WriteLine($"  show on {display.DeviceName} {display.Bounds}: {Path.GetRelativePath(library, source.FolderPath)} ({variant.Ratio}), "
            + (content is { } rect ? $"content {rect}" : "fills it"));
        State = RendererState.Running;
        return Task.CompletedTask;
    }

    /// <summary>
    /// These members only record the state for the stage to read back.
    /// </summary>
    public Task PauseAsync(PauseMode mode) { State = RendererState.Paused; return Task.CompletedTask; }
    public Task ResumeAsync() { State = RendererState.Running; return Task.CompletedTask; }
    public void SetLayout(PixelSize surfaceSize, PixelRect? content) { }
    public void ApplyOptions(PlaybackOptions options) { }
    public Task<byte[]?> CaptureFrameAsync() => Task.FromResult<byte[]?>(null);
    public Task StopAsync() { State = RendererState.Stopped; return Task.CompletedTask; }
}
