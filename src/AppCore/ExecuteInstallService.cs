/*
 * An installation step that builds an sc create command from the executable path, the service
 * name, the display name and optional dependencies. It runs the command hidden through
 * ExecuteCommandStep, which waits for sc to finish. Init and Report only send flow reports, and a
 * launch failure comes back wrapped as this step's exception. The service is set to start
 * automatically but is not started here.
 */
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Registers an executable as an automatically started Windows service with sc.exe.
    /// </summary>
    class ExecuteInstallService : IInstallationStep
    {
        private readonly string _exeFile;
        private readonly string _serviceName;
        private readonly string _displayName;
        /// <summary>
        /// Null or empty means no depend= argument is passed.
        /// </summary>
        private readonly string _dependencies;

        public ExecuteInstallService(string exeFile, string serviceName, string displayName, string dependencies)
        {
            _exeFile = exeFile;
            _serviceName = serviceName;
            _displayName = displayName;
            _dependencies = dependencies;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "InstallService"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Registering service " + _serviceName + " ...");
        }

        public void Perform()
        {
            try
            {
                // The path is quoted inside the value, so a path with spaces is stored quoted.
                var args = new[]
                {
                    "create", _serviceName,
                    "binPath= \"\\\"" + _exeFile + "\\\"\"",
                    "start= auto",
                    "DisplayName= \"" + _displayName + "\"",
                    string.IsNullOrEmpty(_dependencies) ? string.Empty : "depend= \"" + _dependencies + "\""
                };
                // For example, exe C:\WP\svc.exe and service Foo give: create Foo binPath=
                // "\"C:\WP\svc.exe\"" start= auto DisplayName= "..." — sc expects the space after
                // each equals sign. Without dependencies, the last entry is empty and only adds a
                // trailing space.
                new ExecuteCommandStep(StringUtils.SCEXEName, args) { HideWindow = true }.Perform();
            }
            catch (System.Exception ex)
            {
                throw new ExecuteCommandException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Service " + _serviceName + " has been registered", true);
        }

        #endregion
    }
}
