/*
 * Holds a nested enum of four framework version names.
 */
namespace WebCompanionInstaller.Utils
{
    internal static class Definitions
    {
        internal enum FrameworkVersion
        {
            V2,
            V30,
            V35,
            V40
        }
    }
}
