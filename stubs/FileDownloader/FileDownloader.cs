// Stand-in for the FileDownloader library's downloader: only what Wallpaper.Maker calls.
// It downloads with HttpClient and saves the file under the name the server gives it.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace FileDownloader
{
    /// <summary>
    /// Downloads a file over HTTP into a folder, keeping the server's file name.
    /// </summary>
    public class FileDownloader
    {
        private static readonly HttpClient Client = new HttpClient();

        private static readonly char[] ExtraInvalidChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// Raised each time the whole-number percentage changes. Only raised when the server
        /// sends Content-Length.
        /// </summary>
        public event EventHandler<DownloadFileProgressChangedArgs> DownloadProgressChanged;

        /// <summary>
        /// Raised once when the download ends, whether it worked or not.
        /// </summary>
        public event EventHandler<DownloadFileCompletedArgs> DownloadFileCompleted;

        /// <summary>
        /// Starts downloading <paramref name="uri"/> into <paramref name="directory"/> and returns
        /// at once. The events come on the caller's SynchronizationContext when it has one (such
        /// as a WPF UI thread), otherwise on a pool thread.
        /// </summary>
        public void DownloadFileAsyncPreserveServerFileName(string id, Uri uri, string directory)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            if (directory == null)
            {
                throw new ArgumentNullException(nameof(directory));
            }
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(() => DownloadAsync(id, uri, directory, context));
        }

        private async Task DownloadAsync(string id, Uri uri, string directory, SynchronizationContext context)
        {
            string filePath = null;
            string tempPath = null;
            CompletedState state;
            try
            {
                using (HttpResponseMessage response = await Client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    Directory.CreateDirectory(directory);
                    filePath = Path.Combine(Path.GetFullPath(directory), GetFileName(response, uri));
                    tempPath = filePath + ".download";
                    long? total = response.Content.Headers.ContentLength;
                    using (Stream input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (FileStream output = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await CopyAsync(id, input, output, total, context).ConfigureAwait(false);
                    }
                }
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                File.Move(tempPath, filePath);
                state = CompletedState.OK;
            }
            catch (Exception)
            {
                DeleteQuietly(tempPath);
                filePath = null;
                state = CompletedState.Failed;
            }
            DownloadFileCompletedArgs args = new DownloadFileCompletedArgs(id, state, filePath);
            Raise(context, () => DownloadFileCompleted?.Invoke(this, args));
        }

        private async Task CopyAsync(string id, Stream input, Stream output, long? total, SynchronizationContext context)
        {
            byte[] buffer = new byte[81920];
            long received = 0;
            int lastPercent = -1;
            int read;
            while ((read = await input.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
            {
                await output.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                received += read;
                if (total > 0)
                {
                    int percent = (int)Math.Min(100, received * 100 / total.Value);
                    if (percent != lastPercent)
                    {
                        lastPercent = percent;
                        DownloadFileProgressChangedArgs args = new DownloadFileProgressChangedArgs(id, percent);
                        Raise(context, () => DownloadProgressChanged?.Invoke(this, args));
                    }
                }
            }
            if (total.HasValue && received != total.Value)
            {
                throw new IOException("The download ended after " + received + " of " + total.Value + " bytes.");
            }
        }

        /// <summary>
        /// The name from Content-Disposition when given, else the last segment of the final URL.
        /// </summary>
        private static string GetFileName(HttpResponseMessage response, Uri requested)
        {
            ContentDispositionHeaderValue disposition = response.Content.Headers.ContentDisposition;
            string name = disposition?.FileNameStar;
            if (string.IsNullOrWhiteSpace(name))
            {
                name = disposition?.FileName;
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                Uri final = response.RequestMessage?.RequestUri ?? requested;
                name = Uri.UnescapeDataString(final.AbsolutePath);
            }
            return CleanFileName(name);
        }

        /// <summary>
        /// Keeps only the last path part and replaces characters a file name cannot hold, so the
        /// file always lands inside the chosen folder.
        /// </summary>
        private static string CleanFileName(string name)
        {
            name = name.Trim().Trim('"');
            name = name.Substring(name.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            char[] invalid = Path.GetInvalidFileNameChars().Concat(ExtraInvalidChars).ToArray();
            char[] chars = name.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray();
            name = new string(chars).Trim().TrimEnd('.');
            return name.Length == 0 ? "download" : name;
        }

        private static void Raise(SynchronizationContext context, Action raise)
        {
            if (context != null)
            {
                context.Post(_ => raise(), null);
            }
            else
            {
                raise();
            }
        }

        private static void DeleteQuietly(string path)
        {
            if (path == null)
            {
                return;
            }
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
