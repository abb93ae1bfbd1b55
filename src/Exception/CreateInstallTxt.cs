/*
 * Installation error subtype that lacks the Exception suffix its siblings carry and adds no
 * members of its own.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class CreateInstallTxt : InstallationException
    {
        internal CreateInstallTxt()
            : base()
        {
        }
        internal CreateInstallTxt(System.Exception ex)
            : base(ex)
        {
        }
    }
}
