/*
 * Deletes registry entries left by the application. Under HKEY_USERS these are the logged-on
 * user's startup Run value and trusted-site zone entry; under HKEY_LOCAL_MACHINE it is an HTTP URL
 * reservation value. Each removal opens its parent key for writing and does nothing if that key is
 * absent. It ignores the ArgumentException the registry API throws when the value or subkey is
 * missing, so repeated runs are harmless. Other errors, such as access denied, propagate out of
 * Perform.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Management;
using System.Security.Principal;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class RemoveRegistry : IInstallationStep
    {
        #region IInstallationStep members

        public string StepName
        {
            get { return "RemoveRegistry"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Marking the following registry for removal");
        }

        public void Perform()
        {
            RemoveFromRun();
            RemoveFromUrlAclInfo();
            RemoveFromTrustedSiteURL();
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "The few files has been marked for removal from registry", true);
        }
        #endregion

        /// <summary>
        /// Deletes the named subtree under the 32-bit view node of HKEY_LOCAL_MACHINE\SOFTWARE,
        /// including every nested key and value.
        /// </summary>
        public void RemoveFromWowNode()
        {
            using (var parentKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\", true))
            {
                if (parentKey != null)
                {
                    try
                    {
                        parentKey.DeleteSubKeyTree("Melraria");
                    }
                    catch(ArgumentException)
                    {
                    }
                }
            }
        }

        public void RemoveFromUrlAclInfo()
        {
            var urlAclInfoKeyPath = "SYSTEM\\CurrentControlSet\\services\\HTTP\\Parameters\\UrlAclInfo";
            using (var parentKey = Registry.LocalMachine.OpenSubKey(urlAclInfoKeyPath, true))
            {
                if (parentKey != null)
                {
                    try
                    {
                        parentKey.DeleteValue("http://+:9007/");
                    }
                    catch(ArgumentException)
                    {
                    }
                }
            }
        }

        public void RemoveFromRun()
        {
            // The per-user key is addressed through HKEY_USERS by SID rather than through
            // HKEY_CURRENT_USER, so the logged-on user's entries are targeted even when the
            // process runs as another account.
            var runKeyPath = GetUserSID() + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Run";
            using (var parentKey = Registry.Users.OpenSubKey(runKeyPath, true))
            {
                if (parentKey != null)
                {
                    try
                    {
                        parentKey.DeleteValue("Web Companion");
                    }
                    catch(ArgumentException)
                    {
                    }
                }
            }
        }

        public void RemoveFromTrustedSiteURL()
        {
            var domainsKeyPath = GetUserSID() + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\";
            using (var parentKey = Registry.Users.OpenSubKey(domainsKeyPath, true))
            {
                if (parentKey != null)
                {
                    try
                    {
                        parentKey.DeleteSubKeyTree("webcompanion.com");
                    }
                    catch(ArgumentException)
                    {
                    }
                }
            }
        }

        private static String GetUserSID()
        {
            String userSID = String.Empty;
            String username = String.Empty;

            try
            {
                username = GetUsername();
                if (!String.IsNullOrEmpty(username))
                {
                    var ntAccount = new NTAccount(username);
                    var securityIdentifier = (SecurityIdentifier)ntAccount.Translate(typeof(SecurityIdentifier));
                    userSID = securityIdentifier.Value;
                }
                else
                {
                    var identity = WindowsIdentity.GetCurrent();
                    userSID = identity.User.ToString();
                }
            }
            catch(ArgumentException)
            {
            }
            return userSID;
        }

        private static String GetUsername()
        {
            String username = String.Empty;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
                using (var results = searcher.Get())
                {
                    // Win32_ComputerSystem has one row per machine, and its UserName is null when
                    // nobody is logged on interactively. The cast turns that into null, which
                    // GetUserSID treats as no name. Exceptions other than ArgumentException, such
                    // as First on an empty result, propagate.
                    username = (string)results.Cast<ManagementBaseObject>().First()["UserName"];
                }
            }
            catch(ArgumentException)
            {
            }

            return username;
        }
    }
}
