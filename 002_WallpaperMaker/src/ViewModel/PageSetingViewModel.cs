using DMSkin.Core;
using System.Windows.Input;
using Wallpaper.Maker.Commom;
using Wallpaper.Model;

namespace Wallpaper.Maker.ViewModel
{
    /// <summary>
    /// Stores the language passed as the command parameter and tells the user it takes effect after
    /// a restart.
    /// </summary>
    public class PageSetingViewModel : ViewModelBase
    {
        public ICommand LanguageCommand
        {
            get => new DelegateCommand((obj) =>
            {
                // A parameter that is not a string is saved as null.
                string language = obj as string;
                SaveAPI.Save(SaveType.Language, language);
                System.Windows.Forms.MessageBox.Show("重启软件生效");

            });
        }
    }
}
