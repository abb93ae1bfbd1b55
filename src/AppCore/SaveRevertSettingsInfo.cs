/*
 * Saves the user's restore-homepage and restore-search choices through InstallUtils. The
 * constructor reads both as integers from the arguments. Each stays 0 when its argument is absent.
 * Perform stores them with the non-admin variant when "nonadmin" is passed, else the standard one.
 */
using System.Management;
using Microsoft.Win32;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class SaveRevertSettingsInfo : IInstallationStep
    {
        /// <summary>
        /// Holds the restore-homepage value passed to InstallUtils; 0 unless the argument was
        /// given.
        /// </summary>
        private readonly int _reverthp;
        private readonly int _revertse;
        private readonly CmdLineArgs argumentProcessor;
        public SaveRevertSettingsInfo(params string[] args)
        {
            argumentProcessor = new CmdLineArgs(args);
            if (argumentProcessor.CheckArg("restore-homepage"))
            {
                _reverthp = argumentProcessor.GetIntArgValue("restore-homepage");
            }
            if (argumentProcessor.CheckArg("restore-search"))
            {
                _revertse = argumentProcessor.GetIntArgValue("restore-search");
            }            
        }

        public string StepName
        {
            get { return "RevertSettingsInfo"; }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName,"Saved revert settings information..", true);
        }

        /// <summary>
        /// Storing and its errors are left to InstallUtils; nothing is caught here, so a failure
        /// propagates to the caller.
        /// </summary>
        public void Perform()
        {
            if (argumentProcessor.CheckArg("nonadmin"))
                InstallUtils.SaveRevertSettingsInfoNonAdmin(_reverthp, _revertse);
            else
                InstallUtils.SaveRevertSettingsInfo(_reverthp, _revertse);
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Saving revert settings information..", true);
        }
    }
}
