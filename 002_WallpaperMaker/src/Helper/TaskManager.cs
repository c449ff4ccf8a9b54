using System;
using System.Threading.Tasks;

namespace Wallpaper.Maker.Helper
{
    public class TaskManager
    {
        /// <summary>
        /// Runs <paramref name="action"/> once, <paramref name="milliseconds"/> from now, off the UI
        /// thread.
        /// </summary>
        public static void Delay(Action action, int milliseconds)
        {
            Task.Delay(milliseconds).ContinueWith(task => action());
        }
    }
}
