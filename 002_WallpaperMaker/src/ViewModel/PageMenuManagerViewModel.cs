/*
 * Backs the group editing window, which edits a copy of the given group's Id and Name. SaveCommand
 * writes that copy through DBHelper and closes the window once the save succeeds.
 */
using System.Windows;
using System.Windows.Input;
using Wallpaper.Maker.Helper;
using Wallpaper.Model;
using DMSkin.Core;

namespace Wallpaper.Maker.ViewModel
{
    /// <summary>
    /// 菜单管理
    /// </summary>
    public class PageMenuManagerViewModel:ViewModelBase
    {
        private WallpaperGroup group;

        public WallpaperGroup Group
        {
            // Created on first read, so the editor has a group even when the constructor got null.
            get { if (group == null) group = new WallpaperGroup(); return group; }
            set { group = value; OnPropertyChanged("Group"); }
        }

        public ICommand SaveCommand
        {
            get 
            {
                return new DelegateCommand((obj)=> 
                {

                    // The command parameter must be the window to close; without it, or with a
                    // blank name, nothing is saved.
                    var window = obj as Window;
                    //如果资源内容不为空字符串
                    if (window != null && (! string.IsNullOrWhiteSpace(Group.Name)))
                    {
                        
                        //保存数据到磁盘中，然后关闭窗口
                        DBHelper.UpdateWallpaperGroup(Group).ContinueWith((task => 
                        {
                            // The continuation may run off the UI thread, so Close is dispatched. A
                            // failed save says so and keeps the window, with the edit, open.
                            Execute.OnUIThread(() => 
                            {
                                if (task.IsFaulted) { MessageBox.Show("保存失败!"); return; }
                                //关闭窗口
                                window.Close();
                            });
                            
                        }));
                    }
                });
            } 
        }

        public PageMenuManagerViewModel(WallpaperGroup item)
        {
            // Only Id and Name are copied, so edits change this copy, not the item passed in. A
            // null item leaves a new group with default values.
            if (item != null)
            {
                Group.Id = item.Id;
                Group.Name = item.Name;
            }
       
        }
    }
}
