/*
 * Downloads a JSON array of strings, joins it into one comma-separated line and saves it as
 * notification_bllist.txt. During install the file goes to the AppData folder returned by
 * InstallUtils. Otherwise it goes to the folder recorded as wppath in the registry, and nothing is
 * written when that folder is missing. Failures are reported as ErrorInstall flow events and not
 * rethrown, so this step never stops the flow.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class CreateNotificationBlacklistFileStep : IInstallationStep
    {
        private bool IsInstall { get; set; }

        /// <summary>
        /// Company and Product are combined into the SOFTWARE\{Company}\{Product} key path, which
        /// is read for wppath when not installing.
        /// </summary>
        internal static string Company { get { return "Melraria"; } }
        internal static string Product { get { return "Web Companion"; } }

        private string _wppath = string.Empty;

        /// <summary>
        /// Comes from the shared CommunicationUtils.ASDataCollector; when it is null or empty,
        /// Perform falls back to the fixed feed URL.
        /// </summary>
        protected string NotificationBlacklistedDataUrl 
        {
            get
            {
                return CommunicationUtils.ASDataCollector.NotificationBlackList;
            }
        }

        public CreateNotificationBlacklistFileStep(bool isInstall)
        {
            IsInstall = isInstall;
        }

        #region IInstallationStep implementation
        public string StepName
        {
            get { return "PrepareNotificationBlacklist"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating Notification blacklist data ...");
        }

        public void Perform()
        {
            try
            {
                string feedUrl = string.Empty;
                if (String.IsNullOrEmpty(NotificationBlacklistedDataUrl))
                {
                    feedUrl = "https://cdn.vendor.example/urlnotificationlist.json";
                }
                else
                {
                    feedUrl = NotificationBlacklistedDataUrl;
                }
                var apiResponse = RestUtils.SendGetRequest(feedUrl);

                // The response must be a JSON array of strings. An empty array writes an empty
                // file, and entries ["x ", "\"y\""] become the text x,y.
                List<string> notificationBlacklist = JsonConvert.DeserializeObject<List<string>>(apiResponse);
                // Embedded quotes are stripped and whitespace trimmed from each entry, and the
                // entries are joined with commas.
                var notificationBlacklistText = string.Join(",", notificationBlacklist.Select(data => data.Replace("\"", string.Empty).Trim()));
                    if (IsInstall)
                    {
                        var wcAppDataFolder = InstallUtils.GetAppDataWCFolder();
                    if (!Directory.Exists(wcAppDataFolder))
                    {
                        // A newly created folder gets its permissions opened for everyone through
                        // SetAllowEveryone; an existing folder keeps its permissions.
                        Directory.CreateDirectory(wcAppDataFolder);
                        InstallUtils.SetAllowEveryone(wcAppDataFolder);
                    }
                    File.WriteAllText(Path.Combine(wcAppDataFolder, "notification_bllist.txt"), notificationBlacklistText);
                    }
                    else
                    {
                        _wppath = InstallUtils.GetWPPathFromRegistry(string.Format("SOFTWARE\\{0}\\{1}", Company, Product));
                        // When the registry holds no wppath or the folder does not exist, the
                        // non-install write is skipped and nothing is reported.
                        if (!string.IsNullOrEmpty(_wppath) && Directory.Exists(_wppath))
                        {
                        File.WriteAllText(Path.Combine(_wppath, "notification_bllist.txt"), notificationBlacklistText);
                        }
                    }
            }
            catch (System.Exception ex)
            {
                CommunicationUtils.SendFlowReport(StepName, "CreateNotificationBlacklistException failed CreateNotificationBlacklistFileStep Exception: " + ex, true, "ErrorInstall");
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Notification Blacklist data created", true);
        }

        #endregion
    }
}
