/*
 * Installation error subtype carrying no extra data, so callers tell this failure apart by
 * catching its type.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class CreateUninstallException : InstallationException
    {
        internal CreateUninstallException()
            : base()
        {
        }
        internal CreateUninstallException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
