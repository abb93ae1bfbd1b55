/*
 * Asks the feature-flag service for the install configuration and copies it into the shared
 * CommunicationUtils.ServiceDataCollector. The constructor keeps the raw arguments and the
 * optional version argument. Perform serializes a request built from both, posts it and unwraps a
 * two-level response whose configuration member is itself a JSON string. Any failure is rethrown
 * as GetFeatureFlagDataException tagged with this step.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class GetFeatureFlagDataStep : IInstallationStep
    {        
        private CmdLineArgs argumentProcessor;
        protected string[] _args;
        protected string _version = string.Empty;

        public GetFeatureFlagDataStep(params string[] args)
        {
            _args = args;
            argumentProcessor = new CmdLineArgs(args);
            // Without a version argument, _version stays empty, and the empty string is sent in
            // the request and shown in the flow messages.
            if (argumentProcessor.CheckArg("version"))
            {
                _version = argumentProcessor.GetArgValue("version");
            }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Getting service response from featureflag {0}...", _version));
        }

        public string StepName
        {
            get { return "GetVersionInfo"; }
        }

        public void Perform()
        {
            try
            {
                var featureFlagRequest = FeatureFlagUtils.PrepareRequestData(_version, _args);
                var jsonRequest = JsonConvert.SerializeObject(featureFlagRequest);
                Trace.WriteLine(String.Format("Preparing request for featureflag: {0}", jsonRequest));

                var featureUrl = FeatureFlagUtils.GetFeatureFlagUrl();
                var installConfig = new InstallConfiguration();

                var jsonResponse = RestUtils.SendPostRequest(featureUrl, jsonRequest);
                Trace.WriteLine(String.Format("Getting response from featureflag: {0}", jsonResponse));
                // An empty response keeps the default InstallConfiguration, so its default values
                // are still copied into the collector below; otherwise the configuration string is
                // parsed a second time into InstallConfiguration.
                if (!String.IsNullOrEmpty(jsonResponse))
                {
                    var featureFlagResponse = JsonConvert.DeserializeObject<FeatureFlagResponse>(jsonResponse);
                    installConfig = JsonConvert.DeserializeObject<InstallConfiguration>(featureFlagResponse.configuration);
                }

                // Convert.ToBoolean gives false for null. If IsWebProtection is a string, only
                // "true" or "false" in any case will parse, and anything else throws
                // FormatException, which fails the step.
                CommunicationUtils.ServiceDataCollector.IsWebProtection = Convert.ToBoolean(installConfig.IsWebProtection);
                CommunicationUtils.ServiceDataCollector.InstallerExe = installConfig.InstallerExe;
                CommunicationUtils.ServiceDataCollector.InstallerZip = installConfig.InstallerZip;
                CommunicationUtils.ServiceDataCollector.WebProtectionZip = installConfig.WebProtectionZip;
                CommunicationUtils.ServiceDataCollector.Version = installConfig.Version;
                CommunicationUtils.ServiceDataCollector.ComponentZip = installConfig.ComponentZip;
                CommunicationUtils.ServiceDataCollector.mainmodule = installConfig.mainmodule;
                CommunicationUtils.ServiceDataCollector.searchmodule = installConfig.searchmodule;
                // IsComponentBased is derived rather than read: it is true exactly when
                // ComponentZip is non-empty.
                CommunicationUtils.ServiceDataCollector.IsComponentBased = !String.IsNullOrEmpty(installConfig.ComponentZip);
            }
            catch (System.Exception ex)
            {
                throw new GetFeatureFlagDataException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Response get successfully : {0}", _version), true);
        }
    }
}
