/*
 * Builds the local wallpaper list by scanning saved folders, saved single files and a Video folder
 * next to the executable. Each candidate file is turned into a Wallpapers record from its shell
 * video metadata. A background task gathers the records, saves the combined list and, when asked,
 * refills the bound DataList on the UI thread. Commands open the add-file and add-folder dialogs,
 * which signal through WindowAPI.NeedUpdateWallpaper whether a rescan is needed, and another
 * command plays a chosen wallpaper.
 */
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Wallpaper.Maker.Commom;
using Wallpaper.Maker.View;
using Wallpaper.Model;
using Wallpaper.Server;
using DMSkin.Core;
using System.IO;
using System.Diagnostics;

namespace Wallpaper.Maker.ViewModel
{
    public class PageLocalViewModel : ViewModelBase
    {

        /// <summary>
        /// Backing store for DataList, created on first read.
        /// </summary>
        private ObservableCollection<Wallpapers> dataList;

        private ViewType viewType;

        public PageLocalViewModel()
        {
            // Starts a scan as soon as the view model exists; the constructor returns before the
            // list is filled.
            UpdateFiles(true);
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="list"></param>
        public void Load(List<Wallpapers> list)
        {
            // A null list is ignored, leaving the current items on screen.
            if (list != null)
            {
                // The bound collection is cleared and refilled in place on the UI thread, because
                // a WPF-bound ObservableCollection must be changed there; the DataList setter is
                // not used, so no DataList change notification is raised.
                DMSkin.Core.Execute.OnUIThread(() =>
                {
                    DataList.Clear();
                    foreach (var item in list)
                    {
                        DataList.Add(item);
                    }
                });
            }
        }

        /// <summary>
        /// 更新文件夹
        /// </summary>
        private void UpdateFiles(bool load = false)
        {
            // Runs on a worker task that is not awaited, so callers return at once and the saved
            // list and DataList change later.
            Task.Run(() =>
            {
                List<Wallpapers> filelist = new List<Wallpapers>();
                List<string> list = SaveAPI.Read<ObservableCollection<string>>(SaveType.WallpapersDirectory)?.ToList();
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        // Subfolders come first and the root is appended last, so each saved
                        // folder is scanned together with every folder beneath it, one level of
                        // files at a time.
                        var directorys = GetDirectorys(item);
                        directorys.Add(item);
                        foreach (var direc in directorys)
                        {
                            filelist.AddRange(GetFiles(direc));
                        }
                    }
                }
                // Only single files are checked against what is already gathered. A file inside a
                // scanned folder is skipped by this linear search on Url, and any other file is
                // added if GetFile accepts it.
                list = SaveAPI.Read<ObservableCollection<string>>(SaveType.WallpapersFile)?.ToList();
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        bool find = false;
                        foreach (var file in filelist)
                        {
                            if (file.Url == item)
                            {
                                find = true;
                                break;
                            }
                        }
                        if (!find)
                        {
                            var file = GetFile(item);
                            if (file != null) filelist.Add(file);
                        }
                    }
                }
                // The Video folder beside the executable, whatever the working folder is.
                string video = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "Video");
                if (Directory.Exists(video))
                {
                    foreach (var item in Directory.GetFiles(video))
                    {
                        var file = GetFile(item);
                        if (file != null) filelist.Add(file);
                    }
                }
                // The whole gathered list is stored under SaveType.Wallpapers on every scan, even
                // when load is false.
                SaveAPI.Save(SaveType.Wallpapers, filelist);
                if (load)
                {
                    Load(filelist);
                }
            });
        }

        /// <summary>
        /// 选择文件命令
        /// </summary>
        public ICommand AddFileCommand
        {
            // A new command object is built on each read, as with the other commands here.
            get => new DelegateCommand((obj) =>
            {
                // The flag is cleared before the dialog opens, so a rescan happens only if the
                // flag is true when ShowDialogWindow returns.
                WindowAPI.NeedUpdateWallpaper = false;
                WindowAPI.ShowDialogWindow(new PageLocalSelectFile());

                if (WindowAPI.NeedUpdateWallpaper) UpdateFiles(true);
            });
        }
        /// <summary>
        /// 选择文件夹命令
        /// </summary>
        public ICommand AddDirectoryCommand
        {
            get => new DelegateCommand((obj) =>
            {
                WindowAPI.NeedUpdateWallpaper = false;
                WindowAPI.ShowDialogWindow(new PageLocalSelect());
                if (WindowAPI.NeedUpdateWallpaper) UpdateFiles(true);
            });
        }

        /// <summary>
        /// 更新列表命令
        /// </summary>
        public ICommand UpdateCommand
        {
            get => new DelegateCommand((obj) =>
            {
                UpdateFiles(true);
            });
        }

        /// <summary>
        /// 设为桌面命令
        /// </summary>
        public ICommand SetCommand
        {
            get => new DelegateCommand(obj =>
            {
                if (obj is Wallpapers wallpapers)
                {
                    WindowAPI.Play(wallpapers);
                    // Without a thumbnail, Url is reassigned to its own value after 3.2 seconds,
                    // which runs the Url setter's logic again with the same path.
                    if (string.IsNullOrEmpty(wallpapers.Thumbnail))
                    {
                        Task.Run(async () =>
                        {
                            await Task.Delay(3200);
                            wallpapers.Url = wallpapers.Url;
                        });
                    }
                }
            });
        }

        /// <summary>
        /// 获取所有子文件夹
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public List<string> GetDirectorys(string path)
        {
            // Paths containing either system folder name are skipped along with their whole
            // subtree.
            if (!path.Contains("RECYCLE.BIN") && !path.Contains("System Volume Information"))
            {
                // Lists the direct children first, then each child's descendants depth-first. If
                // reading this level's children fails, for example on access denial, this branch
                // yields an empty list. Each recursive call catches its own failures, so a failing
                // subfolder does not drop its siblings.
                try
                {
                    List<string> list = new List<string>();
                    var files = Directory.GetDirectories(path);
                    list.AddRange(files);
                    foreach (var item in files)
                    {
                        list.AddRange(GetDirectorys(item));
                    }
                    return list;
                }
                catch (Exception)
                {
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// 获取文件夹下所有视频
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private List<Wallpapers> GetFiles(string path)
        {
            // Reads only the files directly in path; subfolders are covered by the caller. GetFile
            // filters out non-video files and returns null for them.
            List<Wallpapers> wallpapers = new List<Wallpapers>();
            try
            {
                var files = Directory.GetFiles(path);
                foreach (var item in files)
                {
                    var wall = GetFile(item);
                    if (wall != null)
                    {
                        wallpapers.Add(wall);
                    }
                }
                return wallpapers;
            }
            catch (Exception)
            {
            }
            return new List<Wallpapers>();
        }

        /// <summary>
        /// Returns null when the file is missing, its extension is not in WallpaperType, or reading
        /// its properties throws.
        /// </summary>
        private Wallpapers GetFile(string filepath)
        {
            if (File.Exists(filepath))
            {
                try
                {
                    FileInfo file = new FileInfo(filepath);
                    // FileInfo.Extension includes the leading dot, so the comparison is against
                    // text such as ".mp4".
                    if (WallpaperType.Contains(file.Extension))
                    {
                        // The shell object is disposed at the end of this block, after all
                        // properties have been read.
                        using var shellfile = ShellObject.FromParsingName(filepath);

                        // FrameRate is divided by 1000, for example 29970 -> 29.97.
                        var frameRate = shellfile.Properties.GetProperty<uint?>("System.Video.FrameRate");//帧率
                        var frameHeight = Convert.ToInt32(shellfile.Properties.GetProperty<uint?>("System.Video.FrameHeight").Value);//帧高
                        var frameWidth = Convert.ToInt32(shellfile.Properties.GetProperty<uint?>("System.Video.FrameWidth").Value);//帧宽
                        var totalBitrate = shellfile.Properties.GetProperty<uint?>("System.Video.TotalBitrate");//比特率                        
                        // System.Media.Duration is in 100-nanosecond units, so dividing by
                        // 10,000,000 gives whole seconds; 1,234,567,890 becomes 123.
                        var duration = Convert.ToInt64(shellfile.Properties.GetProperty("System.Media.Duration").ValueAsObject) / 10000000;

                        // TotalBitrate is integer-divided by 1000 before formatting, so 8,500,000
                        // becomes the text "8500".
                        return new Wallpapers()
                        {
                            FileName = file.Name,
                            Size = file.Length,
                            Url = file.FullName,
                            FrameRate = Convert.ToDouble(frameRate.Value / 1000.0),
                            FrameHeight = frameHeight,
                            FrameWidth = frameWidth,
                            Duration = Convert.ToInt32(duration),
                            TotalBitrate = $"{totalBitrate.Value / 1000}"
                        };
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        public ObservableCollection<Wallpapers> DataList
        {
            get
            {
                if (dataList == null) dataList = new ObservableCollection<Wallpapers>();
                return dataList;
            }
            set { dataList = value; OnPropertyChanged("DataList"); }
        }

        public ViewType ViewType
        {
            get => viewType;
            set
            {
                viewType = value;
                OnPropertyChanged("ViewType");
            }
        }
    }
}
