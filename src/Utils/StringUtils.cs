/*
 * Declares compile-time string constants shared across the installer: service base addresses,
 * endpoint URLs composed from them, file names for downloaded lists, logs and settings, and
 * executable names. Because they are const, each value is copied into every assembly that
 * references it, so changing one means rebuilding those assemblies too. URL constants are formed
 * by concatenating a domain constant with a path, so editing a domain moves every URL built on it.
 */
namespace WebCompanionInstaller.Utils
{
    /// <summary>
    /// Holds global strings
    /// </summary>
    public class StringUtils
    {
        /// <summary>
        /// General
        /// </summary>
        public const string UpdateServerTxtFileName = "UpdateServer.txt";
        public const string UnzipCode = "<ZIP_PASSWORD>";

        #region ACS & Notification
        public const string ACSMelrariaDomain = "https://acs.vendor.example";
        /// <summary>
        /// Concatenation of const strings is folded at compile time, and BlackListURL and
        /// WhiteListURL both extend ACSMelrariaDomain. CreateWhitelistFileStep uses WhiteListURL
        /// when the collector supplies no list address.
        /// </summary>
        public const string BlackListURL = ACSMelrariaDomain + "/api/v2/url/blacklist";
        public const string WhiteListURL = ACSMelrariaDomain + "/api/v2/url/permanentwhitelist";
        public const string BlListTxtFileName = "bllist.txt";
        public const string SearchModuleUnzipCode = "<SEARCH_MODULE_ZIP_PASSWORD>";

        public const string ACSCDNmelrariaDomain = "https://acscdn.vendor.example";
        /// <summary>
        /// Built on the CDN domain rather than ACSMelrariaDomain, so changing the ACS domain leaves
        /// this address unchanged.
        /// </summary>
        public const string NotificationBlackListURL = ACSCDNmelrariaDomain + "/urlnotificationlist.json";
        public const string NotificationBlListTxtFileName = "notification_bllist.txt";
        #endregion

        #region WC

        public const string WebCompanionDomain = "https://product.example";
        /// <summary>
        /// [PARTNER] and [CAMPAIGN] are literal tokens, and nothing in this class substitutes them.
        /// </summary>
        public const string ThankyouURL = WebCompanionDomain + "/en/install.php?partner=[PARTNER]&campaign=[CAMPAIGN]";
        public const string DCISafetyPageURL = WebCompanionDomain + "/unsafe.php?utm_source=WC";        
        public const string HelpURL = WebCompanionDomain + "/en/help.php";
        public const string CalmevikDomain = "https://www.brand.example";
        /// <summary>
        /// The terms and privacy pages use CalmevikDomain, a different base from the other product
        /// pages.
        /// </summary>
        public const string TermsAndConditionURL = CalmevikDomain + "/terms-of-use";
        public const string PrivacyPolicyURL = CalmevikDomain + "/privacy-policy";

        #endregion

        #region FeatureFlags

        //FF Sandbox
        public const string SandboxFeatureFlagsAPIMelrariaDomain = "https://sandbox-featureflags-api.vendor.example";
        /// <summary>
        /// Sandbox and production flag URLs share the same paths and differ only in their domain
        /// constant.
        /// </summary>
        public const string FeatureFlagStagingURL = SandboxFeatureFlagsAPIMelrariaDomain + "/api/Update/WC";
        public const string FeatureFlagFeatureStagingURL = SandboxFeatureFlagsAPIMelrariaDomain + "/api/feature/WC";
       
        //FF Production
        public const string FeatureflagsMelrariaDomain = "https://featureflags.vendor.example";
        public const string FeatureFlagURL = FeatureflagsMelrariaDomain + "/api/Update/WC";
        public const string FeatureFlagFeatureURL = FeatureflagsMelrariaDomain + "/api/feature/WC";

        #endregion

        #region Event
        public const string FLWADWDomain = "https://flow-events.example";
        public const string EventURL = FLWADWDomain + "/v1/event-stat-wc";
        public const string EventFlowURL = FLWADWDomain + "/v1/event-stat";

        //Staging
        public const string StagingEventFlowURL = FLWADWDomain + "/v1/event-stat";
        public const string StagingCloudflowMelrariaDomain = "http://staging-cloudflow.vendor.example";
        /// <summary>
        /// StagingEventURL, by contrast, pairs the staging domain with the per-product path.
        /// </summary>
        public const string StagingEventURL = StagingCloudflowMelrariaDomain + "/v1/event-stat-wc";

