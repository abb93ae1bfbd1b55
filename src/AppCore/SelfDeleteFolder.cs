using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Schedules the removal of the install folder, which holds the running installer: a hidden
    /// cmd.exe retries the delete every second until the installer has exited and the folder is
    /// gone (15 minutes at most). Nothing when delete is false.
    /// </summary>
    class SelfDeleteFolder : IInstallationStep
    {
        private readonly string _folder;
        private readonly bool _delete;

        public SelfDeleteFolder(string folder, bool delete)
        {
            _folder = folder;
            _delete = delete;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "SelfDeleteFolder"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Scheduling removal of " + _folder + " ...");
        }

        public void Perform()
        {
            if (!_delete)
            {
                return;
            }

            try
            {
                // ping gives the delay: timeout.exe fails without a console input.
                new ExecuteCommandStep(StringUtils.CMDEXEName, "/C", "for /L %i in (1,1,900) do if exist \"" + _folder + "\"",
                                       "(rd /s /q \"" + _folder + "\" & ping -n 2 localhost > nul)")
                {
                    HideWindow = true,
                    WaitForExit = false
                }.Perform();
            }
            catch (System.Exception ex)
            {
                throw new RemoveFolderException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removal of " + _folder + " has been scheduled", true);
        }

        #endregion
    }
}
