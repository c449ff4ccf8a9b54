// Stand-in for the online wallpaper site, serving a local folder: the videos in its category
// sub-folders are listed, shared, downloaded and counted through the endpoints the desktop app
// calls, and a plain sign-in (no accounts, no passwords) stands in for the site's QQ login.
//
// dotnet run --project stubs/WallpaperSite -- <folder> [--urls http://127.0.0.1:5080]

using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Serialization.Metadata;
using Microsoft.AspNetCore.StaticFiles;
using Wallpaper.Model;
using WallpaperSite;

const string DefaultUrl = "http://127.0.0.1:5080";

// The first argument that is neither an option nor an option's value is the folder; the options
// go to ASP.NET Core (--urls and the like).
string? folder = null;
var options = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i].StartsWith("--", StringComparison.Ordinal))
    {
        options.Add(args[i]);
        if (!args[i].Contains('=') && i + 1 < args.Length)
        {
            options.Add(args[++i]);
        }
    }
    else if (folder == null)
    {
        folder = args[i];
    }
    else
    {
        folder = null;
        break;
    }
}

if (folder == null || !Directory.Exists(folder))
{
    Console.Error.WriteLine("Usage: dotnet run --project stubs/WallpaperSite -- <folder> [--urls http://127.0.0.1:5080]");
    Console.Error.WriteLine("The folder must exist; it holds one sub-folder per category (Landscape, Anime, Game, Movie, Other).");
    return 2;
}

var builder = WebApplication.CreateBuilder(options.ToArray());
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls(DefaultUrl);
}

// One line a request would drown the start-up lines; warnings and errors still show.
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

builder.Services.ConfigureHttpJsonOptions(o =>
{
    // Property names exactly as in C# (the app reads them with Newtonsoft.Json); enums stay numbers.
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.TypeInfoResolver = new DefaultJsonTypeInfoResolver
    {
        Modifiers = { HideImage },
    };
});

var app = builder.Build();
var library = new Library(folder, app.Logger);
var contentTypes = new FileExtensionContentTypeProvider();

// Login token -> who signed in with it; null until the callback is reached. Memory only.
var logins = new ConcurrentDictionary<string, SignedIn?>();

app.Logger.LogInformation("Serving wallpapers from {Folder}", library.Root);

app.MapGet("/api/home", (HttpRequest request) =>
    library.List().Select(f => Describe(f, BaseUrl(request))).ToList());

app.MapGet("/api/wallpapers", (HttpRequest request, string? classify, int? page, int? size) =>
{
    string? name = Enum.GetNames<Classify>().FirstOrDefault(n => string.Equals(n, classify, StringComparison.OrdinalIgnoreCase));
    if (name == null)
    {
        return Results.BadRequest(new { error = $"unknown classify '{classify}'" });
    }

    int pageNumber = page ?? 1;
    int pageSize = size ?? 20;
    if (pageNumber < 1 || pageSize < 1)
    {
        return Results.BadRequest(new { error = "page and size must be 1 or more" });
    }

    long skip = (long)(pageNumber - 1) * pageSize;
    List<Wallpapers> items = library.List(Enum.Parse<Classify>(name))
        .Skip((int)Math.Min(skip, int.MaxValue))
        .Take(pageSize)
        .Select(f => Describe(f, BaseUrl(request)))
        .ToList();
    return Results.Ok(items);
});

app.MapGet("/lanzous.com/{id}", (HttpRequest request, string id) =>
{
    WallpaperFile? file = library.Find(id);
    if (file == null)
    {
        return Results.NotFound();
    }

    Wallpapers wallpaper = Describe(file, BaseUrl(request));
    string fileName = WebUtility.HtmlEncode(wallpaper.FileName);
    string picture = wallpaper.Thumbnail == null
        ? ""
        : $"<p><img src=\"{WebUtility.HtmlEncode(wallpaper.Thumbnail)}\" alt=\"\" style=\"max-width:480px\"></p>\n";
    return Html(fileName,
        $"<h1>{fileName}</h1>\n{picture}" +
        $"<p>{wallpaper.Size / 1024.0 / 1024.0:0.00} MB &middot; downloaded {wallpaper.Star} times</p>\n" +
        $"<p><a href=\"{WebUtility.HtmlEncode(wallpaper.Url)}\">Download {fileName}</a></p>");
});

app.MapGet("/api/lanzous", (HttpRequest request, string? url) =>
{
    WallpaperFile? file = FindShared(request, url);
    return file == null ? Results.NotFound() : Results.Ok(new { url = $"{BaseUrl(request)}/files/{file.Id}" });
});

// Files go out under the site's own name (its id); the app renames them to the wallpaper's FileName.
app.MapGet("/files/{id}", (string id) =>
{
    WallpaperFile? file = library.Find(id);
    return file == null
        ? Results.NotFound()
        : Results.File(file.Path, ContentType(file.Path), file.Id + Path.GetExtension(file.Path), enableRangeProcessing: true);
});

app.MapGet("/thumbs/{id}", (string id) =>
{
    WallpaperFile? file = library.Find(id);
    return file?.ThumbnailPath == null
        ? Results.NotFound()
        : Results.File(file.ThumbnailPath, ContentType(file.ThumbnailPath));
});

