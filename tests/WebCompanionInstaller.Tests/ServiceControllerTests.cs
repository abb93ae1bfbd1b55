/*
 * Checks that calls on a LocalyHostedServiceInstaller raise ServiceController's static events.
 * GetDropDownValues passes its two arguments on as homepage and search, and ChangeScreen raises
 * CancelClicked.
 */
using System;
using Xunit;

namespace WebCompanionInstaller.Tests
{
    public class ServiceControllerTests
    {
        [Fact]
        public void LocalServiceCallsReachServiceControllerListeners()
        {
            string homepage = null;
            string search = null;
            bool cancelled = false;
            ServiceController.UserSelectionHandler onSelection = (h, s) => { homepage = h; search = s; };
            EventHandler onCancel = (sender, e) => cancelled = true;
            ServiceController.UserSelectionReported += onSelection;
            ServiceController.CancelClicked += onCancel;
            try
            {
                var service = new LocalyHostedServiceInstaller();

                service.GetDropDownValues("1", "2");
                Assert.Equal("1", homepage);
                Assert.Equal("2", search);
                Assert.False(cancelled);

                service.ChangeScreen();
                Assert.True(cancelled);
            }
            finally
            {
                // The events are static, so the handlers are removed in finally; otherwise they
                // would stay attached and fire in later tests.
                ServiceController.UserSelectionReported -= onSelection;
                ServiceController.CancelClicked -= onCancel;
            }
        }
    }
}
