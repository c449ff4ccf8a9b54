using System.Linq;
using System.Windows.Forms;
using Wallpaper.Maker.Helper;

namespace Wallpaper.Server
{
    /// <summary>
    /// The wallpaper now playing, as the pages reach it.
    /// </summary>
    public class PlayServer
    {
        /// <summary>Saves the frame the player now shows to the wallpaper's snapshot path.</summary>
        public static void Snap()
        {
            Application.OpenForms.OfType<Player>().FirstOrDefault()?.Snap();
        }
    }
}
