using System;

namespace WebCompanionInstaller.Exception
{
    /// <summary>
    /// Feature flag step failure; the overload passes the caught exception to the base.
    /// </summary>
    class GetFeatureFlagDataException : InstallationException
    {
        internal GetFeatureFlagDataException()
            : base()
        {
        }
        internal GetFeatureFlagDataException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
