/*
 * Installation error subtype whose two constructors mirror the empty and exception-wrapping
 * constructors of InstallationException.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class MachineInstallIdException : InstallationException
    {
        internal MachineInstallIdException()
            : base()
        {
        }
        internal MachineInstallIdException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
