/*
 * Carries the fields of an uninstall-error event: the uninstall restore flags plus Step and
 * ErrorDescription, as plain settable properties.
 */
using System;
using Newtonsoft.Json;

namespace WebCompanionInstaller.Events.Model
{
    public class ErrorUninstallRequestModel
    {
        public string MachineId { get; set; }
        public string InstallId { get; set; }
        public string Version { get; set; }
        public bool IsSearchRestore { get; set; }
        public bool IsHomepageRestore { get; set; }
        public string Step { get; set; }
        /// <summary>
        /// Stays null unless the caller sets it.
        /// </summary>
        public string ErrorDescription { get; set; }
        public string IP { get; set; }
        public long CreateDate { get; set; }
        public string PartnerId { get; set; }
        public string ProductVersion { get; set; }
    }
}
