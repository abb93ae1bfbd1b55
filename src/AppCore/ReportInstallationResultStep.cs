/*
 * Sends one of three installation outcome events (complete, error or cancel) to the event service,
 * picked by the state passed to the constructor. Perform looks up a delegate for that state. The
 * delegate builds the matching request model from the shared CommunicationUtils.DataCollector and
 * passes it, with an event name and the active event URL, to EventService.SendInstallStateEvent.
 * Init and Report only send flow messages before and after the send. The builders read the
 * collector when Perform runs, so its values must be filled in before then.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using WebCompanionInstaller.Events;
using WebCompanionInstaller.Utils;
using WebCompanionInstaller.Events.Model;
using WebCompanionInstaller.Exception;

namespace WebCompanionInstaller.AppCore
{
    internal class ReportInstallationResultStep : IInstallationStep
    {
        private InstallState _state;

        /// <summary>
        /// Each lambda calls its static builder only when invoked, so a model is built for the
        /// chosen state alone and reflects the collector at send time. All three declared
        /// InstallState values have an entry; an undeclared value cast to InstallState would make
        /// the lookup in Perform throw, and that error is then wrapped like any other.
        /// </summary>
        private readonly Dictionary<InstallState, ReportState> _reporter =
            new Dictionary<InstallState, ReportState>
                {
                    {InstallState.Ok, (service) => service.SendInstallStateEvent("CompleteInstall", CommunicationUtils.ASDataCollector.ActiveEventUrl, GetComplete())},
                    {InstallState.Error, (service) => service.SendInstallStateEvent("ErrorInstall", CommunicationUtils.ASDataCollector.ActiveEventUrl, GetError())},
                    {InstallState.Cancel, (service) => service.SendInstallStateEvent("CancelInstall",CommunicationUtils.ASDataCollector.ActiveEventUrl,GetCancel())}
                };

        /// <summary>
        /// Signature shared by all three entries: the lambda receives the event service and returns
        /// nothing, so the result of the send is not checked here.
        /// </summary>
        private delegate void ReportState(EventService service);

        public enum InstallState
        {
            Ok,
            Error,
            Cancel
        }

        public ReportInstallationResultStep(InstallState state)
        {
            this._state = state;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "ReportInstallationResult"; }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName,
                                              "Reporting installation result has been completed",
                                              true);
        }

        public void Perform()
        {
            try
            {
                // The service passed in is always the EventService singleton, so the lambdas never
                // hold their own service reference.
                _reporter[this._state](EventService.Instance);
            }
            catch (System.Exception e)
            {
                // Any failure, from building the model or from sending it, becomes a
                // ReportInstallationResultException that carries this step in Step, so the caller
                // can tell which step failed.
                throw new ReportInstallationResultException(e) { Step = this};
            }
        }

        /// <summary>
        /// Copies the install identity from the collector into the completion model. CreateDate is
        /// sent as 0 and IP as an empty string. The partner value goes into both PartnerID and
        /// PartnerId, and the version into both ProductVersion and Version.
        /// </summary>
        private static CompleteInstallRequestModel GetComplete()
        {
            var completeData = new CompleteInstallRequestModel();
            ReportDataCollector dataCollector = CommunicationUtils.DataCollector;
            completeData.CampaignID = dataCollector.Campaign;
            completeData.CreateDate = 0;
            completeData.HomepageSet = dataCollector.Homepage;
            completeData.IP = string.Empty;
            completeData.InstallId = dataCollector.InstallId;
            // Uses the two-letter code of the OS install language, for example "en", not the
            // current thread culture.
            completeData.LanguageIso2 = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
            completeData.MachineId = dataCollector.MachineId;
            completeData.OsBit = InstallUtils.GetOsBit();
            completeData.OsVersion = InstallUtils.GetOSVersion();
            completeData.PartnerID = dataCollector.Partner;
            completeData.PartnerId = dataCollector.Partner;
            completeData.SearchSet = dataCollector.Search;
            completeData.ProductVersion = dataCollector.Version;
            completeData.Version = dataCollector.Version;
            return completeData;
        }

        /// <summary>
        /// Fills the same fields as GetComplete, in the same way, but into the cancel model.
        /// </summary>
        private static CancelInstallRequestModel GetCancel()
        {
            ReportDataCollector dataCollector = CommunicationUtils.DataCollector;
            var cancelInstallRequestModel = new CancelInstallRequestModel
                {
                    CampaignID = dataCollector.Campaign,
                    CreateDate = 0,
                    HomepageSet = dataCollector.Homepage,
                    IP = string.Empty,
                    InstallId = dataCollector.InstallId,
                    LanguageIso2 = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName,
                    MachineId = dataCollector.MachineId,
                    OsBit = InstallUtils.GetOsBit(),
                    OsVersion = InstallUtils.GetOSVersion(),
                    PartnerID = dataCollector.Partner,
                    PartnerId = dataCollector.Partner,
                    SearchSet = dataCollector.Search,
                    ProductVersion = dataCollector.Version,
                    Version = dataCollector.Version
                };
            return cancelInstallRequestModel;
        }

        /// <summary>
        /// Same fields as the other builders, plus ErrorDescription from the collector and Step,
        /// which is the current scenario's ToString text, so the error event records where in the
        /// flow the failure happened.
        /// </summary>
        private static ErrorInstallRequestModel GetError()
        {
            ReportDataCollector dataCollector = CommunicationUtils.DataCollector;
            var errorInstallRequestModel = new ErrorInstallRequestModel
                {
                    CampaignID = dataCollector.Campaign,
                    CreateDate = 0,
                    HomepageSet = dataCollector.Homepage,
                    IP = string.Empty,
                    InstallId = dataCollector.InstallId,
                    LanguageIso2 = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName,
                    MachineId = dataCollector.MachineId,
                    OsBit = InstallUtils.GetOsBit(),
                    OsVersion = InstallUtils.GetOSVersion(),
                    PartnerID = dataCollector.Partner,
                    PartnerId = dataCollector.Partner,
                    SearchSet = dataCollector.Search,
                    ErrorDescription = dataCollector.ErrorDescription,
                    Version = dataCollector.Version,
                    ProductVersion = dataCollector.Version,
                    Step = CommunicationUtils.CurrentScenario.ToString()
                };
            return errorInstallRequestModel;
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Reporting installation result ...");
        }

        #endregion
    }
}
