/*
 * Sets one DWORD under the current user's ZoneMap domain key so that https pages of that domain
 * fall in zone 2. It runs as an installation step whose Init and Report send flow reports around
 * Perform.
 */
using Microsoft.Win32;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Adds webcompanion.com to the user's Trusted Sites zone, the entry RemoveRegistry removes on
    /// uninstall. A failure is only reported.
    /// </summary>
    class CreateTrustedSites : IInstallationStep
    {
        #region IInstallationStep Members

        public string StepName
        {
            get { return "CreateTrustedSites"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Adding trusted site ...");
        }

        public void Perform()
        {
            try
            {
                // CreateSubKey opens the key when it already exists, so a repeated install
                // overwrites the same value.
                using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\webcompanion.com"))
                {
                    // Zone 2 is Trusted Sites.
                    key.SetValue("https", 2, RegistryValueKind.DWord);
                }
            }
            catch (System.Exception ex)
            {
                // Nothing is rethrown, so this failure never stops the run.
                CommunicationUtils.SendFlowReport(StepName, "CreateTrustedSites failed: " + ex, true, "ErrorInstall");
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Trusted site has been added", true);
        }

        #endregion
    }
}
