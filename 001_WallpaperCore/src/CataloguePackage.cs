namespace Wallpaper.Core;

using System.IO.Compression;
using System.Security.Cryptography;

/// <summary>
/// Verifies and unpacks downloaded zips.
/// </summary>
public static class CataloguePackage
{
    /// <summary> True when the disk has room for this file and its unpacked contents. </summary>
    public static bool HasRoom(long freeBytes, long sizeBytes, long unpackedBytes)
    {
        // Both the download and its unpacked copy must fit at once. Free 100, zip 30 and unpacked
        // 70 passes; unpacked 71 fails.
        return freeBytes >= sizeBytes + unpackedBytes;
    }

    /// <summary> Extracts a zip into a destination folder. </summary>
    public static void Extract(string zipPath, string destinationDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(zipPath);
        ArgumentException.ThrowIfNullOrWhiteSpace(destinationDirectory);
        Directory.CreateDirectory(destinationDirectory);
        string root = Path.GetFullPath(destinationDirectory);
        // Full path plus a trailing separator, so the prefix test accepts only real children:
        // "C:\lib\a\" does not prefix "C:\lib\ab\x".
        if (!root.EndsWith(Path.DirectorySeparatorChar)
            && !root.EndsWith(Path.AltDirectorySeparatorChar))
        {
            root += Path.DirectorySeparatorChar;
        }

        using (var archive = ZipFile.OpenRead(zipPath))
        {
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // Validate every entry before writing anything, otherwise a hostile
                // archive can land its first files before a bad one is found.
                if (!IsSafeEntryPath(destinationDirectory, root, entry.FullName))
                {
                    throw new CataloguePackageException(
                        "The package contains a path outside the destination.");
                }
            }

            // This second pass runs only once every entry has passed the check above, so a
            // rejected package writes no files.
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                string relative = entry.FullName.Replace('/', Path.DirectorySeparatorChar);
                string fullPath = Path.GetFullPath(Path.Combine(destinationDirectory, relative));
                // An entry with an empty Name is a directory entry, such as "maps/", and has no
                // bytes to extract.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    Directory.CreateDirectory(fullPath);
                    continue;
                }

