/*
 * Removes those of the given folders that exist and that InstallUtils.IsDirectoryEmpty reports as
 * empty, leaving the others. Folders are handled in the order given, and the first failure ends
 * the loop as a RemoveFolderException naming this step.
 */
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Deletes each of the given folders that exists and is empty.
    /// </summary>
    class RemoveMelrariaEmptyDirectories : IInstallationStep
    {
        private readonly string[] _folders;

        /// <summary>
        /// Called with no arguments, params gives an empty array, so Perform deletes nothing.
        /// </summary>
        public RemoveMelrariaEmptyDirectories(params string[] folders)
        {
            _folders = folders;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "RemoveEmptyDirectories"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing empty folders ...");
        }

        public void Perform()
        {
            try
            {
                foreach (var folder in _folders)
                {
                    if (Directory.Exists(folder) && InstallUtils.IsDirectoryEmpty(folder))
                    {
                        // This is a non-recursive delete: the emptiness check above decides, so
                        // only a folder with nothing in it is removed.
                        Directory.Delete(folder);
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
            CommunicationUtils.SendFlowReport(StepName, "Empty folders have been removed", true);
        }

        #endregion
    }
}
