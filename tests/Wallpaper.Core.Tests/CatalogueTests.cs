/*
 * Tests catalogue install decisions and the package path a download goes through: a room check, a
 * size and SHA-256 check, extraction into a staging folder, and a commit over the library copy.
 * TryInstall runs the whole path, while TryStage and TryCommit are run apart to show that a
 * failure at either step leaves the zip and the old copy in place. The helpers build package.zip
 * in a temp folder, with each file entry holding its own name, and compute its lowercase hex
 * digest as the expected value.
 */
namespace Wallpaper.Core.Tests;

using System.IO.Compression;
using System.Security.Cryptography;

public class CatalogueTests
{
    /// <summary>
    /// The path-escape case and the missing index.html case both expect this same message.
    /// </summary>
    private const string Invalid = "The package is not a valid wallpaper.";

    [Fact]
    public void CatalogueRules_OfferAnUpdateForAnOlderCopyThatFitsTheScreen()
    {
        var entry = new CatalogueEntry("vortex", 4, "Vortex", "Space", "2560x1440", 30,
            [new AspectRatio(16, 9)], 10, 20, "", "", "", "");

        // The copy is in the library, and local version 3 is older than catalogue version 4, which
        // gives Update.
        Assert.Equal(CatalogueInstallAction.Update, CatalogueRules.Action(true, 3, entry.Version));
        Assert.True(CatalogueRules.Fits(entry.Ratios, AspectRatio.FromPixels(1920, 1080)));
    }

    [Theory]
    [InlineData(false, null, CatalogueInstallAction.Download)]
    [InlineData(false, 9, CatalogueInstallAction.Download)]
    [InlineData(true, null, CatalogueInstallAction.Update)]
    [InlineData(true, 3, CatalogueInstallAction.InLibrary)]
    [InlineData(true, 4, CatalogueInstallAction.InLibrary)]
    public void Action_DependsOnPresenceAndVersion(bool inLibrary, int? local, CatalogueInstallAction expected)
    {
        // The catalogue version is fixed at 3. An absent copy downloads whatever the local
        // version, a present copy with no known version gets Update, and a local version of 3 or
        // above counts as in the library.
        Assert.Equal(expected, CatalogueRules.Action(inLibrary, local, 3));
    }

    [Theory]
    [InlineData("", false)]
    [InlineData("4:3 16:10", false)]
    [InlineData("4:3 any", true)]
    [InlineData("4:3 32:18", true)]
    public void Fits_WhenARatioMatchesOrIsAny(string ratios, bool expected)
    {
        // A token that fails to parse throws FormatException, so bad test data fails the test
        // instead of shrinking the list.
        var list = ratios.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(r => AspectRatio.TryParse(r, out var ratio) ? ratio : throw new FormatException(r)).ToList();

        // An empty list fits nothing. 32:18 fits a 16:9 screen because equality goes by shape, and
        // any fits every screen.
        Assert.Equal(expected, CatalogueRules.Fits(list, new AspectRatio(16, 9)));
    }

    [Fact]
    public void TryInstall_VerifiesUnpacksAndReplacesTheLibraryCopy()
    {
        using var dir = new TempDir();
        string zip = Zip(dir.Root, "index.html", "maps/", "maps/level.txt");
        string library = Path.Combine(dir.Root, "library");
        dir.Write("library/vortex/old.txt", "old");

        // As in the room case of TryStage_RejectsAndCleansUp, 100 is the unpacked size and 1 << 20
        // the free space, which leaves ample room.
        bool ok = CataloguePackage.TryInstall(zip, Sha(zip), new FileInfo(zip).Length, 100, 1 << 20,
            library, "vortex", out string? error);

        Assert.True(ok, error);
        Assert.Null(error);
        Assert.Equal("maps/level.txt", File.ReadAllText(Path.Combine(library, "vortex", "maps", "level.txt")));
        // old.txt is gone, so the library folder is replaced rather than merged into.
        Assert.False(File.Exists(Path.Combine(library, "vortex", "old.txt")));
        // After success, neither the zip nor a vortex.aside folder in the temp root remains.
        Assert.False(File.Exists(zip));
        Assert.False(Directory.Exists(Path.Combine(dir.Root, "vortex.aside")));
        // Scan finds exactly one wallpaper, so index.html landed at the top of the installed
        // folder.
        Assert.Equal("vortex", Assert.Single(WallpaperLibrary.Scan(library)).Id);
    }

    [Theory]
    [InlineData(100, 30, 70, true)]
    [InlineData(100, 30, 71, false)]
    [InlineData(100, 31, 70, false)]
    public void HasRoom_ForTheDownloadAndItsUnpackedCopyAtOnce(long free, long size, long unpacked, bool expected)
    {
        // Room must cover the download and the unpacked copy together: 30 + 70 = 100 fits in 100
        // free bytes, while 30 + 71 and 31 + 70 are each one byte over.
        Assert.Equal(expected, CataloguePackage.HasRoom(free, size, unpacked));
    }

