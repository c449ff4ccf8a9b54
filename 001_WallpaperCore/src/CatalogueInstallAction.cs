/*
 * Lists the three install actions a catalogue item can be given.
 */
namespace Wallpaper.Core;

public enum CatalogueInstallAction
{
    Download,
    Update,
    InLibrary
}
