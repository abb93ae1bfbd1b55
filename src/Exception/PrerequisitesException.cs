/*
 * Installation error subtype whose constructors are public, but the class itself is internal, so
 * it is still usable only inside the assembly.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class PrerequisitesException : InstallationException
    {
        public PrerequisitesException()
            : base()
        {
        }

        public PrerequisitesException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
