/*
 * Installation error subtype; catch blocks can tell this failure apart purely by its type.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class ExecuteCommandException : InstallationException
    {
        internal ExecuteCommandException()
            : base()
        {
        }
        internal ExecuteCommandException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
