/*
 * Runs the uninstall window. Clicking Remove hides the options, shows the progress area and runs
 * the uninstall on a BackgroundWorker, which picks NonAdminController or Controller by the
 * nonadmin command-line switch. Progress arrives through the static
 * CommunicationUtils.ReportProgress event and becomes a percentage. The worker's ProgressChanged
 * carries it back to the UI thread, where it updates the bar and the view model's message. On
 * completion, the window content is replaced by a cancel, error or success page. The layout also
 * scales down on high-DPI screens and re-centers.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WebCompanionInstaller.UI;
using WebCompanionInstaller.Utils;
using Brushes = System.Windows.Media.Brushes;

namespace WebCompanionInstaller
{
    public partial class UninstallMainWindow : System.Windows.Window
    {
        /// <summary>
        /// A new worker is created on each Remove click. The DoWork lambdas read its
        /// CancellationPending, so it must be assigned before RunWorkerAsync.
        /// </summary>
        private BackgroundWorker worker;

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        public enum DeviceCap
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117,
            // http://pinvoke.net/default.aspx/gdi32/GetDeviceCaps.html
            LOGPIXELSX = 88, // Logical pixels/inch in X
            LOGPIXELSY = 90 // Logical pixels/inch in Y
        }

        public UI.UninstallMainWindowViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                viewModel = value;
                DataContext = value;
            }
        }
        private UI.UninstallMainWindowViewModel viewModel;


        public UninstallMainWindow()
        {
            InitializeComponent();
            
            // Constructing the view model reads the registry and option files synchronously on the
            // UI thread.
            ViewModel = new UI.UninstallMainWindowViewModel();
            ConfigureUI();
            SubscribeToSubViewEvents();
            UserInterfaceCustomScale(getScalingFactor());
         
        }

        private void UserInterfaceCustomScale(double customScale)
        {
            
            this.MainGrid.LayoutTransform = new ScaleTransform(customScale, customScale, 0, 0);
            this.Width *= customScale;
            this.Height *= customScale;
            
            // Position fix at low resolutions
            double screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
            double screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            this.Top = (screenHeight - this.Height) / 2;
            this.Left = (screenWidth - this.Width) / 2;
            
            // The window is centered on the primary screen. If its top or left edge lands within
            // 10 pixels of the screen edge, it is rescaled by 0.8. Each recursive call multiplies
            // Width and Height by 0.8 again (0.9 then 0.8 leaves 0.72 of the starting size) and
            // resets the grid transform to 0.8.
            if ((Top < 10) || (Left < 10))
            {
                UserInterfaceCustomScale(0.8);            
            }
        }

        private double getScalingFactor()
        {
            // A Graphics for window handle zero supplies the desktop device context to query, and
            // the handle is released before Dispose.
            System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            IntPtr desktop = g.GetHdc();

            int LogPixelsX = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSX);
            int LogPixelsY = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSY);
            g.ReleaseHdc(desktop);
            g.Dispose();
            // Measured against the 96-per-inch baseline, 144 (150%) or more gives 0.75, 120 to 143
            // gives 0.9, and anything lower keeps 1.0.
            if(LogPixelsY >= 144)
            {
                return 0.75;
            }
            else if(LogPixelsY >= 120)
            {
                return 0.9;
            }
            else
            {
                return 1.0;
            }
        }

        private void ConfigureUI()
        {
       }

        private void SubscribeToSubViewEvents()
        {
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            UninstallWebCompanion();
        }

       

        /// <summary>
        /// Cancellation is checked first, so a cancelled run never shows the error page even when
        /// the result is nonzero. Any nonzero result from the controller, or an exception thrown on
        /// the worker, counts as failure.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                SetPage(InstallerViews.InstallationCancelView);
            }
            else if (_OperationResult != 0 || e.Error != null){
                SetPage(InstallerViews.CustomUninstallErrorView); 
            
            }
            else
            {
                SetPage(InstallerViews.UninstallationSuccessView(viewModel.PartnerID, viewModel.CampaignID));
            }

        }

        /// <summary>
        /// This is written on the worker thread in DoWork and read in RunWorkerCompleted once the
        /// worker ends; 0 means success.
        /// </summary>
        int _OperationResult = 0;

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {

            // The nonadmin switch decides which controller runs. Both get the same cancellation
            // callback, the user's choices and the raw command line.
            var args = new CmdLineArgs(Environment.GetCommandLineArgs());

            if (args.CheckArg("nonadmin"))
            {
                _OperationResult = NonAdminController.RunUninstall(() =>
                {
                    // The controller calls this to poll for cancellation. Copying
                    // CancellationPending into e.Cancel is what makes RunWorkerCompleted see
                    // Cancelled.
                    e.Cancel = worker.CancellationPending;
                    return e.Cancel;
                }, new UserSelection { RestoreHomepage = RestoreHP, RestoreSearch = RestoreSearch }, Environment.GetCommandLineArgs());
                
            }
            else
            {
                _OperationResult = Controller.RunUninstall(() =>
                {
                    e.Cancel = worker.CancellationPending;
                    return e.Cancel;
                }, new UserSelection { RestoreHomepage = RestoreHP, RestoreSearch = RestoreSearch }, Environment.GetCommandLineArgs());
            }
        }

        int _TotalSteps = 0;
        int _CurrentStep = 0;

        /// <summary>
        /// A positive totalSteps starts a new sequence; zero or negative advances the current one.
        /// Multiplying before the integer division rounds only once (6 of 7 steps is 85, not 84).
        /// If the first call has totalSteps of 0 or less, _TotalSteps is still 0 and the division
        /// throws.
        /// </summary>
        void CommunicationUtils_ReportProgress(int totalSteps, string msg)
        {
            if (totalSteps > 0)
            {
                _TotalSteps = totalSteps;
                _CurrentStep = 0;
            }

            // Because of the post-increment, a sequence's first report is 0%. With totalSteps 4,
            // calls give 0, 25, 50, 75, then 100 on the fifth.
            worker.ReportProgress(100 * _CurrentStep++ / _TotalSteps, msg);
        }

        private void progressReport(object sender, ProgressChangedEventArgs e)
        {
            ProgressBar1.Value = e.ProgressPercentage;
            ViewModel.UninstallMessage = string.Format("{0}", e.UserState);
        }

        public void SetPage(UserControl page)
        {
            // Replacing Content removes the window's own XAML tree, so OptionsGrid, ProgressGrid
            // and the progress bar stop showing.
            Content = page;
        }

        #region Uninstall
        private void UninstallWebCompanion()
        {
            // Making ProgressGrid visible also changes CancelButton_OnClick, which from then on no
            // longer closes the window.
            this.OptionsGrid.Visibility = System.Windows.Visibility.Collapsed;
            this.FooterButtonGrid.Visibility = System.Windows.Visibility.Collapsed;
            this.ProgressGrid.Visibility = System.Windows.Visibility.Visible;
            // Both restore choices are forced to false here, before DoWork copies them into a
            // UserSelection.
            RestoreHP = false;
            RestoreSearch = false;

            worker = new BackgroundWorker();

            worker.WorkerSupportsCancellation = true;

            CommunicationUtils.ReportProgress += CommunicationUtils_ReportProgress;

            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(progressReport);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // This returns at once. DoWork runs on a pool thread, while ProgressChanged and
            // RunWorkerCompleted come back on this UI thread.
            worker.RunWorkerAsync();
        }
        #endregion

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // While the progress area is visible, the click is ignored.
            if (this.ProgressGrid.Visibility != System.Windows.Visibility.Visible)
            {
                Application.Current.MainWindow.Close();
            }    
        }

       


        public bool RestoreHP { get; set; }

        public bool RestoreSearch { get; set; }
    }

    /// <summary>
    /// Carries the user's choices into both controllers' RunUninstall. This window sets only
    /// RestoreHomepage and RestoreSearch.
    /// </summary>
    internal class UserSelection
    {
        internal int Homepage { get; set; }
        internal int Search { get; set; }
        internal bool RestoreHomepage { get; set; }
        internal bool RestoreSearch { get; set; }
        internal bool ForceRevert { get; set; }
        internal bool DoNotReport { get; set; }

    }

    class UninstallPageInfo
    {
        internal string Source { get; set; }
        internal string Partner { get; set; }
        internal string Campaign { get; set; }
    }

}
