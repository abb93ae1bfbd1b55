/*
 * Deletes the folder at _path recursively. When the folder does not exist, Perform does nothing,
 * and a failed delete is rethrown as a RemoveFolderException naming this step.
 */
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Deletes a folder with everything in it; a missing folder is nothing to do.
    /// </summary>
    class RemoveFolder : IInstallationStep
    {
        private readonly string _path;

        public RemoveFolder(string path)
        {
            _path = path;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "RemoveFolder"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing " + _path + " ...");
        }

        public void Perform()
        {
            try
            {
                // The existence check makes a repeated run harmless, since Directory.Delete throws
                // on a missing folder.
                if (Directory.Exists(_path))
                {
                    Directory.Delete(_path, true);
                }
            }
            catch (System.Exception ex)
            {
                throw new RemoveFolderException(ex) { Step = this };
            }
        }

        public void Report()
        {
            // The same message is sent whether the folder was removed or never existed.
            CommunicationUtils.SendFlowReport(StepName, _path + " has been removed", true);
        }

        #endregion
    }
}
