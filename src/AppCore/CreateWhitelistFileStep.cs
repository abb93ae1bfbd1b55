/*
 * Downloads a JSON array of site entries, strips quotes and surrounding whitespace from each,
 * joins them with commas and writes the result to the permitted-list text file. The constructor's
 * flag picks the target folder. On install it is the app-data folder, which is created and passed
 * to SetAllowEveryone when missing. Otherwise it is a folder read from the registry. Init and
 * Report send flow messages around Perform, and Perform reports any exception as an install error
 * instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WebCompanionInstaller.Events;
using WebCompanionInstaller.Utils;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace WebCompanionInstaller.AppCore
{
    class CreateWhitelistFileStep : IInstallationStep
    {
        /// <summary>
        /// Set once by the constructor. True writes to the app-data folder, and false writes to the
        /// folder named in the registry.
        /// </summary>
        private bool IsInstall { get; set; }
        /// <summary>
        /// Company and Product form the registry key SOFTWARE\{Company}\{Product} that the
        /// uninstall branch reads.
        /// </summary>
        internal static string Company
        {
            get
            {
                return "Melraria";
            }
        }
        internal static string Product
        {
            get
            {
                return "Web Companion";
            }
        }

        /// <summary>
        /// Url for the permitted-site list data
        /// </summary>
        protected string WhitelistedDataUrl
        {
            // When this yields null or empty, Perform falls back to StringUtils.WhiteListURL.
            get { return CommunicationUtils.ASDataCollector.WhiteList; }
        }

        /// <summary>
        /// Filled only on the uninstall branch, so it stays empty after an install run.
        /// </summary>
        private string _wppath = string.Empty;

        public CreateWhitelistFileStep(bool isInstall)
        {
            IsInstall = isInstall;
        }
        public string StepName
        {
            get { return "PrepareWhitelist"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating whitelist data ...");
        }

        public void Perform()
        {
            try
            {
                string url = string.Empty;
                
                if(string.IsNullOrEmpty(this.WhitelistedDataUrl))
                {
                    url = StringUtils.WhiteListURL;
                }
                else
                {
                    url = this.WhitelistedDataUrl;
                }

                List<string> list = JsonConvert.DeserializeObject<List<string>>(RestUtils.SendGetRequest(url));

                // Each entry loses every double quote and then its surrounding whitespace, so
                // ["\"a.com\" ", "b.com"] becomes a.com,b.com. An empty list gives an empty
                // string, and the file is still written.
                string whitelist = string.Join(",", list.Select(row => row.Replace("\"", string.Empty).Trim()));
              
                if (IsInstall)
                {
                    string wcAppDataFolder = InstallUtils.GetAppDataWCFolder();
                    if (!Directory.Exists(wcAppDataFolder))
                    {
                        Directory.CreateDirectory(wcAppDataFolder);
                        // Only a folder created here is passed to SetAllowEveryone; a folder that
                        // already exists is left as it is.
                        InstallUtils.SetAllowEveryone(wcAppDataFolder);
                    }
                   
                    File.WriteAllText(Path.Combine(wcAppDataFolder, StringUtils.PwListTxtFileName), whitelist);
                }
                else
                {
                    // On uninstall the file goes to the folder read from SOFTWARE\Melraria\Web
                    // Companion. Nothing is written when that path is empty or the folder is
                    // missing.
                    _wppath = InstallUtils.GetWPPathFromRegistry(string.Format("SOFTWARE\\{0}\\{1}", Company, Product));

                    if (!string.IsNullOrEmpty(_wppath) && Directory.Exists(_wppath))
                    {
                        File.WriteAllText(Path.Combine(_wppath, StringUtils.PwListTxtFileName), whitelist);
                    }                    
                }

            }
            catch(System.Exception ex)
            {
                // Failures from the request, from JSON parsing (including a null list reaching
                // Select) or from the file write end here, so Perform itself does not throw them.
                CommunicationUtils.SendFlowReport(StepName, String.Format("CreateWhitelistException failed CreateWhitelistFileStep Exception: {0}", ex), true, "ErrorInstall");
            }

        }
        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Whitelist data created", true, null);
        }



    }
}
