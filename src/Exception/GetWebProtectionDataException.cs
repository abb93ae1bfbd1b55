using System;

namespace WebCompanionInstaller.Exception
{
    /// <summary>
    /// Web protection data step failure; the overload passes the caught exception to the base.
    /// </summary>
    class GetWebProtectionDataException : InstallationException
    {
        internal GetWebProtectionDataException()
            : base()
        {
        }
        internal GetWebProtectionDataException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
