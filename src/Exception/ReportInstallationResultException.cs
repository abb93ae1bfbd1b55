/*
 * Installation error subtype with no members beyond two constructors that forward straight to
 * InstallationException.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class ReportInstallationResultException : InstallationException
    {
        internal ReportInstallationResultException()
            : base()
        {
        }
        internal ReportInstallationResultException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
