/*
 * Property bag for a start-complete event. It holds machine and install identifiers, versions,
 * operating-system details, partner and campaign, language, search and homepage settings, the IP
 * and a creation value, and has no logic.
 */
using System;

namespace WebCompanionInstaller.Events.Model
{
    public class StartCompleteRequestModel
    {
        public string MachineId { get; set; }
        public string InstallId { get; set; }
        public string Version { get; set; }
        public string Trigger { get; set; }
        public string OsVersion { get; set; }
        public string OsBit { get; set; }
        /// <summary>
        /// PartnerID and PartnerId are two independent properties; setting one leaves the other
        /// unchanged.
        /// </summary>
        public string PartnerID { get; set; }
        public string PartnerId { get; set; }
        public string CampaignID { get; set; }
        public string LanguageIso2 { get; set; }
        public string SearchSet { get; set; }
        public string HomepageSet { get; set; }
        public string IP { get; set; }
        public Int64 CreateDate { get; set; }
        public string ProductVersion { get; set; }
    }
}
