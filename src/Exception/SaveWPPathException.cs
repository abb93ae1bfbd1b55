using System;

namespace WebCompanionInstaller.Exception
{
    /// <summary>
    /// Web protection path step failure; the overload passes the caught exception to the base.
    /// </summary>
    class SaveWPPathException : InstallationException
    {
        internal SaveWPPathException()
            : base()
        {
        }
        internal SaveWPPathException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
