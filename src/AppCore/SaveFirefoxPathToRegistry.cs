/*
 * Writes a Firefox folder path to an "ffpath" value under SOFTWARE\<Company>\<Product>, where the
 * uninstall side can read it. During install the path comes from the roaming application-data
 * folder. During uninstall it comes only from an "ffpath" command-line argument and is skipped
 * when that is absent or empty. The "nonadmin" argument selects HKEY_CURRENT_USER; otherwise
 * HKEY_LOCAL_MACHINE is used. Any failure is rethrown as CreateFFRegistryException carrying this
 * step.
 */
using System;
using Microsoft.Win32;
using WebCompanionInstaller.Utils;
using WebCompanionInstaller.Exception;

namespace WebCompanionInstaller.AppCore
{
    class SaveFirefoxPathToRegistry : IInstallationStep
    {
        /// <summary>
        /// Kept after construction because SetFFPathToRegistry checks it again for "nonadmin".
        /// </summary>
        private readonly CmdLineArgs cmdArgs;
        // Application properties
        static internal string Company { get { return "Melraria"; } }
        static internal string Product { get { return "Web Companion"; } }
        /// <summary>
        /// Empty unless the constructor found an ffpath argument or Perform is in install mode.
        /// </summary>
        private string _ffpath = string.Empty;
        private bool _inInstall { get; set; }

        #region IInstallationStep Members

        /// <summary>
        /// inInstall picks the source of the path in Perform. args are parsed once here.
        /// </summary>
        public SaveFirefoxPathToRegistry(bool inInstall, params string[] args)
        {            
            cmdArgs = new CmdLineArgs(args);
            if (cmdArgs.CheckArg("ffpath"))
            {
                _ffpath = cmdArgs.GetArgValue("ffpath");
            }
            _inInstall = inInstall;
        }
        public string StepName
        {
            get { return "SaveFirefoxPath"; }
        }
        
        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Preparing ffpath ...");
        }

        /// <summary>
        /// This step writes the firefox path to the registry
        /// So uninstallation will work
        /// </summary>
        public void Perform()
        {            
            try
            {
                string key_name = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
                // In uninstall mode an empty path means nothing is written, so any value already
                // in the registry stays.
                if (!_inInstall) // Uninstall
                {
                    if (!string.IsNullOrEmpty(_ffpath))
                    {
                        SetFFPathToRegistry(key_name);
                    }
                }
                else if (_inInstall)
                {
                    // Replaces any ffpath argument with the fixed profile location. The path ends
                    // with a backslash.
                    _ffpath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Mozilla\\Firefox\\";
                    SetFFPathToRegistry(key_name);
                }
            }
            catch (System.Exception e)
            {
                throw new CreateFFRegistryException(e){Step = this};
            }
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it, so running the step again overwrites the value
        /// instead of failing.
        /// </summary>
        private void SetFFPathToRegistry(string key_name)
        {
            if (cmdArgs.CheckArg("nonadmin"))
            {
                // A per-user key, so the write needs no elevation.
                using (RegistryKey rks = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key_name))
                {
                    if (rks != null)
                        rks.SetValue("ffpath", _ffpath);
                }
            }
            else
            {
                using (RegistryKey rks = Registry.LocalMachine.CreateSubKey(key_name))
                {
                    if (rks != null)
                        rks.SetValue("ffpath", _ffpath);
                }
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName,
                                              "Firefox path in registry has been created",
                                              true);
        }
        #endregion
    }
}
