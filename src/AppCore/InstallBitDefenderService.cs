/*
 * An installation step that, depending on a constructor flag, either sets up or tears down the
 * web-protection service named by ServiceName. On install, it first writes the registry settings
 * (passing the preprod flag), then registers the executable from the given folder through
 * ExecuteInstallService and starts it with sc start. On uninstall, it removes the service through
 * UnInstallService and then deletes the registry settings. Any failure in either path is rethrown
 * as the command exception attached to this step.
 */
using System.IO;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Install: writes the web-protection registry, then registers and starts the DCI service from
    /// the service folder. Uninstall: stops and deletes the service and removes that registry.
    /// </summary>
    class InstallBitDefenderService : IInstallationStep
    {
        /// <summary>
        /// Both the install and the uninstall paths use this name, so the service that is created
        /// and the one that is removed are the same.
        /// </summary>
        internal static string ServiceName { get { return "DCIService"; } }
        internal static string ExeName { get { return StringUtils.DCIServiceEXEName; } }

        private string DisplayName { get { return "DCI Service"; } }

        /// <summary>
        /// Read only on install; the uninstall path does not use the folder.
        /// </summary>
        private readonly string _serviceFolder;
        private readonly bool _isUninstall;
        private readonly bool _isPreProd;

        public InstallBitDefenderService(string serviceFolder, bool isUninstall, params string[] args)
        {
            _serviceFolder = serviceFolder;
            _isUninstall = isUninstall;
            // Read once from the arguments and used only as the argument to
            // GenerateWebProtectionRegistry on install.
            _isPreProd = new CmdLineArgs(args).CheckArg("preprod");
        }

        #region IInstallationStep Members

        public string StepName
        {
            get { return _isUninstall ? "UnInstallBitDefenderService" : "InstallBitDefenderService"; }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, _isUninstall ? "Removing web protection service ..." : "Installing web protection service ...");
        }

        public void Perform()
        {
            try
            {
                if (_isUninstall)
                {
                    new UnInstallService(ServiceName, ExeName, true).Perform();
                    // The registry settings are removed after the service, which reverses the
                    // install order.
                    InstallUtils.RemoveWebProtectionRegistry();
                }
                else
                {
                    InstallUtils.GenerateWebProtectionRegistry(_isPreProd);
                    new ExecuteInstallService(Path.Combine(_serviceFolder, ExeName), ServiceName, DisplayName, null).Perform();
                    // A registered service does not run until it is started. Each sc call here is
                    // waited for, so an exception at any stage skips the calls that follow.
                    new ExecuteCommandStep(StringUtils.SCEXEName, "start", ServiceName) { HideWindow = true }.Perform();
                }
            }
            catch (System.Exception ex)
            {
                throw new ExecuteCommandException(ex) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, _isUninstall ? "Web protection service has been removed" : "Web protection service has been installed", true);
        }

        #endregion
    }
}
