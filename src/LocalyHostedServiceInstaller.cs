/*
 * Service object with two operations: one forwards homepage and search choices to the static
 * ServiceController reporter, the other creates a ServiceController and reports a cancel click
 * with empty event arguments.
 */
using System;
using System.Linq;
using System.ServiceModel;

namespace WebCompanionInstaller
{
    /// <summary>
    /// One shared instance may serve calls concurrently, so the code it reaches must tolerate
    /// parallel calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    class LocalyHostedServiceInstaller : ILocalyHostedServiceInstaller
    {
        public void GetDropDownValues(string homepage, string search)
        {
            ServiceController.ReportUserSelection(homepage, search);
        }

        public void ChangeScreen()
        {
            ServiceController sc = new ServiceController();
            sc.ReportCancelClick(EventArgs.Empty);
        }
    }
}
