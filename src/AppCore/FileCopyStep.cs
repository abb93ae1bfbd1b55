/*
 * Copies one file to a destination path, creating any missing destination folders and overwriting
 * an existing file.
 */
using System;
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class FileCopyStep : IInstallationStep
    {
        private string _sourcePath { get; set; }
        private string _destinationPath { get; set; }

        public FileCopyStep(string sourcePath, string destinationPath)
        {
            _sourcePath = sourcePath;
            _destinationPath = destinationPath;
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Copying source file into destination");
        }

        public string StepName
        {
            get { return "CopyFiles"; }
        }

        public void Perform()
        {
            try
            {
                // A missing source is not an error: the step then copies nothing and still
                // completes.
                if (File.Exists(_sourcePath))
                {
                    // CreateDirectory creates every missing parent and does nothing if the folder
                    // already exists. A destination with no directory part gives an empty name,
                    // which it rejects, and that surfaces as FileCopyException.
                    Directory.CreateDirectory(Path.GetDirectoryName(_destinationPath));
                    File.Copy(_sourcePath, _destinationPath, true);
                }
            }
            catch (System.Exception ex)
            {
                // Copy failures such as a locked destination surface as FileCopyException tagged
                // with this step.
                throw new FileCopyException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "File copied to a destination location", true);
        }
    }
}
