/*
 * Runs as two uses of the same step around an update. With beforeUpdate, it runs sc.exe stop on
 * the web protection service and kills its executable. Without it, the step rewrites the web
 * protection registry, with test settings under --preprod, and then runs sc.exe start. Any failure
 * is reported as an ExecuteCommandException naming this step.
 */
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Before the update it stops the DCI service so its files can be replaced; after it, it
    /// rewrites the web-protection registry and starts the service again.
    /// </summary>
    class UpdateBitDefenderService : IInstallationStep
    {
        private readonly bool _beforeUpdate;
        private readonly bool _isPreProd;

        public UpdateBitDefenderService(string serviceFolder, bool beforeUpdate, params string[] args)
        {
            _beforeUpdate = beforeUpdate;
            // "preprod" is read once here and is used only by the after-update branch.
            _isPreProd = new CmdLineArgs(args).CheckArg("preprod");
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "UpdateBitDefenderService"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, _beforeUpdate ? "Stopping web protection service ..." : "Restarting web protection service ...");
        }

        public void Perform()
        {
            try
            {
                if (_beforeUpdate)
                {
                    new ExecuteCommandStep(StringUtils.SCEXEName, "stop", InstallBitDefenderService.ServiceName) { HideWindow = true }.Perform();
                    // Killing the executable after sc.exe stop ends it even if the stop has not
                    // finished, so its files can be replaced.
                    new StopProcess(InstallBitDefenderService.ExeName).Perform();
                }
                else
                {
                    // The registry is rewritten before the start command, so it is already in
                    // place when the service starts.
                    InstallUtils.GenerateWebProtectionRegistry(_isPreProd);
                    new ExecuteCommandStep(StringUtils.SCEXEName, "start", InstallBitDefenderService.ServiceName) { HideWindow = true }.Perform();
                }
            }
            catch (System.Exception ex)
            {
                throw new ExecuteCommandException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, _beforeUpdate ? "Web protection service has been stopped" : "Web protection service has been restarted", true);
        }

        #endregion
    }
}
