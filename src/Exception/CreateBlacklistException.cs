/*
 * Installation error subtype whose constructors either create it bare or pass a caught exception
 * to InstallationException.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class CreateBlacklistException : InstallationException
    {
        internal CreateBlacklistException()
            : base()
        {
        }
        internal CreateBlacklistException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
