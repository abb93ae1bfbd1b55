/*
 * Installation error subtype; its internal constructors mean only code in this assembly can create
 * it.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class CreatePartnerException : InstallationException
    {
        internal CreatePartnerException()
            : base()
        {
        }
        internal CreatePartnerException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
