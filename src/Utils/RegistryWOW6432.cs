using System;
using Microsoft.Win32;

namespace WebCompanionInstaller.Utils
{
    internal static class RegistryWOW6432
    {
        /// <summary>
        /// Reads the value from the 64-bit view of the key, which a 32-bit process does not see
        /// directly (MachineGuid under HKLM\SOFTWARE\Microsoft\Cryptography).
        /// </summary>
        internal static string GetRegKey64(RegistryKey key, string name)
        {
            var hive = key.Name.StartsWith("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase)
                ? RegistryHive.CurrentUser
                : RegistryHive.LocalMachine;
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (var key64 = baseKey.OpenSubKey(key.Name.Substring(key.Name.IndexOf('\\') + 1)))
            {
                var value = (key64 ?? key).GetValue(name);
                return value == null ? null : value.ToString();
            }
        }

        /// <summary>
        /// Copies the values and subkeys of source into destination. A missing source has nothing
        /// to copy.
        /// </summary>
        internal static void CopyTo(RegistryKey source, RegistryKey destination)
        {
            if (source == null)
            {
                return;
            }
            foreach (var valueName in source.GetValueNames())
            {
                destination.SetValue(valueName, source.GetValue(valueName), source.GetValueKind(valueName));
            }
            foreach (var subKeyName in source.GetSubKeyNames())
            {
                using (var sourceSubKey = source.OpenSubKey(subKeyName))
                using (var destinationSubKey = destination.CreateSubKey(subKeyName))
                {
                    CopyTo(sourceSubKey, destinationSubKey);
                }
            }
        }
    }
}
