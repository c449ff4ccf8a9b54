using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Wallpaper.Core;
using Wallpaper.Model;

namespace Wallpaper.Maker.Helper
{
    /// <summary>
    /// A borderless window that plays a video over its whole area, looping, and sits on the desktop
    /// under the icons as the wallpaper. It stays muted until given a volume.
    /// </summary>
    public class Player : Form
    {
        private readonly MediaElement media = new MediaElement
        {
            LoadedBehavior = MediaState.Manual,
            UnloadedBehavior = MediaState.Manual,
            Stretch = Stretch.UniformToFill,
            Volume = 0,
        };

        private readonly System.Drawing.Size size;
        private Wallpapers wallpaper;
        private bool paused;

        public Player(int width, int height)
        {
            size = new System.Drawing.Size(width, height);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            BackColor = System.Drawing.Color.Black;
            media.MediaEnded += (sender, e) =>
            {
                media.Position = TimeSpan.Zero;
                media.Play();
            };
            media.MediaOpened += (sender, e) => SnapWhenMissing();
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = media });
        }

        /// <summary>Starts <paramref name="wallpapers"/>'s video from the beginning.</summary>
        public void Play(Wallpapers wallpapers)
        {
            // A path relative to the working folder is made whole, for the player and the preview.
            wallpapers.Url = Path.GetFullPath(wallpapers.Url);
            wallpaper = wallpapers;
            media.Source = new Uri(wallpapers.Url);
            media.Play();
            paused = false;
        }

        /// <summary>Volume from 0 to 100.</summary>
        public void SetVolume(int volume)
        {
            media.Volume = Math.Max(0, Math.Min(100, volume)) / 100.0;
        }

        public void PlayOrPause()
        {
            if (paused)
            {
                media.Play();
            }
            else
            {
                media.Pause();
            }
            paused = !paused;
        }

        /// <summary>Saves the frame now shown where ImageAPI keeps the video's preview picture.</summary>
        internal void Snap()
        {
            if (wallpaper == null || media.NaturalVideoWidth == 0 || media.NaturalVideoHeight == 0)
            {
                return;
            }

            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawRectangle(new VisualBrush(media), null, new System.Windows.Rect(0, 0, media.NaturalVideoWidth, media.NaturalVideoHeight));
            }
            var bitmap = new RenderTargetBitmap(media.NaturalVideoWidth, media.NaturalVideoHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            string path = ImageAPI.GetSnapPath(wallpaper.Url);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
            {
                encoder.Save(file);
            }
        }

        /// <summary>A video with no preview picture yet gets one a second after it starts.</summary>
        private void SnapWhenMissing()
        {
            if (wallpaper == null || File.Exists(ImageAPI.GetSnapPath(wallpaper.Url)))
            {
                return;
            }

            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                if (!File.Exists(ImageAPI.GetSnapPath(wallpaper.Url)))
                {
                    Snap();
                }
            };
            timer.Start();
        }

        /// <summary>Once shown, the window moves behind the desktop icons, onto the bounds it was given.</summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            var bounds = new System.Drawing.Rectangle(Location, size);
            WindowState = FormWindowState.Normal;
            IntPtr desktop = DesktopWindow();
            if (desktop != IntPtr.Zero)
            {
                SetParent(Handle, desktop);
                // A child's position is relative to the desktop window, which covers every screen.
                System.Drawing.Rectangle screens = SystemInformation.VirtualScreen;
                MoveWindow(Handle, bounds.X - screens.X, bounds.Y - screens.Y, bounds.Width, bounds.Height, true);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            media.Close();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// The window that lies between the desktop's picture and its icons: Progman is asked to
        /// make it (message 0x052C), then it is the WorkerW after the one holding the icons.
        /// </summary>
        private static IntPtr DesktopWindow()
        {
            IntPtr progman = FindWindow("Progman", null);
            SendMessageTimeout(progman, 0x052C, IntPtr.Zero, IntPtr.Zero, 0, 1000, out _);
            IntPtr workerW = IntPtr.Zero;
            EnumWindows((top, parameter) =>
            {
                if (FindWindowEx(top, IntPtr.Zero, "SHELLDLL_DefView", null) != IntPtr.Zero)
                {
                    workerW = FindWindowEx(IntPtr.Zero, top, "WorkerW", null);
                }
                return true;
            }, IntPtr.Zero);
            // Newer Windows keeps that WorkerW inside Progman.
            if (workerW == IntPtr.Zero)
            {
                workerW = FindWindowEx(progman, IntPtr.Zero, "WorkerW", null);
            }
            return workerW;
        }

        private delegate bool EnumWindowsProc(IntPtr window, IntPtr parameter);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr after, string className, string windowName);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageTimeout(IntPtr window, uint message, IntPtr wParam, IntPtr lParam, uint flags, uint timeout, out IntPtr result);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr parameter);

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr child, IntPtr parent);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr window, int x, int y, int width, int height, bool repaint);
    }
}
