/*
 * An installation step that runs sc description for a named service through a hidden
 * ExecuteCommandStep that waits for it to finish. Init and Report send progress messages that name
 * the service. Any launch failure is rethrown as the step exception, tagged with this step.
 */
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Sets the description of a registered Windows service with sc.exe.
    /// </summary>
    class ExecuteServiceDescription : IInstallationStep
    {
        private readonly string _serviceName;
        private readonly string _description;

        public ExecuteServiceDescription(string serviceName, string description)
        {
            _serviceName = serviceName;
            _description = description;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "ServiceDescription"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Setting description of service " + _serviceName + " ...");
        }

        public void Perform()
        {
            try
            {
                // The description is wrapped in quotes so that sc receives it as one argument even
                // when it contains spaces; for example: description SearchProtectService "Search
                // Protect Windows Service". The service must already be registered, which is why
                // InstallIeSearchService calls this last.
                new ExecuteCommandStep(StringUtils.SCEXEName, "description", _serviceName, "\"" + _description + "\"") { HideWindow = true }.Perform();
            }
            catch (System.Exception ex)
            {
                throw new ExecuteCommandException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Description of service " + _serviceName + " has been set", true);
        }

        #endregion
    }
}
