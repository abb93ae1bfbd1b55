/*
 * Ends every running process whose name matches the executable given to the constructor and waits
 * for each to exit. A failure to kill or to wait is reported as a StopProcessException naming this
 * step.
 */
using System.Diagnostics;
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Ends every running process of an executable ("WebCompanion.exe" is process "WebCompanion")
    /// and waits for each to exit.
    /// </summary>
    class StopProcess : IInstallationStep
    {
        private readonly string _processName;

        public StopProcess(string processName)
        {
            // Process names carry no extension, so it is dropped here; a full path is cut to its
            // file name as well, for example "C:\x\a.exe" becomes "a".
            _processName = Path.GetFileNameWithoutExtension(processName);
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "StopProcess"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Stopping " + _processName + " ...");
        }

        public void Perform()
        {
            try
            {
                foreach (var process in Process.GetProcessesByName(_processName))
                {
                    // Each Process object is disposed, whether it was killed or had already
                    // exited.
                    using (process)
                    {
                        // A process may end between the lookup and this check, which avoids
                        // killing one that is gone. WaitForExit has no timeout, so it blocks until
                        // the process ends.
                        if (!process.HasExited)
                        {
                            process.Kill();
                            process.WaitForExit();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new StopProcessException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, _processName + " is not running", true);
        }

        #endregion
    }
}
