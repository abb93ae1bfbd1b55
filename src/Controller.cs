/*
 * Builds the ordered step lists for installing, updating, updating one component, uninstalling and
 * enabling web protection, and runs them. Each Get...Procedure method is a lazy iterator. Its
 * setup code and every condition run only as StepExecuter enumerates it, so a condition sees the
 * state left by the steps already performed. The Run... methods set
 * CommunicationUtils.CurrentScenario first, then pass the procedure to StepExecuter with
 * bInterruptOnReportError set to false. StepExecuter drives each step through Init, Perform and
 * Report in turn and maps the outcome to 0, 1 or -1.
 */
namespace WebCompanionInstaller
{
    using System;
    using System.Collections.Generic;
    using WebCompanionInstaller.AppCore;
    using WebCompanionInstaller.Exception;
    using WebCompanionInstaller.Utils;

    internal static class Controller
    {
        /// <summary>
        /// Polled by StepExecuter before each step; returning true stops the run with result 1.
        /// </summary>
        internal delegate bool IsCanceledHandler();

        /// <summary>
        /// Update procedure: stops the running app, then downloads and validates the package and
        /// unzips it. It reinstalls services, rewrites config, registry and uninstall data, then
        /// launches the app twice. Nothing in the body runs until enumeration starts, including the
        /// progress counter setup.
        /// </summary>
        internal static IEnumerable<IInstallationStep> GetUpdateProcedure(UserSelection info, params string[] args)
        {
            string tmpFolder = System.IO.Path.GetTempPath();

            CommunicationUtils.InitProgressCounter(16, "Preparing for upgrading Web Companion");

            // The owner name is lower-cased so the substring tests ignore case. A name containing
            // system in any of the listed spellings sets asUser, e.g. "nt authority\system" gives
            // true, while an ordinary account name gives false.
            var owner = ProcessAsUser.GetProcessOwner(System.Diagnostics.Process.GetCurrentProcess().Id).ToLower();
            bool asUser = owner.Contains("system") || owner.Contains("système") || owner.Contains("sistema") || owner.Contains("система");
            System.Diagnostics.Trace.WriteLine("WebCompanionInstaller owner=" + owner);
            System.Diagnostics.Trace.WriteLine("AsUser=" + asUser);

            // CheckArg only tests whether a key is present. Values come from GetArgValue, which is
            // read only when the key exists, so sUserName stays empty otherwise.
            var cmdarg = new CmdLineArgs(args);
            bool isPreprod = cmdarg.CheckArg("preprod");
            bool webProtection = cmdarg.CheckArg("webprotection");

            String sUserName = String.Empty;
            if (cmdarg.CheckArg("username"))
            {
                sUserName = cmdarg.GetArgValue("username");
            }

            // A null info skips the homepage and search report; no step below receives info.
            if (info != null)
            {
                CommunicationUtils.ReportHomepageSearch(info.Homepage, info.Search);
            }

            // Yielded first, so it is performed before the IsWebProtection checks below, which are
            // evaluated only when the iterator resumes.
            yield return new GetFeatureFlagDataStep(args);

            // Needs both the webprotection argument and the collector flag. With both set,
            // UpdateBitDefenderService is yielded here with true and again near the end with
            // false.
            if (webProtection && CommunicationUtils.ServiceDataCollector.IsWebProtection)
            {
                yield return new UpdateBitDefenderService(InstallUtils.GetServiceRunFolder(), true, args);
            }

            yield return new UpdatePrerequisiteStep(args);

            yield return new GenerateInstallMachineIds(args);
            yield return new StopProcess(InstallUtils.WcProcessName);

            // The validator checks the downloaded file against its hash through ZipUtils. The
            // update uses a 10-minute timeout and 10 as the fourth argument, while the install
            // procedure passes 2 minutes and 4.
            var fileDownloader = new DownloadStep(false, tmpFolder, TimeSpan.FromMinutes(10), 10, args);
            fileDownloader.Validator = (filePath, hash) => ZipUtils.IsZipValid(filePath, hash);

            yield return fileDownloader;

            // Removed before unzipping; the same service is reinstalled later in this procedure by
            // InstallIeSearchService and started with sc.exe.
            yield return new UnInstallService(InstallIeSearchService.ServiceName, InstallIeSearchService.ExeName, true);

            // The archive path combines the same temp folder given to DownloadStep, so the unzip
            // expects the download to be there as WebCompanion.zip.
            yield return new UnzipStep(System.IO.Path.Combine(tmpFolder, "WebCompanion.zip"), InstallUtils.GetInstallFolder());

            // Captured by the lambda below; it stays null unless RemoveUninstallInfoStep invokes
            // its InstalledDate callback.
            string installedDate = null;

            yield return new CreateConfigFile(args);
            yield return new ChangePlatformInfoFileStep(args);

            if (CommunicationUtils.ServiceDataCollector.IsWebProtection)
            {
                yield return new SaveWPPathToRegistry(false, args);
            }

            yield return new SaveFirefoxPathToRegistry(false, args);
            // The iterator resumes only after this step's Init, Perform and Report. A date
            // delivered through the callback in any of those calls is therefore already stored in
            // installedDate when the next object initializer reads it.
            yield return new RemoveUninstallInfoStep()
            {
                Installed = new RemoveUninstallInfoStep.InstalledDate(iDate =>
                {
                    installedDate = iDate;
                })
            };
            // installedDate is read at construction, which happens on the next MoveNext, so this
            // step carries the date captured by the previous step.
            yield return new UninstallInfoStep()
            {
                InstalledDate = installedDate
            };

            // Checked here and again after the search service steps; each check runs at the moment
            // the iterator reaches it.
            if (InstallUtils.CheckIfVPNServiceExists())
            {
                yield return new InstallVPNDrivers(false);               
            }

            yield return new InstallIeSearchService(InstallUtils.GetWcRunFolder());
            // Starts the freshly installed service through sc.exe with the arguments start and the
            // service name, with its window hidden.
            yield return new ExecuteCommandStep("sc.exe", "start", InstallIeSearchService.ServiceName)
            {
                HideWindow = true
            };

            if (InstallUtils.CheckIfVPNServiceExists())
            {
                yield return new InstallVPNService(InstallUtils.GetWcRunFolder());
                yield return new ExecuteCommandStep("sc.exe", "start", InstallVPNService.ServiceName)
                {
                    HideWindow = true
                };
            }

            // Evaluated after the download and install steps. With the webprotection argument the
            // service is updated; otherwise it is installed and the blacklist, notification
            // blacklist and whitelist files are created with false.
            if (CommunicationUtils.ServiceDataCollector.IsWebProtection)
            {
                if (webProtection)
                {
                    yield return new UpdateBitDefenderService(InstallUtils.GetServiceRunFolder(), false, args);
                }
                else
                {
                    yield return new InstallBitDefenderService(InstallUtils.GetServiceRunFolder(), false, args);
                    yield return new CreateBlacklistFileStep(false);
                    yield return new CreateNotificationBlacklistFileStep(false);
                    yield return new CreateWhitelistFileStep(false);
                }
            }

            yield return new SaveDeepLinkingRegistry(System.IO.Path.Combine(InstallUtils.GetWcRunFolder(), "WebCompanion.exe"));

            // First launch is silent with update set; unlike the second launch it leaves
            // WaitForExit at its default.
            yield return new RunWebCompanion(System.IO.Path.Combine(InstallUtils.GetWcRunFolder(), "WebCompanion.exe"))
                  {
                      silent = true,
                      preprod = isPreprod,
                      update = true,
                      InitMessage = "Applying update for distributed components..."
                  };

            // Second launch uses the constructor with an empty second argument, does not wait for
            // exit, and passes asUser and sUserName to the launch step.
            yield return new RunWebCompanion(System.IO.Path.Combine(InstallUtils.GetWcRunFolder(), "WebCompanion.exe"), "")
                  {
                      preprod = isPreprod,
                      AsUser = asUser,
                      afterupdate = true,
                      WaitForExit = false,
                      UserName = sUserName,
                      InitMessage = "Launching WC after update..."
                  };


            // Reached only if every earlier step finished without an InstallationException and no
            // cancel was seen, so the Ok result is reported last.
            yield return new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Ok);
        }

