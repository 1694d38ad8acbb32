using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Velnelin.BluetoothServices;

namespace Dornebex.Noah.Portable
{
    public partial class App : Application
    {
        public static AppThemeManager ThemeManager { get; } = new AppThemeManager();

        /// <summary>
        /// Whether the splash checks for a newer version.
        /// </summary>
        public static bool CheckUpdate { get; set; } = true;

        /// <summary>
        /// Freezes the dictionary's freezable resources (brushes …), so they cost less and can be
        /// shared across threads.
        /// </summary>
        public static void FreezeResources(ResourceDictionary resources)
        {
            foreach (var value in resources.Values)
            {
                if (value is Freezable freezable && freezable.CanFreeze)
                    freezable.Freeze();
            }
            foreach (var dictionary in resources.MergedDictionaries)
                FreezeResources(dictionary);
        }

        /// <summary>
        /// Readies what the windows use, then shows the splash, which goes on to the update check
        /// and the login.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var assembly = Assembly.GetExecutingAssembly();
            Global.ApplicationDirectory = Path.GetDirectoryName(assembly.Location);
            Global.CurrentVersion = assembly.GetName().Version.ToString();
            Global.Dispatcher = Dispatcher;
            // The log is buffered: what is pending is written when the process ends (Environment.Exit included).
            AppDomain.CurrentDomain.ProcessExit += (o, args) => Global.FlushLog();
            Global.ThreadPool.Start("NoahThreadPool");
            Global.JobSchedule.Dispatcher = Dispatcher;

            var address = Global.ServiceAddress;
            Global.TestInternetConnectionToNoah = new TestInternetConnection(address.Host, address.Port);
            Global.TestInternetConnectionToDNS = new TestInternetConnection(address.Host, 0);

            Global.BluetoothListener = new Listener();
            Global.BluetoothListener.OnLog += (source, log) => Global.Log(log.ModuleName, log.Type, log.LogLine);

            var splash = new SplashScreen { Args = e.Args };
            splash.Show();
        }
    }
}
