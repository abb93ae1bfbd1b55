/*
 * Runs the installation on a BackgroundWorker as soon as the view loads and shows its progress,
 * then swaps its own Content for a success, error or cancel page. Progress arrives through the
 * static CommunicationUtils.ReportProgress event, becomes a percentage that the worker marshals to
 * the UI thread, and updates the progress bar and the view model's message. Cancelling goes
 * through a confirmation panel: Yes sends the scenario's cancel report and asks the worker to
 * stop, which the controllers notice through the callback passed to RunInstallation. A controller
 * result of 1 triggers a clean-up uninstall and ends as a cancel.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WebCompanionInstaller.AppCore;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.UI
{
    /// <summary>
    /// Interaction logic for InstallationProgressView.xaml
    /// </summary>
    public partial class InstallationProgressView : UserControl
    {
        /// <summary>
        /// Homepage and search choices kept as strings and parsed with int.Parse on every run and
        /// clean-up, so each must hold a decimal integer.
        /// </summary>
        private string HomepageOption;
        private string SearchOption;
        private InstallerProgressViewModel viewModel;

        /// <summary>
        /// Controller return code: 0 leads to the success page, 1 to clean-up and a cancel, and any
        /// other value to the error page. It is written on the worker thread and read in
        /// worker_RunWorkerCompleted only after DoWork has returned.
        /// </summary>
        private int _OperationResult;

        private BackgroundWorker worker;

        /// <summary>
        /// _TotalSteps is the size of the current progress sequence and _CurrentStep the next step
        /// to report; only CommunicationUtils_ReportProgress changes them.
        /// </summary>
        private int _TotalSteps;
        private int _CurrentStep;

        /// <summary>
        /// Cancel report per scenario, indexed by (int)CommunicationUtils.CurrentScenario, so that
        /// value must be 0 to 3; the null at index 2 means that scenario sends no cancel report.
        /// </summary>
        private static IInstallationStep[] _cancelReport = new IInstallationStep[]
        {
            new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Cancel),
            new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Cancel),
            null,
            new ReportUnInstallationResultStep(ReportUnInstallationResultStep.UnInstallState.Cancel),
        };

        internal static IInstallationStep[] CancelReport
        {
            get { return InstallationProgressView._cancelReport; }
        }

        public InstallerProgressViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Assigning the view model also makes it the DataContext, so XAML bindings follow
                // the new instance.
                viewModel = value;
                DataContext = value;
            }
        }

        public InstallationProgressView(string homepageOption, string searchOption)
        {
            // Set our parameter members
            HomepageOption = homepageOption;
            SearchOption = searchOption;

            // Initialize our UI
            InitializeComponent();
            SubscribeToSubViewEvents();

            // Only this constructor creates a view model; the parameterless one leaves ViewModel
            // null.
            this.ViewModel = new InstallerProgressViewModel();

            this.Loaded += InstallationProgressView_Loaded;
        }

        /// <summary>
        /// Both constructors wire the header's close and minimize events.
        /// </summary>
        public InstallationProgressView()
        {
            InitializeComponent();
            Loaded += InstallationProgressView_Loaded;
            SubscribeToSubViewEvents();
        }

        private void SubscribeToSubViewEvents()
        {
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
        }   

        /// <summary>
        /// The header's close does not close anything directly; it opens the same confirmation
        /// panel as the Cancel button, and the Yes and No handlers decide.
        /// </summary>
        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {
            ConfirmationGrid.Visibility = Visibility.Visible;
            ConfirmationHeader.Visibility = Visibility.Visible; 
        }

        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            var win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Sends the cancel report at once on the UI thread, then sets CancellationPending and
        /// shows the cancel page without waiting; the worker stops only when the controller next
        /// polls its cancel callback.
        /// </summary>
        private void YesButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Send the scenario's cancel report
            IInstallationStep cancelReportStep = _cancelReport[(int)CommunicationUtils.CurrentScenario];
            if (cancelReportStep != null)
            {
                InstallUtils.SafeCall(new InstallUtils.SafeCallFunction(cancelReportStep.Perform));
            }

            worker.CancelAsync();
            // InstallationCancelView checks the connection on each access, so this may show the
            // internet error page instead.
            SetPage(InstallerViews.InstallationCancelView);
        }

        private void NoButton_OnClick(object sender, RoutedEventArgs e)
        {
            ConfirmationGrid.Visibility = Visibility.Hidden;
            ConfirmationHeader.Visibility = Visibility.Hidden; 
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ConfirmationGrid.Visibility = Visibility.Visible;
            ConfirmationHeader.Visibility = Visibility.Visible;  
        }

      

        /// <summary>
        /// Every Loaded event builds a new worker, subscribes again to the static progress event
        /// and starts another run; the subscription is removed in worker_RunWorkerCompleted.
        /// </summary>
        private void InstallationProgressView_Loaded(object sender, RoutedEventArgs e)
        {
            CancelButton.Content = CancelButton.Content.ToString().ToUpper();


            this.worker = new BackgroundWorker();

            worker.WorkerSupportsCancellation = true;

            // The event is static and must be subscribed before RunWorkerAsync, or messages raised
            // earlier never reach this view.
            CommunicationUtils.ReportProgress += new CommunicationUtils.ProgressHandler(CommunicationUtils_ReportProgress);

            // Without this, worker.ReportProgress throws InvalidOperationException.
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(this.progressReport);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // Started from the UI thread, so ProgressChanged and RunWorkerCompleted are raised
            // back on it and may touch controls.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a thread-pool thread and must not touch controls; the nonadmin argument picks
        /// which controller runs.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {

            // Parse the command-line arguments
            CmdLineArgs args = new CmdLineArgs(Environment.GetCommandLineArgs());

            if (args.CheckArg("nonadmin"))
            {
                // Run the non-admin controller (or instance) of the installation
                this._OperationResult = NonAdminController.RunInstallation(delegate
                {
                    // Copying CancellationPending into e.Cancel on each poll is what makes the
                    // completion report Cancelled after the user confirms.
                    e.Cancel = this.worker.CancellationPending;
                    return e.Cancel;
                }, new UserSelection { Homepage = int.Parse(HomepageOption), Search = int.Parse(SearchOption) }, Environment.GetCommandLineArgs());
            }
            else
            {
                // Run the (admin) controller of the installation
                this._OperationResult = Controller.RunInstallation(delegate
                {
                    e.Cancel = this.worker.CancellationPending;
                    return e.Cancel;
                }, new UserSelection { Homepage = int.Parse(HomepageOption), Search = int.Parse(SearchOption) }, Environment.GetCommandLineArgs());
            }

            // Example: 0 skips this block and ends on the success page; 1 runs it and ends as a
            // cancel; 2 skips it and ends on the error page.
            if (_OperationResult == 1)
            {
                // Read before the clean-up uninstall runs, then used afterwards to pick the cancel
                // report.
                int currentScenario = (int)CommunicationUtils.CurrentScenario;

                // Do un-install steps
                if (!args.CheckArg("noclean"))
                {
                    if (args.CheckArg("nonadmin"))
                    {
                        NonAdminController.RunUninstall(delegate
                        {
                            return false;
                        }, new UserSelection { Homepage = int.Parse(HomepageOption), Search = int.Parse(SearchOption), DoNotReport = true }, Environment.GetCommandLineArgs());
                    }
                    else
                    {
                        Controller.RunUninstall(delegate
                        {
                            return false;
                        }, new UserSelection { Homepage = int.Parse(HomepageOption), Search = int.Parse(SearchOption), DoNotReport = true }, Environment.GetCommandLineArgs());
                    }
                }

                IInstallationStep cancelReportStep = _cancelReport[currentScenario];
                if (cancelReportStep != null)
                {
                    InstallUtils.SafeCall(new InstallUtils.SafeCallFunction(cancelReportStep.Perform));
                }

                // Marks the run cancelled so that result 1 ends on the cancel page.
                e.Cancel = true;
            }
        }

        public void SetPage(UserControl page)
        {
            this.Content = page;
        }

        /// <summary>
        /// A positive totalSteps starts a new sequence at step 0, while zero or a negative value
        /// just advances it. Example: calls with 4, 0, 0, 0, 0 report 0, 25, 50, 75, 100.
        /// </summary>
        private void CommunicationUtils_ReportProgress(int totalSteps, string msg)
        {
            if (totalSteps > 0)
            {
                _TotalSteps = totalSteps;
                _CurrentStep = 0;
            }

            // Multiplying before the integer division rounds only once (6 of 7 steps is 85, not
            // 14 * 6 = 84). If no positive totalSteps has arrived yet, _TotalSteps is 0 and this
            // throws.
            worker.ReportProgress(100 * _CurrentStep++ / _TotalSteps, msg);
        }

        /// <summary>
        /// A null message formats to an empty string, which clears the text.
        /// </summary>
        private void progressReport(object sender, ProgressChangedEventArgs e)
        {
            this.ProgressBar1.Value = e.ProgressPercentage;
            this.ViewModel.ProgressMessage = string.Format("{0}", e.UserState);
        }

        /// <summary>
        /// Cancelled is checked before the result, so a cancelled run never shows the error page
        /// even when _OperationResult is non-zero. An exception thrown by the worker shows the error
        /// page. The run is over, so this view stops listening for progress.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CommunicationUtils.ReportProgress -= CommunicationUtils_ReportProgress;

            if (e.Cancelled)
            {
                SetPage(InstallerViews.InstallationCancelView);
            }
            else
            {
                if (_OperationResult != 0 || e.Error != null)
                {
                    SetPage(InstallerViews.CustomInstallErrorView);
                }
                else
                {
                    SetPage(InstallerViews.InstallationSuccessView);
                }
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWnd = new MainWindow();
            // Showing the new window before closing the old keeps a window open, so under the
            // default shutdown mode the application does not exit; reassigning MainWindow
            // afterwards lets later Application.Current.MainWindow.Close calls reach the new
            // window.
            mainWnd.Show();

            System.Windows.Application.Current.MainWindow.Close();
            System.Windows.Application.Current.MainWindow = mainWnd;
        }
    }
}
