/*
 * Holds the state the steps of a run share: the scenario, the data collectors and the preprod
 * flag. It turns step progress into two outputs, the ReportProgress event for the windows and a
 * flow event posted through EventService. FillDataCollector seeds the report fields from the
 * command line. InitProgressCounter starts a phase, and SendFlowReport both advances it and sends
 * the flow event, whose target URL follows IsPreprod. Raising the event and sending reports each
 * catch and trace their own exceptions, so a failing listener or network call does not escape to
 * the step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using WebCompanionInstaller.Events;
using WebCompanionInstaller.Events.Model;

namespace WebCompanionInstaller.Utils
{
    /// <summary>
    /// The state shared by the steps of a run, the progress event the windows listen to, and the
    /// flow reports sent for every step.
    /// </summary>
    internal static class CommunicationUtils
    {
        /// <summary>
        /// The order matches InstallationProgressView's cancel reports, which are indexed by it.
        /// </summary>
        internal enum Scenarion
        {
            Install,
            Update,
            None,
            Uninstall
        }

        internal delegate void ProgressHandler(int totalSteps, string msg);

        internal static event ProgressHandler ReportProgress;

        /// <summary>
        /// Starts at 0; Interlocked.Increment gives the first report 1 and keeps the ids unique and
        /// rising when reports come from several threads.
        /// </summary>
        private static long _nanoStepId;

        /// <summary>
        /// Runs before any member is used, so the collectors exist before a step reads them, and
        /// the scenario stays None until a run sets it.
        /// </summary>
        static CommunicationUtils()
        {
            CurrentScenario = Scenarion.None;
            ServiceDataCollector = new FeatureFlagDataCollector();
            WPDataCollector = new WebProtectionDataCollector();
            ASDataCollector = new ActiveSettingDataCollector();
            DataCollector = new ReportDataCollector();
        }

        internal static Scenarion CurrentScenario { get; set; }
        internal static FeatureFlagDataCollector ServiceDataCollector { get; private set; }
        internal static WebProtectionDataCollector WPDataCollector { get; private set; }
        internal static ActiveSettingDataCollector ASDataCollector { get; private set; }
        internal static ReportDataCollector DataCollector { get; private set; }
        internal static Dictionary<string, object> TrackingData { get; set; }
        internal static bool IsPreprod { get; set; }

        /// <summary>
        /// Fills the collector from the command line, once, before any procedure runs.
        /// </summary>
        internal static void FillDataCollector(params string[] args)
        {
            var cmdArgs = new CmdLineArgs(args);
            IsPreprod = cmdArgs.CheckArg("preprod");
            DataCollector.Version = InstallUtils.GetSelfVersion();
            // The fallback applies only when the switch is missing: "--partner=abc" gives "abc",
            // but a bare "--partner" gives an empty string, not the stored id.
            DataCollector.Partner = cmdArgs.CheckArg("partner") ? cmdArgs.GetArgValue("partner") : InstallUtils.GetPartnerId();
            DataCollector.Campaign = cmdArgs.CheckArg("campaign") ? cmdArgs.GetArgValue("campaign") : InstallUtils.GetCampaignId();
            // When InstallUtils has no date (null), today's date is used as an eight-digit year,
            // month and day string.
            DataCollector.InstallDate = InstallUtils.GetInstallDate() ?? DateTime.Now.ToString("yyyyMMdd");
            long nanoUniqueId;
            // GetArgValue returns null when the switch is absent, and TryParse fails on null or
            // non-numeric text, so NanoUniqueId keeps its earlier value.
            if (long.TryParse(cmdArgs.GetArgValue("nanouniqueid"), out nanoUniqueId))
            {
                DataCollector.NanoUniqueId = nanoUniqueId;
            }
        }

        /// <summary>
        /// Starts a new progress phase of the given number of steps.
        /// </summary>
        internal static void InitProgressCounter(int total, string msg)
        {
            // Passes the phase's step count through the same event that per-step ticks send with
            // 0.
            RaiseProgress(total, msg);
        }

        /// <summary>
        /// Sends the step's flow event; while the step is not done, the progress bar advances
        /// with the message. Never throws, as it is called inside catch blocks.
        /// </summary>
        internal static void SendFlowReport(string step, string message, bool isDone = false, string eventName = null)
        {
            // A done report sends only the event, so each step advances the bar once, at its
            // start.
            if (!isDone)
            {
                RaiseProgress(0, message);
            }
            SendReport(step, message, isDone, eventName);
        }

        /// <summary>
        /// The flow event of SendFlowReport, without the progress tick.
        /// </summary>
        internal static void SendReport(string step, string message, bool isDone = false, string eventName = null)
        {
            try
            {
                // The trace line is written first, so the log shows the step even when building or
                // sending the report fails.
                Trace.WriteLine(string.Format("{0} :-> {1}: {2}", DateTime.Now, step, message));
                // Version fills both version fields and the partner fills both partner keys; IP is
                // sent empty.
                var data = new ProgressInstallRequestModel
                {
                    MachineId = DataCollector.MachineId,
                    InstallId = DataCollector.InstallId,
                    Version = DataCollector.Version,
                    ProductVersion = DataCollector.Version,
                    OsBit = InstallUtils.GetOsBit(),
                    PartnerID = DataCollector.Partner,
                    PartnerId = DataCollector.Partner,
                    CampaignID = DataCollector.Campaign,
                    HomepageSet = DataCollector.Homepage,
                    SearchSet = DataCollector.Search,
                    IP = string.Empty,
                    Step = string.Format("{0}: {1}", step, message),
                    NanoUniqueId = DataCollector.NanoUniqueId,
                    NanoStepId = Interlocked.Increment(ref _nanoStepId)
                };
                // An explicit eventName wins; otherwise isDone selects "StepDone" or "StepStart".
                // For example, SendReport("Unzip", "ok", true) sends "StepDone" with Step "Unzip:
                // ok".
                EventService.SendReport(eventName ?? (isDone ? "StepDone" : "StepStart"),
                                        IsPreprod ? StringUtils.StagingEventFlowURL : StringUtils.EventFlowURL,
                                        data);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        internal static void ReportHomepageSearch(int homepage, int search)
        {
            // Stored as text, so 2 becomes "2", and sent as HomepageSet and SearchSet in every
            // later report.
            DataCollector.Homepage = homepage.ToString();
            DataCollector.Search = search.ToString();
        }

        internal static void ReportRestoreInfo(bool restoreHomepage, bool restoreSearch)
        {
            DataCollector.RestoreHomepage = restoreHomepage;
            DataCollector.RestoreSearch = restoreSearch;
        }

        /// <summary>
        /// Downloads uri to path; throws on failure.
        /// </summary>
        internal static void DownloadToLocation(Uri uri, string path, int timeoutMs)
        {
            // Timeout bounds the wait for the response and ReadWriteTimeout bounds each read and
            // write, both from timeoutMs (120000 is two minutes).
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Timeout = timeoutMs;
            request.ReadWriteTimeout = timeoutMs;
            // File.Create overwrites any file already at path; the using blocks close the file,
            // then the stream, then the response.
            using (var response = request.GetResponse())
            using (var source = response.GetResponseStream())
            using (var target = File.Create(path))
            {
                source.CopyTo(target);
            }
        }

        private static void RaiseProgress(int totalSteps, string msg)
        {
            try
            {
                // Copying the delegate first means an unsubscribe between the check and the call
                // cannot leave it null.
                var handler = ReportProgress;
                if (handler != null)
                {
                    handler(totalSteps, msg);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
    }
}
