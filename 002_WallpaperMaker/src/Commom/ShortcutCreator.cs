/*
 * Creates Windows .lnk shortcut files through the Windows Script Host COM object model.
 * CreateShortcut writes a shortcut into any folder and creates that folder first if needed.
 * CreateShortcutOnDesktop passes the current user's desktop folder and no launch arguments to
 * CreateShortcut.
 */
using System;
using IWshRuntimeLibrary;

namespace Wallpaper.Maker.Commom
{
    /// <summary>
    /// 快捷方式创建类
    /// </summary>
    public class ShortcutCreator
    {
        /// <summary>
        /// 创建指定的文件快捷方式
        /// </summary>
        /// <param name="directory">快捷方式的目录</param>
        /// <param name="shortcutName">快捷方式的名称，不包含扩展名</param>
        /// <param name="targetPath">快捷方式的目标</param>
        /// <param name="args">快捷方式的启动参数</param>
        /// <param name="description">快捷方式的描述</param>
        /// <param name="iconLocation">快捷方式的图标，格式为“图标路径, 图标索引”</param>
        public static void CreateShortcut(string directory, string shortcutName, string targetPath,
                    string args, string description = null, string iconLocation = null)
        {
            if (!System.IO.Directory.Exists(directory))
                System.IO.Directory.CreateDirectory(directory);

            // The name gets a .lnk extension. WshShell.CreateShortcut opens an existing shortcut
            // at that path, so saving replaces it rather than failing.
            string shortcutPath = System.IO.Path.Combine(directory, string.Format("{0}.lnk", shortcutName));
            WshShell shell = new WshShell(); //需要引用COM中的Windows Script Host Object Model

            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);

            shortcut.TargetPath = targetPath;
            // Work starts in the target's own folder, for example C:\Apps\Tool.exe runs in
            // C:\Apps.
            shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(targetPath);
            // Window style 1 opens the target in a normal window.
            shortcut.WindowStyle = 1;
            shortcut.Description = description;
            // With no icon given, the shortcut shows the target's own icon.
            shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;
            shortcut.Arguments = args;

            // Nothing is written to disk until Save is called.
            shortcut.Save();
        }

        /// <summary>
        /// 在桌面创建快捷方式
        /// </summary>
        /// <param name="shortcutName">快捷方式的名称，不包含扩展名</param>
        /// <param name="targetPath">快捷方式的目标</param>
        /// <param name="description">快捷方式的描述</param>
        /// <param name="iconLocation">快捷方式的图标，格式为“图标路径, 图标索引”</param>
        public static void CreateShortcutOnDesktop(string shortcutName, string targetPath, string description = null, string iconLocation = null)
        {
            CreateShortcut
                (System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), shortcutName,
                targetPath, null, description, iconLocation);
        }
    }
}
