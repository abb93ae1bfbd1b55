/*
 * Installation error subtype with an empty constructor and one that forwards a caught exception to
 * its base.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class CreateStagingRegistryException : InstallationException
    {
        internal CreateStagingRegistryException()
            : base()
        {
        }
        internal CreateStagingRegistryException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
