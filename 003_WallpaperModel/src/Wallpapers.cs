using System.ComponentModel;
using System.IO;

namespace Wallpaper.Model
{
    /// <summary>
    /// A video wallpaper: a local file, or an entry of the wallpaper site. Bound in lists, so
    /// every change notifies the view.
    /// </summary>
    public class Wallpapers : INotifyPropertyChanged
    {
        private string id;
        private string name;
        private string fileName;
        private string url;
        private string thumbnail;
        private string image;
        private long size;
        private double frameRate;
        private int frameWidth;
        private int frameHeight;
        private int duration;
        private string totalBitrate;
        private string downLoadUrl;
        private DownLoadType downLoadType;
        private int star;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ID { get => id; set { id = value; OnPropertyChanged(nameof(ID)); } }

        public string Name { get => name; set { name = value; OnPropertyChanged(nameof(Name)); } }

        public string FileName { get => fileName; set { fileName = value; OnPropertyChanged(nameof(FileName)); } }

        /// <summary>
        /// The video's path or address. Setting it, even to the same value, makes the view read the
        /// picture again, which playing may have made since.
        /// </summary>
        public string Url
        {
            get => url;
            set
            {
                url = value;
                OnPropertyChanged(nameof(Url));
                OnPropertyChanged(nameof(Thumbnail));
                OnPropertyChanged(nameof(Image));
            }
        }

        /// <summary>Where the preview picture is (a local path or a web address).</summary>
        public string Thumbnail { get => thumbnail; set { thumbnail = value; OnPropertyChanged(nameof(Thumbnail)); OnPropertyChanged(nameof(Image)); } }

        /// <summary>
        /// The picture shown for the wallpaper: the one set, else the local thumbnail once that
        /// file exists.
        /// </summary>
        public string Image
        {
            get => !string.IsNullOrEmpty(image) ? image : (File.Exists(thumbnail) ? thumbnail : null);
            set { image = value; OnPropertyChanged(nameof(Image)); }
        }

        /// <summary>File size in bytes.</summary>
        public long Size { get => size; set { size = value; OnPropertyChanged(nameof(Size)); } }

        /// <summary>Frames per second, e.g. 29.97.</summary>
        public double FrameRate { get => frameRate; set { frameRate = value; OnPropertyChanged(nameof(FrameRate)); } }

        public int FrameWidth { get => frameWidth; set { frameWidth = value; OnPropertyChanged(nameof(FrameWidth)); } }

        public int FrameHeight { get => frameHeight; set { frameHeight = value; OnPropertyChanged(nameof(FrameHeight)); } }

        /// <summary>Length in whole seconds.</summary>
        public int Duration { get => duration; set { duration = value; OnPropertyChanged(nameof(Duration)); } }

        /// <summary>Kilobits per second, as text.</summary>
        public string TotalBitrate { get => totalBitrate; set { totalBitrate = value; OnPropertyChanged(nameof(TotalBitrate)); } }

        /// <summary>Where the site offers the file: a share link to resolve first.</summary>
        public string DownLoadUrl { get => downLoadUrl; set { downLoadUrl = value; OnPropertyChanged(nameof(DownLoadUrl)); } }

        public DownLoadType DownLoadType { get => downLoadType; set { downLoadType = value; OnPropertyChanged(nameof(DownLoadType)); } }

        /// <summary>How often the site counted it downloaded.</summary>
        public int Star { get => star; set { star = value; OnPropertyChanged(nameof(Star)); } }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>A wallpaper on its way down, with its progress.</summary>
    public class WallpaperDown : Wallpapers
    {
        private int progress;
        private DownState downState;

        /// <summary>Percent, 0 to 100.</summary>
        public int Progress { get => progress; set { progress = value; OnPropertyChanged(nameof(Progress)); } }

        public DownState DownState { get => downState; set { downState = value; OnPropertyChanged(nameof(DownState)); } }
    }
}
