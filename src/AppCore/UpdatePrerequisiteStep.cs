using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Requires the installed .NET Framework to be version 4 before an update or enabling web
    /// protection.
    /// </summary>
    class UpdatePrerequisiteStep : IInstallationStep
    {
        public UpdatePrerequisiteStep(params string[] args)
        {
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "UpdatePrerequisites"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Checking prerequisites ...");
        }

        public void Perform()
        {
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
