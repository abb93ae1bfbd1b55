/*
 * Removes a Windows service by running sc.exe stop and then sc.exe delete on _serviceName in
 * hidden windows. When _stopProcess is set, it afterwards kills any running process of _exeName
 * through StopProcess. A failure in any of these is reported as an ExecuteCommandException naming
 * this step.
 */
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Stops and deletes a Windows service with sc.exe and, when asked, ends its executable if it
    /// is still running.
    /// </summary>
    class UnInstallService : IInstallationStep
    {
        private readonly string _serviceName;
        private readonly string _exeName;
        private readonly bool _stopProcess;

        public UnInstallService(string serviceName, string exeName, bool stopProcess)
        {
            _serviceName = serviceName;
            _exeName = exeName;
            _stopProcess = stopProcess;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "UnInstallService"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing service " + _serviceName + " ...");
        }

        public void Perform()
        {
            try
            {
                new ExecuteCommandStep(StringUtils.SCEXEName, "stop", _serviceName) { HideWindow = true }.Perform();
                new ExecuteCommandStep(StringUtils.SCEXEName, "delete", _serviceName) { HideWindow = true }.Perform();
                if (_stopProcess)
                {
                    // The executable is killed only after the service commands, so a process still
                    // running after the stop is ended. A StopProcessException from it is wrapped
                    // again here as an ExecuteCommandException.
                    new StopProcess(_exeName).Perform();
                }
            }
            catch (System.Exception ex)
            {
                throw new ExecuteCommandException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Service " + _serviceName + " has been removed", true);
        }

        #endregion
    }
}
