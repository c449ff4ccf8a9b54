/*
 * Backs the home page with three wallpaper lists. The constructor fetches the home feed, falling
 * back to the Hot cache, puts three top-starred items into HotList and the rest into PopularList,
 * then loads the current category into DataList. Changing Classify resets PageIndex to 1, and
 * every PageIndex assignment runs UpdateWallpaper. UpdateWallpaper requests one page of PageSize
 * items, fills DataList from the callback, and keeps IsLoad set while the request is out.
 * PageCount stays one page ahead while pages come back full. DownLoadCommand starts a download for
 * a cloud-hosted item and reports its start and finish through the tray icon's balloon tips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Wallpaper.Maker.Commom;
using Wallpaper.Maker.Helper;
using Wallpaper.Model;
using DMSkin.Core;
using System.Collections.ObjectModel;


namespace Wallpaper.Maker.ViewModel
{
    /// <summary>
    /// 首页壁纸
    /// </summary>
    public class HomeViewModel : ViewModelBase
    {
        private ObservableCollection<Wallpapers> hotList;

        public ObservableCollection<Wallpapers> HotList
        {
            // Created on first read, so bindings and the callbacks below never meet a null list.
            get { if (hotList == null) hotList = new ObservableCollection<Wallpapers>(); return hotList; }
            set { hotList = value; OnPropertyChanged("HotList"); }
        }

        private ObservableCollection<Wallpapers> popularList;

        public ObservableCollection<Wallpapers> PopularList
        {
            get { if (popularList == null) popularList = new ObservableCollection<Wallpapers>(); return popularList; }
            set { popularList = value; OnPropertyChanged("PopularList"); }
        }

        /// <summary>
        /// Wallpapers asked for per page; a page that comes back shorter is the last.
        /// </summary>
        private const int PageSize = 8;

        /// <summary>
        /// Pages are numbered from 1, and PageCount starts at the same value, so the first page is
        /// also the last known until a full page arrives.
        /// </summary>
        private int pageIndex = 1;
        /// <summary>
        /// 当前的页面ID
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set 
            { 
                pageIndex = value;
                // The reload runs on every assignment, even one that sets the same number, and it
                // runs before the change is announced.
                UpdateWallpaper();
                OnPropertyChanged("PageIndex");
            }
        }

        /// <summary>
        /// 下载命令
        /// </summary>
        public ICommand DownLoadCommand
        {
            get
            {
                // A new command object is built on each read of the property. The handler ignores
                // anything that is not a Wallpapers with a non-blank link of type LanZouCloud.
                return new DelegateCommand((obj) => 
                {
                    var item = obj as Wallpapers;
                    //如果下载链接不为空并且是下载类型
                    if (item != null && (! string.IsNullOrWhiteSpace(item.DownLoadUrl)) && item.DownLoadType == DownLoadType.LanZouCloud)
                    {
                        App.NotifyIcon.ShowBalloonTip(1000, "开始下载" + item.Name, "提示", ToolTipIcon.Info);
                        // The second balloon tip is shown from the completion callback handed to
                        // DownLoadAPI.Start, not when Start returns.
                        DownLoadAPI.Start(item, () => 
                        {
                            App.NotifyIcon.ShowBalloonTip(1000, "下载完成" + item.Name, "提示", ToolTipIcon.Info);
                        });
                    }
                });
            }
        }


        private bool isLoad;

        /// <summary>
        /// True while a request is out.
        /// </summary>
        public bool IsLoad
        {
            get { return isLoad; }
            set { isLoad = value; OnPropertyChanged("IsLoad"); }
        }

        private int pageCount = 1;

        /// <summary>
        /// The last page known: the next one while the current page came back full.
        /// </summary>
        public int PageCount
        {
            get { return pageCount; }
            set { pageCount = value; OnPropertyChanged("PageCount"); }
        }

        private Classify classify;

        /// <summary>
        /// 分类
        /// </summary>
        public Classify Classify
        {
            get { return classify; }
            set { 
                // classify is stored before PageIndex is reset, so the reload that the reset
                // triggers already asks for the new category. That reload runs even when the page
                // was already 1.
                classify = value;
                //切换分类，默认跳转第一页
                PageIndex=1;
                OnPropertyChanged("Classify");
            }
        }



        private ObservableCollection<Wallpapers> dataList;

        public ObservableCollection<Wallpapers> DataList
        {
            get { if (dataList == null) dataList = new ObservableCollection<Wallpapers>(); return dataList; }
            set { dataList = value; OnPropertyChanged("DataList"); }
        }
        /// <summary>
        /// 切换类型
        /// </summary>
        public ICommand OpenCommand
        {
            get {

                return new DelegateCommand((obj) => 
                {
                    // The parameter's text must parse as a Classify value, or Enum.Parse throws; a
                    // null parameter fails on ToString.
                    Classify = (Classify)Enum.Parse(typeof(Classify), obj.ToString());
                    
                });
                
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void UpdateWallpaper()
        {
            IsLoad = true;
            DataList.Clear();
            // The requested page is captured here so the callback can tell whether it is still the
            // one on screen.
            int page = PageIndex;
            WebAPI.GetWallpaper((list,type) => 
            {
                // Results for a category or page that is no longer selected are dropped, leaving
                // IsLoad to the current request.
                if (Classify != type || PageIndex != page) { return; };
                // Example with PageSize 8: page 3 returning 8 items sets PageCount to 4, so a next
                // page is offered; returning 5 items sets it to 3, which ends paging there.
                PageCount = list.Count < PageSize ? PageIndex : PageIndex + 1;
                // The list is cleared again in the callback, after the early Clear above, and each
                // item is then queued as a separate UI-thread add.
                Execute.OnUIThread(() => { DataList.Clear(); });
                foreach (var data in list)
                {
                    Execute.OnUIThread(() => 
                    {
                        DataList.Add(data);
                    });
                }
                IsLoad = false;
            }, Classify, PageIndex, PageSize);
        }

        public HomeViewModel()
        {
            IsLoad = true;
            // IsLoad stays true through this request; it is cleared only when the page requested
            // by the UpdateWallpaper call below arrives.
            WebAPI.GetHomeWallpaper((result) => 
            {
                //如果网络爬取的没有数据，就加载缓存
                if (!result.Status)
                {
                    result.Data = SaveAPI.Read<List<Wallpapers>>(SaveType.Hot);
                }
                //否则就进行缓存
                else
                {
                    // Each successful fetch overwrites the Hot cache, so the fallback shows the
                    // last feed that was fetched.
                    SaveAPI.Save<List<Wallpapers>>(SaveType.Hot, result.Data);
                }
                //等于则加载
                if (result.Data != null && result.Data.Count > 0)
                {
                    result.Data = result.Data.OrderByDescending(p=>p.Star).ToList();
                    // With the data sorted by Star and the ordering noted below, the three items
                    // moved to HotList are the second, first and third most starred, in that
                    // order, so the highest sits in the middle. With fewer than three items,
                    // HotList stays empty and every item goes to PopularList.
                    if (result.Data.Count >= 3)
                    {
                        //添加焦点壁纸
                        // Added on the UI thread, which runs each Add before the Remove after it.
                        Execute.OnUIThread(() => HotList.Add(result.Data[1]));
                        result.Data.Remove(result.Data[1]);
                        Execute.OnUIThread(() => HotList.Add(result.Data[0]));
                        result.Data.Remove(result.Data[0]);
                        Execute.OnUIThread(() => HotList.Add(result.Data[0]));
                        result.Data.Remove(result.Data[0]);
                    }
       
                    //添加流行壁纸
                    foreach (var item in result.Data)
                    {
                        Execute.OnUIThread(() => 
                        {
                            PopularList.Add(item);
                        });
                        // Sleeping 10 ms after queuing each add spaces the items out, and the
                        // pause happens on whatever thread runs the GetHomeWallpaper callback.
                        Thread.Sleep(10);
                    }
                }
            });
            // The first category page is requested right away, without waiting for the home feed.
            UpdateWallpaper();

        }
    }
}
