/*
 * Extension-method forms of two InstallUtils helpers, so an args array or a URL string can call
 * them directly; each only forwards its arguments.
 */
using System.Collections.Generic;

namespace WebCompanionInstaller.Utils
{
    internal static class Extensions
    {
        internal static string GetPlatform(this string[] args)
        {
            return InstallUtils.GetPlatform(args);
        }

        internal static string ToQueryString(this string url, Dictionary<string, object> nvc)
        {
            return InstallUtils.ToQueryString(url, nvc);
        }
    }
}
