/*
 * An installation step that serializes three fields of the shared service data into a small JSON
 * config file. Init and Report only send flow reports. Perform picks the target folder from the
 * command line, creates it if needed and overwrites any earlier file. It turns any failure into
 * the step's exception, tagged with this step.
 */
using System.IO;
using Newtonsoft.Json;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Writes config.txt with the version and module switches of the feature-flag answer into the
    /// options folder (the per-user one with --nonadmin).
    /// </summary>
    class CreateConfigFile : IInstallationStep
    {
        /// <summary>
        /// Parsed once from the constructor arguments; only the nonadmin switch is consulted.
        /// </summary>
        private readonly CmdLineArgs _cmdArgs;

        public CreateConfigFile(params string[] args)
        {
            _cmdArgs = new CmdLineArgs(args);
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "CreateConfigFile"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating configuration ...");
        }

        public void Perform()
        {
            try
            {
                var optionsFolder = _cmdArgs.CheckArg("nonadmin") ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                var data = CommunicationUtils.ServiceDataCollector;
                // The property names of the anonymous type become the JSON keys, so the file reads
                // {"version":...,"mainmodule":...,"searchmodule":...}.
                var content = new { version = data.Version, mainmodule = data.mainmodule, searchmodule = data.searchmodule };

                // CreateDirectory does nothing when the folder exists, so repeated runs don't fail
                // here.
                Directory.CreateDirectory(optionsFolder);
                File.WriteAllText(Path.Combine(optionsFolder, StringUtils.ConfigTxtFileName), JsonConvert.SerializeObject(content));
            }
            catch (System.Exception ex)
            {
                throw new CreateInstallTxt(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Configuration has been created", true);
        }

        #endregion
    }
}
