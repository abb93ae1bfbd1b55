/*
 * Sets or clears the product's installed mark through InstallUtils. The install flag chooses
 * between generating and removing the mark, and the --nonadmin argument chooses between the
 * per-user and the default helpers, giving four branches. Any failure is reported as a
 * CreateUninstallException naming this step.
 */
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Sets the product's installed mark on install and clears it on uninstall (per user with
    /// --nonadmin).
    /// </summary>
    class UpdateInstalledRegistry : IInstallationStep
    {
        private readonly bool _install;
        private readonly CmdLineArgs _cmdArgs;

        public UpdateInstalledRegistry(bool install, params string[] args)
        {
            _install = install;
            _cmdArgs = new CmdLineArgs(args);
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "UpdateInstalledRegistry"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, _install ? "Marking installation ..." : "Removing installation mark ...");
        }

        public void Perform()
        {
            try
            {
                var nonAdmin = _cmdArgs.CheckArg("nonadmin");
                // With install true and --nonadmin, GenerateSuccessfullInstallMarkNonAdmin runs;
                // with install false and no --nonadmin, the last branch calls RemoveInstalledMark.
                // Exactly one helper runs per call.
                if (_install && nonAdmin)
                {
                    InstallUtils.GenerateSuccessfullInstallMarkNonAdmin();
                }
                else if (_install)
                {
                    InstallUtils.GenerateSuccessfullInstallMark();
                }
                else if (nonAdmin)
                {
                    InstallUtils.RemoveInstalledMarkNonAdmin();
                }
                else
                {
                    InstallUtils.RemoveInstalledMark();
                }
            }
            catch (System.Exception ex)
            {
                // This is the same exception type as the uninstall entry steps use, so a failure
                // here is reported like theirs, with this step's name in the description.
                throw new CreateUninstallException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, _install ? "Installation has been marked" : "Installation mark has been removed", true);
        }

        #endregion
    }
}
