using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using DMSkin.Core;
using Wallpaper.Maker.Commom;
using Wallpaper.Maker.Helper;
using Wallpaper.Model;

namespace Wallpaper.Maker.ViewModel
{
    /// <summary>
    /// Chooses local videos: with a group, puts the local videos (or a file from disk) into it;
    /// without, edits a saved list of wallpaper folders or single files.
    /// </summary>
    public class LocalSelectViewModel : ViewModelBase
    {
        private readonly WallpaperGroup group;
        private readonly SaveType saveType;

        public LocalSelectViewModel(WallpaperGroup group)
        {
            this.group = group;
            var videos = SaveAPI.Read<List<Wallpapers>>(SaveType.Wallpapers) ?? new List<Wallpapers>();
            List = new ObservableCollection<string>(videos.Select(p => p.Url));
        }

        /// <param name="saveType">SaveType.WallpapersDirectory or SaveType.WallpapersFile.</param>
        public LocalSelectViewModel(SaveType saveType)
        {
            this.saveType = saveType;
            List = SaveAPI.Read<ObservableCollection<string>>(saveType) ?? new ObservableCollection<string>();
        }

        /// <summary>The local videos to pick from, or the saved paths.</summary>
        public ObservableCollection<string> List { get; }

        public string Selected { get; set; }

        public bool IsGroup => group != null;

        /// <summary>Puts the selected video into the group.</summary>
        public ICommand AddCommand
        {
            get => new DelegateCommand((obj) =>
            {
                if (IsGroup && !string.IsNullOrEmpty(Selected))
                {
                    DBHelper.AddWallpaper(group, Selected).Wait();
                }
            });
        }

        /// <summary>Chooses a video from disk for the group or the saved files, or a folder to save.</summary>
        public ICommand BrowseCommand
        {
            get => new DelegateCommand((obj) =>
            {
                string path = !IsGroup && saveType == SaveType.WallpapersDirectory ? ChooseFolder() : ChooseFile();
                if (path == null)
                {
                    return;
                }
                if (IsGroup)
                {
                    DBHelper.AddWallpaper(group, path).Wait();
                }
                else if (!List.Contains(path))
                {
                    List.Add(path);
                    Save();
                }
            });
        }

        /// <summary>Takes the selected path off the saved list.</summary>
        public ICommand RemoveCommand
        {
            get => new DelegateCommand((obj) =>
            {
                if (!IsGroup && List.Remove(Selected))
                {
                    Save();
                }
            });
        }

        private void Save()
        {
            SaveAPI.Save(saveType, List);
            WindowAPI.NeedUpdateWallpaper = true;
        }

        private static string ChooseFile()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "视频|" + string.Join(";", WallpaperType.Extensions.Select(p => "*" + p)),
            };
            return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
        }

        private static string ChooseFolder()
        {
            var dialog = new FolderBrowserDialog();
            return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
        }
    }
}