        //Preprod
        public const string PPWebCompanionDomain = "http://pp.product.example";
        public const string DCISafetyPagePreprodURL = PPWebCompanionDomain + "/unsafe.php?utm_source=WC";

        public const string FlowMelrariaDomain = "https://flow.vendor.example";
        public const string EventURLFlow = FlowMelrariaDomain + "/v1/event-stat";
        
        #endregion

        #region InstallerWcfHost
        public const string Localhost9008Domain = "http://localhost:9008";
        /// <summary>
        /// Resolves to the local address on port 9008 with the webcompanion path and a trailing
        /// slash.
        /// </summary>
        public const string InstallerWcfHostURL = Localhost9008Domain + "/webcompanion/";
        #endregion
        #region RT Related
        public const string RTWebCompanionDomain = "http://rt.product.example";
        public const string TypoListURL = RTWebCompanionDomain + "/notifications/download/rt/typolist.txt";
        #endregion

        #region Old staff

        public const string URLInfoAbout = "http://www.vendor.example";
        public const string WCConnectionURL = "http://www.product.example";

        public const string WCInstallerProcessesName = "WebCompanion-Installer";
        public const string WCEXEName = "WebCompanion.exe";
        /// <summary>
        /// Holds the same value as WCEXEName, because it is defined directly from it.
        /// </summary>
        public const string WCInstallerEXEName = WCEXEName;
        /// <summary>
        /// Process name plus the .exe extension; WCInstallerProcessesName alone is the name without
        /// an extension.
        /// </summary>
        public const string WebCompanionInstallerEXEName = WCInstallerProcessesName + ".exe";
        public const string CMDEXEName = "cmd.exe";
        public const string SCEXEName = "sc.exe";
        public const string DCIServiceEXEName = "DCIService.exe";
        public const string RunDLL32EXEName = "RunDLL32.Exe";
        public const string NetEXEName = "net.exe";
        public const string VPNServiceEXEName = "VPNServiceHost.exe";
        public const string FirefoxEXEName = "firefox.exe";
        public const string ChromeEXEName = "chrome.exe";
        public const string IexploreEXEName = "iexplore.exe";
        public const string MsEdgeEXEName = "msedge.exe";
        public const string MelrariaSearchProtectWinServiceEXEName = "Melraria.SearchProtect.WinService.exe";
        public const string MelrariaWCAssistantWinServiceEXEName = "Melraria.WCAssistant.WinService.exe";

        public const string WCURL = "product.example";

        public const string WCZipFileName = "WebCompanion.zip";
        public const string SearchModuleZipFileName = "FeatureMainComponent.zip";
        public const string InstallerLogFileName = "WcInstaller.log";

        public const string TypoListTxtFileName = "typolist.txt";
        public const string WtListTxtFileName = "wtlist.txt";
        /// <summary>
        /// File name that CreateWhitelistFileStep writes the comma-joined list to, on both install
        /// and uninstall.
        /// </summary>
        public const string PwListTxtFileName = "pwlist.txt";
        public const string VisitedTxtFileName = "visited.txt";

        public const string DciLogTxtFileName = "dcilog.txt";
        public const string UninstallInfoTxtFileName = "uninstallInfo.txt";

        /// <summary>
        /// Same value as WCZipFileName.
        /// </summary>
        public const string WebprotectionZipFileName = "WebCompanion.zip";

        public const string PartnerTxtFileName = "Partner.txt";
        public const string ConfigTxtFileName = "config.txt";
        public const string InstallTxtFileName = "install.txt";
        public const string ServicePartnerInfoTxtFileName = "ServicePartnerInfo.txt";
        public const string UninstallTxtFileName = "uninstall.txt";
        public const string LanguageTxtFileName = "Language.txt";
        public const string StatisticsTxtFileName = "Statistics.txt";

        public const string WebCompanionIconICOFileName = "WebCompanionIcon.ico";

        public const string GeoIpServiceUrl = "http://geo.vendor.example/";
        /// <summary>
        /// Two-letter ISO 3166 country code.
        /// </summary>
        public const string DefaultCountryISO = "US";
        #endregion

        #region TrackingData
        public const string TrackingDataFileName = "TrackingData.txt";
        #endregion
    }
}
