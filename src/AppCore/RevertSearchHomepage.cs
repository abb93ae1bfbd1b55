/*
 * Restores the user's homepage and search choices by starting WebCompanion.exe with --uninstall
 * from the app's run folder, using an ExecuteCommandStep that Perform creates and runs.
 */
using System.IO;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    internal class RevertSearchHomepage : IInstallationStep
    {

        #region IInstallationStep Members

        public string StepName
        {
            get { return "RevertSearchHomepage"; }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName,
                                              "Revert Homepage/Search Engine to user selection has been completed",
                                              true);
        }

        public void Perform()
        {
            // When the run folder does not exist, Perform does nothing and reports no error, so
            // the step can run on machines where the app was never deployed.
            if (Directory.Exists(InstallUtils.GetWcRunFolder()))
            {
                var step = new ExecuteCommandStep(Path.Combine(InstallUtils.GetWcRunFolder(), "WebCompanion.exe"),
                                                  "--uninstall");
                step.Perform();
            }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Reverting Homepage/Search Engine to user selection ...");
        }

        #endregion
    }
}
