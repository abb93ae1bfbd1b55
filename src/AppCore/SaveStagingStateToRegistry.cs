/*
 * Records whether this is a staging run as an "IsStaging" value under
 * SOFTWARE\<Company>\<Product>, so the uninstaller can read it. The value is written on every run,
 * replacing any earlier one. "nonadmin" in the arguments selects HKEY_CURRENT_USER; otherwise
 * HKEY_LOCAL_MACHINE. Any failure is rethrown as CreateStagingRegistryException carrying this
 * step.
 */
using System;
using Microsoft.Win32;
using WebCompanionInstaller.Utils;
using WebCompanionInstaller.Exception;

namespace WebCompanionInstaller.AppCore
{
    class SaveStagingStateToRegistry : IInstallationStep
    {
        private readonly CmdLineArgs cmdArgs;
        // Application properties
        static internal string Company { get { return "Melraria"; } }
        static internal string Product { get { return "Web Companion"; } }
        /// <summary>
        /// Given by the caller, not read from the arguments; the arguments only choose the hive.
        /// </summary>
        private bool IsStaging { get; set; }        

        #region IInstallationStep Members

        public SaveStagingStateToRegistry(bool isStaging, string[] args)
        {            
            cmdArgs = new CmdLineArgs(args);            
            IsStaging = isStaging;
        }
        public string StepName
        {
            get { return "PrepareStagingStatus"; }
        }
        
        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Preparing staging status ...");
        }

        /// <summary>
        /// This step writes the staging state to the registry
        /// So uninstallation will know about it
        /// Overwritenly
        /// </summary>
        public void Perform()
        {            
            try
            {
                // Same key path as the Firefox path step, so both values sit under one key.
                string key_name = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
                if (cmdArgs.CheckArg("nonadmin"))
                {
                    using (RegistryKey rks = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key_name))
                    {
                        // SetValue with a bool stores it as a string value, "True" or "False", not
                        // as a DWORD.
                        if (rks != null)
                            rks.SetValue("IsStaging", IsStaging);
                    }
                }
                else
                {
                    using (RegistryKey rks = Registry.LocalMachine.CreateSubKey(key_name))
                    {
                        if (rks != null)
                            rks.SetValue("IsStaging", IsStaging);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Wrapping keeps this step in Step, so the caller can tell which registry write
                // failed.
                throw new CreateStagingRegistryException(e){Step = this};
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName,
                                              "Staging state in registry has been created",
                                              true);
        }
        #endregion
    }
}
