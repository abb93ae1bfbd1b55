/*
 * Hands out the installer's pages, creating each on first request and keeping it in a static field
 * for the life of the process, so every caller gets the same instance in whatever state it was
 * left. Pages that take arguments use them only at that first creation. The cancel page is the one
 * getter that looks at outside state on each request, swapping in an internet error page while the
 * connection is down.
 */
using System.Windows.Controls;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.UI
{
   
    public static class InstallerViews
    {
        /*
         * Dialogs list initialization
         */
        private static InstallationSuccessView installationsuccessview;
        /// <summary>
        /// Each field stays null until its getter or factory first runs, and nothing sets it back
        /// to null.
        /// </summary>
        private static InstallerSelections installationselectionview;
        private static InstallationCancelView installationcancelview;
        private static CustomErrorView custominterneterrorview;
        private static InstallationProgressView installationprogressview;
        private static CustomErrorView custominstallerrorview;
        private static ErrorView customuninstallerrorview;
        private static CustomErrorView customupdateerrorview;
        private static UninstallSuccessView uninstallsuccessview;
        private static MultipleInstanceError multipleinstanceerror;

        /// <summary>
        /// partner and campaign are used only when the page is first built; later calls return the
        /// cached page whatever they pass.
        /// </summary>
        public static UserControl UninstallationSuccessView(string partner, string campaign)
        {
            if (uninstallsuccessview == null)
            {
                uninstallsuccessview = new UninstallSuccessView(partner, campaign);
            }
            return uninstallsuccessview;
        }

        /* 
         * We have two kind of install & uninstall error dialogs, 
         * one with buttons (CustomErrorView) and 
         * one without the buttons (ErrorView).
         * Below there are initializations for instances of those two dialogs.
         */

        public static UserControl InstallationSuccessView
        {
            get
            {
                if (installationsuccessview == null)
                {
                    installationsuccessview = new InstallationSuccessView();
                }

                return installationsuccessview;
            }
        }

        public static UserControl InstallationSelectionView
        {
            get
            {
                if (installationselectionview == null)
                {
                    installationselectionview = new InstallerSelections();
                }

                return installationselectionview;
            }
        }

        /// <summary>
        /// When there is no connection this returns an error view built with InternetError, cached
        /// in its own field apart from CustomInstallErrorView.
        /// </summary>
        public static UserControl InstallationCancelView
        {
            get
            {
                // Checked on every access, before either cache, so this getter can return
                // different pages as the connection comes and goes.
                if(!InstallUtils.IsConnectionUp())
                {
                    if (custominterneterrorview == null)
                    {
                        custominterneterrorview = new CustomErrorView(ErrorType.InternetError);
                    }
                    return custominterneterrorview;
                }
                if (installationcancelview == null)
                {
                    installationcancelview = new InstallationCancelView();
                }

                return installationcancelview;
            }
        }
        
        public static UserControl CustomInstallErrorView
        {
            get
            {
                if (custominstallerrorview == null)
                {
                    custominstallerrorview = new CustomErrorView(ErrorType.InstallError);
                }

                return custominstallerrorview;
            }
        }

        public static UserControl CustomUninstallErrorView
        {
            get
            {
                if (customuninstallerrorview == null)
                {
                    // Builds an ErrorView, the dialog without buttons, unlike the other error
                    // getters.
                    customuninstallerrorview = new ErrorView(ErrorType.UninstallError);
                }

                return customuninstallerrorview;
            }
        }

        public static UserControl CustomUpdateErrorView
        {
            get
            {
                if (customupdateerrorview == null)
                {
                    customupdateerrorview = new CustomErrorView(ErrorType.UpdateError);
                }

                return customupdateerrorview;
            }
        }

        public static UserControl MultipleInstanceError
        {
            get
            {
                if (multipleinstanceerror == null)
                {
                    multipleinstanceerror = new MultipleInstanceError();
                }

                return multipleinstanceerror;
            }
        }

        /// <summary>
        /// Example: InstallProgressView("1", "2") followed by InstallProgressView("3", "4") returns
        /// the first view, still holding 1 and 2. Because that view starts a run on every Loaded,
        /// showing it again starts another installation.
        /// </summary>
        public static UserControl InstallProgressView(string homepageOption, string searchOption)
        {
            if (installationprogressview == null)
            {
                installationprogressview = new InstallationProgressView(homepageOption, searchOption);
            }

            return installationprogressview;
        }
    }

   
}
