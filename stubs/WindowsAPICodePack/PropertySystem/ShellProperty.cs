// Stand-in for the Windows-only library Microsoft.WindowsAPICodePack.Shell:
// reads the properties from the video file itself instead of asking the Windows shell.
namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    /// <summary>One property value of a file.</summary>
    public class ShellProperty<T>
    {
        internal ShellProperty(T value, object valueAsObject)
        {
            Value = value;
            ValueAsObject = valueAsObject;
        }

        /// <summary>The value, or null (default) when the file lacks it.</summary>
        public T Value { get; }

        /// <summary>The value as read, boxed (e.g. a ulong for System.Media.Duration), or null.</summary>
        public object ValueAsObject { get; }
    }
}
