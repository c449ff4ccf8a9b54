// Stand-in for the Windows-only library Microsoft.WindowsAPICodePack.Shell:
// reads the properties from the video file itself instead of asking the Windows shell.
using System;
using System.Collections.Generic;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>The properties of a <see cref="ShellObject"/>, looked up by canonical name.</summary>
    public class ShellProperties
    {
        private readonly IDictionary<string, object> values;

        internal ShellProperties(IDictionary<string, object> values)
        {
            this.values = values;
        }

        /// <summary>The named property as <typeparamref name="T"/>; Value is null (default)
        /// for an unknown name or a value the file lacks.</summary>
        public ShellProperty<T> GetProperty<T>(string canonicalName)
        {
            values.TryGetValue(canonicalName, out object raw);
            if (raw == null) return new ShellProperty<T>(default(T), null);
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object converted = target.IsInstanceOfType(raw) ? raw : Convert.ChangeType(raw, target);
            return new ShellProperty<T>((T)converted, raw);
        }

        /// <summary>The named property, its value boxed in ValueAsObject (null when missing).</summary>
        public ShellProperty<object> GetProperty(string canonicalName)
        {
            return GetProperty<object>(canonicalName);
        }
    }
}
