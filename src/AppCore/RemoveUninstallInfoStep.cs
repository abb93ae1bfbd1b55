using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Removes the product's entry from the Windows uninstall list (per user with --nonadmin) and
    /// hands the install date it held to Installed.
    /// </summary>
    class RemoveUninstallInfoStep : IInstallationStep
    {
        internal delegate void InstalledDate(string installedDate);

        private readonly CmdLineArgs _cmdArgs;

        public InstalledDate Installed { get; set; }

        public RemoveUninstallInfoStep(params string[] args)
        {
            _cmdArgs = new CmdLineArgs(args);
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "RemoveUninstallInfo"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing uninstallation information ...");
        }

        public void Perform()
        {
            string installedDate;
            try
            {
                installedDate = _cmdArgs.CheckArg("nonadmin")
                    ? InstallUtils.RemoveUnInstallerNonAdmin()
                    : InstallUtils.RemoveUnInstaller();
            }
            catch (System.Exception ex)
            {
                throw new CreateUninstallException(ex) { Step = this };
            }

            if (Installed != null)
            {
                // Without an entry the helper gives an empty date; null lets the new entry take
                // the collected install date.
                Installed(string.IsNullOrEmpty(installedDate) ? null : installedDate);
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Uninstallation information has been removed", true);
        }

        #endregion
    }
}
