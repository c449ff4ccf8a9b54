/*
 * Test doubles for the desktop host, surfaces, renderers and the fullscreen monitor, plus helpers
 * for temp folders and screen lists. Each double stores what it was asked to do in public
 * properties that tests assert on. Each has Raise or Set methods that fire its events on demand,
 * so a test controls exactly when changes arrive. Renderers is the factory handed to a session: it
 * keeps every renderer it makes in creation order, and its Setup hook can adjust each one by index
 * before it is returned.
 */
namespace Wallpaper.Core.Tests;

/// <summary>A temp folder for one test, deleted afterwards.</summary>
internal sealed class TempDir : IDisposable
{
    /// <summary>
    /// Each instance gets its own new folder, and every path the helpers return lies under it.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("wallpaper-tests-").FullName;

    public string Write(string relative, string text = "<html></html>")
    {
        string full = Path.Combine(Root, relative);
        // Missing parent folders are created, so a nested path such as library/vortex/old.txt can
        // be written in one call.
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        File.WriteAllText(full, text);
        return full;
    }

    public WallpaperSource Wallpaper(string name)
    {
        // The default text written here gives the folder its index.html.
        Write(name + "/index.html");
        return WallpaperSource.FromFolder(Path.Combine(Root, name));
    }

    /// <summary>
    /// The delete is recursive, so everything the test wrote is removed with the root.
    /// </summary>
    public void Dispose() => Directory.Delete(Root, recursive: true);
}

internal static class Screens
{
    /// <summary>"*0,0,1920,1080 1920,0,1920,1080": one x,y,w,h per screen, '*' marks the primary.</summary>
    public static DisplayTarget[] Parse(string text) =>
        text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select((s, i) =>
        {
            // Each token needs four comma-separated integers. A malformed token throws from
            // int.Parse or from the indexing.
            int[] n = s.TrimStart('*').Split(',').Select(int.Parse).ToArray();
            // Names follow position in the text, starting at D1, and not the order a layout may
            // sort them into.
            return new DisplayTarget($"D{i + 1}", new PixelRect(n[0], n[1], n[2], n[3]), s.StartsWith('*'));
        }).ToArray();

    public static DisplayLayout Layout(string text) => new(Parse(text));
}

internal sealed class FakeHost(params DisplayTarget[] screens) : IDesktopHost
{
    public event EventHandler? DisplaysChanged;

    /// <summary>
    /// ChangeDisplays replaces this whole value, and GetDisplays returns whatever it currently
    /// holds.
    /// </summary>
    public DisplayLayout Layout { get; set; } = new(screens);

    public bool FailGetDisplays { get; set; }

    public List<FakeSurface> Surfaces { get; } = [];

    public DisplayLayout GetDisplays() =>
        FailGetDisplays ? throw new DesktopHostException("displays unavailable") : Layout;

    public Task<IDesktopSurface> CreateSurfaceAsync(
        DisplayTarget display, RgbColor? background = null, CancellationToken cancellationToken = default)
    {
        // Every surface created is kept, so tests can inspect it or raise Lost on surfaces that a
        // session made.
        var surface = new FakeSurface(display);
        Surfaces.Add(surface);
        return Task.FromResult<IDesktopSurface>(surface);
    }

    public void ChangeDisplays(params DisplayTarget[] screens)
    {
        // The layout changes before the event fires, so a handler calling GetDisplays sees the new
        // screens. RaiseDisplaysChanged fires the event without changing anything.
        Layout = new DisplayLayout(screens);
        DisplaysChanged?.Invoke(this, EventArgs.Empty);
    }

    public void RaiseDisplaysChanged() => DisplaysChanged?.Invoke(this, EventArgs.Empty);

    public void Dispose()
    {
    }
}

internal sealed class FakeSurface(DisplayTarget display) : IDesktopSurface
{
    public event EventHandler? Lost;

    public DisplayTarget Display { get; private set; } = display;

    /// <summary>
    /// IsAlive turns false only on Dispose. Lost fires only through RaiseLost.
    /// </summary>
    public bool IsAlive => !Disposed;

    public bool Shown { get; private set; }

    public bool Disposed { get; private set; }

    public byte[]? Still { get; private set; }

