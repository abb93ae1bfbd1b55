/*
 * Fetches each needed package over HTTP into a fixed file name in the temp folder, retrying within
 * one time budget per file. Perform picks the packages from
 * CommunicationUtils.ServiceDataCollector and Download fetches each one. Any failure, including a
 * missing address, surfaces as a DownloadException tied to this step. Validator, when set before
 * Perform, decides whether a saved file counts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Downloads the packages named by the feature-flag answer into the temp folder: the main
    /// package (web-protection or installer zip) as WebCompanion.zip and, for a component-based
    /// answer, the component zip as FeatureMainComponent.zip. Each file gets up to the given number
    /// of tries within the timeout, until Validator accepts it.
    /// </summary>
    internal class DownloadStep : IInstallationStep
    {
        protected readonly string _tmpFolder;
        /// <summary>
        /// Budget for each file as a whole, not for each try; every try gets only what is left of
        /// it.
        /// </summary>
        protected readonly TimeSpan _timeout;
        private readonly int _tries;
        protected readonly bool _isPreProd;
        /// <summary>
        /// Stays empty without a --version switch, and also with a bare --version, for which
        /// GetArgValue gives an empty string.
        /// </summary>
        protected readonly string _version = string.Empty;

        /// <summary>
        /// Gets the downloaded file's path and the response's Content-MD5 (or null). Null accepts
        /// every file.
        /// </summary>
        public Func<string, string, bool> Validator { get; set; }

        public DownloadStep(bool isNonadmin, string tmpFolder, TimeSpan timeout, int tries, params string[] args)
        {
            _tmpFolder = tmpFolder;
            _timeout = timeout;
            _tries = tries;

            var cmdArgs = new CmdLineArgs(args);
            _isPreProd = cmdArgs.CheckArg("preprod");
            if (cmdArgs.CheckArg("version"))
            {
                _version = cmdArgs.GetArgValue("version");
            }
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "Download"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Downloading Web Companion ...");
        }

        public virtual void Perform()
        {
            try
            {
                var data = CommunicationUtils.ServiceDataCollector;
                // A component-based answer says with mainmodule and searchmodule which packages it
                // needs; any other answer needs the main package only.
                if (!data.IsComponentBased || data.mainmodule)
                {
                    // Example: a non-component answer fetches only the main package; a component
                    // answer with mainmodule false and searchmodule true fetches only the
                    // component zip.
                    Download(data.IsWebProtection ? data.WebProtectionZip : data.InstallerZip, InstallUtils.WcPackageName);
                }
                if (data.IsComponentBased && data.searchmodule)
                {
                    Download(data.ComponentZip, InstallUtils.SearchModulePackageName);
                }
            }
            catch (System.Exception ex)
            {
                throw new DownloadException(ex) { Step = this };
            }
        }

        public virtual void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Web Companion has been downloaded", true);
        }

        #endregion

        private void Download(string url, string fileName)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new System.Exception("No download address for " + fileName);
            }

            var filePath = Path.Combine(_tmpFolder, fileName);
            // Example: with a 60-second timeout and 3 tries, a first try that takes 50 seconds
            // leaves the second one 10 seconds.
            var deadline = DateTime.UtcNow + _timeout;
            System.Exception lastError = null;

            // If tries is zero or time has already run out, no try runs and lastError stays null,
            // so the final exception has no inner one.
            for (int i = 0; i < _tries && DateTime.UtcNow < deadline; i++)
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    // The remaining time bounds both the wait for a response and each read; the
                    // cast drops fractions of a millisecond.
                    request.Timeout = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    request.ReadWriteTimeout = request.Timeout;
                    if (RestUtils.UserAgent != null)
                    {
                        request.UserAgent = RestUtils.UserAgent;
                    }

                    string hash;
                    using (var response = request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    using (var file = File.Create(filePath))
                    {
                        // Null when the server sends no such header; Validator receives that null.
                        hash = response.Headers["Content-MD5"];
                        stream.CopyTo(file);
                    }

                    if (Validator == null || Validator(filePath, hash))
                    {
                        return;
                    }
                    lastError = new InvalidDataException(fileName + " is not valid");
                }
                catch (System.Exception ex)
                {
                    lastError = ex;
                }
                Trace.WriteLine(string.Format("Download of {0}, try {1}: {2}", url, i + 1, lastError.Message));
            }

            // The last try's error becomes the inner exception, which Perform then wraps in
            // DownloadException.
            throw new System.Exception(string.Format("{0} could not be downloaded from {1}", fileName, url), lastError);
        }
    }
}
