/*
 * Drives the uninstall window. Continue reports a click event and then runs the uninstall on a
 * BackgroundWorker, choosing NonAdminController or Controller by a command-line argument. Step
 * messages raised through CommunicationUtils.ReportProgress become percentages, which the worker
 * passes back to the UI thread for the progress bar and message. When the worker ends, its cancel
 * flag, its error and the stored result code choose the cancel, error or success page. Close and
 * Cancel end the window instead, and the close path first runs the scenario's cancel step. Scaling
 * helpers adjust the layout for screen DPI.
 */
using System;
using System.ComponentModel;
using System.IO.Pipes;
using System.Management;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WebCompanionInstaller.AppCore;
using WebCompanionInstaller.Events;
using WebCompanionInstaller.Events.Model;
using WebCompanionInstaller.UI;
using WebCompanionInstaller.Utils;
using Timer = System.Timers.Timer;
using System.Runtime.InteropServices;
using System.Drawing;

namespace WebCompanionInstaller
{    
    /// <summary>
    /// Interaction logic for WPUninstallMainWindow.xaml
    /// </summary>
    public partial class WPUninstallMainWindow
    {
        BackgroundWorker worker;
        private WPUninstallMainWindowViewModel viewModel;

        #region Properties

        /// <summary>
        /// Setting ViewModel also makes it the DataContext, so XAML bindings follow any
        /// replacement.
        /// </summary>
        public WPUninstallMainWindowViewModel ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; DataContext = value; }
        }

        private bool restorehp;
        /// <summary>
        /// RestoreHP and RestoreSearch are read on the worker thread when the uninstall starts and
        /// passed on as a UserSelection, so later changes do not affect that run.
        /// </summary>
        public bool RestoreHP
        {
            get { return restorehp; }
            set { restorehp = value; }
        }

        private bool restoresearch;
        public bool RestoreSearch
        {
            get { return restoresearch; }
            set { restoresearch = value; }
        }
        #endregion

        public WPUninstallMainWindow()
        {
            InitializeComponent();
            SubscribeToSubViewEvents();
            ViewModel = new WPUninstallMainWindowViewModel();

        }


        #region Subscription

        private void SubscribeToSubViewEvents()
        {
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;            
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;

        }
        #endregion

        #region Header

        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {                        
            // CancelReport is indexed by the current scenario cast to int, and a null entry means
            // no step runs. The step's Perform goes through SafeCall before the window closes.
            IInstallationStep stepWhenCancelInstaller = InstallationProgressView.CancelReport[(int)CommunicationUtils.CurrentScenario];
            if (stepWhenCancelInstaller != null)
            {
                InstallUtils.SafeCall(stepWhenCancelInstaller.Perform);
            }

            Application.Current.MainWindow.Close();
        }
        #endregion        

        private void UserInterfaceCustomScale(double customScale)
        {
            UninstallGrid.LayoutTransform = new ScaleTransform(customScale, customScale, 0, 0);
            // Width and Height compound on every call while the grid transform is replaced. A
            // 1000-pixel window at 0.9 becomes 900, and a retry at 0.8 makes it 720.
            Width *= customScale;
            Height *= customScale;
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            Top = (screenHeight - Height) / 2;
            Left = (screenWidth - Width) / 2;

            // After centering, a margin under 10 pixels at the top or left triggers another pass
            // at 0.8, and the recursion continues until both margins reach 10.
            if (Top < 10 || Left < 10)
            {
                UserInterfaceCustomScale(0.8);
            }
        }        

        private double getScalingFactor()
        {
            Graphics g = Graphics.FromHwnd(IntPtr.Zero);

            IntPtr desktop = g.GetHdc();
            //LogPixelsX = 88, LogPixelsY = 90

            int LogPixelsX = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSX);
            int LogPixelsY = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSY);
            g.ReleaseHdc(desktop);
            g.Dispose();
            // LOGPIXELSY is the vertical DPI, where 96 means 100%. Values of 144 (150%) and above
            // give 0.75, 120 (125%) up to 143 give 0.9, and lower values give 1.0.
            if (LogPixelsY >= 144)
            {
                return 0.75;
            }
            else if (LogPixelsY >= 120)
            {
                return 0.9;
            }
            return 1.0;
        }

        /// <summary>
        /// Win32 GDI call that returns the device capability selected by nIndex for the given
        /// device context.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
        /// <summary>
        /// The values are GDI GetDeviceCaps index constants, so they must match what GDI expects.
        /// </summary>
        public enum DeviceCap
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117,
            LOGPIXELSX = 88,
            LOGPIXELSY = 90,
        }        

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so this check must stay in front of
            // it.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        #region Buttons

        private void ContinueUninstall_Click(object sender, RoutedEventArgs e)
        {
            ReportDataCollector dataCollector = CommunicationUtils.DataCollector;
            // Version fills both Version and ProductVersion, and Partner fills both PartnerID and
            // PartnerId.
            UIClickRequestModel eventData = new UIClickRequestModel
            {
                CampaignID = dataCollector.Campaign,
                InstallId = dataCollector.InstallId,
                MachineId = dataCollector.MachineId,
                Version = dataCollector.Version,
                ProductVersion = dataCollector.Version,
                PartnerID = dataCollector.Partner,
                PartnerId = dataCollector.Partner,
                OsBit = InstallUtils.GetOsBit(),
                OsVersion = InstallUtils.GetOSVersion(),
                Button = "Continue",
                Feature = "N/A",
                Placement = "Uninstallation",
                Name = "N/A"
            };
            EventService.SendReport("ClickButton", CommunicationUtils.ASDataCollector.ActiveEventUrl, eventData);
            // The click event is sent before the uninstall starts.
            UninstallWebCompanion();
        }

        /// <summary>
        /// A preview handler fires as the mouse goes down, before any click, and closes the window
        /// without starting the uninstall.
        /// </summary>
        private void Cancel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ReportDataCollector dataCollector = CommunicationUtils.DataCollector;
            UIClickRequestModel eventData = new UIClickRequestModel
            {
                CampaignID = dataCollector.Campaign,
                InstallId = dataCollector.InstallId,
                MachineId = dataCollector.MachineId,
                Version = dataCollector.Version,
                ProductVersion = dataCollector.Version,
                PartnerID = dataCollector.Partner,
                PartnerId = dataCollector.Partner,
                OsBit = InstallUtils.GetOsBit(),
                OsVersion = InstallUtils.GetOSVersion(),
                Button = "Cancel",
                Feature = "N/A",
                Placement = "Uninstallation",
                Name = "N/A"
            };
            EventService.SendReport("ClickButton", CommunicationUtils.ASDataCollector.ActiveEventUrl, eventData);
            Application.Current.MainWindow.Close();
        }

        #endregion

        #region Uninstalling

        private void UninstallWebCompanion()
        {
            StatsGrid.Visibility = Visibility.Hidden;
            FooterButtonGrid.Visibility = Visibility.Hidden;
            UninstallTitleGrid.Visibility = Visibility.Hidden;
            ProgressGrid.Visibility = Visibility.Visible;
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;

            // Subscribes to a static event, and the handler forwards step messages to the worker's
            // progress channel.
            CommunicationUtils.ReportProgress += CommunicationUtils_ReportProgress;

            // ReportProgress throws unless WorkerReportsProgress is true, so it is set before the
            // worker starts.
            worker.WorkerReportsProgress = true;
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += progressReport;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            worker.RunWorkerAsync();
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancellation takes precedence. Otherwise a zero result is success, and any other
            // value or an exception thrown on the worker shows the error page.
            if (e.Cancelled)
            {
                SetPage(InstallerViews.InstallationCancelView);
            }
            else if (_OperationResult != 0 || e.Error != null)
            {
                SetPage(InstallerViews.CustomUninstallErrorView);
            }
            else
            {
                SetPage(InstallerViews.UninstallationSuccessView(ViewModel.PartnerID, ViewModel.CampaignID));
            }

        }

        /// <summary>
        /// Written on the worker thread and read in RunWorkerCompleted, where any non-zero value
        /// selects the error page.
        /// </summary>
        int _OperationResult;
        /// <summary>
        /// Progress counters owned by CommunicationUtils_ReportProgress.
        /// </summary>
        int _TotalSteps;
        int _CurrentStep;

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = new CmdLineArgs(Environment.GetCommandLineArgs());
            // The nonadmin argument picks NonAdminController, and otherwise Controller runs. Both
            // get the same cancel delegate, selection and raw arguments.
            if (args.CheckArg("nonadmin"))
            {
                // The delegate copies CancellationPending into e.Cancel, so a cancelled run shows
                // up as Cancelled in RunWorkerCompleted.
                _OperationResult = NonAdminController.RunUninstall(new NonAdminController.IsCanceledHandler(() => { e.Cancel = worker.CancellationPending; return e.Cancel; }), new UserSelection() { RestoreHomepage = RestoreHP, RestoreSearch = RestoreSearch }, Environment.GetCommandLineArgs());
            }
            else
            {
                _OperationResult = Controller.RunUninstall(new Controller.IsCanceledHandler(() => { e.Cancel = worker.CancellationPending; return e.Cancel; }), new UserSelection() { RestoreHomepage = RestoreHP, RestoreSearch = RestoreSearch }, Environment.GetCommandLineArgs());
            }
        }
        void CommunicationUtils_ReportProgress(int totalSteps, string msg)
        {
            // A positive total starts a new run of steps, and zero or less continues the current
            // count. The first call needs a positive total, because _TotalSteps starts at 0 and is
            // the divisor.
            if (totalSteps > 0)
            {
                _TotalSteps = totalSteps;
                _CurrentStep = 0;
            }
            // Multiplying before the integer division rounds only once (6 of 7 steps is 85, not 84).
            // The counter increments after use, so the first report after a reset shows 0.
            worker.ReportProgress(100 * _CurrentStep++ / _TotalSteps, msg);

        }

        private void progressReport(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises ProgressChanged on the thread that started it, here the UI
            // thread, so controls are set directly. Formatting with {0} turns a null message into
            // an empty string.
            ProgressBar1.Value = e.ProgressPercentage;
            ViewModel.UninstallMessage = string.Format("{0}", e.UserState);
        }

        #endregion  

        public void SetPage(UserControl page)
        {
            // Replaces the whole window content, so the uninstall grid and its buttons are gone
            // after the switch.
            Content = page;
        }

        private void WPUninstallWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // TransformToDevice holds the DPI ratio, which is 1.5 at 144 DPI. Inverting it (about
            // 0.667) renders the grid at device-pixel size and cancels system scaling.
            Matrix m = PresentationSource.FromVisual(UninstallGrid).CompositionTarget.TransformToDevice;
            var scaling = new ScaleTransform(1 / m.M11, 1 / m.M22);
            if (scaling.CanFreeze)
            {
                // A frozen transform cannot change, so WPF need not track it for updates.
                scaling.Freeze();
            }

            UninstallGrid.LayoutTransform = scaling;
        }
    }
}
