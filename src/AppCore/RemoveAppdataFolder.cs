/*
 * Deletes every subfolder directly under _folder whose name starts with _name, ignoring case,
 * together with its contents. A missing _folder means nothing to do, and any I/O failure surfaces
 * as a RemoveFolderException that names this step.
 */
using System;
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Deletes the subfolders of a folder whose names start with the given name, such as the
    /// settings folders .NET names after the executable ("WebCompanion.exe_Url_...").
    /// </summary>
    class RemoveAppdataFolder : IInstallationStep
    {
        private readonly string _folder;
        private readonly string _name;

        public RemoveAppdataFolder(string folder, string name)
        {
            _folder = folder;
            _name = name;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "RemoveAppdataFolder"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing " + _name + " folders ...");
        }

        public void Perform()
        {
            try
            {
                if (!Directory.Exists(_folder))
                {
                    return;
                }
                foreach (var subFolder in Directory.GetDirectories(_folder))
                {
                    // Only the last path segment is compared, and the match is a prefix under
                    // OrdinalIgnoreCase: with _name "WebCompanion.exe", both
                    // "webcompanion.exe_Url_x" and a folder named exactly "WebCompanion.exe"
                    // match.
                    if (Path.GetFileName(subFolder).StartsWith(_name, StringComparison.OrdinalIgnoreCase))
                    {
                        // The delete is recursive, and a failure here ends the loop, so matching
                        // subfolders after this one stay.
                        Directory.Delete(subFolder, true);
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
            CommunicationUtils.SendFlowReport(StepName, _name + " folders have been removed", true);
        }

        #endregion
    }
}
