/*
 * Checks the per-user controller: the exact step order of its install and uninstall procedures,
 * and where it writes its installed mark. Procedures are compared by step type, so a step added,
 * removed or moved in NonAdminController fails these tests. The registry test runs inside a
 * ProductRegistryScope that is disposed after its checks.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using WebCompanionInstaller.AppCore;
using WebCompanionInstaller.Utils;
using Xunit;

namespace WebCompanionInstaller.Tests
{
    public class NonAdminControllerTests
    {
        [Fact]
        public void InstallProcedureIsPerUserAndRunsNoServiceOrWebProtectionStep()
        {
            // Built with no user selection. The expected list holds no service or web-protection
            // step, and RunWebCompanion appears twice.
            var steps = NonAdminController.GetInstallationProcedure(null, "--nonadmin").Select(step => step.GetType());

            Assert.Equal(new[]
            {
                typeof(SelfUpdateInstallerStep), typeof(GenerateInstallMachineIds), typeof(PrerequisitesStep),
                typeof(GetFeatureFlagDataStep), typeof(DownloadStep), typeof(UnzipStep), typeof(UninstallInfoStep),
                typeof(CreatePartnerFileStep), typeof(CreateInstallTxtFile), typeof(CreatePlatformInfoFileStep),
                typeof(CreateLanguageFileStep), typeof(SaveFirefoxPathToRegistry), typeof(SaveStagingStateToRegistry),
                typeof(UpdateInstalledRegistry), typeof(SaveRevertSettingsInfo), typeof(RemoveTempData),
                typeof(RunWebCompanion), typeof(RunWebCompanion), typeof(ReportInstallationResultStep)
            }, steps);
        }

        [Fact]
        public void UninstallProcedureRemovesThePerUserFilesAndSkipsTheReportWhenAsked()
        {
            // With DoNotReport set, no report step is produced and the list ends with
            // SelfDeleteFolder.
            var steps = NonAdminController.GetUnInstallationProcedure(new UserSelection { DoNotReport = true }, "--uninstall", "--nonadmin")
                                          .Select(step => step.GetType());

            Assert.Equal(new[]
            {
                typeof(GenerateInstallMachineIds), typeof(StopProcess), typeof(CreateUninstallFileStep),
                typeof(RemoveAppdataFolder), typeof(RemoveAppdataFolder), typeof(RemoveFolder), typeof(RemoveFolder),
                typeof(RemoveFolder), typeof(RemoveMelrariaEmptyDirectories), typeof(UpdateInstalledRegistry),
                typeof(RemoveUninstallInfoStep), typeof(RemoveTempData), typeof(SelfDeleteFolder)
            }, steps);
        }

        [Fact]
        public void InstalledMarkGoesToTheUserRegistry()
        {
            using (new ProductRegistryScope())
            {
                // Only UpdateInstalledRegistry is picked out of the built procedure and performed.
                NonAdminController.GetInstallationProcedure(null, "--nonadmin").OfType<UpdateInstalledRegistry>().Single().Perform();

                using (var user = Registry.CurrentUser.OpenSubKey(ProductRegistryScope.ProductKey))
                {
                    // Installed is stored as the integer 1, while IsNonAdmin is the string "True".
                    Assert.Equal(1, user.GetValue("Installed"));
                    Assert.Equal("True", user.GetValue("IsNonAdmin"));
                }
                // Nothing is written under the machine hive.
                Assert.Null(Registry.LocalMachine.OpenSubKey(ProductRegistryScope.ProductKey));
            }
        }
    }
}
