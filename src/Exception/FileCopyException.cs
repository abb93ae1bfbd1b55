using System;

namespace WebCompanionInstaller.Exception
{
    /// <summary>
    /// File copy step failure; the overload passes the caught exception to the base.
    /// </summary>
    class FileCopyException : InstallationException
    {
        internal FileCopyException()
            : base()
        {
        }
        internal FileCopyException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
