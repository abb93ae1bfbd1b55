/*
 * Creates the uninstall information through InstallUtils. The "nonadmin" argument picks the
 * non-admin variant. The version each call returns is kept in _version. Report sends that version
 * with its message, so Report gives it only after Perform has run.
 */
using System.Management;
using WebCompanionInstaller.Events;
using WebCompanionInstaller.Events.Model;
using WebCompanionInstaller.Utils;
using WebCompanionInstaller.Exception;
using Microsoft.Win32;
using System.Management.Instrumentation;


namespace WebCompanionInstaller.AppCore
{
    class UninstallByBundleStep : IInstallationStep
    {
        private string _version;
        private readonly CmdLineArgs argumentProcessor;
        /// <summary>
        /// Passed unchanged to the InstallUtils uninstaller call. The caller sets it before
        /// Perform.
        /// </summary>
        public string InstalledDate { get; set; }

        public UninstallByBundleStep(params string[] args)
        {
            argumentProcessor = new CmdLineArgs(args);            
        }

        public string StepName
        {
            get { return "UninstallByBundle"; }
        }
        public void Report()
        {
            CommunicationUtils.SendFlowReport(_version, "UnInstallation information has been created",true, StepName);
        }
        /// <summary>
        /// Both variants get true as their second argument. Their return value replaces _version.
        /// </summary>
        public void Perform()
        {
            if (argumentProcessor.CheckArg("nonadmin"))
                _version = InstallUtils.CreateUninstallerNonAdmin(InstalledDate, true);
            else
                _version = InstallUtils.CreateUninstaller(InstalledDate, true);
        }
        public void Init()
        {
            CommunicationUtils.SendReport(_version, "Creating Uninstallation information ...",false, StepName);
        }
    }
}
