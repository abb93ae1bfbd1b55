/*
 * Opens a thank-you page after installation. The constructor reads the partner and campaign
 * values, an optional replacement URL template, and one installed-check for each browser flag
 * argument. Perform fills the template and appends the tracking data as a query string. It then
 * opens the result in the first flagged browser found installed, or else through the shell's
 * default handler. Errors are traced and reported as ErrorInstall flow events and never rethrown.
 */
using System;
using System.Diagnostics;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    class LaunchThankYouPageStep : IInstallationStep
    {
        private bool _isFFInstalled;
        private bool _isCHInstalled;
        private bool _isIEInstalled;
        private bool _isEdgeInstalled;

        private CmdLineArgs argumentProcessor;
        /// <summary>
        /// The template holds [PARTNER] and [CAMPAIGN] placeholders; with partner p1 and campaign
        /// c2 they become p1 and c2 before the tracking data is appended.
        /// </summary>
        private string _thankyouURL = @"https://product.example/en/install.php?partner=[PARTNER]&campaign=[CAMPAIGN]";
        private string _partner = string.Empty;
        private string _campaign = string.Empty;

        public LaunchThankYouPageStep(params string[] args)
        {
            argumentProcessor = new CmdLineArgs(args);
            if (argumentProcessor.CheckArg("partner"))
            {
                _partner = argumentProcessor.GetArgValue("partner");
            }            
            if (argumentProcessor.CheckArg("campaign"))
            {
                _campaign = argumentProcessor.GetArgValue("campaign");
            }
            if (argumentProcessor.CheckArg("thankyouurl"))
            {
                _thankyouURL = argumentProcessor.GetArgValue("thankyouurl");
            }
            // Each browser flag only triggers a check for that browser. Without the flag, the
            // matching field stays false and that browser is never used.
            if (argumentProcessor.CheckArg("tyff"))
            {
                _isFFInstalled = BrowserUtils.CheckBrowserInstalled("firefox");
            }
            if (argumentProcessor.CheckArg("tych"))
            {
                _isCHInstalled = BrowserUtils.CheckBrowserInstalled("chrome");
            }
            if (argumentProcessor.CheckArg("tyie"))
            {
                _isIEInstalled = BrowserUtils.CheckBrowserInstalled("ie");
            }
            if (argumentProcessor.CheckArg("tyed"))
            {
                _isEdgeInstalled = BrowserUtils.CheckBrowserInstalled("Edge");
            }
        }

        public string StepName
        {
            get { return "LaunchThankYou"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Launching thankyou page url ...");
        }

        public void Perform()
        {
            try
            {
                // Perform rewrites the _thankyouURL field in place, so a second call starts from
                // the already completed URL. A replacement template without placeholders passes
                // through unchanged, and a missing partner or campaign value replaces its
                // placeholder with empty text.
                _thankyouURL = _thankyouURL.Replace("[PARTNER]", _partner);
                _thankyouURL = _thankyouURL.Replace("[CAMPAIGN]", _campaign);

                // Tracking data is loaded only when the shared CommunicationUtils.TrackingData is
                // still null; a value already set elsewhere is used as it is.
                if (CommunicationUtils.TrackingData == null)
                {
                    CommunicationUtils.TrackingData = InstallUtils.GetTrackingData();
                }
                _thankyouURL = _thankyouURL.ToQueryString(CommunicationUtils.TrackingData);

                if (_isFFInstalled)
                {
                    Process.Start("firefox.exe", _thankyouURL);
                }
                else if (_isCHInstalled)
                {
                    Process.Start("chrome.exe", _thankyouURL);
                }
                else if (_isIEInstalled)
                {
                    Process.Start("iexplore.exe", _thankyouURL);
                }
                else if (_isEdgeInstalled)
                {
                    Process.Start("msedge.exe", _thankyouURL);
                }
                else
                {
                    Process.Start(_thankyouURL);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
                CommunicationUtils.SendFlowReport(StepName, "LaunchThankYouPageStep Exception: " + ex, true, "ErrorInstall");
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Thank you page launched", true);
        }
    }
}
