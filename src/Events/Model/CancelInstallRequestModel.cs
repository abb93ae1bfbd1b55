/*
 * Carries the fields of an install-cancel event as plain settable properties with no checks or
 * defaults; it holds values only and has no behaviour.
 */
using System;
using Newtonsoft.Json;

namespace WebCompanionInstaller.Events.Model
{
    public class CancelInstallRequestModel
    {
        public string MachineId { get; set; }
        public string InstallId { get; set; }
        public string Version { get; set; }
        public string OsVersion { get; set; }
        public string OsBit { get; set; }
        /// <summary>
        /// Differs from PartnerId only in letter case, so the two are separate properties and
        /// become separate JSON keys.
        /// </summary>
        public string PartnerID { get; set; }
        public string PartnerId { get; set; }
        public string CampaignID { get; set; }
        public string LanguageIso2 { get; set; }
        public string SearchSet { get; set; }
        public string HomepageSet { get; set; }
        public string Step { get; set; }
        public string IP { get; set; }
        public long CreateDate { get; set; }
        public string ProductVersion { get; set; }
    }
}
