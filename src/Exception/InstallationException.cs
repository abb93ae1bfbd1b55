using WebCompanionInstaller.AppCore;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.Exception
{
    /// <summary>
    /// Base of every step failure. Controller.StepExecuter stops the run on it and calls Report,
    /// which sends the error result of the current scenario.
    /// </summary>
    class InstallationException : System.Exception
    {
        internal InstallationException()
            : base()
        {
        }
        internal InstallationException(System.Exception ex)
            : base(ex.Message, ex)
        {
        }

        public IInstallationStep Step { get; set; }

        internal void Report()
        {
            CommunicationUtils.DataCollector.ErrorDescription = string.Format("{0}: {1}",
                Step != null ? Step.StepName : GetType().Name,
                InnerException != null ? InnerException.Message : Message);

            IInstallationStep errorReport = CommunicationUtils.CurrentScenario == CommunicationUtils.Scenarion.Uninstall
                ? (IInstallationStep)new ReportUnInstallationResultStep(ReportUnInstallationResultStep.UnInstallState.Error)
                : new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Error);
            errorReport.Perform();
        }
    }
}
