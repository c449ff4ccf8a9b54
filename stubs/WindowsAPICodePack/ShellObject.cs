// Stand-in for the Windows-only library Microsoft.WindowsAPICodePack.Shell:
// reads the properties from the video file itself instead of asking the Windows shell.
using System;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>A file, with the shell properties read from it.</summary>
    public class ShellObject : IDisposable
    {
        private ShellObject(ShellProperties properties)
        {
            Properties = properties;
        }

        /// <summary>The file's properties, such as "System.Video.FrameRate".</summary>
        public ShellProperties Properties { get; }

        /// <summary>Opens the file at <paramref name="parsingName"/> and reads its video properties.</summary>
        /// <exception cref="FileNotFoundException">No file is there.</exception>
        public static ShellObject FromParsingName(string parsingName)
        {
            if (!File.Exists(parsingName))
                throw new FileNotFoundException("File not found.", parsingName);
            return new ShellObject(new ShellProperties(VideoFileReader.Read(parsingName)));
        }

        /// <summary>Nothing to release: the properties were read when the file was opened.</summary>
        public void Dispose()
        {
        }
    }
}
