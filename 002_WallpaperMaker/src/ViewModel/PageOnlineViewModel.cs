using DMSkin.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Wallpaper.Maker.Commom;
using Wallpaper.Model;

namespace Wallpaper.Maker.ViewModel
{
    public class PageOnlineViewModel : ViewModelBase
    {
        private Classify classify;
        private ObservableCollection<Wallpapers> dataList;
        public Classify Classify
        {
            get { return classify; }
            set
            {
                if (classify == value)
                    return;
                // The fetch starts before the field changes, asking for page 1 with up to 1000
                // items. Its callback replaces the whole contents of DataList while this category
                // stays selected.
                WebAPI.GetWallpaper(CallBack, value, 1, 1000);
                classify = value;
                OnPropertyChanged("Classify");
            }
        }

        /// <summary>
        /// Clears once, then adds one item per UI dispatch with a 10 ms pause, so the list fills
        /// gradually. The sleep blocks the calling thread: 200 items take about 2 s. Once another
        /// category is selected, this list no longer touches DataList.
        /// </summary>
        private void CallBack(List<Wallpapers> list, Classify type)
        {
            DMSkin.Core.Execute.OnUIThread(() =>
            {
                if (type == classify) DataList.Clear();
            });
            foreach (var item in list)
            {
                DMSkin.Core.Execute.OnUIThread(() =>
                {
                    if (type == classify) DataList.Add(item);
                });
                System.Threading.Thread.Sleep(10);
            }
        }

        public PageOnlineViewModel()
        {
            // The setter fetches only on a change, so the first category is asked for here.
            WebAPI.GetWallpaper(CallBack, Classify, 1, 1000);
        }

        public ObservableCollection<Wallpapers> DataList
        {
            get
            {
                // Created on first read so bindings and CallBack never see null.
                if (dataList == null)
                    dataList = new ObservableCollection<Wallpapers>();
                return dataList;
            }
            set
            {
                dataList = value;
                OnPropertyChanged("DataList");
            }
        }

        public System.Windows.Input.ICommand DownLoadCommand
        {
            get
            {
                return new DelegateCommand(delegate (object obj)
                {
                    var wallpaper = obj as Wallpaper.Model.Wallpapers;
                    // Only LanZouCloud items with a non-blank URL are passed on. Anything else is
                    // ignored without a message.
                    if (wallpaper != null && !string.IsNullOrWhiteSpace(wallpaper.DownLoadUrl) && wallpaper.DownLoadType == DownLoadType.LanZouCloud)
                    {
                        DownLoadAPI.Start(wallpaper);
                    }
                });
            }
        }
    }
}