    [Theory]
    [InlineData("match", true)]
    [InlineData("uppercase", false)]
    [InlineData("size", false)]
    [InlineData("digest", false)]
    [InlineData("missing", false)]
    public void VerifyFile_NeedsTheSizeAndTheLowercaseSha256(string tamper, bool expected)
    {
        using var dir = new TempDir();
        string path = dir.Write("file.bin", "hello");
        // The match case expects this lowercase digest to verify against the five bytes written
        // above.
        string sha = "2cf24dba5fb0a30e26e83b2ac5b9e29e1b161e5c1fa7425e73043362938b9824";

        // Each case changes one input: uppercase hex, a size off by one, a digest with digits
        // swapped, or a path that doesn't exist. Only the untouched call verifies.
        bool ok = tamper switch
        {
            "uppercase" => CataloguePackage.VerifyFile(path, 5, sha.ToUpperInvariant()),
            "size" => CataloguePackage.VerifyFile(path, 6, sha),
            "digest" => CataloguePackage.VerifyFile(path, 5, sha.Replace('2', '3')),
            "missing" => CataloguePackage.VerifyFile(path + ".gone", 5, sha),
            _ => CataloguePackage.VerifyFile(path, 5, sha),
        };

        Assert.Equal(expected, ok);
    }

    [Theory]
    [InlineData("../evil.txt")]
    [InlineData("../destx/evil.txt")]
    [InlineData("maps/../../evil.txt")]
    public void Extract_RejectsAnEntryEscapingTheFolderAndWritesNothing(string entry)
    {
        using var dir = new TempDir();
        string zip = Zip(dir.Root, "index.html", entry);
        string destination = Path.Combine(dir.Root, "dest");

        // Every entry resolves outside dest. ../destx checks that a sibling whose name merely
        // starts with dest is not let through by a prefix comparison.
        Assert.Throws<CataloguePackageException>(() => CataloguePackage.Extract(zip, destination));

        // dest must exist but stay empty, and package.zip must be the only file under the root, so
        // nothing, not even index.html, was written before the rejection.
        Assert.Empty(Directory.EnumerateFileSystemEntries(destination));
        Assert.Equal(["package.zip"], Directory.EnumerateFiles(dir.Root, "*", SearchOption.AllDirectories)
            .Select(Path.GetFileName));
    }

    [Theory]
    [InlineData("room", "Not enough free space.")]
    [InlineData("digest", "The download did not match the catalogue.")]
    [InlineData("escape", Invalid)]
    [InlineData("no-index", Invalid)]
    public void TryStage_RejectsAndCleansUp(string problem, string expected)
    {
        using var dir = new TempDir();
        string zip = problem switch
        {
            "escape" => Zip(dir.Root, "index.html", "../evil.txt"),
            "no-index" => Zip(dir.Root, "readme.txt"),
            _ => Zip(dir.Root, "index.html"),
        };
        long size = new FileInfo(zip).Length;
        // The digest case passes 64 zeros. The room case offers size + 99 free bytes against size
        // plus 100 unpacked, one byte short.
        bool ok = CataloguePackage.TryStage(zip, problem == "digest" ? new string('0', 64) : Sha(zip), size,
            100, problem == "room" ? size + 99 : 1 << 20, "vortex", out string? error);

        Assert.False(ok);
        Assert.Equal(expected, error);
        // Every rejection must leave no staged folder under unpacked beside the zip, no escaped
        // file, and the zip still present.
        Assert.False(Directory.Exists(Path.Combine(dir.Root, "unpacked", "vortex")));
        Assert.False(File.Exists(Path.Combine(dir.Root, "unpacked", "evil.txt")));
        Assert.True(File.Exists(zip));
    }

    [Fact]
    public void TryCommit_KeepsTheOldCopyWhenTheMoveFails()
    {
        using var dir = new TempDir();
        // Staging on another file system (tmpfs): the staged folder can't be moved into the library.
        string elsewhere = Path.Combine("/dev/shm", "wallpaper-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(elsewhere);
        try
        {
            // The unpacked folder beside the zip links to the other file system, so staging
            // succeeds there but the commit's move into the library fails.
            Directory.CreateSymbolicLink(Path.Combine(dir.Root, "unpacked"), elsewhere);
            string zip = Zip(dir.Root, "index.html");
            string library = Path.Combine(dir.Root, "library");
            dir.Write("library/vortex/old.txt", "old");
            Assert.True(CataloguePackage.TryStage(zip, Sha(zip), new FileInfo(zip).Length, 0, 1 << 20, "vortex", out _));

            // TryCommit is given only the zip path, library and id, so it finds the staged folder
            // from the zip's location.
            bool ok = CataloguePackage.TryCommit(zip, library, "vortex", out string? error);

            Assert.False(ok);
            Assert.Equal("Could not install the wallpaper.", error);
            // A failed move must leave the old library copy readable and the zip in place.
            Assert.Equal("old", File.ReadAllText(Path.Combine(library, "vortex", "old.txt")));
            Assert.True(File.Exists(zip));
        }
        finally
        {
            // The linked folder lies outside the TempDir root, so it needs its own cleanup, which
            // runs even when an assertion fails.
            Directory.Delete(elsewhere, recursive: true);
        }
    }

    /// <summary>Writes package.zip into <paramref name="folder"/>; each file holds its own name, "x/" is a folder.</summary>
    private static string Zip(string folder, params string[] entries)
    {
        string path = Path.Combine(folder, "package.zip");
        using ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (string name in entries)
        {
            ZipArchiveEntry entry = zip.CreateEntry(name);
            // Names ending in '/' become directory entries with no content written.
            if (!name.EndsWith('/'))
            {
                using var writer = new StreamWriter(entry.Open());
                writer.Write(name);
            }
        }

        return path;
    }

    /// <summary>
    /// Lowercase hex, the only form VerifyFile accepts according to the uppercase case.
    /// </summary>
    private static string Sha(string path) => Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(path)));
}
