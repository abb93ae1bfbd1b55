/*
 * Asks the feature-flag service for web-protection settings and copies them into the shared
 * CommunicationUtils.WPDataCollector. It builds the same request as GetFeatureFlagDataStep from
 * the version argument and raw arguments. It posts to the feature URL instead, expects a JSON
 * array of responses and takes the configuration of the entry whose code is WCP. Failures are
 * rethrown as GetWebProtectionDataException tagged with this step.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class GetWebProtectionDataStep : IInstallationStep
    {
        private CmdLineArgs argumentProcessor;
        protected string[] _args;
        protected string _version = string.Empty;

        public GetWebProtectionDataStep(params string[] args)
        {
            _args = args;
            argumentProcessor = new CmdLineArgs(args);
            // Without a version argument, _version stays empty and is sent that way.
            if (argumentProcessor.CheckArg("version"))
            {
                _version = argumentProcessor.GetArgValue("version");
            }
        }

        public string StepName
        {
            get { return "GetWebProtectionData"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Getting WebProtection response from featureflag {0}...", _version));
        }

        public void Perform()
        {
            try
            {
                var featureFlagRequest = FeatureFlagUtils.PrepareRequestData(_version, _args);
                var jsonRequest = JsonConvert.SerializeObject(featureFlagRequest);
                Trace.WriteLine(String.Format("Preparing request for featureflag: {0}", jsonRequest));

                var featureUrl = FeatureFlagUtils.GetFeatureFlagFeatureUrl();
                var wpConfig = new WebProtectionConfiguration();

                var jsonResponse = RestUtils.SendPostRequest(featureUrl, jsonRequest);
                Trace.WriteLine(String.Format("Getting response from featureflag: {0}", jsonResponse));
                // An empty response keeps the default WebProtectionConfiguration, whose values are
                // then copied unchanged.
                if (!String.IsNullOrEmpty(jsonResponse))
                {
                    var featureFlagResponses = JsonConvert.DeserializeObject<List<FeatureFlagResponse>>(jsonResponse);
                    // The code match is exact and case-sensitive, and the first match wins. With
                    // no WCP entry, wcpResponse is null, the next line throws and the step fails.
                    var wcpResponse = featureFlagResponses.Where(obj => obj.code == "WCP").FirstOrDefault();
                    wpConfig = JsonConvert.DeserializeObject<WebProtectionConfiguration>(wcpResponse.configuration);
                }

                // All six fields are overwritten together, so values from an earlier run of this
                // step do not survive.
                CommunicationUtils.WPDataCollector.Version = wpConfig.Version;
                CommunicationUtils.WPDataCollector.FilePath = wpConfig.FilePath;
                CommunicationUtils.WPDataCollector.BlackList = wpConfig.BlackList;
                CommunicationUtils.WPDataCollector.WhiteList = wpConfig.WhiteList;
                CommunicationUtils.WPDataCollector.DisplayName = wpConfig.DisplayName;
                CommunicationUtils.WPDataCollector.FeatureName = wpConfig.FeatureName;
            }
            catch (System.Exception ex)
            {
                throw new GetWebProtectionDataException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("WebProtection response get successfully : {0}", _version), true);
        }
    }
}