app.MapPost("/api/star", (string? id) =>
{
    WallpaperFile? file = id == null ? null : library.Find(id);
    return file == null ? Results.NotFound() : Results.Ok(new { star = library.AddStar(file.Id) });
});

app.MapPost("/api/login", () =>
{
    string token = NewToken();
    logins[token] = null;
    return Results.Ok(new { loginToken = token });
});

app.MapGet("/login", (HttpRequest request, string? token) =>
{
    if (string.IsNullOrEmpty(token))
    {
        return Results.BadRequest();
    }

    if (!logins.ContainsKey(token))
    {
        return Results.NotFound();
    }

    return Html("Sign in",
        $"<h1>Sign in</h1>\n" +
        $"<form method=\"get\" action=\"{WebUtility.HtmlEncode(request.PathBase + "/QQCallback")}\">\n" +
        $"<input type=\"hidden\" name=\"token\" value=\"{WebUtility.HtmlEncode(token)}\">\n" +
        $"<label>Name <input type=\"text\" name=\"name\" autofocus></label>\n" +
        $"<button type=\"submit\">Sign in</button>\n" +
        $"</form>");
});

app.MapGet("/QQCallback", (string? token, string? name) =>
{
    if (string.IsNullOrEmpty(token))
    {
        return Results.BadRequest();
    }

    if (!logins.ContainsKey(token))
    {
        return Results.NotFound();
    }

    if (string.IsNullOrWhiteSpace(name))
    {
        return Results.BadRequest();
    }

    logins[token] = new SignedIn(NewToken(), name.Trim());
    return Html("Signed in", $"<h1>Signed in</h1>\n<p>Signed in as {WebUtility.HtmlEncode(name.Trim())}. You can close this window.</p>");
});

app.MapGet("/api/user", (HttpRequest request, string? token) =>
{
    if (string.IsNullOrEmpty(token))
    {
        return Results.BadRequest();
    }

    if (!logins.TryGetValue(token, out SignedIn? user))
    {
        return Results.NotFound();
    }

    if (user == null)
    {
        return Results.Unauthorized();
    }

    WallpaperFile? pictured = library.List().FirstOrDefault(f => f.ThumbnailPath != null);
    string? image = pictured == null ? null : $"{BaseUrl(request)}/thumbs/{pictured.Id}";
    return Results.Ok(new { token = user.SessionToken, name = user.Name, image });
});

app.Run();
return 0;

// The wallpaper as the site lists it: addresses on this server, counts, and Core's video details.
Wallpapers Describe(WallpaperFile file, string baseUrl)
{
    Wallpapers? details = library.Details(file);
    return new Wallpapers
    {
        ID = file.Id,
        Name = Path.GetFileNameWithoutExtension(file.Path),
        FileName = Path.GetFileName(file.Path),
        Size = new FileInfo(file.Path).Length,
        Thumbnail = file.ThumbnailPath == null ? null : $"{baseUrl}/thumbs/{file.Id}",
        DownLoadUrl = $"{baseUrl}/lanzous.com/{file.Id}",
        DownLoadType = DownLoadType.LanZouCloud,
        Star = library.Stars(file.Id),
        FrameWidth = details?.FrameWidth ?? 0,
        FrameHeight = details?.FrameHeight ?? 0,
        FrameRate = details?.FrameRate ?? 0,
        Duration = details?.Duration ?? 0,
        TotalBitrate = details?.TotalBitrate,
        Url = $"{baseUrl}/files/{file.Id}",
    };
}

// The wallpaper a share link of this server names, or null for any other link.
WallpaperFile? FindShared(HttpRequest request, string? link)
{
    if (!Uri.TryCreate(link, UriKind.Absolute, out Uri? uri))
    {
        return null;
    }

    var own = new Uri($"{BaseUrl(request)}/lanzous.com/");
    if (!string.Equals(uri.GetLeftPart(UriPartial.Authority), own.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase)
        || !uri.AbsolutePath.StartsWith(own.AbsolutePath, StringComparison.Ordinal))
    {
        return null;
    }

    return library.Find(uri.AbsolutePath[own.AbsolutePath.Length..]);
}

string ContentType(string path) =>
    contentTypes.TryGetContentType(path, out string? type) ? type : "application/octet-stream";

static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";

static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));

static IResult Html(string title, string body) =>
    Results.Content(
        $"<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"><title>{title}</title></head>\n<body>\n{body}\n</body>\n</html>\n",
        "text/html; charset=utf-8");

// Image is worked out by the app from the local thumbnail, so the site does not send it.
static void HideImage(JsonTypeInfo info)
{
    if (info.Type == typeof(Wallpapers))
    {
        JsonPropertyInfo? image = info.Properties.FirstOrDefault(p => p.Name == nameof(Wallpapers.Image));
        if (image != null)
        {
            info.Properties.Remove(image);
        }
    }
}

/// <summary>A login token's sign-in: the session token made then and the name given.</summary>
internal sealed record SignedIn(string SessionToken, string Name);
