/*
 * Holds the data shapes for the feature-flag exchange and builds the request sent to it.
 * PrepareRequestData reads partner, campaign, install date and version from
 * CommunicationUtils.DataCollector, asks GeoIPService for the country, and derives the trigger
 * type from the command-line arguments. It also records the preprod switch in static state that
 * GetFeatureFlagUrl and GetFeatureFlagFeatureUrl read, so it must run before them for the staging
 * endpoints to be chosen. The collector and configuration classes only carry values and have no
 * behavior.
 */
namespace WebCompanionInstaller.Utils
{
    using System;
    using System.Management;
    using System.Security.Principal;
    using Newtonsoft.Json;


    /// <summary>
    /// IsWebProtection is a bool here, while InstallConfiguration holds the same name as a string,
    /// so copying between the two needs a conversion.
    /// </summary>
    internal class FeatureFlagDataCollector
    {
        internal bool IsWebProtection { get; set; }
        internal string WebProtectionZip { get; set; }
        internal string InstallerZip { get; set; }
        public string ComponentZip { get; set; }
        internal string Version { get; set; }
        internal string InstallerExe { get; set; }
        public bool mainmodule { get; set; }
        public bool searchmodule { get; set; }
        public bool IsComponentBased { get; set; }
    }

    /// <summary>
    /// Unlike WebProtectionConfiguration, this also carries a NotificationBlackList.
    /// </summary>
    internal class WebProtectionDataCollector
    {
        internal string Version { get; set; }
        internal string FilePath { get; set; }
        internal string BlackList { get; set; }
        internal string NotificationBlackList { get; set; }
        internal string WhiteList { get; set; }
        internal string DisplayName { get; set; }
        internal string FeatureName { get; set; }
    }

    internal class ActiveSettingDataCollector
    {
        internal string Icon { get; set; }
        internal string AppName { get; set; }
        internal string CompanyName { get; set; }
        internal string ConfigVersion { get; set; }
        internal string ActiveEventUrl { get; set; }
        internal string CurrentVersion { get; set; }
        internal string BlackList { get; set; }
        internal string WhiteList { get; set; }
        internal string NotificationBlackList { get; set; }
    }

    public class FeatureFlagRequest
    {
        public string Geo { get; set; }
        public string Partner { get; set; }
        public string Campaign { get; set; }
        public string InstallDate { get; set; }
        public string TriggerType { get; set; }
        public string TriggerEvent { get; set; }
        public string Version { get; set; }
        public bool featurewp { get; set; }
        public bool featureal { get; set; }
    }

    /// <summary>
    /// configuration arrives as a string, so any structure inside it must be parsed separately from
    /// the outer reply.
    /// </summary>
    internal class FeatureFlagResponse
    {
        public string code { get; set; }
        public string configuration { get; set; }
    }

    internal class InstallConfiguration
    {
        public string Version { get; set; }
        public string InstallerExe { get; set; }
        public string InstallerZip { get; set; }
        public string ComponentZip { get; set; }
        public string WebProtectionZip { get; set; }
        public string IsWebProtection { get; set; }
        public bool mainmodule { get; set; }
        public bool searchmodule { get; set; }
        public bool IsComponentBased { get; set; }
    }

    internal class WebProtectionConfiguration
    {
        public string Version { get; set; }
        public string FilePath { get; set; }
        public string BlackList { get; set; }
        public string WhiteList { get; set; }
        public string DisplayName { get; set; }
        public string FeatureName { get; set; }
    }

    /// <summary>
    /// Matches ActiveSettingDataCollector field for field, with public rather than internal
    /// properties.
    /// </summary>
    internal class ActiveSettingConfiguration
    {
        public string Icon { get; set; }
        public string AppName { get; set; }
        public string CompanyName { get; set; }
        public string ConfigVersion { get; set; }
        public string ActiveEventUrl { get; set; }
        public string CurrentVersion { get; set; }
        public string BlackList { get; set; }
        public string WhiteList { get; set; }
        public string NotificationBlackList { get; set; }
    }

    internal class FeatureFlagUtils
    {

