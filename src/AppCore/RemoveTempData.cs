/*
 * Deletes the two downloaded packages named by InstallUtils.WcPackageName and
 * SearchModulePackageName from the user's temp folder. A failure on either is reported as a
 * RemoveFolderException naming this step.
 */
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Deletes the downloaded packages from the temp folder.
    /// </summary>
    class RemoveTempData : IInstallationStep
    {
        #region IInstallationStep Members

        public string StepName
        {
            get { return "RemoveTempData"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing temporary files ...");
        }

        public void Perform()
        {
            try
            {
                // File.Delete does not throw for a file that is not there, so a package that was
                // never downloaded is no error. A failure on the first file skips the second.
                File.Delete(Path.Combine(Path.GetTempPath(), InstallUtils.WcPackageName));
                File.Delete(Path.Combine(Path.GetTempPath(), InstallUtils.SearchModulePackageName));
            }
            catch (System.Exception ex)
            {
                throw new RemoveFolderException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Temporary files have been removed", true);
        }

        #endregion
    }
}
