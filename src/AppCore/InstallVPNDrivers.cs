/*
 * Installs the VPN driver package, or removes it when constructed with isUnInstall true, by
 * running msiexec quietly and judging the result from its exit code. The package file is chosen by
 * operating-system bitness. The run folder serves as both the working directory and the
 * INSTALL_FOLDER property. Any failure, including a timeout, is rethrown as
 * ExecuteCommandException tagged with this step.
 */
using System;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;
using System.Diagnostics;

namespace WebCompanionInstaller.AppCore
{
    class InstallVPNDrivers : IInstallationStep
    {
        private bool _isUnInstall;

        public string StepName
        {
            get
            {
                // The step name used in every flow message depends on the mode.
                if (_isUnInstall)
                    return "UnInstallVPNDrivers";

                return "InstallVPNDrivers";
            }
        }

        public InstallVPNDrivers(bool isUnInstall)
        {
            _isUnInstall = isUnInstall;
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Installing VPN drivers ...");
        }

        public void Perform()
        {
            try
            {                
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = "msiexec";
                    process.StartInfo.WorkingDirectory = InstallUtils.GetWcRunFolder();
                    // For an install on 64-bit Windows the arguments read " /quiet /i <64-bit
                    // package> INSTALL_FOLDER="<run folder>"". The folder is quoted so that a path
                    // with spaces stays one property value.
                    process.StartInfo.Arguments = " /quiet" + (_isUnInstall ? " /uninstall " : " /i ") + (InstallUtils.Is64BitOs() ? InstallUtils.VPNDriverInstaller64Bit : InstallUtils.VPNDriverInstaller32Bit) + " INSTALL_FOLDER=\"" + InstallUtils.GetWcRunFolder() + "\"";
                    process.Start();
                    // The wait is bounded at 60 seconds. A still-running msiexec fails the step, and
                    // so does any exit code but success (0) or success with a reboot pending (3010);
                    // an uninstall also accepts 1605, a package that is no longer installed.
                    if (!process.WaitForExit(60000) ||
                        (process.ExitCode != 0 && process.ExitCode != 3010 && !(_isUnInstall && process.ExitCode == 1605)))
                    {
                        // The thrown message carries the full msiexec arguments, and the outer
                        // catch wraps it.
                        throw new System.Exception("msiexec " + process.StartInfo.Arguments + " did not succeed");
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
            CommunicationUtils.SendFlowReport(StepName, "VPN derivers has been successfuly installed", true);
        }
    }
}
