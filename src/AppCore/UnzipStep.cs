/*
 * Opens the zip at _zipPath with DotNetZip, sets the password ZipUtils.GetPassword returns for
 * that path, and extracts every entry under _destinationFolder, replacing files already there. Any
 * read, password or write failure is reported as an UnzipException naming this step.
 */
using Ionic.Zip;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Extracts a downloaded package with its password into a folder, overwriting existing files.
    /// </summary>
    class UnzipStep : IInstallationStep
    {
        private readonly string _zipPath;
        private readonly string _destinationFolder;

        public UnzipStep(string zipPath, string destinationFolder)
        {
            _zipPath = zipPath;
            _destinationFolder = destinationFolder;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "Unzip"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Extracting files ...");
        }

        public void Perform()
        {
            try
            {
                // The using block closes the archive file, also when extraction fails.
                using (var zip = ZipFile.Read(_zipPath))
                {
                    // The password is set before ExtractAll so that it applies to every entry.
                    // Entries extracted before a failure remain on disk.
                    zip.Password = ZipUtils.GetPassword(_zipPath);
                    zip.ExtractAll(_destinationFolder, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (System.Exception ex)
            {
                throw new UnzipException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Files have been extracted", true);
        }

        #endregion
    }
}