        /// <summary>
        /// Replaced on every PrepareRequestData call and used for the argument checks in that call.
        /// </summary>
        private static CmdLineArgs argumentProcessor;
        private static string FeatureFlagStagingUrl
        {
            get
            {
                return "https://sandbox-featureflags-api.example/api/Update/WC";
            }
        }

        private static string FeatureFlagUrl
        {
            get
            {
                return "https://featureflags.example/api/Update/WC";
            }
        }

        private static string FeatureFlagFeatureStagingUrl
        {
            get
            {
                return "https://sandbox-featureflags-api.example/api/feature/WC";
            }
        }

        private static string FeatureFlagFeatureUrl
        {
            get
            {
                return "https://featureflags.example/api/feature/WC";
            }
        }

        /// <summary>
        /// Set to true by PrepareRequestData when the preprod argument is present and never set
        /// back to false, so once any call sees preprod, every later URL lookup in the process
        /// picks staging.
        /// </summary>
        private static bool _isPreProd { get; set; }

        public static FeatureFlagRequest PrepareRequestData(string version, params string[] args)
        {
            argumentProcessor = new CmdLineArgs(args);

            // Partner, campaign, install date and version come from the shared telemetry
            // collector, so they reflect whatever it holds when this runs.
            ReportDataCollector telemetryData = CommunicationUtils.DataCollector;
            // GetCountryISO falls back to "US" when the geo service fails or answers without a
            // country.
            string country = GeoIPService.GetCountryISO();
            string partnerId = telemetryData.Partner;
            string campaignId = telemetryData.Campaign;
            string triggerType = string.Empty;

            // The checks run in this order and the first match wins: arguments holding both
            // install and update give "install", and componentupdate reports as "update". With no
            // recognized argument, e.g. only preprod, the trigger is "install".
            if (argumentProcessor.CheckArg("install"))
            {
                triggerType = "install";
            }
            else if (argumentProcessor.CheckArg("update") || argumentProcessor.CheckArg("componentupdate"))
            {
                triggerType = "update";
            }
            else if (argumentProcessor.CheckArg("enablewp"))
            {
                triggerType = "enablewp";
            }
            else if (argumentProcessor.CheckArg("uninstall"))
            {
                triggerType = "uninstall";
            }
            else
            {
                triggerType = "install";
            }

            // Example: args {"componentupdate", "preprod"} give TriggerType "update" and switch
            // later URL lookups to the sandbox hosts.
            if (argumentProcessor.CheckArg("preprod"))
            {
                _isPreProd = true;
            }

            // Empty partner or campaign is sent as "NA", and an empty country as "US". An empty
            // version falls back to the telemetry version. TriggerEvent, featurewp and featureal
            // are always the same.
            return new FeatureFlagRequest
            {   
                Partner = string.IsNullOrEmpty(partnerId) ? "NA" : partnerId,
                Campaign = string.IsNullOrEmpty(campaignId) ? "NA" : campaignId,
                InstallDate = telemetryData.InstallDate,
                Geo = !string.IsNullOrEmpty(country) ? country : "US",
                TriggerEvent = "installer",
                TriggerType = triggerType,
                Version = string.IsNullOrEmpty(version) ? telemetryData.Version : version,
                featurewp = true,
                featureal = true
            };

        }

        /// <summary>
        /// Returns the Update endpoint; before any PrepareRequestData call _isPreProd is false, so
        /// the production host is returned.
        /// </summary>
        public static string GetFeatureFlagUrl()
        {
            string url = string.Empty;
            if (_isPreProd)
            {
                url = FeatureFlagStagingUrl;
            }
            else
            {
                url = FeatureFlagUrl;
            }
            return url;
        }

        /// <summary>
        /// Same switch as GetFeatureFlagUrl, but for the feature endpoint rather than the Update
        /// one.
        /// </summary>
        public static string GetFeatureFlagFeatureUrl()
        {
            string url = string.Empty;
            if (_isPreProd)
            {
                url = FeatureFlagFeatureStagingUrl;
            }
            else
            {
                url = FeatureFlagFeatureUrl;
            }
            return url;
        }

    }


}