                string parent = Path.GetDirectoryName(fullPath);
                if (!string.IsNullOrEmpty(parent))
                {
                    Directory.CreateDirectory(parent);
                }
                // Overwrite covers two entries that resolve to the same path; the later one wins.
                entry.ExtractToFile(fullPath, overwrite: true);
            }
        }
    }

    private static bool IsSafeEntryPath(
        string destinationDirectory, string destinationRoot, string entryFullName)
    {
        string relative = entryFullName.Replace('/', Path.DirectorySeparatorChar);
        string fullPath = Path.GetFullPath(Path.Combine(destinationDirectory, relative));
        // A directory entry that resolves exactly onto the root has no trailing separator, so one
        // is added to let the prefix test match it.
        if (!fullPath.EndsWith(Path.DirectorySeparatorChar)
            && !fullPath.EndsWith(Path.AltDirectorySeparatorChar)
            && (entryFullName.EndsWith('/') || entryFullName.EndsWith('\\')))
        {
            fullPath += Path.DirectorySeparatorChar;
        }

        // Case is ignored so that differently cased spellings of the root still count as inside
        // it.
        return fullPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary> True when the file is there and its bytes match an SHA-256 digest. </summary>
    public static bool VerifyFile(string path, long expectedSize, string expectedSha256)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return false;
        }

        var info = new FileInfo(path);
        // The size check comes first so that a wrong download is rejected without reading and
        // hashing the whole file.
        if (info.Length != expectedSize)
        {
            return false;
        }

        byte[] digest = SHA256.HashData(File.ReadAllBytes(path));
        string hex = Convert.ToHexString(digest).ToLowerInvariant();
        // The digest is compared as lowercase hex with ordinal matching, so expectedSha256 must be
        // lowercase or it never matches.
        return string.Equals(hex, expectedSha256, StringComparison.Ordinal);
    }

    /// <summary>
    /// Verify and prepare a zip without making it active. Nothing here touches the
    /// active library; failure before commit leaves the data folder unchanged.
    /// </summary>
    public static bool TryStage(
        string zipPath,
        string expectedSha256,
        long expectedSize,
        long unpackedBytes,
        long freeBytes,
        string wallpaperId,
        out string? error)
    {
        error = null;
        if (!HasRoom(freeBytes, expectedSize, unpackedBytes))
        {
            error = "Not enough free space.";
            return false;
        }

        if (!VerifyFile(zipPath, expectedSize, expectedSha256))
        {
            error = "The download did not match the catalogue.";
            return false;
        }

        string staging = Path.Combine(
            StagingFromZip(zipPath), "unpacked");
        string extractTo = Path.Combine(staging, wallpaperId);
        // Leftovers from an earlier attempt are removed so the scan below sees only this
        // extraction.
        if (Directory.Exists(extractTo))
        {
            Directory.Delete(extractTo, recursive: true);
        }

        try
        {
            Extract(zipPath, extractTo);
        }
        catch (Exception ex) when (ex is CataloguePackageException
            or IOException or InvalidDataException or UnauthorizedAccessException)
        {
            if (Directory.Exists(extractTo))
            {
                Directory.Delete(extractTo, recursive: true);
            }
            error = "The package is not a valid wallpaper.";
            return false;
        }

        // The scan covers the whole "unpacked" folder; another package staged there does not
        // count against this one.
        IReadOnlyList<LibraryWallpaper> found = WallpaperLibrary.Scan(staging, null);
        // The extraction must have made the wallpaper wallpaperId; finding none is rejected.
        if (!found.Any(w => string.Equals(w.Id, wallpaperId, StringComparison.Ordinal)))
        {
            if (Directory.Exists(extractTo))
            {
                Directory.Delete(extractTo, recursive: true);
            }
            error = "The package is not a valid wallpaper.";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Move a staged package into the live library and discard the download. If
    /// anything here throws, the previous copy, if any, is still in the library.
    /// Call ClearStaging only when reverting the whole install (for example a
    /// failed write to settings.json).
    /// </summary>
    public static bool TryCommit(
        string zipPath,
        string libraryFolder,
        string wallpaperId,
        out string? error)
    {
        error = null;
        string downloads = StagingFromZip(zipPath);
        string staging = Path.Combine(downloads, "unpacked");
        string sourceDir = Path.Combine(staging, wallpaperId);
        string destination = Path.Combine(libraryFolder, wallpaperId);
        string aside = Path.Combine(downloads, wallpaperId + ".aside");

        if (!Directory.Exists(sourceDir))
        {
            error = "The package is not a valid wallpaper.";
            return false;
        }

        Directory.CreateDirectory(libraryFolder);
        // A stale ".aside" folder from an earlier run would block the move below.
        if (Directory.Exists(aside))
        {
            Directory.Delete(aside, recursive: true);
        }

        bool hadExisting = Directory.Exists(destination);
        if (hadExisting)
        {
            // The old copy is kept beside the download so it can be moved back if the install
            // fails.
            Directory.Move(destination, aside);
        }

        try
        {
            Directory.Move(sourceDir, destination);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The old copy is moved back only while the destination is still empty, so a
            // half-finished move is never overwritten.
            if (hadExisting && Directory.Exists(aside) && !Directory.Exists(destination))
            {
                try
                {
                    Directory.Move(aside, destination);
                }
                catch (Exception restoreEx)
                    when (restoreEx is IOException or UnauthorizedAccessException)
                {
                    // The old copy may still be in "aside"; nothing more to do.
                }
            }
            error = "Could not install the wallpaper.";
            return false;
        }

        // The old copy is dropped only after the new folder is in place.
        if (Directory.Exists(aside))
        {
            Directory.Delete(aside, recursive: true);
        }

        if (File.Exists(zipPath))
        {
            // The zip is deleted last; if commit fails, it stays for a retry.
            File.Delete(zipPath);
        }

        return true;
    }

    /// <summary>
    /// <see cref="TryStage"/> followed by <see cref="TryCommit"/>.
    /// </summary>
    public static bool TryInstall(
        string zipPath,
        string expectedSha256,
        long expectedSize,
        long unpackedBytes,
        long freeBytes,
        string libraryFolder,
        string wallpaperId,
        out string? error)
    {
        if (!TryStage(
                zipPath, expectedSha256, expectedSize, unpackedBytes, freeBytes, wallpaperId,
                out error))
        {
            return false;
        }
        // Commit runs only after staging has succeeded; the error comes from whichever step
        // failed.
        return TryCommit(zipPath, libraryFolder, wallpaperId, out error);
    }

    /// <summary> Removes the unpacked staging tree. </summary>
    public static void ClearStaging(string stagingDirectory)
    {
        if (string.IsNullOrWhiteSpace(stagingDirectory) || !Directory.Exists(stagingDirectory))
        {
            return;
        }
        Directory.Delete(stagingDirectory, recursive: true);
    }

    private static string StagingFromZip(string zipPath)
    {
        // Staging folders sit beside the zip, so the zip path must include a directory.
        return Path.GetDirectoryName(Path.GetFullPath(zipPath))
            ?? throw new ArgumentException("Zip path has no directory.", nameof(zipPath));
    }
}

/// <summary>A package that can't be unpacked safely.</summary>
public sealed class CataloguePackageException : Exception
{
    public CataloguePackageException(string message) : base(message) { }
}
