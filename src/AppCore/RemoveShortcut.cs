/*
 * Recursively deletes the product's Start Menu folders as given by InstallUtils, skipping any that
 * does not exist. A failed delete is reported as a RemoveFolderException naming this step.
 */
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Deletes the product's Start Menu folders, the one for all users and the current user's.
    /// </summary>
    class RemoveShortcut : IInstallationStep
    {
        #region IInstallationStep Members

        public string StepName
        {
            get { return "RemoveShortcut"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing shortcuts ...");
        }

        public void Perform()
        {
            try
            {
                // The all-users folder is handled first; an exception on it ends the loop, so the
                // current user's folder is not tried.
                foreach (var folder in new[] { InstallUtils.GetStartMenuPath(), InstallUtils.GetStartMenuPathNonAdmin() })
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new RemoveFolderException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Shortcuts have been removed", true);
        }

        #endregion
    }
}
