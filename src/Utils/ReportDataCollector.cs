namespace WebCompanionInstaller.Utils
{
    /// <summary>
    /// What the reports say of this run: filled from the command line at start
    /// (CommunicationUtils.FillDataCollector) and by the steps.
    /// </summary>
    internal class ReportDataCollector
    {
        internal string Partner { get; set; }
        internal string Campaign { get; set; }
        internal string Homepage { get; set; }
        internal string Search { get; set; }
        internal string InstallId { get; set; }
        internal string MachineId { get; set; }
        internal string Version { get; set; }
        internal string InstallDate { get; set; }
        internal string ErrorDescription { get; set; }
        internal bool RestoreHomepage { get; set; }
        internal bool RestoreSearch { get; set; }
        internal long NanoUniqueId { get; set; }
    }
}
