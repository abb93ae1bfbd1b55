/*
 * Installation error subtype; System.Exception is spelled out because the enclosing namespace's
 * name hides the plain Exception type.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class CreateFFRegistryException : InstallationException
    {
        internal CreateFFRegistryException()
            : base()
        {
        }
        internal CreateFFRegistryException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
