using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Ionic.Zip;

namespace WebCompanionInstaller.Utils
{
    /// <summary>
    /// Checks the downloaded packages, which are password protected.
    /// </summary>
    internal static class ZipUtils
    {
        /// <summary>
        /// True when the archive opens and checks with its password and, where a hash is given
        /// (the download's Content-MD5, base64 or hex), the file's MD5 matches it.
        /// </summary>
        internal static bool IsZipValid(string filePath, string hash)
        {
            try
            {
                if (!string.IsNullOrEmpty(hash))
                {
                    byte[] digest;
                    using (var md5 = MD5.Create())
                    using (var stream = File.OpenRead(filePath))
                    {
                        digest = md5.ComputeHash(stream);
                    }
                    var hex = string.Concat(digest.Select(b => b.ToString("x2")));
                    if (hash != Convert.ToBase64String(digest) && !hash.Equals(hex, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                return ZipFile.CheckZipPassword(filePath, GetPassword(filePath));
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(string.Format("Invalid package {0}: {1}", filePath, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// The search module package has a password of its own.
        /// </summary>
        internal static string GetPassword(string zipPath)
        {
            return string.Equals(Path.GetFileName(zipPath), InstallUtils.SearchModulePackageName, StringComparison.OrdinalIgnoreCase)
                ? StringUtils.SearchModuleUnzipCode
                : StringUtils.UnzipCode;
        }
    }
}
