using System;
using System.IO;
using Microsoft.Win32;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Records the web-protection folder as "wppath" under HKLM\SOFTWARE\Melraria\Web Companion.
    /// </summary>
    class SaveWPPathToRegistry : IInstallationStep
    {
        internal static string Company { get { return "Melraria"; } }
        internal static string Product { get { return "Web Companion"; } }

        private string _wppath = string.Empty;

        private bool _inInstall { get; set; }

        public SaveWPPathToRegistry(bool inInstall, params string[] args)
        {
            _inInstall = inInstall;
        }

        public string StepName
        {
            get { return "SaveWebProtectionPath"; }
        }


        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Preparing wppath ...");
        }

        public void Perform()
        {
            try
            {
                var key_name = string.Format("SOFTWARE\\{0}\\{1}", Company, Product);

                // Outside install, an existing wppath is kept. Otherwise it is derived from ffpath
                // by dropping the "Firefox\" and "Mozilla\" segments, or without ffpath from the
                // AppData folder.
                if (!_inInstall)
                {
                    _wppath = InstallUtils.GetWPPathFromRegistry(key_name);

                    if (string.IsNullOrEmpty(_wppath))
                    {
                        _wppath = GetFFPathFromRegistry(key_name);
                        _wppath = _wppath.Replace("Firefox\\", "");
                        _wppath = _wppath.Replace("Mozilla\\", "");
                        if (string.IsNullOrEmpty(_wppath))
                            _wppath = InstallUtils.GetAppDataFolder();
                        SetWPPathToRegistry(key_name);
                    }
                }
                else if (_inInstall)
                {
                    _wppath = InstallUtils.GetRoamingAppDataWCFolder();
                    SetWPPathToRegistry(key_name);
                }
            }
            catch (System.Exception ex)
            {
                throw new SaveWPPathException(ex) { Step = this };
            }
        }

        private string GetFFPathFromRegistry(string key_name)
        {
            var ffpath = string.Empty;
            // CreateSubKey creates the key if absent, so an empty key yields an empty ffpath, and
            // Perform then starts from the AppData folder.
            using (var key = Registry.LocalMachine.CreateSubKey(key_name))
            {
                if (key != null)
                {
                    if (key.GetValue("ffpath") != null)
                    {
                        ffpath = key.GetValue("ffpath").ToString();
                    }
                }
            }
            return ffpath;
        }

        private void SetWPPathToRegistry(string key_name)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(key_name))
            {
                if (key != null)
                {
                    // The suffix is appended here, so the stored value ends with a separator, for
                    // example "C:\Data\Melraria\Web Companion\".
                    _wppath = Path.Combine(_wppath, "Melraria\\Web Companion\\");
                    key.SetValue("wppath", _wppath);
                }
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Web protection path in registry has been created", true);
        }
    }
}
