/*
 * Performs single steps taken from Controller's and NonAdminController's procedures inside a
 * sandbox, then checks the files and registry values they leave behind. The constructor points
 * ProgramFiles and the XDG config and data folders into a fresh temp root and clears
 * ProgramFiles(x86), and SetEnv records each former value so Dispose can restore it. Dispose also
 * resets the shared service-data flags and removes the product's registry keys, its classes-root
 * key and its uninstall entries. It deletes the uninstall parent keys and the common data folder
 * only when they were absent at the start. Most tests walk a built procedure, perform just the
 * steps they need and break out before the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Ionic.Zip;
using Microsoft.Win32;
using WebCompanionInstaller.AppCore;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;
using Xunit;

namespace WebCompanionInstaller.Tests
{
    /// <summary>
    /// The steps as Controller's procedures build them. Each test gets its own program files,
    /// AppData and local data folders; network steps are enumerated but not performed.
    /// </summary>
    public class StepsTests : IDisposable
    {
        /// <summary>
        /// This is the parent key of uninstall entries in both hives; product entries are
        /// recognised by their DisplayName, not their key name.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own GUID-named root.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "steps-" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, string> _savedEnv = new Dictionary<string, string>();
        /// <summary>
        /// A field initializer, so it is set up before the constructor runs; Dispose releases it
        /// before removing the uninstall entries.
        /// </summary>
        private readonly ProductRegistryScope _registry = new ProductRegistryScope();
        /// <summary>
        /// These three snapshots are taken before the test body runs, so Dispose deletes a folder
        /// or parent key only when the test brought it into being.
        /// </summary>
        private readonly bool _hadCommonMelraria = Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melraria"));
        private readonly bool _hadUninstallKey = Registry.LocalMachine.OpenSubKey(UninstallKey) != null;
        private readonly bool _hadUserUninstallKey = Registry.CurrentUser.OpenSubKey(UninstallKey) != null;

        public StepsTests()
        {
            SetEnv("ProgramFiles", Path.Combine(_root, "pf"));
            // Passing null deletes the variable for this process; Dispose restores the saved
            // value, deleting it again when it was null.
            SetEnv("ProgramFiles(x86)", null);
            // .NET on Unix derives ApplicationData and LocalApplicationData from these variables,
            // so AppData paths resolve under the root.
            SetEnv("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
            SetEnv("XDG_DATA_HOME", Path.Combine(_root, "data"));
        }

        public void Dispose()
        {
            foreach (var pair in _savedEnv)
            {
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            }
            var data = CommunicationUtils.ServiceDataCollector;
            // Some tests set these statics to imitate the feature-flag answer, so they are cleared
            // here to keep them from reaching the next test.
            data.IsWebProtection = data.IsComponentBased = data.mainmodule = data.searchmodule = false;
            data.ComponentZip = null;

            _registry.Dispose();
            // Passing false means no exception is thrown when the key is absent.
            Registry.ClassesRoot.DeleteSubKeyTree(InstallUtils.Product.Replace(" ", ""), false);
            foreach (var hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                // Entries are matched by DisplayName, so this removes product entries under any
                // key name, including the test's own {steps-test} key.
                foreach (var name in ProductUninstallEntries(hive))
                {
                    hive.DeleteSubKeyTree(UninstallKey + "\\" + name);
                }
            }
            // The parent key is deleted only when it did not exist before, so a machine's existing
            // uninstall list is left in place.
            if (!_hadUninstallKey)
            {
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            }
            if (!_hadUserUninstallKey)
            {
                Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            }
            if (!_hadCommonMelraria)
            {
                DeleteFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melraria"));
            }
            // This removes the search module package a step may leave in the temp folder;
            // File.Delete does nothing when the file is absent.
            File.Delete(Path.Combine(Path.GetTempPath(), InstallUtils.SearchModulePackageName));
            DeleteFolder(_root);
        }

        [Fact]
        public void InstallProcedureYieldsBundleOrUninstallEntryAndWebProtectionStepsAsAnswered()
        {
            // Without --runbundle and with IsWebProtection false, the procedure holds the plain
            // uninstall-entry step and no service install step.
            var plain = StepTypes(Controller.GetInstallationProcedure(null), false);
            Assert.Contains(typeof(UninstallInfoStep), plain);
            Assert.DoesNotContain(typeof(UninstallByBundleStep), plain);
            Assert.DoesNotContain(typeof(InstallBitDefenderService), plain);

            // --runbundle swaps UninstallInfoStep for UninstallByBundleStep. Because
            // IsWebProtection is set to true when the feature-flag step is reached, as in a real
            // run, the service install step appears after UnzipStep.
            var bundle = StepTypes(Controller.GetInstallationProcedure(null, "--runbundle"), true);
            Assert.Contains(typeof(UninstallByBundleStep), bundle);
            Assert.DoesNotContain(typeof(UninstallInfoStep), bundle);
            var service = bundle.IndexOf(typeof(InstallBitDefenderService));
            Assert.True(service > bundle.IndexOf(typeof(UnzipStep)));
            // These are the three steps immediately after the service step, in exactly this order.
            Assert.Equal(new[] { typeof(CreateBlacklistFileStep), typeof(CreateNotificationBlacklistFileStep), typeof(CreateWhitelistFileStep) },
                         bundle.Skip(service + 1).Take(3));
        }

        [Fact]
        public void UpdateHandsTheRemovedEntrysInstallDateToTheNewEntry()
        {
            // CreateUninstaller reads the product version of the installed WebCompanion.exe.
            Directory.CreateDirectory(InstallUtils.GetWcRunFolder());
            // The test assembly is copied in as WebCompanion.exe because it carries a version
            // resource that can be read.
            File.Copy(typeof(Controller).Assembly.Location, InstallUtils.GetPathToExe());
            // This is an existing product entry with a fixed InstallDate, under a key name the
            // test owns.
            using (var entry = Registry.LocalMachine.CreateSubKey(UninstallKey + "\\{steps-test}"))
            {
                entry.SetValue("DisplayName", InstallUtils.Product);
                entry.SetValue("InstallDate", "20190102");
            }

            // The removal step runs first, and UninstallInfoStep is produced after it. The assert
            // therefore shows the old entry's date was captured before the new entry is written;
            // after that the loop stops, so no later step runs.
            foreach (var step in Controller.GetUpdateProcedure(null))
            {
                if (step is RemoveUninstallInfoStep)
                {
                    step.Perform();
                }
                else if (step is UninstallInfoStep)
                {
                    Assert.Equal("20190102", ((UninstallInfoStep)step).InstalledDate);
                    step.Perform();
                    break;
                }
            }

            // Exactly one product entry remains: the old one is gone and the new one carries the
            // old date.
            Assert.Single(ProductUninstallEntries(Registry.LocalMachine));
            Assert.Equal("20190102", InstallUtils.GetInstallDate());
        }

        [Fact]
        public void BundleEntryOfAPerUserInstallUninstallsPerUser()
        {
            Directory.CreateDirectory(InstallUtils.GetWcRunFolderNonAdmin());
            File.Copy(typeof(Controller).Assembly.Location, Path.Combine(InstallUtils.GetWcRunFolderNonAdmin(), "WebCompanion.exe"));
            // This creates the user hive's uninstall parent; Dispose deletes it again when it was
            // absent at the start.
            Registry.CurrentUser.CreateSubKey(UninstallKey).Close();
            // Fills the shared data collector with the same switches the procedure receives.
            CommunicationUtils.FillDataCollector("--nonadmin", "--runbundle");

            NonAdminController.GetInstallationProcedure(null, "--nonadmin", "--runbundle").OfType<UninstallByBundleStep>().Single().Perform();

            using (var entry = Registry.CurrentUser.OpenSubKey(UninstallKey + "\\" + ProductUninstallEntries(Registry.CurrentUser).Single()))
            {
                // The UninstallString quotes the per-user installer path and adds --uninstall
                // --runbundle --nonadmin.
                Assert.Equal("\"" + InstallUtils.GetPathToInstallerExeNonAdmin() + "\" --uninstall --runbundle --nonadmin", entry.GetValue("UninstallString"));
            }
        }

        [Fact]
        public void DeepLinkCommandQuotesTheExeAndTheLink()
        {
            // The command key sits under the product name with its spaces removed. Its default
            // value holds the quoted exe followed by a quoted %1, which Windows replaces with the
            // link.
            Controller.GetInstallationProcedure(null).OfType<SaveDeepLinkingRegistry>().First().Perform();

            using (var command = Registry.ClassesRoot.OpenSubKey(InstallUtils.Product.Replace(" ", "") + @"\shell\open\command"))
            {
                Assert.Equal("\"" + InstallUtils.GetPathToExe() + "\" \"%1\"", command.GetValue(""));
            }
        }

        [Fact]
        public void InstallTxtGetsTheDefaultCountryWhenTheGeoReplyHasNone()
        {
            // The proxy is process-wide, so it is saved here and restored in finally.
            var proxy = WebRequest.DefaultWebProxy;
            // The reply {} has no country field.
            using (var server = new LoopbackServer("{}"))
            {
                // The geo service's address is fixed, so the loopback server answers as its proxy.
                WebRequest.DefaultWebProxy = new WebProxy(server.Url);
                try
                {
                    Controller.GetInstallationProcedure(null).OfType<CreateInstallTxtFile>().Single().Perform();
                }
                finally
                {
                    WebRequest.DefaultWebProxy = proxy;
                }
            }

            // With no country in the reply, geo falls back to US.
            Assert.Contains("\"geo\":\"US\"", File.ReadAllText(Path.Combine(InstallUtils.GetOptionsFolder(), StringUtils.InstallTxtFileName)));
        }

        [Fact]
        public void VpnDriverStepFailsWhenMsiexecFails()
        {
            // A script named msiexec, first on the PATH, fails as msiexec does.
            var bin = Directory.CreateDirectory(Path.Combine(_root, "bin")).FullName;
            // The script exits with a non-zero status, which the step must turn into an
            // ExecuteCommandException.
            File.WriteAllText(Path.Combine(bin, "msiexec"), "#!/bin/sh\nexit 1603\n");
            // chmod needs a Unix shell; WaitForExit ensures the script is executable before the
            // step looks for it.
            Process.Start("chmod", "+x \"" + Path.Combine(bin, "msiexec") + "\"").WaitForExit();
            // Putting bin first on the PATH means the script is found before any real msiexec.
            SetEnv("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Directory.CreateDirectory(InstallUtils.GetWcRunFolder());

            Assert.Throws<ExecuteCommandException>(() => new InstallVPNDrivers(false).Perform());
        }

        [Fact]
        public void UpdateWithoutWppathKeepsTheWebProtectionListsInTheAppDataFolder()
        {
            // The scenario is static, so it is saved here and restored in finally.
            var scenario = CommunicationUtils.CurrentScenario;
            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Update;
            try
            {
                // No wppath value is written beforehand, yet the BlakListPath written in the
                // Update scenario must still be a full path.
                InstallUtils.GenerateWebProtectionRegistry(false);
            }
            finally
            {
                CommunicationUtils.CurrentScenario = scenario;
            }

            using (var key = Registry.LocalMachine.OpenSubKey(ProductRegistryScope.ProductKey + @"\WebProtection"))
            {
                Assert.True(Path.IsPathRooted((string)key.GetValue("BlakListPath")));
            }
        }

        [Fact]
        public void ComponentUpdateDownloadsOnlyTheSearchModuleAndUnzipsItIntoTheRunFolder()
        {
            var package = Path.Combine(_root, InstallUtils.SearchModulePackageName);
            Directory.CreateDirectory(_root);
            using (var zip = new ZipFile())
            {
                // The password comes from GetPassword for this file name, the same lookup the
                // unzip side uses, so it is the search module password.
                zip.Password = ZipUtils.GetPassword(package);
                zip.AddEntry("module.txt", "search module");
                zip.Save(package);
            }
            var body = File.ReadAllBytes(package);
            var requested = new List<string>();

            // Every request gets the same zip bytes, and each requested path is recorded so the
            // test can show only one download happened.
            using (var server = new LoopbackServer(request => { requested.Add(request.Url.AbsolutePath); return body; }))
            {
                foreach (var step in Controller.GetComponentUpdateProcedure(null, "--componentupdate"))
                {
                    // Only the download and unzip steps are performed. At the feature-flag step
                    // the test sets the service data as a component-update answer would, before
                    // DownloadStep is produced.
                    if (step is GetFeatureFlagDataStep)
                    {
                        // What the feature-flag answer of a component update sets.
                        var data = CommunicationUtils.ServiceDataCollector;
                        data.IsComponentBased = data.searchmodule = true;
                        data.mainmodule = false;
                        data.ComponentZip = server.Url + InstallUtils.SearchModulePackageName;
                    }
                    else if (step is DownloadStep || step is UnzipStep)
                    {
                        step.Perform();
                    }
                    else if (step is RunWebCompanion)
                    {
                        break;
                    }
                }
            }

            // There is exactly one request, for the search module package, and the main package is
            // never fetched.
            Assert.Equal(new[] { "/" + InstallUtils.SearchModulePackageName }, requested);
            // The module's files land directly in the run folder.
            Assert.Equal("search module", File.ReadAllText(Path.Combine(InstallUtils.GetWcRunFolder(), "module.txt")));
        }

        [Fact]
        public void WhitelistIsJoinedWithCommasIntoTheWebProtectionFolder()
        {
            var wpFolder = Directory.CreateDirectory(Path.Combine(_root, "wp")).FullName;
            using (var key = Registry.LocalMachine.CreateSubKey(ProductRegistryScope.ProductKey))
            {
                // wppath tells CreateWhitelistFileStep to write into the test's folder.
                key.SetValue("wppath", wpFolder);
            }
            // The reply is a JSON array of "a", " b" with a leading space, and "a" wrapped in
            // quote characters.
            using (var server = new LoopbackServer("[\"a\", \" b\", \"\\\"a\\\"\"]"))
            {
                CommunicationUtils.ASDataCollector.WhiteList = server.Url;
                try
                {
                    new CreateWhitelistFileStep(false).Perform();
                }
                finally
                {
                    CommunicationUtils.ASDataCollector.WhiteList = null;
                }
            }

            // Spaces and quote characters are stripped and duplicates are kept, so the result is
            // "a,b,a".
            Assert.Equal("a,b,a", File.ReadAllText(Path.Combine(wpFolder, StringUtils.PwListTxtFileName)));
        }

        [Fact]
        public void EnableWebProtectionCopiesTheUserOptionsAndMovesTheUserRegistryToTheMachine()
        {
            // User-side options: a language file and a partner-info JSON, later read by the copy
            // and partner steps.
            Directory.CreateDirectory(InstallUtils.GetAppDataOptionsFolder());
            File.WriteAllText(Path.Combine(InstallUtils.GetAppDataOptionsFolder(), "Language.txt"), "de");
            File.WriteAllText(Path.Combine(InstallUtils.GetAppDataOptionsFolder(), StringUtils.ServicePartnerInfoTxtFileName), "{\"campaign\":\"c1\",\"partner\":\"p1\"}");
            // Fills the shared data collector as a start with --enablewp would.
            CommunicationUtils.FillDataCollector("--enablewp");
            using (var key = Registry.CurrentUser.CreateSubKey(ProductRegistryScope.ProductKey))
            {
                key.SetValue("MachineId", "machine-1");
                // The user hive's product key holds a MachineId plus the IsNonAdmin mark.
                key.SetValue("IsNonAdmin", "True");
            }

            // Only the file copies, the partner file and the registry move are performed, and the
            // loop stops after the move.
            foreach (var step in Controller.GetEnableWPProcedure(null, "--enablewp"))
            {
                if (step is FileCopyStep || step is CreatePartnerFileStep)
                {
                    step.Perform();
                }
                else if (step is ReplaceRegistryLocationStep)
                {
                    step.Perform();
                    break;
                }
            }

            Assert.Equal("de", File.ReadAllText(Path.Combine(InstallUtils.GetOptionsFolder(), "Language.txt")));
            // install.txt is not created in the machine options folder.
            Assert.False(File.Exists(Path.Combine(InstallUtils.GetOptionsFolder(), "install.txt")));
            foreach (var name in new[] { StringUtils.PartnerTxtFileName, StringUtils.ServicePartnerInfoTxtFileName })
            {
                // Both partner files are written with the same JSON as the user-side partner info.
                Assert.Equal("{\"campaign\":\"c1\",\"partner\":\"p1\"}", File.ReadAllText(Path.Combine(InstallUtils.GetOptionsFolder(), name)));
            }
            using (var machine = Registry.LocalMachine.OpenSubKey(ProductRegistryScope.ProductKey))
            using (var user = Registry.CurrentUser.OpenSubKey(ProductRegistryScope.ProductKey))
            {
                // MachineId now lives under the machine hive, and IsNonAdmin is gone from both
                // hives.
                Assert.Equal("machine-1", machine.GetValue("MachineId"));
                Assert.Null(machine.GetValue("IsNonAdmin"));
                Assert.Null(user.GetValue("IsNonAdmin"));
            }
        }

        [Fact]
        public void RunWebCompanionStartsTheProductWithTheInstallSwitches()
        {
            // A script stands in for WebCompanion.exe and writes one argument a line.
            Directory.CreateDirectory(InstallUtils.GetWcRunFolder());
            var exe = InstallUtils.GetPathToExe();
            var argsFile = Path.Combine(_root, "args.txt");
            // A shell script replaces WebCompanion.exe and writes each argument it receives to
            // args.txt.
            File.WriteAllText(exe, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + argsFile + "'\n");
            Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();

            // Three switches are passed in; the first RunWebCompanion in the procedure is the one
            // performed.
            var launch = Controller.GetInstallationProcedure(null, "--silent", "--geo=DE", "--chromesearch")
                                   .OfType<RunWebCompanion>()
                                   .First();
            launch.Perform();

            // Sorted with ordinal comparison so the check ignores argument order; the result is
            // the three switches plus the --install the step adds.
            Assert.Equal(new[] { "--chromesearch", "--geo=DE", "--install", "--silent" },
                         File.ReadAllLines(argsFile).OrderBy(a => a, StringComparer.Ordinal));
        }

        [Fact]
        public void RemoveAppdataFolderRemovesOnlyTheFoldersNamedAfterTheExe()
        {
            var local = InstallUtils.GetLocalAppDataFolder();
            // A folder named after the process with a suffix and a version subfolder, sitting next
            // to the product's own local data folder.
            var settings = Path.Combine(local, InstallUtils.WcProcessName + "_Url_abc");
            Directory.CreateDirectory(Path.Combine(settings, "1.0.0.0"));
            Directory.CreateDirectory(InstallUtils.GetLocalAppDataWCFolder());

            // Removes the folder named after the process, while the product's local data folder
            // must stay.
            new RemoveAppdataFolder(local, InstallUtils.WcProcessName).Perform();

            Assert.False(Directory.Exists(settings));
            Assert.True(Directory.Exists(InstallUtils.GetLocalAppDataWCFolder()));
        }

        /// <summary>
        /// The types of the steps in order, setting IsWebProtection where the feature-flag step
        /// would.
        /// </summary>
        private static List<Type> StepTypes(IEnumerable<IInstallationStep> procedure, bool isWebProtection)
        {
            var types = new List<Type>();
            foreach (var step in procedure)
            {
                if (step is GetFeatureFlagDataStep)
                {
                    // Setting the flag when the feature-flag step comes up means later steps are
                    // produced as if the answer had set it.
                    CommunicationUtils.ServiceDataCollector.IsWebProtection = isWebProtection;
                }
                types.Add(step.GetType());
            }
            return types;
        }

        private static string[] ProductUninstallEntries(RegistryKey hive)
        {
            using (var uninstall = hive.OpenSubKey(UninstallKey))
            {
                if (uninstall == null)
                {
                    // A hive with no uninstall key has no product entries.
                    return new string[0];
                }
                return uninstall.GetSubKeyNames().Where(name =>
                {
                    using (var entry = uninstall.OpenSubKey(name))
                    {
                        // A subkey counts as a product entry only when its DisplayName equals the
                        // product name exactly; a subkey that cannot be opened counts as no match.
                        return entry != null && (string)entry.GetValue("DisplayName") == InstallUtils.Product;
                    }
                }).ToArray();
            }
        }

        private void SetEnv(string name, string value)
        {
            // The current value is saved before it is overwritten, so Dispose can put it back.
            _savedEnv[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        private static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                // The recursive delete also removes the folder's contents; the Exists check above
                // skips folders that are already gone.
                Directory.Delete(path, true);
            }
        }
    }
}
