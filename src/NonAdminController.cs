/*
 * Builds the per-user install and uninstall procedures as lazily yielded sequences of steps and
 * hands each to Controller.StepExecuter with the caller's cancel check. Both procedure methods are
 * iterators, so none of their body runs until the executer starts enumerating. That includes the
 * progress counter and the argument parsing. Each step object is created only when the enumeration
 * reaches it. RunInstallation and RunUninstall set CommunicationUtils.CurrentScenario first, then
 * run their procedure.
 */
namespace WebCompanionInstaller
{
    using System;
    using System.Collections.Generic;
    using WebCompanionInstaller.AppCore;
    using WebCompanionInstaller.Utils;

    /// <summary>
    /// The per-user install and uninstall (--nonadmin): Controller's procedures for one user and
    /// without admin rights, so per-user folders and no services, drivers, web protection or
    /// machine-wide registry. The steps that take args switch to HKCU and the per-user files on
    /// --nonadmin, so the args are passed through.
    /// </summary>
    internal static class NonAdminController
    {
        /// <summary>
        /// A parameterless check the caller supplies; the Run methods wrap it in a lambda to pass
        /// it to StepExecuter.
        /// </summary>
        internal delegate bool IsCanceledHandler();

        internal static IEnumerable<IInstallationStep> GetInstallationProcedure(UserSelection info, params string[] args)
        {
            // One temp folder serves the self-update, download and unzip steps, so the zip the
            // download leaves here is the file UnzipStep opens.
            string tmpFolder = System.IO.Path.GetTempPath();

            // Starts the install phase with 19 as the progress total; this runs on the first
            // MoveNext, not when the method is called.
            CommunicationUtils.InitProgressCounter(19, "Preparing for installing Web Companion");

            // With no selection the report fields for homepage and search are left as they were.
            if (info != null)
            {
                CommunicationUtils.ReportHomepageSearch(info.Homepage, info.Search);
            }

            var cmdarg = new CmdLineArgs(args);
            bool silent = cmdarg.CheckArg("silent");
            // bAllUsers holds the --preprod switch and is passed as preprod to both
            // RunWebCompanion steps below.
            bool bAllUsers = cmdarg.CheckArg("preprod");
            bool bStaging = cmdarg.CheckArg("staging");
            // "--geo=US" gives "US", a bare "--geo" gives an empty string, and no switch also
            // gives String.Empty, so geo is never null.
            string sGeo = cmdarg.CheckArg("geo") ? cmdarg.GetArgValue("geo") : String.Empty;
            // Any one of these five switches adds the thank-you step at the end.
            bool thankYou = cmdarg.CheckArg("thankyou") || cmdarg.CheckArg("tyff") || cmdarg.CheckArg("tyie") ||
                            cmdarg.CheckArg("tych") || cmdarg.CheckArg("tyed");
            // Computed once and shared by both launches of the installed program.
            string wcExe = System.IO.Path.Combine(InstallUtils.GetWcRunFolderNonAdmin(), "WebCompanion.exe");

            yield return new SelfUpdateInstallerStep(true, tmpFolder, args);

            yield return new GenerateInstallMachineIds(args);

            yield return new PrerequisitesStep();

            yield return new GetFeatureFlagDataStep(args);

            // The validator gets the downloaded file's path and a hash and accepts the file only
            // when ZipUtils.IsZipValid does.
            yield return new DownloadStep(true, tmpFolder, TimeSpan.FromMinutes(2), 4, args)
            {
                Validator = (filePath, hash) => ZipUtils.IsZipValid(filePath, hash)
            };

            // Must follow the download: it opens WebCompanion.zip in the same temp folder and
            // extracts it into the per-user install folder.
            yield return new UnzipStep(System.IO.Path.Combine(tmpFolder, "WebCompanion.zip"), InstallUtils.GetInstallFolderNonAdmin());

            // --runbundle picks the bundle-based uninstall step; otherwise the uninstall info step
            // is used.
            if (cmdarg.CheckArg("runbundle"))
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

            yield return new SaveFirefoxPathToRegistry(true, args);
            yield return new SaveStagingStateToRegistry(bStaging, args);

            yield return new UpdateInstalledRegistry(true, args);
            yield return new SaveRevertSettingsInfo(args);
            yield return new RemoveTempData();

            // The first launch carries the install flag plus the geo and search switches taken
            // from the command line.
            yield return new RunWebCompanion(wcExe)
                  {
                      silent = silent,
                      preprod = bAllUsers,
                      install = true,
                      geo = sGeo,
                      chromesearch = cmdarg.CheckArg("chromesearch"),
                      searchenbl = cmdarg.CheckArg("searchenbl"),
                      InitMessage = "Applying Selected Configuration ..."
                  };

            // The second launch sets afterinstall and WaitForExit to false, and carries the
            // featureassistant switch.
            yield return new RunWebCompanion(wcExe)
                  {
                      silent = silent,
                      preprod = bAllUsers,
                      afterinstall = true,
                      featureassistant = cmdarg.CheckArg("featureassistant"),
                      WaitForExit = false,
                      InitMessage = "Launching WC after install ..."
                  };

            if (thankYou)
            {
                yield return new LaunchThankYouPageStep(args);
            }

            // Created only if the enumeration gets past every earlier step.
            yield return new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Ok);
        }

