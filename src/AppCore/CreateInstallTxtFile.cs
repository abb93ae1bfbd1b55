/*
 * An installation step that gathers the user's selection, a country code and the install date into
 * a JSON dictionary and writes it to the options folder. The selection is optional. The geo value
 * comes from the command line when given; otherwise a lookup service supplies it during Perform.
 * Any failure, including a failed lookup, is wrapped in the step exception that points at this
 * step.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Writes install.txt for the product's first run: the user's homepage and search choice (none
    /// without a selection), the geo and the install date.
    /// </summary>
    class CreateInstallTxtFile : IInstallationStep
    {
        /// <summary>
        /// May be null; in that case the homepage and search keys are left out of the file entirely
        /// rather than written as null.
        /// </summary>
        private readonly UserSelection _info;
        private readonly CmdLineArgs _cmdArgs;

        public CreateInstallTxtFile(UserSelection info, params string[] args)
        {
            _info = info;
            _cmdArgs = new CmdLineArgs(args);
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "CreateInstallTxt"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating installation information ...");
        }

        public void Perform()
        {
            try
            {
                var optionsFolder = _cmdArgs.CheckArg("nonadmin") ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                // A dictionary is used instead of an anonymous type so that keys can be left out.
                // For example, with no selection and a geo argument of US, the result is
                // {"geo":"US","installdate":...}.
                var content = new Dictionary<string, object>();
                if (_info != null)
                {
                    content["homepage"] = _info.Homepage;
                    content["search"] = _info.Search;
                }
                // The explicit argument wins, so the network lookup runs only when the argument is
                // absent.
                content["geo"] = _cmdArgs.CheckArg("geo") ? _cmdArgs.GetArgValue("geo") : GeoIPService.GetCountryISO();
                content["installdate"] = CommunicationUtils.DataCollector.InstallDate;

                Directory.CreateDirectory(optionsFolder);
                // Overwrites any file of this name left by an earlier run.
                File.WriteAllText(Path.Combine(optionsFolder, StringUtils.InstallTxtFileName), JsonConvert.SerializeObject(content));
            }
            catch (System.Exception ex)
            {
                throw new CreateInstallTxt(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Installation information has been created", true);
        }

        #endregion
    }
}
