/*
 * Names the installer's error kinds and maps each one to the text the error pages show.
 */
namespace WebCompanionInstaller.UI
{
    public enum ErrorType
    {
        InternetError,
        InstallError,
        UninstallError,
        UpdateError
    }

    internal static class ErrorTypeMessages
    {
        /// <summary>
        /// The text the error pages show for each error type.
        /// </summary>
        internal static string GetMessage(this ErrorType errorType)
        {
            switch (errorType)
            {
                case ErrorType.InternetError:
                    return "No internet connection was found. Please check your connection and try again.";
                case ErrorType.UninstallError:
                    return "Web Companion could not be removed. Please try again.";
                case ErrorType.UpdateError:
                    return "Web Companion could not be updated. Please try again.";
                // InstallError ends here, along with any value outside the named ones, such as an
                // integer cast to ErrorType, so a message is always returned.
                default:
                    return "Web Companion could not be installed. Please try again.";
            }
        }
    }
}
