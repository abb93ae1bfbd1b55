/*
 * An installation step that fixes the platform name when it is constructed. During Perform it
 * formats that name into the template shared with ChangePlatformInfoFileStep and writes the result
 * to the options folder. Report includes the platform in its message. A failed write is rethrown
 * as the step's exception, with this step attached.
 */
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Writes UpdateServer.txt naming the platform of the command line into the options folder (the
    /// per-user one with --nonadmin).
    /// </summary>
    class CreatePlatformInfoFileStep : IInstallationStep
    {
        private readonly CmdLineArgs _cmdArgs;
        /// <summary>
        /// Computed once in the constructor through the GetPlatform extension on the argument
        /// array; both Perform and Report use this same value.
        /// </summary>
        private readonly string _platform;

        public CreatePlatformInfoFileStep(params string[] args)
        {
            _cmdArgs = new CmdLineArgs(args);
            _platform = args.GetPlatform();
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "CreatePlatformInfo"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Identifying platform ...");
        }

        public void Perform()
        {
            try
            {
                var optionsFolder = _cmdArgs.CheckArg("nonadmin") ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                Directory.CreateDirectory(optionsFolder);
                // Because the template is the one ChangePlatformInfoFileStep uses, both steps
                // produce the same file layout, with the platform filling its placeholder.
                File.WriteAllText(Path.Combine(optionsFolder, StringUtils.UpdateServerTxtFileName), string.Format(ChangePlatformInfoFileStep._template, _platform));
            }
            catch (System.Exception ex)
            {
                throw new CreateUninstallException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "UpdateServer.txt has been created for platform = " + _platform, true);
        }

        #endregion
    }
}
