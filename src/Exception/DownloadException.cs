/*
 * Installation error subtype that adds no state; both constructors only forward to
 * InstallationException.
 */
using System;

namespace WebCompanionInstaller.Exception
{
    class DownloadException : InstallationException
    {
        internal DownloadException()
            : base()
        {
        }
        internal DownloadException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
