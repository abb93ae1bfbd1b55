using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Reports the environment (antivirus, virtual machine, install flag) and requires the installed
    /// .NET Framework to be version 4.
    /// </summary>
    class PrerequisitesStep : IInstallationStep
    {
        #region IInstallationStep Members

        public string StepName
        {
            get { return "Prerequisites"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Checking prerequisites ...");
        }

        public void Perform()
        {
            InstallUtils.ReportInstalledAntivirus();
            InstallUtils.SafeCall(InstallUtils.ReportIsMachineVM);
            InstallUtils.ReportInstallFlag();

            try
            {
                if (InstallUtils.GetDotNetVersion() != Definitions.FrameworkVersion.V40)
                {
                    throw new System.Exception(".NET Framework 4 is required");
                }
            }
            catch (System.Exception ex)
            {
                throw new PrerequisitesException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Prerequisites are met", true);
        }

        #endregion
    }
}
