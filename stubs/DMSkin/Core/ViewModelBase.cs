// Stand-in for the DMSkin UI library's view model base: only what Wallpaper.Maker calls.
using System.ComponentModel;

namespace DMSkin.Core
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells bindings that the named property changed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
