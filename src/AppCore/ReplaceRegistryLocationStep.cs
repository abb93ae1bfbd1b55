/*
 * Runs InstallUtils.ReplaceRegistryForNonadminToAdmin as an installation step, with flow reports
 * before and after. Any exception from the helper is rethrown as ReplaceRegistryLocationException
 * with Step set to this instance, so the wrapper carries the failing step.
 */
using System;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class ReplaceRegistryLocationStep : IInstallationStep
    {
        #region IInstallationStep members

        public string StepName
        {
            get { return "ChangeRegistryLocation"; }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Registry location is replaced", true);
        }

        public void Perform()
        {
            try
            {
                InstallUtils.ReplaceRegistryForNonadminToAdmin();
            }
            catch (System.Exception ex)
            {
                throw new ReplaceRegistryLocationException(ex) { Step = this };
            }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Replacing registry location ...");
        }
        #endregion
    }
}
