/*
 * Tests command-line parsing, the step runner, feature-flag request building and result reporting.
 * RecordingStep notes whether it ran and can throw a RemoveFolderException that names itself as
 * the failing step. Tests that send reports point the event URL at a LoopbackServer and check the
 * bodies it receives. Dispose resets the shared event URL, scenario and error description in
 * CommunicationUtils, so one test's settings do not carry into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WebCompanionInstaller.AppCore;
using WebCompanionInstaller.Exception;
using WebCompanionInstaller.Utils;
using Xunit;

namespace WebCompanionInstaller.Tests
{
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// Perform sets Performed before any throw, so a failing step still counts as having run.
        /// </summary>
        private class RecordingStep : IInstallationStep
        {
            internal bool Performed;
            internal System.Exception Failure;

            public string StepName { get { return "Recording"; } }
            public void Init() { }
            public void Report() { }

            public void Perform()
            {
                Performed = true;
                if (Failure != null)
                {
                    // Setting Step = this lets the error report pair this step's StepName with the
                    // inner message, as "Recording: folder is locked" in the failure test.
                    throw new RemoveFolderException(Failure) { Step = this };
                }
            }
        }

        public void Dispose()
        {
            CommunicationUtils.ASDataCollector.ActiveEventUrl = null;
            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.None;
            CommunicationUtils.DataCollector.ErrorDescription = null;
        }

        [Fact]
        public void CmdLineArgsMatchWholeSwitchesOnly()
        {
            // The first argument is the exe path. The asserts show that CheckArg matches whole
            // switch names: "install" is not found although "uninstall" contains it, and "update"
            // is not found despite "componentupdate" and "afterupdate".
            var args = new CmdLineArgs(new[] { @"C:\x\WebCompanion-Installer.exe", "--uninstall", "--componentupdate",
                                               "--afterupdate", "--geo=US", "--restore-homepage=1", "--thankyouurl=http://a/?x=1" });

            Assert.False(args.CheckArg("install"));
            Assert.False(args.CheckArg("update"));
            Assert.True(args.CheckArg("uninstall"));
            Assert.True(args.CheckArg("componentupdate"));
            Assert.Equal("US", args.GetArgValue("geo"));
            // The text after '=' is parsed as an integer.
            Assert.Equal(1, args.GetIntArgValue("restore-homepage"));
            // The value keeps everything after the first '=', including the '=' inside the URL's
            // query.
            Assert.Equal("http://a/?x=1", args.GetArgValue("thankyouurl"));
            Assert.Null(args.GetArgValue("partner"));
        }

        [Fact]
        public void StepExecuterRunsEveryStepAndStopsBetweenStepsWhenCancelled()
        {
            var first = new RecordingStep();
            var second = new RecordingStep();
            // With no cancellation both steps run and the runner returns 0.
            Assert.Equal(0, Controller.StepExecuter(new IInstallationStep[] { first, second }, () => false));
            Assert.True(second.Performed);

            first = new RecordingStep();
            second = new RecordingStep();
            // The cancel check turns true once the first step has run, so the runner stops before
            // the second one and returns 1.
            Assert.Equal(1, Controller.StepExecuter(new IInstallationStep[] { first, second }, () => first.Performed));
            Assert.True(first.Performed);
            Assert.False(second.Performed);
        }

        [Fact]
        public void StepExecuterReportsAFailedUninstallStepAndReturnsMinusOne()
        {
            using (var server = new LoopbackServer())
            {
                CommunicationUtils.ASDataCollector.ActiveEventUrl = server.Url;
                CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Uninstall;
                var failing = new RecordingStep { Failure = new InvalidOperationException("folder is locked") };
                var after = new RecordingStep();

                // In the Uninstall scenario a failing step ends the run with -1 and the later step
                // never runs. Exactly one ErrorUninstall report then reaches the server, carrying
                // "StepName: message".
                Assert.Equal(-1, Controller.StepExecuter(new IInstallationStep[] { failing, after }, () => false, false));

                Assert.False(after.Performed);
                var report = Assert.Single(server.Received);
                Assert.Contains("\"ErrorUninstall\"", report);
                Assert.Contains("Recording: folder is locked", report);
            }
        }

        [Fact]
        public void FeatureFlagRequestTakesTheFirstTriggerInOrderAndFillsDefaults()
        {
            CommunicationUtils.DataCollector.Partner = null;
            // A null partner and an empty campaign both come out as NA in the request.
            CommunicationUtils.DataCollector.Campaign = string.Empty;

            // With --uninstall and --update the trigger is update, and the asserts below show
            // uninstall is picked only when no other trigger switch is present. Geo defaults to US
            // when there is no --geo, and --afterupdate maps to install.
            var request = FeatureFlagUtils.PrepareRequestData(null, "--uninstall", "--update");

            Assert.Equal("update", request.TriggerType);
            Assert.Equal("NA", request.Partner);
            Assert.Equal("NA", request.Campaign);
            Assert.Equal("US", request.Geo);
            Assert.Equal("install", FeatureFlagUtils.PrepareRequestData(null, "--uninstall", "--install").TriggerType);
            Assert.Equal("enablewp", FeatureFlagUtils.PrepareRequestData(null, "--uninstall", "--enablewp").TriggerType);
            Assert.Equal("uninstall", FeatureFlagUtils.PrepareRequestData(null, "--uninstall").TriggerType);
            Assert.Equal("install", FeatureFlagUtils.PrepareRequestData(null, "--afterupdate").TriggerType);
        }

        [Fact]
        public void ResultStepPostsItsEventAndModelToTheEventUrl()
        {
            using (var server = new LoopbackServer())
            {
                CommunicationUtils.ASDataCollector.ActiveEventUrl = server.Url;
                CommunicationUtils.DataCollector.InstallId = "install-42";

                // Perform posts to ActiveEventUrl straight away; the JSON body holds the EventName
                // and the collector's InstallId.
                new ReportUnInstallationResultStep(ReportUnInstallationResultStep.UnInstallState.Ok).Perform();

                var report = Assert.Single(server.Received);
                Assert.Contains("\"EventName\":\"CompleteUninstall\"", report);
                Assert.Contains("\"InstallId\":\"install-42\"", report);
            }
        }
    }
}
