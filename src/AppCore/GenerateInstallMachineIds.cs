/*
 * An installation step that puts two identifiers into the shared report data. Perform chooses the
 * per-user or the machine-wide helpers based on the nonadmin switch. Each install-id helper
 * receives the current InstallId, so any value already in the data is passed on to it. Errors
 * become the step's id exception, which carries this step.
 */
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Reads or creates the machine id (registry) and the install id (Statistics.txt) and puts them
    /// in the report data; per user with --nonadmin.
    /// </summary>
    class GenerateInstallMachineIds : IInstallationStep
    {
        private readonly CmdLineArgs _cmdArgs;

        public GenerateInstallMachineIds(params string[] args)
        {
            _cmdArgs = new CmdLineArgs(args);
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "GenerateMachineIds"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Generating machine and install ids ...");
        }

        public void Perform()
        {
            try
            {
                // This is the shared collector object, so the ids assigned here are visible to
                // later code that reads the same DataCollector.
                var data = CommunicationUtils.DataCollector;
                if (_cmdArgs.CheckArg("nonadmin"))
                {
                    // The two calls run in order; if the machine-id call throws, InstallId keeps
                    // its earlier value.
                    data.MachineId = InstallUtils.GenerateMachineIdGuidInNonAdmin();
                    data.InstallId = InstallUtils.GenerateInstallIdGuidNonAdmin(data.InstallId);
                }
                else
                {
                    data.MachineId = InstallUtils.GenerateMachineIdGuid();
                    data.InstallId = InstallUtils.GenerateInstallIdGuid(data.InstallId);
                }
            }
            catch (System.Exception ex)
            {
                throw new MachineInstallIdException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Machine and install ids have been generated", true);
        }

        #endregion
    }
}
