using System;
using System.Diagnostics;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WebCompanionInstaller.UI;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private WebServiceHost serviceHost;

        /// <summary>
        /// Starts on the selection page. ServiceController's events are static, so they are
        /// dropped again when the window closes.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            ServiceController.UserSelectionReported += ServiceController_UserSelectionReported;
            ServiceController.CancelClicked += ServiceController_CancelClicked;
            SetPage(InstallerViews.InstallationSelectionView);
        }

        public void SetPage(UserControl page)
        {
            Content = page;
        }

        /// <summary>
        /// The local service lives as long as the window; a host that cannot open (the port is
        /// taken, no rights to listen) is only traced and the window works without it.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                serviceHost = new WebServiceHost(typeof(LocalyHostedServiceInstaller), new Uri(StringUtils.InstallerWcfHostURL));
                serviceHost.Open();
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Error while opening the installer service host " + ex.Message);
            }
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            ServiceController.UserSelectionReported -= ServiceController_UserSelectionReported;
            ServiceController.CancelClicked -= ServiceController_CancelClicked;

            if (serviceHost != null)
            {
                // A host that failed to open is faulted and throws on Close.
                InstallUtils.SafeCall(serviceHost.Close);
            }
        }

        // Both reports may come on a service thread.
        private void ServiceController_UserSelectionReported(string homepage, string search)
        {
            Dispatcher.InvokeOrExecute(() => SetPage(InstallerViews.InstallProgressView(homepage, search)));
        }

        private void ServiceController_CancelClicked(object sender, EventArgs e)
        {
            Dispatcher.InvokeOrExecute(() => Close());
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
