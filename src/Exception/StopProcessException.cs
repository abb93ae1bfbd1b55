/*
 * Installation error subtype; the exception-taking constructor passes its argument to the base
 * unchanged.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class StopProcessException : InstallationException
    {
        internal StopProcessException()
            : base()
        {
        }
        internal StopProcessException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
