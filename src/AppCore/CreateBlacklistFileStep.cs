/*
 * Runs as an installation step: Init reports the start, Perform fetches the blocked-site list as a
 * JSON array of strings and stores it as one comma-separated line, and Report announces
 * completion. The download address comes from the shared service data, with a built-in fallback.
 * Where the file is written depends on the constructor flag. Any failure inside Perform is
 * reported rather than thrown, so the calling procedure goes on with its next step.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Downloads the blocked-site list and writes it comma-joined to bllist.txt: on install in the
    /// AppData folder, otherwise in the folder registered as wppath, as CreateWhitelistFileStep does.
    /// </summary>
    class CreateBlacklistFileStep : IInstallationStep
    {
        /// <summary>
        /// Set once by the constructor. True selects the per-user AppData target; false selects the
        /// folder read from the registry.
        /// </summary>
        private bool IsInstall { get; set; }

        /// <summary>
        /// Company and Product together form the registry key path that is read on the non-install
        /// branch.
        /// </summary>
        internal static string Company { get { return "Melraria"; } }
        internal static string Product { get { return "Web Companion"; } }

        protected string BlacklistedDataUrl
        {
            get { return CommunicationUtils.ASDataCollector.BlackList; }
        }

        public CreateBlacklistFileStep(bool isInstall)
        {
            IsInstall = isInstall;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "PrepareBlacklist"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating blacklist data ...");
        }

        public void Perform()
        {
            try
            {
                // A missing or empty address in the service data falls back to the built-in URL,
                // so a list is still fetched.
                var url = string.IsNullOrEmpty(BlacklistedDataUrl) ? StringUtils.BlackListURL : BlacklistedDataUrl;
                var list = JsonConvert.DeserializeObject<List<string>>(RestUtils.SendGetRequest(url));
                // Each entry loses every double quote and its surrounding whitespace before the
                // join; for example, the entries " a.com " and "b.com" give "a.com,b.com". A null
                // list from the response throws here and ends in the catch.
                var blacklist = string.Join(",", list.Select(row => row.Replace("\"", string.Empty).Trim()));

                if (IsInstall)
                {
                    var wcAppDataFolder = InstallUtils.GetAppDataWCFolder();
                    // The folder is created and opened to everyone only when it is missing; a
                    // folder that already exists keeps its permissions.
                    if (!Directory.Exists(wcAppDataFolder))
                    {
                        Directory.CreateDirectory(wcAppDataFolder);
                        InstallUtils.SetAllowEveryone(wcAppDataFolder);
                    }
                    File.WriteAllText(Path.Combine(wcAppDataFolder, StringUtils.BlListTxtFileName), blacklist);
                }
                else
                {
                    var wppath = InstallUtils.GetWPPathFromRegistry(string.Format("SOFTWARE\\{0}\\{1}", Company, Product));
                    // When no path is registered, or its folder is gone, nothing is written and no
                    // error is raised.
                    if (!string.IsNullOrEmpty(wppath) && Directory.Exists(wppath))
                    {
                        File.WriteAllText(Path.Combine(wppath, StringUtils.BlListTxtFileName), blacklist);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // As in CreateWhitelistFileStep, a failure is only reported.
                CommunicationUtils.SendFlowReport(StepName, "CreateBlacklistException failed CreateBlacklistFileStep Exception: " + ex, true, "ErrorInstall");
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Blacklist data created", true);
        }

        #endregion
    }
}
