/*
 * Browser helpers that share no state. One kills every running process with a fixed name, one
 * reads a browser's major version from the registry, and one checks for a browser registered under
 * the machine's StartMenuInternet clients key.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

namespace WebCompanionInstaller.Utils
{
    class BrowserUtils
    {
        public bool CloseBrowser()
        {
            try
            {
                var processes = Process.GetProcessesByName("firefox");
                // This is counted before any kill, so an exception later in the loop still ends in
                // false through the catch.
                bool killed = processes.Count() > 0;
                foreach (var process in processes)
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                        // This waits at most one second per process; a process still running after
                        // that is disposed without further waiting.
                        process.WaitForExit(1000);
                    }
                    process.Dispose();
                }

                return killed;
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e.Message);
            }
            return false;
        }

        #region Get Browser Version

        public static int GetIeVersion()
        {
            string ieVer;

            using (RegistryKey ieKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
            {
                // svcVersion is preferred; Version is used only when svcVersion is missing or
                // empty.
                ieVer = (string)ieKey.GetValue("svcVersion");
                if (string.IsNullOrEmpty(ieVer))
                    ieVer = (string)ieKey.GetValue("Version");
            }

            // check IE Version
            if (!string.IsNullOrEmpty(ieVer))
            {
                // Only the text before the first dot counts, so "11.0.9600" gives 11. A -1 means
                // neither value was found.
                return int.Parse(ieVer.Split('.')[0]);
            }

            return -1;
        }
        #endregion

        #region Check Installed Browser
        public static bool CheckBrowserInstalled(string browserName)
        {
            bool exists = false;
            RegistryKey testKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");
            foreach (string item in testKey.GetSubKeyNames())
            {
                // The match is a case-insensitive substring test, so a browserName that is part of
                // a longer key name also counts.
                if (item.ToLower().Contains(browserName.ToLower()))
                {
                    exists = true;
                    break;
                }
            }
            testKey.Close();

            return exists;
        }
        #endregion
    }
}
