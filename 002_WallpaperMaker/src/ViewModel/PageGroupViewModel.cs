/*
 * Backs the page for one wallpaper group. The group's stored entries are loaded through DBHelper,
 * each entry's Url is turned into a Wallpapers by WallpaperAPI, and the result replaces DataList
 * on the UI thread. The constructor does the first load, and AddFileCommand and UpdateCommand
 * reload after the local selection dialog closes or on demand. SetCommand plays a wallpaper and,
 * when its still image is not there yet, re-applies Image later. GetDirectorys and GetFiles walk
 * the file system, skipping or swallowing folders that cannot be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Wallpaper.Core;
using Wallpaper.Maker.Helper;
using Wallpaper.Maker.View;
using Wallpaper.Model;
using DMSkin.Core;
using System.Collections.ObjectModel;


namespace Wallpaper.Maker.ViewModel
{
    /// <summary>
    /// 分组详情页面
    /// </summary>
    public class PageGroupViewModel:ViewModelBase
    {
        //当前的分组
        private WallpaperGroup wallpaperGroup;
        /// <summary>
        /// 当前分组
        /// </summary>
        public WallpaperGroup WallpaperGroup
        {
            get { return wallpaperGroup; }
            set { 
                wallpaperGroup = value;
                OnPropertyChanged("WallpaperGroup");
            }
        }

        /// <summary>
        /// 加载视频列表
        /// </summary>
        /// <param name="list"></param>
        public void Load(List<Wallpapers> list)
        {
            // A null list leaves DataList as it is. Otherwise the clear and all adds go in one
            // UI-thread call, so emptying and refilling happen as a single step there.
            if (list != null)
            {
                Execute.OnUIThread(() => 
                {
                    DataList.Clear();
                    foreach (var item in list)
                    {
                        DataList.Add(item);
                    }
                });
                
            }
        }

        private ObservableCollection<Wallpapers> dataList;

        public ObservableCollection<Wallpapers> DataList
        {
            get { if (dataList == null) dataList = new ObservableCollection<Wallpapers>(); return dataList; }
            set { dataList = value; OnPropertyChanged("DataList"); }
        }

        private Wallpaper.Model.ViewType viewType;

        public Wallpaper.Model.ViewType ViewType
        {
            get { return viewType; }
            set { viewType = value; OnPropertyChanged("ViewType"); }
        }


        private void UpdateFiles(bool load = false)
        {
            // The view empties at once, before the database read finishes.
            Execute.OnUIThread(() => { DataList.Clear(); });
            // Entries whose file WallpaperAPI.GetWallpaper cannot turn into a wallpaper are left out
            // of the view. Each load replaces the list in one go, so two loads at once leave no
            // duplicates.
            DBHelper.LoadWallpaperList(wallpaperGroup).ContinueWith((task) => 
            {
                var list = new List<Wallpapers>();
                task.Result.ForEach(p => 
                {
                    var wp = WallpaperAPI.GetWallpaper(p.Url);
                    if (wp != null)
                    {
                        list.Add(wp);
                    }
                });
                Load(list);
            });
        }



        /// <summary>
        /// 添加壁纸
        /// </summary>
        public ICommand AddFileCommand
        {
            get
            {
                return new DelegateCommand((obj)=> 
                {
                    // ShowDialog blocks until the selection window closes, so the reload that
                    // follows sees whatever the window added to the group.
                    new PageLocalSelect(wallpaperGroup).ShowDialog();
                    UpdateFiles(true);
                });
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public ICommand UpdateCommand
        {
            get {
                return new DelegateCommand((obj) =>
                {
                    UpdateFiles(true);
                });
            }
        }

        /// <summary>
        /// 设置壁纸
        /// </summary>
        public ICommand SetCommand
        {
            get
            {
                return new DelegateCommand((obj) => 
                {
                    var wallpaper = obj as Wallpapers;
                    if (wallpaper != null)
                    {
                        // Play runs first, and the image check after it covers a still image that
                        // is not on disk yet.
                        PlayerHelper.Play(wallpaper);
                        //如果静态图片不存在，可能图片生成失败
                        if (string.IsNullOrEmpty(wallpaper.Image) || !File.Exists(wallpaper.Image))
                        {
                            // Example: after a delay of 4500, Image is assigned its own value. If
                            // Image was still blank just before that, another reassignment follows
                            // 2500 later, 7000 after the click in all.
                            TaskManager.Delay(() =>
                            {
                                if (string.IsNullOrWhiteSpace(wallpaper.Image))
                                {
                                    TaskManager.Delay(() => 
                                    {
                                        //重新设置图片
                                        wallpaper.Image = wallpaper.Image;
                                    }, 2500);
                                }
                                //重新设置图片
                                wallpaper.Image = wallpaper.Image;
                            }, 4500);
                        }

                    }
                });
            }
        }

        public List<string> GetDirectorys(string path)
        {
            // Any path containing either name is skipped along with everything beneath it, and an
            // empty list is returned.
            if(!path.Contains("RECYCLE.BIN") && !path.Contains("System Volume Information"))
            {
                // A folder that cannot be listed yields an empty list. Each recursive call catches
                // its own failure, so one unreadable subfolder drops only its own subtree.
                try
                {
                    var arr = new List<string>();
                    // Children come before their descendants: for a folder holding A and B, where
                    // A holds A1, the result is A, B, A1.
                    var list = Directory.GetDirectories(path);
                    arr.AddRange(list);
                    foreach (var item in list)
                    {
                        arr.AddRange(GetDirectorys(item));
                    }
                    return arr;
                }
                catch (Exception)
                {

                }
            }
            return new List<string>();
        }

        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="path"></param>
        private List<Wallpapers> GetFiles(string path)
        {

            List<Wallpapers> arr = new List<Wallpapers>();
            try
            {
                // Only the folder's own files are read, not its subfolders. Files that
                // WallpaperAPI cannot turn into a wallpaper are dropped, and any exception
                // discards everything found so far.
                var files = Directory.GetFiles(path);
                foreach (var item in files)
                {
                    var p = WallpaperAPI.GetWallpaper(item);
                    if (p != null)
                    {
                        arr.Add(p);
                    }
                }
                return arr;
            }
            catch (Exception)
            {

                return new List<Wallpapers>();
            }
        }

        public PageGroupViewModel(WallpaperGroup group)
        {
            // The group is set before the load because UpdateFiles reads it.
            WallpaperGroup = group;
            UpdateFiles(true);
     
        }
    }
}
