/*
 * Checks the installer's own version against a feature-flag service and, when they differ,
 * replaces itself with the newer installer. Perform posts a request built from the version and
 * arguments, then reads the configuration string in the reply as an InstallConfiguration. It takes
 * the installer link from there, or from the staging or production config section. It then
 * downloads the installer to the temp folder and starts it without waiting. After starting it, the
 * current process exits with code 0, so no later step runs. With no reply, an equal or empty
 * version, or no link, Perform returns and the flow goes on. Any exception is rethrown as
 * DownloadException carrying this step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.Configuration;

using WebCompanionInstaller.Utils;
using WebCompanionInstaller.Exception;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace WebCompanionInstaller.AppCore
{
    internal class SelfUpdateInstallerStep : DownloadStep, IInstallationStep
    {
        protected string[] _args;

        /// <summary>
        /// Passes a one-minute timeout and 2 to DownloadStep, then rebuilds _args for the
        /// feature-flag request and the new installer.
        /// </summary>
        internal SelfUpdateInstallerStep(bool isNonadmin, string tmpFolder, params string[] args)
            : base(isNonadmin,
                   tmpFolder, 
                   TimeSpan.FromMinutes(1), 
                   2, /* one is done on the bundle level , here trying to fallback legacy for no serialization has been found*/
                   args)
        {
            // Example: args {"x", "--silent"} and NanoUniqueId 5 give {"--nanouniqueid=5",
            // "--silent"}. args[0] is always dropped, and the id is added only when nonzero.
            var argList = new List<string>();

            if (CommunicationUtils.DataCollector.NanoUniqueId != 0)
                argList.Add(string.Format("--{0}={1}", "nanouniqueid", CommunicationUtils.DataCollector.NanoUniqueId));

            // only append args that is not using _version var, thus not from bundle
            for (int i = 1; i < args.Length; ++i)
            {
                argList.Add(args[i]);
            }

            _args = argList.ToArray();
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "SelfUpdateInstaller"; }
        }

        public override void Report()
        {
            CommunicationUtils.SendFlowReport(StepName,
                                              string.Format("Installer version has been verified ({0})", GetType().Name),
                                              true);
        }

        public override void Perform()
        {
            try
            {
                var downloadLink = string.Empty;

                // Compared as exact text with the bundle version and with the service's version.
                string localInstallerVer = InstallUtils.GetSelfVersion();

                //if it's a debug run from VS, continue to end of installation
                if (localInstallerVer == "1.0.0.0")
                {
                    return;
                }

                //We don't need self-update when we are called by bundle, because bundle has already updated us
                if (!string.IsNullOrEmpty(_version) && localInstallerVer == _version)
                    return;

                // Request data is built from _version and the rebuilt _args, and the JSON is
                // traced before it is sent.
                var request = FeatureFlagUtils.PrepareRequestData(_version, _args);
                var serializedRequest = JsonConvert.SerializeObject(request);
                Trace.WriteLine(string.Format("Preparing request for featureflag: {0}", serializedRequest));

                var serviceLoc = FeatureFlagUtils.GetFeatureFlagUrl();
                InstallConfiguration installConfig = new InstallConfiguration();

                // An empty reply leaves downloadLink empty, so the step ends without updating.
                string data = RestUtils.SendPostRequest(serviceLoc, serializedRequest);
                Trace.WriteLine(string.Format("Getting response from featureflag: {0}", data));
                if (!string.IsNullOrEmpty(data))
                {
                    var featureFlags = JsonConvert.DeserializeObject<FeatureFlagResponse>(data);
                    // The configuration field is itself JSON text, so it is deserialized a second
                    // time.
                    installConfig = JsonConvert.DeserializeObject<InstallConfiguration>(featureFlags.configuration);

                    // Any difference triggers the update, not only a higher version. An empty
                    // Version never does.
                    if (installConfig.Version != localInstallerVer && !string.IsNullOrEmpty(installConfig.Version))
                    {
                        downloadLink = installConfig.InstallerExe;

                        // no download link => fall back
                        if (string.IsNullOrEmpty(downloadLink))
                        {
                            // _isPreProd picks the staging or the production section, and its
                            // "Installer" entry is used.
                            var settings = (_isPreProd) ? ConfigurationManager.GetSection("StagingSettings") as NameValueCollection
                                                        : ConfigurationManager.GetSection("ProdSettings") as NameValueCollection;
                            downloadLink = settings["Installer"];
                        }
                    }
                }

                if (!string.IsNullOrEmpty(downloadLink))
                {
                    //Download installer file to temp location
                    var installerPath = Path.Combine(_tmpFolder, InstallUtils.WcInstaller);
                    // The timeout is converted to milliseconds: one minute becomes 60000.
                    CommunicationUtils.DownloadToLocation(new Uri(downloadLink), installerPath, (int)_timeout.TotalMilliseconds);

                    // The new installer gets the rebuilt _args. WaitForExit is false so this
                    // process can exit at once.
                    var installerStep = new ExecuteCommandStep(installerPath, _args);
                    installerStep.WaitForExit = false;
                    installerStep.Perform();
                    // Ends this process with code 0 right after the start, so later steps and the
                    // caller's reporting never run.
                    Environment.Exit(0);
                }
            }
            catch (System.Exception e)
            {
                throw new DownloadException(e) {Step = this};
            }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Verifing installer version ...");
        }

        #endregion
    }
}
