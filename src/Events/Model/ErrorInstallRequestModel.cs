/*
 * Carries the fields of an install-error event: the install field set plus Step and a free-text
 * ErrorDescription, all as plain settable properties without validation.
 */
using System;
using Newtonsoft.Json;

namespace WebCompanionInstaller.Events.Model
{
    public class ErrorInstallRequestModel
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
        /// <summary>
        /// Holds whatever text the caller supplies; nothing here limits its length or content.
        /// </summary>
        public string ErrorDescription { get; set; }
        public string IP { get; set; }
        public long CreateDate { get; set; }
        public string ProductVersion { get; set; }
    }
}
