/*
 * Holds one public boolean setting that starts false.
 */
namespace Wallpaper.Model
{
    public class Config
    {
        /// <summary>
        /// A public field, so any holder of a Config can change it.
        /// </summary>
        public bool OpenControl = false;
    }
}
