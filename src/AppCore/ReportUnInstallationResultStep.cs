/*
 * Sends one of three uninstall outcome events (complete, error or cancel), chosen by the
 * constructor's state, through a state-to-delegate map like the install result step. Perform
 * builds the uninstall request model from CommunicationUtils.DataCollector and passes it to
 * EventService.SendInstallStateEvent with the active event URL. Unlike the install variant,
 * Perform swallows failures and only writes them to Trace, so a failed report never stops the
 * uninstall flow. These models carry the homepage and search restore flags but no campaign,
 * language or OS fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using WebCompanionInstaller.Events;
using WebCompanionInstaller.Utils;
using WebCompanionInstaller.Events.Model;

namespace WebCompanionInstaller.AppCore
{
    internal class ReportUnInstallationResultStep : IInstallationStep
    {
        private UnInstallState _state;

        /// <summary>
        /// The lambdas build their model only when invoked. Every declared UnInstallState value has
        /// an entry.
        /// </summary>
        private readonly Dictionary<UnInstallState, ReportState> _reporter =
            new Dictionary<UnInstallState, ReportState>
                {
                    {UnInstallState.Ok,  (service) => service.SendInstallStateEvent("CompleteUninstall", CommunicationUtils.ASDataCollector.ActiveEventUrl,GetComplete())},
                    {UnInstallState.Error , (service) => service.SendInstallStateEvent("ErrorUninstall", CommunicationUtils.ASDataCollector.ActiveEventUrl, GetError())},
                    {UnInstallState.Cancel , (service) => service.SendInstallStateEvent("CancelUninstall",CommunicationUtils.ASDataCollector.ActiveEventUrl,GetCancel())}
                };

        private delegate void ReportState(EventService service);

        public enum UnInstallState
        {
            Ok,
            Error,
            Cancel
        }

        public ReportUnInstallationResultStep(UnInstallState state)
        {
            this._state = state;
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "ReportUnInstallationResult"; }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, 
                "Reporting UnInstallation result has been completed",
                true);
        }


        public void Perform()
        {
            try
            {
                // A missing key, a builder error or a send error all land in the catch below.
                _reporter[this._state](EventService.Instance);
            }
            catch (System.Exception e)
            {
                // The whole exception, with its stack trace, goes to Trace; nothing is rethrown,
                // so the step counts as done even when no event was sent.
                Trace.WriteLine(string.Format("Exception in ReportUnInstallationResultStep: {0}", e));
            }
        }

        /// <summary>
        /// Reports the restore choices from the collector (RestoreHomepage, RestoreSearch) with the
        /// install identity. CreateDate is 0, IP is empty, and the collector's version fills both
        /// Version and ProductVersion.
        /// </summary>
        private static CompleteUninstallRequestModel GetComplete()
        {
            var unInstallRequestModel = new CompleteUninstallRequestModel();
            ReportDataCollector dataCollector = CommunicationUtils.DataCollector;
            unInstallRequestModel.IsHomepageRestore = dataCollector.RestoreHomepage;
            unInstallRequestModel.IsSearchRestore = dataCollector.RestoreSearch;
            unInstallRequestModel.CreateDate = 0;
            unInstallRequestModel.IP = string.Empty;
            unInstallRequestModel.InstallId = dataCollector.InstallId;
            unInstallRequestModel.MachineId = dataCollector.MachineId;
            unInstallRequestModel.Version = dataCollector.Version;
            unInstallRequestModel.PartnerId = dataCollector.Partner;
            unInstallRequestModel.ProductVersion = dataCollector.Version;
            return unInstallRequestModel;
        }

        /// <summary>
        /// Same fields and values as GetComplete, in the cancel model.
        /// </summary>
        private static CancelUninstallRequestModel GetCancel()
        {
            ReportDataCollector dataCollector = CommunicationUtils.DataCollector;
            var cancelUnInstallRequestModel = new CancelUninstallRequestModel
                {
                    CreateDate = 0,
                    IsHomepageRestore = dataCollector.RestoreHomepage,
                    IsSearchRestore = dataCollector.RestoreSearch,
                    IP = string.Empty,
                    InstallId = dataCollector.InstallId,
                    MachineId = dataCollector.MachineId,
                    Version = dataCollector.Version,
                    PartnerId = dataCollector.Partner,
                    ProductVersion = dataCollector.Version,
                };
            return cancelUnInstallRequestModel;
        }

        /// <summary>
        /// Same fields as GetComplete, plus the collector's ErrorDescription. Unlike the install
        /// error model, no Step field is set.
        /// </summary>
        private static ErrorUninstallRequestModel GetError()
        {
            ReportDataCollector dataCollector = CommunicationUtils.DataCollector;
            var errorUnInstallRequestModel = new ErrorUninstallRequestModel
                {
                    IsHomepageRestore = dataCollector.RestoreHomepage,
                    IsSearchRestore = dataCollector.RestoreSearch,
                    CreateDate = 0,
                    IP = string.Empty,
                    InstallId = dataCollector.InstallId,
                    MachineId = dataCollector.MachineId,
                    ErrorDescription = dataCollector.ErrorDescription,
                    Version = dataCollector.Version,
                    PartnerId = dataCollector.Partner,
                    ProductVersion = dataCollector.Version
                };
            return errorUnInstallRequestModel;
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Reporting UnInstallation result ...");
        }

        #endregion
    }
}
