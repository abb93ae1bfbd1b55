/*
 * A general step, also called directly by other steps, that launches one program. Options are set
 * through properties after construction and are read only in Perform. Perform takes one of two
 * paths: a launch in another user's session, tracked by process id, or a ProcessStartInfo launch
 * that can elevate, hide the window or set the working folder. Either path may block until the
 * program ends. Any exception is wrapped in the step exception with this step attached.
 */
using System;
using System.Diagnostics;
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Starts a program with its arguments joined by spaces: elevated (AsAdmin), in the interactive
    /// user's session (AsUser), hidden, and waited for unless WaitForExit is false.
    /// </summary>
    internal class ExecuteCommandStep : IInstallationStep
    {
        protected string _fileName;
        /// <summary>
        /// The arguments are joined with single spaces and no quoting is added. Callers must quote
        /// any argument that contains spaces themselves, as the service steps do.
        /// </summary>
        protected string[] _args;

        public bool WaitForExit { get; set; }
        public bool AsAdmin { get; set; }
        public bool AsUser { get; set; }
        public string UserName { get; set; }
        public bool HideWindow { get; set; }
        public string InitMessage { get; set; }
        public string WorkingFolder { get; set; }

        public ExecuteCommandStep(string fileName, params string[] args)
        {
            _fileName = fileName;
            _args = args;
            // Waiting is the default; callers set WaitForExit to false to start the program and
            // return at once.
            WaitForExit = true;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "ExecuteCommand"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, InitMessage ?? "Executing " + Path.GetFileName(_fileName) + " ...");
        }

        public void Perform()
        {
            try
            {
                var arguments = string.Join(" ", _args);
                // This branch reads only UserName, WorkingFolder, HideWindow and WaitForExit;
                // AsAdmin plays no part in it.
                if (AsUser)
                {
                    var pid = ProcessAsUser.Launch(UserName, _fileName, arguments, WorkingFolder, HideWindow);
                    if (WaitForExit)
                    {
                        try
                        {
                            // The process is reopened by id because the launch returns only the
                            // pid. GetProcessById throws ArgumentException when no process has
                            // that id any more, and the catch treats that as finished.
                            using (var process = Process.GetProcessById(pid))
                            {
                                process.WaitForExit();
                            }
                        }
                        catch (ArgumentException)
                        {
                            // The process has already exited.
                        }
                    }
                    return;
                }

                // UseShellExecute is on only for elevation, because the runas verb goes through
                // the shell; otherwise the process is created directly.
                var startInfo = new ProcessStartInfo(_fileName, arguments) { UseShellExecute = AsAdmin };
                if (AsAdmin)
                {
                    startInfo.Verb = "runas";
                }
                if (HideWindow)
                {
                    startInfo.CreateNoWindow = true;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                if (!string.IsNullOrEmpty(WorkingFolder))
                {
                    startInfo.WorkingDirectory = WorkingFolder;
                }

                // Process.Start can return null when the shell hands the request to an existing
                // process, hence the null check before waiting.
                using (var process = Process.Start(startInfo))
                {
                    if (WaitForExit && process != null)
                    {
                        process.WaitForExit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new ExecuteCommandException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, Path.GetFileName(_fileName) + " has been executed", true);
        }

        #endregion
    }
}