        internal static IEnumerable<IInstallationStep> GetUnInstallationProcedure(UserSelection info, params string[] args)
        {
            // Starts the uninstall phase with 14 as the progress total, again only once
            // enumeration begins.
            CommunicationUtils.InitProgressCounter(14, "Preparing for removing Web Companion");

            if (info != null)
            {
                CommunicationUtils.ReportRestoreInfo(info.RestoreHomepage, info.RestoreSearch);
            }

            yield return new GenerateInstallMachineIds(args);
            // The process is stopped before the folders below are removed, so its files are not
            // held open.
            yield return new StopProcess(InstallUtils.WcProcessName);

            yield return new CreateUninstallFileStep(info, args);

            // Two named folders are removed under the same local app data parent, first the
            // process's and then the search folder.
            yield return new RemoveAppdataFolder(InstallUtils.GetLocalAppDataFolder(), InstallUtils.WcProcessName);
            yield return new RemoveAppdataFolder(InstallUtils.GetLocalAppDataFolder(), InstallUtils.SearchFolderName);
            yield return new RemoveFolder(InstallUtils.GetLocalAppDataWCFolder());
            yield return new RemoveFolder(InstallUtils.GetNonAdminOptionsFolder());
            yield return new RemoveFolder(InstallUtils.GetStartMenuPathNonAdmin());
            yield return new RemoveMelrariaEmptyDirectories(InstallUtils.GetLocalAppDataFolder());
            yield return new UpdateInstalledRegistry(false, args);
            yield return new RemoveUninstallInfoStep(args);

            // A null selection still reports; only a selection with DoNotReport set skips the
            // result report.
            if (info == null || !info.DoNotReport)
            {
                yield return new ReportUnInstallationResultStep(ReportUnInstallationResultStep.UnInstallState.Ok);
            }

            // Temp data goes before the final self-delete step.
            yield return new RemoveTempData();

            // The install folder holds the running installer, so it goes after the installer exits.
            yield return new SelfDeleteFolder(InstallUtils.fullPathToBeDeleted(InstallUtils.GetInstallFolderNonAdmin()),
                                              CommunicationUtils.DataCollector.Version != "1.0.0.0");
        }

        internal static int RunInstallation(IsCanceledHandler isCanceled, UserSelection info, params string[] args)
        {
            // Set before the first step runs, so anything reading CurrentScenario during the run
            // sees Install.
            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Install;

            return Controller.StepExecuter(GetInstallationProcedure(info, args), () => isCanceled(), bInterruptOnReportError: false);
        }

        internal static int RunUninstall(IsCanceledHandler isCanceled, UserSelection info, params string[] args)
        {
            // Same as the install path, with Uninstall as the scenario.
            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Uninstall;

            return Controller.StepExecuter(GetUnInstallationProcedure(info, args), () => isCanceled(), bInterruptOnReportError: false);
        }
    }
}
