/*
 * Carries the fields of an uninstall-completion event as plain properties; compared with the
 * uninstall cancel and error models, it has no Step and no error text.
 */
using System;
using Newtonsoft.Json;

namespace WebCompanionInstaller.Events.Model
{
    public class CompleteUninstallRequestModel
    {
        public string MachineId { get; set; }
        public string InstallId { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Both restore flags default to false when they are not set.
        /// </summary>
        public bool IsSearchRestore { get; set; }
        public bool IsHomepageRestore { get; set; }
        public string IP { get; set; }
        public long CreateDate { get; set; }
        public string PartnerId { get; set; }
        public string ProductVersion { get; set; }
    }
}
