/*
 * Registers VPNServiceHost.exe from the given install folder as a Windows service, then sets its
 * recovery actions with sc.exe and its description. The three actions run in this order because
 * the later two address the service by name and need it to exist. An exception in any of them
 * stops the rest, leaves the earlier ones in place and is rethrown as ExecuteCommandException.
 */
using System;
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class InstallVPNService : IInstallationStep
    {        
        internal static string ServiceName { get { return "VPNService"; } }
        internal static string ExeName { get { return "VPNServiceHost.exe"; } }
        internal static string ServiceDescription { get { return "VPN Windows Service"; } }

        private string DisplayName { get { return "VPN Service"; } }
        private string ExeFile { get { return Path.Combine(_installFolder, ExeName); } }

        private string _installFolder = string.Empty;

        public InstallVPNService(string installFolder)
        {
            _installFolder = installFolder;
        }

        public string StepName
        {
            get { return "InstallVPNService"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Installing VPN service ...");
        }

        public void Perform()
        {
            try
            {
                new ExecuteInstallService(ExeFile, ServiceName, DisplayName, null).Perform();
                // reset= 30 clears the failure count after 30 seconds without failures, and
                // restart/60000 restarts the service 60000 milliseconds after a failure.
                new ExecuteCommandStep("sc.exe", new string[] { "failure", ServiceName, "reset= 30", "actions= restart/60000" }) { HideWindow = true }.Perform();
                new ExecuteServiceDescription(ServiceName, ServiceDescription).Perform();
            }
            catch (System.Exception ex)
            {
                throw new ExecuteCommandException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "VPN service has been successfuly installed", true);
        }
    }
}
