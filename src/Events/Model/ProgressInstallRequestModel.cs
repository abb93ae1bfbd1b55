/*
 * Carries the fields of an install-progress event: the install field set plus Step and two long
 * values, NanoUniqueId and NanoStepId, as plain properties.
 */
using System;
using Newtonsoft.Json;

namespace WebCompanionInstaller.Events.Model
{
    public class ProgressInstallRequestModel
    {
        public string MachineId { get; set; }
        public string InstallId { get; set; }
        public string Version { get; set; }
        public string OsVersion { get; set; }
        public string OsBit { get; set; }
        public string PartnerID { get; set; }
        public string PartnerId { get; set; }
        public string CampaignID { get; set; }
        public string LanguageIso2 { get; set; }
        public string SearchSet { get; set; }
        public string HomepageSet { get; set; }
        public string Step { get; set; }
        public string IP { get; set; }
        /// <summary>
        /// Like CreateDate, these longs default to 0 when the sender leaves them unset.
        /// </summary>
        public long NanoUniqueId { get; set; }
        public long NanoStepId { get; set; }
        public long CreateDate { get; set; }
        public string ProductVersion { get; set; }
    }
}
