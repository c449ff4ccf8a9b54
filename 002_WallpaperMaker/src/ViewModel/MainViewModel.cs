/*
 * Drives the main window's menu. The constructor loads the wallpaper groups and shows the home
 * page. Each command builds a new page or dialog and hands it to the window. Group data comes from
 * DBHelper as a task, and the continuation moves to the UI thread through Execute.OnUIThread
 * before it touches the collection. Editing a group reloads the whole list once ShowWindow
 * returns.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using DMSkin.Core;
using Wallpaper.Maker.Helper;
using Wallpaper.Maker.View;
using Wallpaper.Model;

namespace Wallpaper.Maker.ViewModel
{
    /// <summary>
    /// The main window's menu: opens every page and dialog, and lists the wallpaper groups.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private readonly MainWindow window;
        private ObservableCollection<WallpaperGroup> groups;

        public MainViewModel(MainWindow window)
        {
            this.window = window;
            LoadGroups();
            window.Navigate(new PageHome());
        }

        public ObservableCollection<WallpaperGroup> Groups
        {
            // Created on first read, so Groups is never null and LoadGroups can fill it before any
            // binding reads it.
            get { if (groups == null) groups = new ObservableCollection<WallpaperGroup>(); return groups; }
            set { groups = value; OnPropertyChanged("Groups"); }
        }

        /// <summary>Opens a page by name: Home, Online, Local, DownLoad, Seting, Tool or User.</summary>
        public ICommand NavigateCommand
        {
            // A parameter that is not a string becomes null and falls to CreatePage's default, the
            // home page.
            get => new DelegateCommand((obj) => window.Navigate(CreatePage(obj as string)));
        }

        /// <summary>Opens the group given as parameter.</summary>
        public ICommand GroupCommand
        {
            get => new DelegateCommand((obj) =>
            {
                if (obj is WallpaperGroup group)
                {
                    window.Navigate(new PageGroup(group));
                }
            });
        }

        /// <summary>Renames the group given as parameter, or makes a new one without; then lists them again.</summary>
        public ICommand GroupManagerCommand
        {
            get => new DelegateCommand((obj) =>
            {
                window.ShowWindow(new PageMenuManager(obj as WallpaperGroup));
                // Reloading the whole list picks up a group that was renamed or added in the
                // dialog.
                LoadGroups();
            });
        }

        public ICommand LoginCommand
        {
            get => new DelegateCommand((obj) => window.ShowWindow(new LoginWindow()));
        }

        private static Page CreatePage(string name)
        {
            switch (name)
            {
                case "Online": return new PageOnline();
                case "Local": return new PageLocal();
                case "DownLoad": return new PageDownLoad();
                case "Seting": return new PageSeting();
                case "Tool": return new PageTool();
                case "User": return new PageUser();
                default: return new PageHome();
            }
        }

        private void LoadGroups()
        {
            // Clears and refills the same collection rather than replacing it, so bindings keep
            // their instance and the Groups setter's notification is not needed.
            DBHelper.LoadWallpaperGroups().ContinueWith((task) => Execute.OnUIThread(() =>
            {
                Groups.Clear();
                foreach (var group in task.Result)
                {
                    Groups.Add(group);
                }
            }));
        }
    }
}
