/*
 * An installation step that records the interface language as JSON of the form {"language":code}
 * in the options folder. Perform decides the code, creates the folder when it is missing and
 * overwrites the file. Errors become the step exception, which carries this step. Init and Report
 * only send progress reports.
 */
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Writes Language.txt with the --lang code, else the code for the UI culture, into the options
    /// folder (the per-user one with --nonadmin).
    /// </summary>
    class CreateLanguageFileStep : IInstallationStep
    {
        private readonly CmdLineArgs _cmdArgs;

        public CreateLanguageFileStep(params string[] args)
        {
            _cmdArgs = new CmdLineArgs(args);
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "CreateLanguageFile"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Saving language ...");
        }

        public void Perform()
        {
            try
            {
                var optionsFolder = _cmdArgs.CheckArg("nonadmin") ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                // The argument is stored exactly as given, while the fallback passes the culture
                // name through LanguagesUtil. When the argument is present, App.xaml.cs has
                // already set the UI culture from it, so the fallback matters only when the
                // argument is absent.
                var language = _cmdArgs.CheckArg("lang")
                    ? _cmdArgs.GetArgValue("lang")
                    : LanguagesUtil.GetCurrentCultureCode(CultureInfo.CurrentUICulture.Name);

                Directory.CreateDirectory(optionsFolder);
                // The member name of the anonymous type becomes the key, so a code of en is
                // written as {"language":"en"}.
                File.WriteAllText(Path.Combine(optionsFolder, StringUtils.LanguageTxtFileName), JsonConvert.SerializeObject(new { language }));
            }
            catch (System.Exception ex)
            {
                throw new CreateInstallTxt(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Language has been saved", true);
        }

        #endregion
    }
}
