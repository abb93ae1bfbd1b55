/*
 * Checks the environment before an install. With reporting on, it sends the antivirus, virtual
 * machine and install flag reports. It then requires GetDotNetVersion to return V40, else it
 * throws a PrerequisitesException that names this step. The protected constructor lets
 * UpdatePrerequisiteStep keep only the version check, and StepName is virtual so the error text
 * names the subclass.
 */
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Reports the environment (antivirus, virtual machine, install flag) and requires the installed
    /// .NET Framework to be version 4. UpdatePrerequisiteStep makes the same check without the
    /// reports.
    /// </summary>
    class PrerequisitesStep : IInstallationStep
    {
        private readonly bool _reportEnvironment;

        public PrerequisitesStep()
            : this(true)
        {
        }

        protected PrerequisitesStep(bool reportEnvironment)
        {
            _reportEnvironment = reportEnvironment;
        }

        #region IInstallationStep Members

        public virtual string StepName
        {
            get { return "Prerequisites"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Checking prerequisites ...");
        }

        public void Perform()
        {
            // These calls run before the try, so an exception from them leaves Perform as it is,
            // not wrapped as a PrerequisitesException.
            if (_reportEnvironment)
            {
                InstallUtils.ReportInstalledAntivirus();
                InstallUtils.SafeCall(InstallUtils.ReportIsMachineVM);
                InstallUtils.ReportInstallFlag();
            }

            try
            {
                if (InstallUtils.GetDotNetVersion() != Definitions.FrameworkVersion.V40)
                {
                    // Thrown inside the try so the catch wraps it; InstallationException.Report
                    // then uses its message, giving "Prerequisites: .NET Framework 4 is required".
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
