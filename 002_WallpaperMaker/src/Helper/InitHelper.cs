using Wallpaper.Maker.Commom;
using Wallpaper.Maker.Config;

namespace Wallpaper.Maker.Helper
{
    public class InitHelper
    {
        /// <summary>
        /// Reads the settings from the database (a first start saves the defaults), then makes the
        /// folders the rest of the app writes into.
        /// </summary>
        public static void Initialize()
        {
            SystemConfig.Read();
            if (SystemConfig.Instance == null)
            {
                SystemConfig.Instance = new SystemConfig();
                SystemConfig.Instance.Initialize();
                SystemConfig.Save();
            }
            PathHelper.Initialize();
            PathAPI.Initialize();
        }
    }
}
