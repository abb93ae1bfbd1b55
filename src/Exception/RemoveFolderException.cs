/*
 * Installation error subtype; System.Exception is fully qualified because this namespace's own
 * name would otherwise shadow it.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class RemoveFolderException : InstallationException
    {
        internal RemoveFolderException()
            : base()
        {
        }
        internal RemoveFolderException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
