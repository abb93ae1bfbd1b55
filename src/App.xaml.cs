using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WebCompanionInstaller.UI;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // Held for the life of the process; the system releases it when the process ends.
        private static Mutex instanceMutex;

        /// <summary>
        /// Picks what runs from the command line: a second instance only shows the
        /// multiple-instance page, "--uninstall" opens an uninstall window, the update switches
        /// run without a window and exit with the controller's result, anything else installs.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            CommunicationUtils.FillDataCollector(args);
            var cmdArgs = new CmdLineArgs(args);
            if (cmdArgs.CheckArg("lang"))
            {
                // The language picked in the language box, which restarts the installer with it.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(LanguagesUtil.GetCurrentCultureCode(cmdArgs.GetArgValue("lang")));
            }

            bool createdNew;
            instanceMutex = new Mutex(true, StringUtils.WCInstallerProcessesName, out createdNew);
            if (!createdNew)
            {
                ShowPage(InstallerViews.MultipleInstanceError);
                return;
            }

            if (cmdArgs.CheckArg("uninstall"))
            {
                if (IsWebProtectionInstalled())
                {
                    new WPUninstallMainWindow().Show();
                }
                else
                {
                    new UninstallMainWindow().Show();
                }
                return;
            }

            if (cmdArgs.CheckArg("update") || cmdArgs.CheckArg("componentupdate") || cmdArgs.CheckArg("enablewp"))
            {
                int result;
                if (cmdArgs.CheckArg("update"))
                {
                    result = Controller.RunUpdate(() => false, null, args);
                }
                else if (cmdArgs.CheckArg("componentupdate"))
                {
                    result = Controller.RunComponentUpdate(() => false, null, args);
                }
                else
                {
                    result = Controller.RunEnableWP(() => false, null, args);
                }

                if (result != 0 && !cmdArgs.CheckArg("silent"))
                {
                    // Closing the last window would shut down with 0; keep the result instead.
                    ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    ShowPage(InstallerViews.CustomUpdateErrorView).Closed += delegate { Shutdown(result); };
                }
                else
                {
                    Shutdown(result);
                }
                return;
            }

            new MainWindow().Show();
        }

        /// <summary>
        /// Listing the services throws where that is not allowed; that counts as not installed.
        /// </summary>
        private static bool IsWebProtectionInstalled()
        {
            try
            {
                return InstallUtils.CheckIfWebProtectionInstalled();
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Error while checking for Web Protection " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A plain borderless window for a page that stands alone; the page closes it.
        /// </summary>
        private static Window ShowPage(UserControl page)
        {
            var window = new Window
            {
                Title = "Web Companion",
                Width = 600,
                Height = 420,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = page
            };
            window.Show();
            return window;
        }
    }
}
