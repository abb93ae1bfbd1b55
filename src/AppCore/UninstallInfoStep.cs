/*
 * Writes the product's uninstall entry through InstallUtils, per user when the --nonadmin argument
 * is given. It keeps the version string the helper returns for the completion report. A failure is
 * reported as a CreateUninstallException naming this step.
 */
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Creates the product's entry in the Windows uninstall list (per user with --nonadmin), with
    /// InstalledDate when set, else the collected install date.
    /// </summary>
    class UninstallInfoStep : IInstallationStep
    {
        private readonly CmdLineArgs _cmdArgs;
        /// <summary>
        /// This stays null until Perform succeeds, so Report without a successful Perform prints no
        /// version.
        /// </summary>
        private string _version;

        /// <summary>
        /// Must be set before Perform runs; RemoveUninstallInfoStep's Installed callback can supply
        /// the date from the entry it removed.
        /// </summary>
        public string InstalledDate { get; set; }

        public UninstallInfoStep(params string[] args)
        {
            _cmdArgs = new CmdLineArgs(args);
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "UninstallInfo"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating uninstallation information ...");
        }

        public void Perform()
        {
            try
            {
                _version = _cmdArgs.CheckArg("nonadmin")
                    ? InstallUtils.CreateUninstallerNonAdmin(InstalledDate)
                    : InstallUtils.CreateUninstaller(InstalledDate);
            }
            catch (System.Exception ex)
            {
                throw new CreateUninstallException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Uninstallation information has been created for version " + _version, true);
        }

        #endregion
    }
}
