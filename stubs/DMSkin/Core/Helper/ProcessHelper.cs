// Stand-in for the DMSkin UI library's process helper: only what Wallpaper.Maker calls.
using System;
using System.Threading;

namespace DMSkin.Core.Helper
{
    /// <summary>
    /// Tells whether another copy of the program is running.
    /// </summary>
    public static class ProcessHelper
    {
        // Held for the life of the process so later copies find the name taken.
        private static Mutex runMutex;

        /// <summary>
        /// True when another process already called this with the same name. The first caller
        /// takes a system-wide named mutex and keeps it until it exits.
        /// </summary>
        public static bool GetRunStateByName(string name)
        {
            if (runMutex != null)
            {
                return false;
            }

            string mutexName = @"Global\" + name.Replace('\\', '_');
            try
            {
                bool createdNew;
                Mutex mutex = new Mutex(true, mutexName, out createdNew);
                if (!createdNew)
                {
                    mutex.Dispose();
                    return true;
                }
                runMutex = mutex;
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                // The mutex exists but belongs to a copy run by another user.
                return true;
            }
        }
    }
}
