/*
 * Base for configuration classes; each subclass supplies its own Initialize step.
 */
namespace Wallpaper.Maker.Config
{
    public abstract class BaseConfig
    {
        public abstract void Initialize();
    }
}
