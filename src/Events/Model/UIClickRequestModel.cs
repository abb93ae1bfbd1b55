/*
 * Property bag for a UI click event. It holds the same identity and environment fields as
 * StartCompleteRequestModel, the clicked element's button, feature, placement and name, and a
 * snapshot of user settings with a session number.
 */
using System;

namespace WebCompanionInstaller.Events.Model
{
    public class UIClickRequestModel
    {
        public string MachineId { get; set; }
        public string InstallId { get; set; }
        public string Version { get; set; }
        public string ProductVersion { get; set; }
        public string OsVersion { get; set; }
        public string OsBit { get; set; }
        /// <summary>
        /// PartnerID and PartnerId are separate properties, and each must be set on its own.
        /// </summary>
        public string PartnerID { get; set; }
        public string PartnerId { get; set; }
        public string CampaignID { get; set; }
        public string LanguageIso2 { get; set; }
        public string IP { get; set; }
        public Int64 CreateDate { get; set; }

        public string Button { get; set; }
        public string Feature { get; set; }
        public string Placement { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The settings flags default to false and Session defaults to 0 when not assigned.
        /// </summary>
        public bool EnableAutoUpdate { get; set; }
        public bool EnableSiteMonitoring { get; set; }
        public bool EnableTyposquattingProtection { get; set; }
        public bool EnableUpdateNotifications { get; set; }
        public string LanguageSetting { get; set; }
        public bool LaunchAtStartup { get; set; }
        public int Session { get; set; }


    }
}
