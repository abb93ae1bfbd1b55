using System;

namespace WebCompanionInstaller.Exception
{
    /// <summary>
    /// Registry location step failure; the overload passes the caught exception to the base.
    /// </summary>
    class ReplaceRegistryLocationException : InstallationException
    {
        internal ReplaceRegistryLocationException()
            : base()
        {
        }
        internal ReplaceRegistryLocationException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
