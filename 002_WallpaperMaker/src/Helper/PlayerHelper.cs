/*
 * Manages the wallpaper player windows. Play closes existing players, picks target screens from
 * SystemConfig and opens either one Player per screen or a single window spanning all screens. It
 * then starts playback, saves the wallpaper as the last one played and calls the UpdateWallpaper
 * callback. The static Players list is the shared state that the volume, pause and close methods
 * act on. Only the first player in that list is given a volume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wallpaper.Model;
using Wallpaper.Maker.Commom;
using System.Windows.Media;
using System.Drawing;
using System.IO;
using Wallpaper.Maker.Config;

namespace Wallpaper.Maker.Helper
{
    public class PlayerHelper
    {
        /// <summary>
        /// Player windows in creation order; each Play clears and refills this list.
        /// </summary>
        private static readonly List<Player> Players = new List<Player>();
        /// <summary>
        /// 更新当前正在播放的壁纸
        /// </summary>
        public static Action<Wallpapers> UpdateWallpaper { get; internal set; }

        internal static void Play(Wallpapers wallpapers)
        {
            // A missing file returns early and leaves the current players running.
            if (!File.Exists(wallpapers.Url)) return;
            CloseAllPlayer();

            var allScreens = System.Windows.Forms.Screen.AllScreens;
            List<System.Windows.Forms.Screen> screens = new List<System.Windows.Forms.Screen>();
            if (SystemConfig.Instance.ScreenMode == ScreenMode.IsScreen)
            {
                // Looks up the saved device name first. If that monitor is gone, it falls back to
                // the saved index when it is in range, otherwise to the primary screen. For
                // example, ScreenIndex 2 with two monitors picks the primary screen.
                var screen = allScreens.FirstOrDefault(p => p.DeviceName == SystemConfig.Instance.ScreenName);
                if (screen == null)
                {
                    if (SystemConfig.Instance.ScreenIndex >= 0 && allScreens.Length > SystemConfig.Instance.ScreenIndex)
                        screen = allScreens[SystemConfig.Instance.ScreenIndex];
                    else
                        screen = System.Windows.Forms.Screen.PrimaryScreen;
                }
                screens.Add(screen);
            }
            else
            {
                screens.AddRange(allScreens);
            }

            // All and IsScreen open one window per chosen screen; any other mode opens a single
            // window over every screen.
            if (SystemConfig.Instance.ScreenMode == ScreenMode.All
                || SystemConfig.Instance.ScreenMode == ScreenMode.IsScreen)
            {
                foreach (var screen in screens)
                {
                    var player = new Player(screen.Bounds.Width, screen.Bounds.Height)
                    {
                        Location = new System.Drawing.Point(screen.Bounds.Left, screen.Bounds.Top),
                        Width = screen.Bounds.Width,
                        Height = screen.Bounds.Height,
                        WindowState = System.Windows.Forms.FormWindowState.Maximized
                    };
                    Players.Add(player);
                    player.Show();
                }
            }
            else
            {
                // The spanning window takes the summed width and the tallest height and is placed
                // at 0,0. For example, 1920x1080 beside 1280x1024 gives 3200x1080.
                var width = screens.Select(p => p.Bounds.Width).Sum();
                var height = screens.Select(p => p.Bounds.Height).Max();
                var player = new Player(width, height)
                {
                    Location = new System.Drawing.Point(0, 0),
                    Width = width,
                    Height = height
                };
                Players.Add(player);
                player.Show();
            }

            var index = 0;
            foreach (var player in Players)
            {
                player.Play(wallpapers);
                // Only the first player receives the configured volume.
                if (index == 0)
                    player.SetVolume(SystemConfig.Instance.Volume);
                index++;
            }
            // Saved after playback starts so the last wallpaper can later be read back through
            // SaveAPI.
            SaveAPI.Save(SaveType.LastWallpaper, wallpapers);
            UpdateWallpaper?.Invoke(wallpapers);
        }

        internal static void SetVolume()
        {
            // The count check keeps First from throwing on an empty list.
            if (Players.Count > 0)
                Players.First()?.SetVolume(SystemConfig.Instance.Volume);
        }

        internal static void CloseAllPlayer()
        {
            Players.ForEach(p => { p.Close(); });
            Players.Clear();
        }

        /// <summary>
        /// Applies the given value without storing it in SystemConfig.
        /// </summary>
        internal static void SetVolume(int value)
        {
            Players.FirstOrDefault()?.SetVolume(value);
        }

        internal static void PlayOrPause()
        {
            Players.ForEach(p => { p.PlayOrPause(); });
        }

        public static List<System.Windows.Forms.Screen> GetAllScreens()
        {
            return System.Windows.Forms.Screen.AllScreens.ToList();
        }
    }
}
