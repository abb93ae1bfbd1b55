/*
 * An installation step that runs three sc commands in order, each hidden and waited for. It
 * registers the executable found in the run folder as an automatic service, sets its failure
 * actions, and then sets its description. A failure to launch any of them skips the ones that
 * follow and is rethrown as the command exception, which carries this step.
 */
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Registers the search-protect service from the run folder, then sets its recovery policy and
    /// description, as InstallVPNService does.
    /// </summary>
    class InstallIeSearchService : IInstallationStep
    {
        internal static string ServiceName { get { return "SearchProtectService"; } }
        internal static string ExeName { get { return StringUtils.MelrariaSearchProtectWinServiceEXEName; } }
        internal static string ServiceDescription { get { return "Search Protect Windows Service"; } }

        private string DisplayName { get { return "Search Protect Service"; } }
        /// <summary>
        /// Built from the constructor's folder; for example, a run folder of C:\Run gives C:\Run
        /// joined with the ExeName file name.
        /// </summary>
        private string ExeFile { get { return Path.Combine(_runFolder, ExeName); } }

        private readonly string _runFolder;

        public InstallIeSearchService(string runFolder)
        {
            _runFolder = runFolder;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "InstallIeSearchService"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Installing search service ...");
        }

        public void Perform()
        {
            try
            {
                // Must run first, because the failure and description commands need a service that
                // already exists.
                new ExecuteInstallService(ExeFile, ServiceName, DisplayName, null).Perform();
                // Sets the recovery policy: sc resets the failure count after 30 seconds without
                // failures (reset= is in seconds) and restarts the service 60000 ms, that is one
                // minute, after each failure.
                new ExecuteCommandStep(StringUtils.SCEXEName, "failure", ServiceName, "reset= 30", "actions= restart/60000") { HideWindow = true }.Perform();
                new ExecuteServiceDescription(ServiceName, ServiceDescription).Perform();
            }
            catch (System.Exception ex)
            {
                throw new ExecuteCommandException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Search service has been successfuly installed", true);
        }

        #endregion
    }
}
