// Stand-in for the Windows-only library Microsoft.WindowsAPICodePack.Shell:
// reads the properties from the video file itself instead of asking the Windows shell.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MetadataExtractor;
using MetadataExtractor.Formats.QuickTime;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>Reads the video properties of an MP4/QuickTime file (.mp4, .m4v, .mov), in the
    /// Windows shell's units. Other formats give no values.</summary>
    internal static class VideoFileReader
    {
        private const ulong TicksPerSecond = 10000000; // System.Media.Duration is in 100 ns units

        public static IDictionary<string, object> Read(string path)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            IReadOnlyList<MetadataExtractor.Directory> directories;
            try
            {
                directories = ImageMetadataReader.ReadMetadata(path);
            }
            catch (ImageProcessingException)
            {
                return values; // not a format MetadataExtractor knows
            }

            // Frame size: the first track header with a picture (audio tracks have 0 x 0).
            var video = directories.OfType<QuickTimeTrackHeaderDirectory>().FirstOrDefault(d =>
                Number(d, QuickTimeTrackHeaderDirectory.TagWidth) > 0 &&
                Number(d, QuickTimeTrackHeaderDirectory.TagHeight) > 0);
            if (video != null)
            {
                values["System.Video.FrameWidth"] = (uint)Math.Round(Number(video, QuickTimeTrackHeaderDirectory.TagWidth));
                values["System.Video.FrameHeight"] = (uint)Math.Round(Number(video, QuickTimeTrackHeaderDirectory.TagHeight));
            }

            // Duration: the movie header gives it as a TimeSpan computed through a double, so the
            // exact count in the movie's time scale is recovered first, then turned into 100 ns.
            var movie = directories.OfType<QuickTimeMovieHeaderDirectory>().FirstOrDefault();
            if (movie?.GetObject(QuickTimeMovieHeaderDirectory.TagDuration) is TimeSpan span && span > TimeSpan.Zero)
            {
                decimal timeScale = Number(movie, QuickTimeMovieHeaderDirectory.TagTimeScale);
                ulong ticks = timeScale > 0
                    ? (ulong)Math.Round(Math.Round((decimal)span.TotalSeconds * timeScale) * TicksPerSecond / timeScale)
                    : (ulong)span.Ticks;
                values["System.Media.Duration"] = ticks;

                // Total bitrate: no per-stream rates are read, so the whole file's size over its duration.
                long bytes = new FileInfo(path).Length;
                values["System.Video.TotalBitrate"] = (uint)Math.Min(uint.MaxValue, (decimal)bytes * 8 * TicksPerSecond / ticks);
            }

            uint? frameRate = FrameRateTimes1000(path);
            if (frameRate.HasValue) values["System.Video.FrameRate"] = frameRate.Value;
            return values;
        }

        private static decimal Number(MetadataExtractor.Directory directory, int tag)
        {
            object value = directory.GetObject(tag);
            return value == null ? 0m : Convert.ToDecimal(value);
        }

        /// <summary>Frames per second x 1000 of the first video track: its sample count over its
        /// length, from the media header's time scale and the time-to-sample table (MetadataExtractor
        /// does not read these boxes). Null when there is no such track or table.</summary>
        private static uint? FrameRateTimes1000(string path)
        {
            byte[] moov;
            using (var file = File.OpenRead(path))
            {
                moov = FindTopLevelBox(file, "moov");
            }
            if (moov == null) return null;

            foreach (var trak in Children(moov, 0, moov.Length).Where(b => b.Type == "trak"))
            {
                var mdia = Children(moov, trak.Start, trak.End).FirstOrDefault(b => b.Type == "mdia");
                if (mdia == null) continue;
                var inMdia = Children(moov, mdia.Start, mdia.End).ToList();
                var hdlr = inMdia.FirstOrDefault(b => b.Type == "hdlr");
                var mdhd = inMdia.FirstOrDefault(b => b.Type == "mdhd");
                var minf = inMdia.FirstOrDefault(b => b.Type == "minf");
                if (hdlr == null || mdhd == null || minf == null || hdlr.End - hdlr.Start < 12) continue;
                if (Encoding.ASCII.GetString(moov, hdlr.Start + 8, 4) != "vide") continue;

                var stbl = Children(moov, minf.Start, minf.End).FirstOrDefault(b => b.Type == "stbl");
                var stts = stbl == null ? null : Children(moov, stbl.Start, stbl.End).FirstOrDefault(b => b.Type == "stts");
                if (stts == null || stts.End - stts.Start < 8) return null;

                // mdhd: version/flags, then (version 1: 8+8, version 0: 4+4 bytes of dates), time scale.
                int scaleAt = mdhd.Start + (moov[mdhd.Start] == 1 ? 20 : 12);
                if (scaleAt + 4 > mdhd.End) return null;
                ulong timeScale = ReadUInt32(moov, scaleAt);

                // stts: version/flags, entry count, then (sample count, sample duration) pairs.
                ulong frames = 0, length = 0;
                uint entries = ReadUInt32(moov, stts.Start + 4);
                for (long i = 0, at = stts.Start + 8; i < entries && at + 8 <= stts.End; i++, at += 8)
                {
                    uint count = ReadUInt32(moov, (int)at);
                    frames += count;
                    length += (ulong)count * ReadUInt32(moov, (int)at + 4);
                }
                if (frames == 0 || length == 0 || timeScale == 0) return null;
                return (uint)Math.Round((decimal)frames * timeScale * 1000 / length);
            }
            return null;
        }

        private sealed class Box
        {
            public string Type;
            public int Start; // first byte after the header
            public int End;
        }

        /// <summary>The boxes directly inside buffer[start, end).</summary>
        private static IEnumerable<Box> Children(byte[] buffer, int start, int end)
        {
            int at = start;
            while (at + 8 <= end)
            {
                long size = ReadUInt32(buffer, at);
                int header = 8;
                if (size == 1 && at + 16 <= end)
                {
                    size = (long)((ulong)ReadUInt32(buffer, at + 8) << 32 | ReadUInt32(buffer, at + 12));
                    header = 16;
                }
                else if (size == 0) size = end - at;
                if (size < header || at + size > end) yield break;
                yield return new Box { Type = Encoding.ASCII.GetString(buffer, at + 4, 4), Start = at + header, End = (int)(at + size) };
                at += (int)size;
            }
        }

        /// <summary>The body of the first top-level box of this type, or null.</summary>
        private static byte[] FindTopLevelBox(Stream file, string type)
        {
            var header = new byte[16];
            long at = 0;
            while (at + 8 <= file.Length)
            {
                file.Position = at;
                if (ReadFully(file, header, 8) < 8) return null;
                long size = ReadUInt32(header, 0);
                int headerSize = 8;
                if (size == 1)
                {
                    if (ReadFully(file, header, 8) < 8) return null;
                    size = (long)((ulong)ReadUInt32(header, 0) << 32 | ReadUInt32(header, 4));
                    headerSize = 16;
                }
                else if (size == 0) size = file.Length - at;
                if (size < headerSize) return null;

                file.Position = at + 4;
                ReadFully(file, header, 4);
                if (Encoding.ASCII.GetString(header, 0, 4) == type)
                {
                    long bodySize = Math.Min(size, file.Length - at) - headerSize;
                    if (bodySize > int.MaxValue) return null;
                    var body = new byte[bodySize];
                    file.Position = at + headerSize;
                    return ReadFully(file, body, body.Length) == body.Length ? body : null;
                }
                at += size;
            }
            return null;
        }

        private static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int read = 0, n;
            while (read < count && (n = stream.Read(buffer, read, count - read)) > 0) read += n;
            return read;
        }

        private static uint ReadUInt32(byte[] buffer, int at)
        {
            return (uint)(buffer[at] << 24 | buffer[at + 1] << 16 | buffer[at + 2] << 8 | buffer[at + 3]);
        }
    }
}
