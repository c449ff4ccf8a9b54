using System;
using System.Runtime.InteropServices;

namespace Wallpaper.Maker.Commom
{
    /// <summary>How the taskbar is drawn: user32's accent states.</summary>
    public enum AccentState
    {
        ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
        ACCENT_ENABLE_BLURBEHIND = 3,
    }

    public class TaskBarAPI
    {
        /// <summary>
        /// The attribute id that tells SetWindowCompositionAttribute that Data points to an
        /// AccentPolicy.
        /// </summary>
        private const int WCA_ACCENT_POLICY = 19;

        /// <summary>Gives the taskbar of every screen the accent <paramref name="state"/>.</summary>
        public static void Init(AccentState state)
        {
            var accent = new AccentPolicy { AccentState = state };
            int size = Marshal.SizeOf(accent);
            // Unmanaged memory is not collected, so the finally block must free it on every path,
            // including when a call throws.
            IntPtr pointer = Marshal.AllocHGlobal(size);
            try
            {
                // false: the block is freshly allocated, so there is no old structure to release
                // first.
                Marshal.StructureToPtr(accent, pointer, false);
                var data = new WindowCompositionAttributeData { Attribute = WCA_ACCENT_POLICY, Data = pointer, SizeOfData = size };
                SetWindowCompositionAttribute(FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", null), ref data);
                // Passing the previous handle as "after" continues the search past it; the loop
                // ends when FindWindowEx returns zero.
                for (IntPtr bar = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_SecondaryTrayWnd", null); bar != IntPtr.Zero;
                    bar = FindWindowEx(IntPtr.Zero, bar, "Shell_SecondaryTrayWnd", null))
                {
                    SetWindowCompositionAttribute(bar, ref data);
                }
            }
            finally
            {
                // Freed only after the last call, since every call reads the same block.
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>
        /// user32 reads these fields by offset, so their order and types must stay as they are.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct AccentPolicy
        {
            public AccentState AccentState;
            /// <summary>
            /// Left at zero; only AccentState is set.
            /// </summary>
            public int AccentFlags;
            public int GradientColor;
            public int AnimationId;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WindowCompositionAttributeData
        {
            public int Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }

        [DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(IntPtr window, ref WindowCompositionAttributeData data);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr after, string className, string windowName);
    }
}
