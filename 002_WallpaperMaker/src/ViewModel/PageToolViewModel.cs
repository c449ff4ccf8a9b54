/*
 * Exposes tool commands: one takes a snapshot through PlayServer, and two apply a taskbar accent
 * through TaskBarAPI.Init, either a transparent gradient or blur-behind.
 */
using DMSkin.Core;
using System.Windows.Input;
using Wallpaper.Maker.Commom;
using Wallpaper.Server;

namespace Wallpaper.Maker.ViewModel
{
    public class PageToolViewModel : ViewModelBase
    {
        public ICommand SnapCommand
        {
            get => new DelegateCommand((obj) =>
            {
                PlayServer.Snap();
            });
        }

        public ICommand TransparentCommand
        {
            get => new DelegateCommand((obj) =>
            {
                // Each accent command calls Init again with its own state, so the most recently
                // chosen style is the one applied.
                TaskBarAPI.Init(AccentState.ACCENT_ENABLE_TRANSPARENTGRADIENT);
            });
        }
        public ICommand TranslucentCommand
        {
            get => new DelegateCommand((obj) =>
            {
                TaskBarAPI.Init(AccentState.ACCENT_ENABLE_BLURBEHIND);
            });
        }
    }
}
