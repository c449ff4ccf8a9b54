/*
 * Starts the app only when ProcessHelper.GetRunStateByName returns false for SystemConfig.AppName,
 * and otherwise shuts straight down. After initializing and hooking the two unhandled-exception
 * handlers, it picks a mode. With exactly two command-line arguments it plays a wallpaper.
 * Otherwise it logs in and shows the main window. Both modes then get the tray icon, whose menu
 * reopens the window, closes all players or exits. ShowMain and the Closing handler share
 * AppManager.Alive so that only one main window is open at a time.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using Wallpaper.Maker.Commom;
using Wallpaper.Maker.Config;
using Wallpaper.Maker.Helper;
using WinForms = System.Windows.Forms;
using Wallpaper.Model;
using DMSkin.Core.Helper;

namespace Wallpaper.Maker
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// 桌面托盘
        /// </summary>
        public static WinForms.NotifyIcon NotifyIcon;

        /// <summary>
        /// 重启软件
        /// </summary>
        public static void ReStart()
        {
            // Launches the executing assembly's file directly (UseShellExecute false) before this
            // instance shuts down.
            var process = new Process
            {
                StartInfo = { FileName = Assembly.GetExecutingAssembly().Location, UseShellExecute = false }
            };
            process.Start();
            Current.Shutdown();
        }

        /// <summary>
        /// 启动程序
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStartup(StartupEventArgs args)
        {
            //检查是否已经在运行
            if (!ProcessHelper.GetRunStateByName(SystemConfig.AppName))
            {
                InitHelper.Initialize(); //初始化

                // The handlers are hooked after InitHelper.Initialize, so an exception thrown
                // during initialization does not reach them.
                Current.DispatcherUnhandledException += App_OnDispatcherUnhandledException; //UI错误
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException; //外部错误

                // Exactly two arguments selects player mode, and only the second (index 1) is read
                // as the wallpaper Url. For args ["a", "b"], Url is "b". One or three arguments
                // take the normal path.
                if (args.Args.Length == 2)
                {
                    //启动播放程序传递参数播放壁纸
                    PlayerHelper.Play(new Wallpapers { Url = args.Args[1] });
                }
                else
                {
                    WebAPI.Login();//登陆造物主壁纸
                    // In player mode no main window is created, but the tray icon below is still
                    // added.
                    ShowMain();//显示窗体
                }

                AddTaskIcon(); //添加桌面托盘
            }
            else
            {
                // A second launch exits here without adding a tray icon.
                Current.Shutdown();
            }
        }

        /// <summary>
        /// 展示主窗口
        /// </summary>
        public void ShowMain()
        {
            // A tray click while the window is already open does nothing.
            if (!AppManager.Alive)
            {
                Window wnd = new MainWindow();
                AppManager.Alive = true;
                AppManager.Window = wnd;
                wnd.Show();
                // Resetting Alive on Closing lets the next ShowMain build a fresh window.
                wnd.Closing += (sender, e) =>
                {
                    AppManager.Alive = false;
                };
            }
        }

        #region 托盘

        /// <summary>
        /// 创建桌面托盘
        /// </summary>
        public void AddTaskIcon()
        {
            WinForms.ContextMenu contextMenu = new WinForms.ContextMenu();//右键菜单
            var showMainMenu = new WinForms.MenuItem { Text = @"显示程序界面" };
            var closeWallpaperMenu = new WinForms.MenuItem { Text = @"关闭动态桌面" };
            var closeMenu = new WinForms.MenuItem { Text = @"完全退出软件" };


            showMainMenu.Click += (sender, e) =>
            {
                ShowMain();
            };

            closeWallpaperMenu.Click += (sender, e) =>
            {
                PlayerHelper.CloseAllPlayer();
            };

            closeMenu.Click += (sender, e) =>
            {
                // The icon is disposed before shutdown so it is removed from the notification
                // area.
                NotifyIcon.Dispose();
                Current.Shutdown();
            };

            contextMenu.MenuItems.AddRange(new[] { showMainMenu, closeWallpaperMenu, closeMenu });

            // Kept in a static field so the exit menu handler can dispose it. The icon comes from
            // the Image/icon.ico application resource.
            NotifyIcon = new WinForms.NotifyIcon(new Container())
            {
                Icon = new Icon(GetResourceStream(new Uri("Image/icon.ico", UriKind.RelativeOrAbsolute)).Stream),
                Text = "造物主壁纸",
                Visible = true,
                ContextMenu = contextMenu
            };
        }
        #endregion

        #region 内部异常KO
        /// <summary>
        /// UI异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Any failure while tracing is swallowed so the handler itself never throws.
            try
            {
                // Marking the exception handled stops the dispatcher from ending the app; the cause
                // is traced first.
                Trace.TraceError(e.Exception.ToString());
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 外部异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject need not be an Exception. In that case "as" gives null and null
                // is traced. This event only records the error and cannot stop termination.
                var exception = e.ExceptionObject as Exception;
                Trace.TraceError(exception?.ToString());
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