        /// <summary>
        /// Smaller update: it stops the app, downloads a package and unzips it into the run folder.
        /// It then launches the app once with componentupdate set, without waiting. info is not
        /// used.
        /// </summary>
        internal static IEnumerable<IInstallationStep> GetComponentUpdateProcedure(UserSelection info,
                                                                                   params string[] args)
        {
            string tmpFolder = System.IO.Path.GetTempPath();

            CommunicationUtils.InitProgressCounter(7, "Preparing for upgrading component of Web Companion");

            var owner = ProcessAsUser.GetProcessOwner(System.Diagnostics.Process.GetCurrentProcess().Id).ToLower();
            bool asUser = owner.Contains("system") || owner.Contains("système") || owner.Contains("sistema") || owner.Contains("система");
            System.Diagnostics.Trace.WriteLine("WebCompanionInstaller owner=" + owner);
            System.Diagnostics.Trace.WriteLine("AsUser=" + asUser);

            var cmdarg = new CmdLineArgs(args);
            bool isPreprod = cmdarg.CheckArg("preprod");

            String sUserName = String.Empty;
            if (cmdarg.CheckArg("username"))
            {
                sUserName = cmdarg.GetArgValue("username");
            }

            yield return new GetFeatureFlagDataStep(args);

            yield return new GenerateInstallMachineIds(args);
            yield return new StopProcess(InstallUtils.WcProcessName);

            var fileDownloader = new DownloadStep(false, tmpFolder, TimeSpan.FromMinutes(10), 10, args);
            fileDownloader.Validator = (filePath, hash) => ZipUtils.IsZipValid(filePath, hash);

            yield return fileDownloader;

            // Unlike the full update, the archive is InstallUtils.SearchModulePackageName and is
            // extracted into the run folder rather than the install folder.
            yield return new UnzipStep(System.IO.Path.Combine(tmpFolder, InstallUtils.SearchModulePackageName), InstallUtils.GetWcRunFolder());

            // A single launch combines silent, componentupdate and asUser; no waiting launch comes
            // before it.
            yield return new RunWebCompanion(System.IO.Path.Combine(InstallUtils.GetWcRunFolder(), "WebCompanion.exe"), "")
                  {
                      silent = true,
                      preprod = isPreprod,
                      componentupdate = true,
                      AsUser = asUser,
                      WaitForExit = false,
                      UserName = sUserName,
                      InitMessage = "Launching WC after update..."
                  };

            yield return new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Ok);
        }

        /// <summary>
        /// Uninstall procedure: stops the app and writes an uninstall file. It removes services,
        /// drivers, folders, the shortcut and registry data, then reports the result. It ends with
        /// the install folder's self-delete step.
        /// </summary>
        internal static IEnumerable<IInstallationStep> GetUnInstallationProcedure(UserSelection info,
                                                                                  params string[] args)
        {
            CommunicationUtils.InitProgressCounter(16, "Preparing for removing Web Companion");

            // Restore choices are reported only when info is present.
            if (info != null)
            {
                CommunicationUtils.ReportRestoreInfo(info.RestoreHomepage, info.RestoreSearch);
            }

            var cmdarg = new CmdLineArgs(args);

            yield return new GenerateInstallMachineIds(args);
            yield return new StopProcess(InstallUtils.WcProcessName);

            // Receives info as passed in, which this method allows to be null.
            yield return new CreateUninstallFileStep(info, args);

            // InstallBitDefenderService is yielded with true when web protection is installed, and
            // again near the end if the service run folder still exists. Both conditions are read
            // when the iterator reaches them.
            if (InstallUtils.CheckIfWebProtectionInstalled())
            {
                yield return new InstallBitDefenderService(InstallUtils.GetServiceRunFolder(), true, args);
            }

            yield return new UnInstallService(InstallIeSearchService.ServiceName, InstallIeSearchService.ExeName, true);

            // The VPN service is uninstalled before InstallVPNDrivers(true) runs.
            if (InstallUtils.CheckIfVPNServiceExists())
            {
                yield return new UnInstallService(InstallVPNService.ServiceName, InstallVPNService.ExeName, true);
                yield return new InstallVPNDrivers(true);   
            }

            yield return new RemoveAppdataFolder(InstallUtils.GetLocalAppDataFolder(), InstallUtils.WcProcessName);
            yield return new RemoveAppdataFolder(InstallUtils.GetLocalAppDataFolder(), InstallUtils.SearchFolderName);
            yield return new RemoveFolder(InstallUtils.GetLocalAppDataWCFolder());
            yield return new RemoveFolder(InstallUtils.GetRoamingAppDataWCFolder());
            yield return new RemoveShortcut();
            yield return new RemoveFolder(InstallUtils.GetWCProgramDataFolder());
            yield return new RemoveFolder(InstallUtils.GetSearchProgramDataFolder());
            // Comes after the RemoveFolder steps above and receives the program data, roaming and
            // local app data locations.
            yield return new RemoveMelrariaEmptyDirectories(InstallUtils.GetMelrariaProgramDataFolder(), InstallUtils.GetRoamingAppDataMelrariaFolder(), InstallUtils.GetLocalAppDataFolder());
            yield return new UpdateInstalledRegistry(false, args);
            yield return new RemoveUninstallInfoStep(args);

            // Checked at this point, after all the removal steps above have run; a run folder
            // still present leads to a second InstallBitDefenderService step with true.
            if (System.IO.Directory.Exists(InstallUtils.GetServiceRunFolder()))
            {
                yield return new InstallBitDefenderService(InstallUtils.GetServiceRunFolder(), true, args);
            }

            // Reports unless the caller set DoNotReport; a null info counts as report.
            if (info == null || !info.DoNotReport)
            {
                yield return new ReportUnInstallationResultStep(ReportUnInstallationResultStep.UnInstallState.Ok);
            }

            // Temp data, registry and deep-linking entries are removed after the result report.
            yield return new RemoveTempData();
            yield return new RemoveRegistry();
            yield return new RemoveDeepLinkingRegistry();

            // Last step, so every other step has run before it. The second argument is true for
            // any collector version other than 1.0.0.0.
            yield return new SelfDeleteFolder(InstallUtils.fullPathToBeDeleted(InstallUtils.GetInstallFolder()),
                                              CommunicationUtils.DataCollector.Version != "1.0.0.0");
        }

        /// <summary>
        /// Fresh install: checks prerequisites, then downloads and unzips the package and installs
        /// services. It writes partner, install, platform and language files plus registry data,
        /// then launches the app twice and optionally opens the thank-you page.
        /// </summary>
        internal static IEnumerable<IInstallationStep> GetInstallationProcedure(UserSelection info,params string[] args)
        {
            string tmpFolder = System.IO.Path.GetTempPath();

            CommunicationUtils.InitProgressCounter(15, "Preparing for installing Web Companion");

            if (info != null)
            {
                CommunicationUtils.ReportHomepageSearch(info.Homepage, info.Search);
            }

            var cmdarg = new CmdLineArgs(args);
            // Each flag is true only when its argument is present; geo is read only if present and
            // otherwise stays empty.
            bool silent = cmdarg.CheckArg("silent");
            bool chromeSearch = cmdarg.CheckArg("chromesearch");
            bool searchEnbl = cmdarg.CheckArg("searchenbl");
            bool isPreprod = cmdarg.CheckArg("preprod");
            bool skipInstallWSC = cmdarg.CheckArg("skiphms");

            bool bRunBundle = cmdarg.CheckArg("runbundle");

            String sGeo = String.Empty;
            bool featureAssistant = cmdarg.CheckArg("featureassistant");
            bool bStaging = cmdarg.CheckArg("staging");
            if (cmdarg.CheckArg("geo"))
            {
                sGeo = cmdarg.GetArgValue("geo");
            }

            bool thankYou = cmdarg.CheckArg("thankyou");
            bool thankYouFirefox = cmdarg.CheckArg("tyff");
            bool thankYouIe = cmdarg.CheckArg("tyie");
            bool thankYouChrome = cmdarg.CheckArg("tych");
            bool thankYouEdge = cmdarg.CheckArg("tyed");

            // Unlike update, machine ids are generated first, and PrerequisitesStep runs before
            // the feature flag data is fetched.
            yield return new GenerateInstallMachineIds(args);

            yield return new PrerequisitesStep();

            yield return new GetFeatureFlagDataStep(args);

            // Shorter timeout of 2 minutes, and 4 as the fourth argument, compared with the 10 and
            // 10 used by update and enable web protection.
            var fileDownloader = new DownloadStep(false, tmpFolder, TimeSpan.FromMinutes(2), 4, args);
            fileDownloader.Validator = (filePath, hash) => ZipUtils.IsZipValid(filePath, hash);
            
            yield return fileDownloader;

            yield return new UnzipStep(System.IO.Path.Combine(tmpFolder, "WebCompanion.zip"), InstallUtils.GetInstallFolder());

            yield return new InstallIeSearchService(InstallUtils.GetWcRunFolder());

            // Evaluated after the download and unzip. The list files are created with true here,
            // whereas the update procedure passes false.
            if (CommunicationUtils.ServiceDataCollector.IsWebProtection)
            {
                yield return new InstallBitDefenderService(InstallUtils.GetServiceRunFolder(), false, args);
                yield return new CreateBlacklistFileStep(true);
                yield return new CreateNotificationBlacklistFileStep(true);
                yield return new CreateWhitelistFileStep(true);
            }

            // runbundle selects UninstallByBundleStep instead of UninstallInfoStep; exactly one of
            // the two is yielded.
            if (bRunBundle)
            {
                yield return new UninstallByBundleStep(args);
            }
            else
            {
                yield return new UninstallInfoStep(args);
            }

            yield return new CreatePartnerFileStep(args);

            yield return new CreateInstallTxtFile(info, args);

            yield return new CreatePlatformInfoFileStep(args);

            yield return new CreateLanguageFileStep(args);
            yield return new CreateTrustedSites();

            yield return new SaveFirefoxPathToRegistry(true, args);

            yield return new SaveStagingStateToRegistry(bStaging, args);

            // UpdateInstalledRegistry gets true here and false in the uninstall procedure.
            yield return new UpdateInstalledRegistry(true);
            yield return new SaveRevertSettingsInfo(args);
            // Placed after the unzip, which reads its archive from the temp folder.
            yield return new RemoveTempData();

            yield return new SaveDeepLinkingRegistry(System.IO.Path.Combine(InstallUtils.GetWcRunFolder(), "WebCompanion.exe"));

            // First launch sets install and passes the command-line selections silent, preprod,
            // geo, chromesearch and searchenbl.
            yield return new RunWebCompanion(System.IO.Path.Combine(InstallUtils.GetWcRunFolder(), "WebCompanion.exe"))
                  {
                      silent = silent,
                      preprod = isPreprod,
                      install = true,
                      geo = sGeo,
                      chromesearch = chromeSearch,
                      searchenbl = searchEnbl,
                      InitMessage = "Applying Selected Configuration ..."
                  };

            // Second launch sets afterinstall and featureassistant and does not wait for exit.
            // Unlike update, it passes no asUser or username.
            yield return new RunWebCompanion(System.IO.Path.Combine(InstallUtils.GetWcRunFolder(), "WebCompanion.exe"))
                  {
                      silent = silent,
                      preprod = isPreprod,
                      afterinstall = true,
                      featureassistant = featureAssistant,
                      WaitForExit = false,
                      InitMessage = "Launching WC after install ..."
                  };

            // Any one of the five thank-you flags yields the page step once.
            if (thankYou || thankYouFirefox || thankYouIe || thankYouChrome || thankYouEdge)
            {
                yield return new LaunchThankYouPageStep(args);
            }

            yield return new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Ok);
        }

        /// <summary>
        /// Enumerates the procedure and checks isCanceled before each step. It calls Init and
        /// Report through SafeCallInterruptable and calls Perform directly. It returns 1 on cancel,
        /// -1 when an InstallationException escapes and 0 when the sequence ends. Because
        /// procedures are lazy, their setup code and step constructors also run inside the try.
        /// Exceptions of other types propagate to the caller.
        /// </summary>
        internal static int StepExecuter(IEnumerable<IInstallationStep> procedure,
                                         IsCanceledHandler isCanceled,
                                         bool bInterruptOnReportError = true)
        {
            try
            {
                foreach (IInstallationStep step in procedure)
                {
                    // MoveNext has already built the next step, so a cancel leaves that step
                    // created but never initialized or performed. No check follows the last step.
                    if (isCanceled())
                    {
                        return 1;
                    }
                    InstallUtils.SafeCallInterruptable(bInterruptOnReportError, () => step.Init());
                    // Perform is not wrapped, so an InstallationException from it goes to the
                    // catch below and no later step is created.
                    step.Perform();
                    InstallUtils.SafeCallInterruptable(bInterruptOnReportError, () => step.Report());
                }
            }
            catch (InstallationException ex)
            {
                // The exception reports itself with false passed, regardless of
                // bInterruptOnReportError.
                InstallUtils.SafeCallInterruptable(false, () => ex.Report());
                return -1;
            }

            return 0;
        }

        internal static int RunUninstall(IsCanceledHandler isCanceled, UserSelection info, params string[] args)
        {
            // The scenario is set before StepExecuter creates any step of the procedure.
            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Uninstall;

            return StepExecuter(GetUnInstallationProcedure(info, args), isCanceled, bInterruptOnReportError: false);
        }

        internal static int RunInstallation(IsCanceledHandler isCanceled,
                                            UserSelection info,
                                            params string[] args)
        {
            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Install;

            return StepExecuter(GetInstallationProcedure(info, args), isCanceled, bInterruptOnReportError: false);
        }

      public static int RunUpdate( IsCanceledHandler isCanceled, UserSelection info, params string[] args )
      {
         CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Update;

         return StepExecuter( GetUpdateProcedure( info, args ), isCanceled, bInterruptOnReportError: false );
      }

        public static int RunComponentUpdate(IsCanceledHandler isCanceled, UserSelection info, params string[] args)
        {
            // Uses the Update scenario, as RunUpdate does.
            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Update;

            return StepExecuter(GetComponentUpdateProcedure(info, args), isCanceled, bInterruptOnReportError: false);
        }


      public static int RunEnableWP( IsCanceledHandler isCanceled, UserSelection info, params string[] args )
      {
         // Enabling web protection runs under the Install scenario.
         CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Install;

         return StepExecuter( GetEnableWPProcedure( info, args ), isCanceled, bInterruptOnReportError: false );
      }

      /// <summary>
      /// Enable-web-protection procedure: stops the app and copies four option files from the app
      /// data options folder to the options folder. It clears per-user folders and the shortcut and
      /// runs ReplaceRegistryLocationStep. It then reinstalls from a fresh download, with VPN
      /// drivers and services installed unconditionally, and launches the app twice as update does.
      /// </summary>
      internal static IEnumerable<IInstallationStep> GetEnableWPProcedure( UserSelection info, params string[] args )
      {
         string tmpFolder = System.IO.Path.GetTempPath();

         CommunicationUtils.InitProgressCounter( 15, "Preparing for enabling Web Protection" );

         var owner = ProcessAsUser.GetProcessOwner( System.Diagnostics.Process.GetCurrentProcess().Id ).ToLower();
         bool asUser = owner.Contains( "system" ) || owner.Contains( "système" ) || owner.Contains( "sistema" ) || owner.Contains( "система" );
         System.Diagnostics.Trace.WriteLine( "WebCompanionInstaller owner=" + owner );
         System.Diagnostics.Trace.WriteLine( "AsUser=" + asUser );

         var cmdarg = new CmdLineArgs( args );
         bool isPreprod = cmdarg.CheckArg( "preprod" );

         String sUserName = String.Empty;
         if ( cmdarg.CheckArg( "username" ) )
         {
            sUserName = cmdarg.GetArgValue( "username" );
         }

         // Here the app is stopped before prerequisites and feature flag data, whereas update
         // fetches flag data first.
         yield return new StopProcess( InstallUtils.WcProcessName );

         //Add all prerequisites
         yield return new UpdatePrerequisiteStep( args );

         // GET FLAG DATA
         yield return new GetFeatureFlagDataStep( args );

         // The copies run before CreatePartnerFileStep and CreatePlatformInfoFileStep, and before
         // the per-user folders are removed.
         yield return new FileCopyStep( System.IO.Path.Combine( InstallUtils.GetAppDataOptionsFolder(), "Language.txt" ), System.IO.Path.Combine( InstallUtils.GetOptionsFolder(), "Language.txt" ) );
         yield return new FileCopyStep( System.IO.Path.Combine( InstallUtils.GetAppDataOptionsFolder(), "Statistics.txt" ), System.IO.Path.Combine( InstallUtils.GetOptionsFolder(), "Statistics.txt" ) );
         yield return new FileCopyStep( System.IO.Path.Combine( InstallUtils.GetAppDataOptionsFolder(), "install.txt" ), System.IO.Path.Combine( InstallUtils.GetOptionsFolder(), "install.txt" ) );
         yield return new FileCopyStep( System.IO.Path.Combine( InstallUtils.GetAppDataOptionsFolder(), "ServicePartnerInfo.txt" ), System.IO.Path.Combine( InstallUtils.GetOptionsFolder(), "ServicePartnerInfo.txt" ) );

         yield return new CreatePartnerFileStep( args );
         yield return new CreatePlatformInfoFileStep( args );
         yield return new RemoveUninstallInfoStep( args );

         yield return new RemoveAppdataFolder( InstallUtils.GetLocalAppDataFolder(), InstallUtils.WcProcessName );

         yield return new RemoveFolder( InstallUtils.GetRoamingAppDataWCFolder() );

         yield return new RemoveShortcut();

         yield return new RemoveMelrariaEmptyDirectories( InstallUtils.GetRoamingAppDataMelrariaFolder(), InstallUtils.GetLocalAppDataFolder() );

         yield return new ReplaceRegistryLocationStep();

         // Same 10-minute timeout, fourth argument and validator as update, set through an object
         // initializer.
         yield return new DownloadStep( false, tmpFolder, TimeSpan.FromMinutes( 10 ), 10, args )
         {
            Validator = (filePath, hash) => ZipUtils.IsZipValid( filePath, hash )
         };

         yield return new UnzipStep( System.IO.Path.Combine( tmpFolder, "WebCompanion.zip" ), InstallUtils.GetInstallFolder() );

         // VPN drivers and service are installed here without the CheckIfVPNServiceExists test
         // that update uses.
         yield return new InstallVPNDrivers( false );

         yield return new InstallIeSearchService( InstallUtils.GetWcRunFolder() );
         yield return new ExecuteCommandStep( "sc.exe", "start", InstallIeSearchService.ServiceName )
         {
            HideWindow = true
         };
         yield return new InstallVPNService( InstallUtils.GetWcRunFolder() );
         yield return new ExecuteCommandStep( "sc.exe", "start", InstallVPNService.ServiceName )
         {
            HideWindow = true
         };

         // Flag read after the download and service steps; list files are created with true, as in
         // install.
         if ( CommunicationUtils.ServiceDataCollector.IsWebProtection )
         {
            yield return new InstallBitDefenderService( InstallUtils.GetServiceRunFolder(), false, args );
            yield return new CreateBlacklistFileStep( true );
            yield return new CreateNotificationBlacklistFileStep( true );
            yield return new CreateWhitelistFileStep( true );
         }

         yield return new UninstallInfoStep( args );

         // Same two launches as update: a silent run with update set, then an afterupdate run that
         // does not wait and passes asUser and the username.
         yield return new RunWebCompanion( System.IO.Path.Combine( InstallUtils.GetWcRunFolder(), "WebCompanion.exe" ) )
         {
            silent = true,
            preprod = isPreprod,
            update = true,
            InitMessage = "Applying update for distributed components..."
         };

         yield return new RunWebCompanion( System.IO.Path.Combine( InstallUtils.GetWcRunFolder(), "WebCompanion.exe" ), "" )
         {
            preprod = isPreprod,
            AsUser = asUser,
            afterupdate = true,
            WaitForExit = false,
            UserName = sUserName,
            InitMessage = "Launching WC after update..."
         };


         yield return new ReportInstallationResultStep( ReportInstallationResultStep.InstallState.Ok );
      }
   }
}