    public nint Handle => 1;

    /// <summary>
    /// Size follows the current display, so MoveTo changes it as well.
    /// </summary>
    public PixelSize Size => Display.Bounds.Size;

    public void Show() => Shown = true;

    public void MoveTo(DisplayTarget display) => Display = display;

    public void ShowStillImage(byte[] png) => Still = png;

    public void ClearStillImage() => Still = null;

    public void Dispose() => Disposed = true;

    public void RaiseLost() => Lost?.Invoke(this, EventArgs.Empty);
}

/// <summary>Records its calls as short words, e.g. "start", "pause:Freeze", "stop".</summary>
internal sealed class FakeRenderer : IWallpaperRenderer
{
    public event EventHandler<RendererFaultedEventArgs>? Faulted;

    public List<string> Calls { get; } = [];

    public RendererState State { get; private set; }

    public PlaybackOptions? Options { get; private set; }

    public PixelRect? Content { get; private set; }

    public bool FailStart { get; set; }

    /// <summary>Raised from inside StartAsync, before it returns.</summary>
    public Action? DuringStart { get; set; }

    public byte[]? Frame { get; set; }

    public bool FailCapture { get; set; }

    /// <summary>What StopAsync returns; a pending task holds the stop.</summary>
    public Task Stopping { get; set; } = Task.CompletedTask;

    public string Log => string.Join(' ', Calls);

    public Task StartAsync(IRenderSurface surface, WallpaperSource source, PlaybackOptions options,
        PixelRect? content, CancellationToken cancellationToken = default)
    {
        Calls.Add("start");
        // This runs before the failure check and before any state is set, so a test can act while
        // a start is still in progress.
        DuringStart?.Invoke();
        if (FailStart)
        {
            throw new InvalidOperationException("start failed");
        }

        (Options, Content, State) = (options, content, RendererState.Running);
        return Task.CompletedTask;
    }

    public Task PauseAsync(PauseMode mode)
    {
        Calls.Add("pause:" + mode);
        return Task.CompletedTask;
    }

    public Task ResumeAsync()
    {
        Calls.Add("resume");
        return Task.CompletedTask;
    }

    public void SetLayout(PixelSize surfaceSize, PixelRect? content)
    {
        Calls.Add($"layout:{surfaceSize}");
        Content = content;
    }

    public void ApplyOptions(PlaybackOptions options)
    {
        Calls.Add("options:" + options.TargetFps);
        Options = options;
    }

    public Task<byte[]?> CaptureFrameAsync()
    {
        Calls.Add("capture");
        // The call is logged before the failure check, so a failed capture still shows up in
        // Calls.
        return FailCapture ? throw new InvalidOperationException("no capture") : Task.FromResult(Frame);
    }

    public Task StopAsync()
    {
        Calls.Add("stop");
        // State becomes Stopped at once, even while the returned Stopping task is still pending.
        State = RendererState.Stopped;
        return Stopping;
    }

    public void RaiseFaulted() => Faulted?.Invoke(this, new RendererFaultedEventArgs("gpu lost"));
}

/// <summary>The renderer factory a session is given; <see cref="Setup"/> configures each new renderer.</summary>
internal sealed class Renderers
{
    public List<FakeRenderer> Created { get; } = [];

    public Action<FakeRenderer, int>? Setup { get; set; }

    public IWallpaperRenderer Create(WallpaperSource source)
    {
        var renderer = new FakeRenderer();
        // The index is the count before adding, so the first renderer gets 0, matching its
        // position in Created.
        Setup?.Invoke(renderer, Created.Count);
        Created.Add(renderer);
        return renderer;
    }
}

internal sealed class FakeMonitor : IForegroundAppMonitor
{
    public event EventHandler? FullscreenAppChanged;

    public bool IsFullscreenAppActive { get; private set; }

    public PixelRect? FullscreenMonitorBounds { get; private set; }

    /// <summary>
    /// Both values are updated before the event fires, so a handler reads a consistent pair.
    /// </summary>
    public void Set(bool active, PixelRect? bounds = null)
    {
        (IsFullscreenAppActive, FullscreenMonitorBounds) = (active, bounds);
        FullscreenAppChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
    }
}
