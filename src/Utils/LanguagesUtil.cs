using System.Linq;

namespace WebCompanionInstaller.Utils
{
    internal static class LanguagesUtil
    {
        /// <summary>
        /// The installer's languages, offered by the language combo and passed on with --lang.
        /// </summary>
        internal static readonly string[] Languages = { "en", "de", "es", "fr", "it", "ja", "nl", "pt", "ru" };

        /// <summary>
        /// Maps a culture name such as "de-AT" to one of the installer's languages, else "en".
        /// </summary>
        internal static string GetCurrentCultureCode(string cultureName)
        {
            var code = (cultureName ?? string.Empty).Split('-')[0].ToLowerInvariant();
            return Languages.Contains(code) ? code : "en";
        }
    }
}
