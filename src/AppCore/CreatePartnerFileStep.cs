using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Writes Partner.txt and ServicePartnerInfo.txt with the partner and campaign into the options
    /// folder (the per-user one with --nonadmin). A run without its own partner or campaign keeps
    /// those of the ServicePartnerInfo.txt already there (--enablewp copies it from the per-user
    /// install). When the installer's process name carries a tracking id, it also fetches the
    /// tracking parameters, and, except with --nonadmin, writes the all-users TrackingData.txt.
    /// </summary>
    class CreatePartnerFileStep : IInstallationStep
    {
        private readonly CmdLineArgs _cmdArgs;

        public CreatePartnerFileStep(params string[] args)
        {
            _cmdArgs = new CmdLineArgs(args);
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return "CreatePartnerFile"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating partner information ...");
        }

        public void Perform()
        {
            try
            {
                var optionsFolder = _cmdArgs.CheckArg("nonadmin") ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                var partnerInfo = new PartnerInfo
                {
                    Partner = CommunicationUtils.DataCollector.Partner ?? string.Empty,
                    Campaign = CommunicationUtils.DataCollector.Campaign ?? string.Empty
                };
                var servicePartnerFile = Path.Combine(optionsFolder, StringUtils.ServicePartnerInfoTxtFileName);
                if (partnerInfo.Partner.Length == 0 && partnerInfo.Campaign.Length == 0 && File.Exists(servicePartnerFile))
                {
                    partnerInfo = JsonConvert.DeserializeObject<PartnerInfo>(File.ReadAllText(servicePartnerFile));
                }
                var json = JsonConvert.SerializeObject(partnerInfo);

                Directory.CreateDirectory(optionsFolder);
                File.WriteAllText(Path.Combine(optionsFolder, StringUtils.PartnerTxtFileName), json);
                File.WriteAllText(servicePartnerFile, json);

                var trackingId = InstallUtils.ProcessTrackingId(Process.GetCurrentProcess().ProcessName);
                if (!string.IsNullOrEmpty(trackingId))
                {
                    CommunicationUtils.TrackingData = InstallUtils.GetKeyValuePairFromTrackingId(trackingId);
                    if (!_cmdArgs.CheckArg("nonadmin"))
                    {
                        InstallUtils.CreateTrackingDataFile();
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new CreatePartnerException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Partner information has been created", true);
        }

        #endregion
    }
}
