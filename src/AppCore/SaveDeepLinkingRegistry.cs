/*
 * Stores deep-linking information in the registry by passing the executable path given to the
 * constructor to InstallUtils.SaveDeepLinkingInfoToRegistry. Init and Report send the same
 * message. Perform has no catch, so exceptions from the helper reach the caller unwrapped.
 */
using Microsoft.Win32;
using System.Management;
using System.Security.Principal;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class SaveDeepLinkingRegistry : IInstallationStep
    {
        /// <summary>
        /// Set once in the constructor and passed unchanged to the helper in Perform; an empty path
        /// is passed on as well.
        /// </summary>
        string exePath = string.Empty;
        public SaveDeepLinkingRegistry(string exePath)
        {
            this.exePath = exePath;
        }

        #region IInstallationStep members

        public string StepName
        {
            get { return "SaveDeepLinkingRegistry"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Saving Deep linking information to registry..", true);
        }

        public void Perform()
        {
            InstallUtils.SaveDeepLinkingInfoToRegistry(exePath);
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Saving Deep linking information to registry..", true);
        }

        #endregion
    }
}
