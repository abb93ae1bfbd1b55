/*
 * Installation error subtype; the wrapping constructor hands the caught exception to
 * InstallationException unchanged.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class CreateWhitelistException : InstallationException
    {
        internal CreateWhitelistException()
            : base()
        {
        }
        internal CreateWhitelistException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
