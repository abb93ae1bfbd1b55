/*
 * Removes the deep-linking registry entries by delegating to
 * InstallUtils.RemoveDeepLinkingInfoToRegistry. Init and Report send the same message. Perform has
 * no catch, so any exception from the helper reaches the caller unwrapped rather than as a step
 * exception.
 */
using Microsoft.Win32;
using System.Management;
using System.Security.Principal;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class RemoveDeepLinkingRegistry : IInstallationStep
    {
        public RemoveDeepLinkingRegistry()
        {
        }

        #region IInstallationStep members

        public string StepName
        {
            get { return "RemoveDeepLinkingRegistry"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing Deep linking information to registry..", true);
        }

        public void Perform()
        {
            InstallUtils.RemoveDeepLinkingInfoToRegistry();
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing Deep linking information to registry..", true);
        }

        #endregion
    }
}
