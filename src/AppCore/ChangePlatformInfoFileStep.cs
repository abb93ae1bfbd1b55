/*
 * Rewrites UpdateServer.txt in the options folder so that each occurrence of the text "internal"
 * becomes the platform name from the command-line arguments, in lowercase. The constructor reads
 * both the argument set and the platform. Perform uses the per-user AppData options folder when
 * the nonadmin argument is present and the machine options folder otherwise, then reads the whole
 * file, replaces the text and writes it back.
 */
using System;
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class ChangePlatformInfoFileStep : IInstallationStep
    {
        private CmdLineArgs argumentProcessor;
        private readonly string _platform = string.Empty;

        internal static readonly string _template = @"{{
	""platform"" : ""{0}""
}}";      

        public ChangePlatformInfoFileStep(params string[] args)
        {
            argumentProcessor = new CmdLineArgs(args);
            _platform = args.GetPlatform();
        }

        public string StepName
        {
            get { return "ChangePlatformInfo"; }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "UpdateServer.txt has been changed for platform = "+_platform, true);
        }

        public void Perform()
        {
            try
            {
                string optionsFolder = null;
                if (argumentProcessor.CheckArg("nonadmin"))
                {
                    optionsFolder = InstallUtils.GetAppDataOptionsFolder();
                }
                else
                {
                    optionsFolder = InstallUtils.GetOptionsFolder();
                }

                var updateServerFile = Path.Combine(optionsFolder, "UpdateServer.txt");

                var fileContent = File.ReadAllText(updateServerFile);
                // String.Replace is case-sensitive and replaces every match, so with platform
                // "ABC" each "internal" becomes "abc" while "Internal" stays unchanged.
                fileContent = fileContent.Replace("internal", _platform.ToLower());

                File.WriteAllText(updateServerFile, fileContent);
            }
            catch (System.Exception ex)
            {
                throw new CreateUninstallException(ex) { Step = this };
            }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Identifying platform ...");
        }
    }
}
