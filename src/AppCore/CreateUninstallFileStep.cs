/*
 * An installation step that saves three restore flags from the user's selection as JSON for later
 * use at uninstall. Without a selection, Perform returns early, so no file is created or replaced.
 * Otherwise it creates the options folder when needed and overwrites the file, wrapping any
 * failure in the step exception.
 */
using System.IO;
using Newtonsoft.Json;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Writes uninstall.txt with the user's restore choices into the options folder (the per-user
    /// one with --nonadmin); nothing without a selection.
    /// </summary>
    class CreateUninstallFileStep : IInstallationStep
    {
        /// <summary>
        /// Null means there is nothing to save, and Perform then does nothing.
        /// </summary>
        private readonly UserSelection _info;
        private readonly CmdLineArgs _cmdArgs;

        public CreateUninstallFileStep(UserSelection info, params string[] args)
        {
            _info = info;
            _cmdArgs = new CmdLineArgs(args);
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "CreateUninstallFile"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Saving restore choices ...");
        }

        public void Perform()
        {
            // This check sits outside the try, so a missing selection is never turned into an
            // exception; an uninstall file from an earlier run, if any, is left as it is.
            if (_info == null)
            {
                return;
            }

            try
            {
                var optionsFolder = _cmdArgs.CheckArg("nonadmin") ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                // The property names become the JSON keys restorehomepage, restoresearch and
                // forcerevert.
                var content = new { restorehomepage = _info.RestoreHomepage, restoresearch = _info.RestoreSearch, forcerevert = _info.ForceRevert };

                Directory.CreateDirectory(optionsFolder);
                File.WriteAllText(Path.Combine(optionsFolder, StringUtils.UninstallTxtFileName), JsonConvert.SerializeObject(content));
            }
            catch (System.Exception ex)
            {
                throw new CreateUninstallException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Restore choices have been saved", true);
        }

        #endregion
    }
}
