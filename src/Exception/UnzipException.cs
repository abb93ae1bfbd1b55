/*
 * Installation error subtype; all behaviour lives in InstallationException, which both
 * constructors call.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class UnzipException : InstallationException
    {
        internal UnzipException()
            : base()
        {
        }
        internal UnzipException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
