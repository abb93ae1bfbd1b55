/*
 * Collects the static helpers an installer uses to place, register, identify and remove the
 * application on Windows. Folder helpers build paths from the Company and Product values under
 * Program Files, roaming or local AppData, and ProgramData. Registry helpers read and write values
 * under SOFTWARE\Company\Product and the Uninstall key. Admin variants target HKEY_LOCAL_MACHINE
 * and Program Files; the NonAdmin variants target HKEY_CURRENT_USER and roaming AppData. Other
 * helpers derive a machine id from the OS machine GUID, persist an install id and partner or
 * tracking data as JSON files, and report antivirus and virtual-machine findings through
 * CommunicationUtils.SendFlowReport. The one piece of shared mutable state is _wcAppDataPath,
 * which WebprotectionRegistry can overwrite during an update before it builds its file paths.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using WebCompanionInstaller.Exception;
using Microsoft.Win32;

namespace WebCompanionInstaller.Utils
{
  using System.Reflection;
  using ServiceController = System.ServiceProcess.ServiceController;

  /// <summary>
  /// Has no instance state: every member is static, so callers use it as a namespace of helpers
  /// that share the Company and Product values and the _wcAppDataPath field.
  /// </summary>
  internal class InstallUtils
    {
        #region Native

        /// <summary>
        /// The Win32 base value for application-defined window messages; private messages are
        /// numbered from here upward.
        /// </summary>
        private const int WM_USER = 1024;

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a post failed; the call returns
        /// false without waiting for the target window to handle the message.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Returns IntPtr.Zero when no top-level window matches; a null argument matches any class
        /// or any title.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        #endregion

        #region Constants

        /// <summary>
        /// Forms the first segment of every SOFTWARE\Company\Product registry path and of the
        /// install folders, and is written as the Publisher of uninstall entries.
        /// </summary>
        internal static string Company
        {
            get { return "Melraria"; }
        }

        /// <summary>
        /// GetInstallDate and RemoveUnInstaller find uninstall entries by an exact match of their
        /// DisplayName against this value, so a changed value would stop them finding entries
        /// written earlier.
        /// </summary>
        internal static string Product
        {
            get { return "Web Companion"; }
        }

        /// <summary>
        /// Holds the same file name as WcInstaller; path builders below repeat the literal rather
        /// than reading either property.
        /// </summary>
        internal static string WcProcessName
        {
            get { return "WebCompanion.exe"; }
        }

        internal static string SearchFolderName
        {
            get { return "Search"; }
        }

        /// <summary>
        /// Process name for IE
        /// </summary>
        internal static string IEProcessName
        {
            get { return "IEXPLORE"; }
        }

        /// <summary>
        /// Name of WC installer package
        /// </summary>
        internal static string WcPackageName
        {
            get { return "WebCompanion.zip"; }
        }

        internal static string SearchModulePackageName
        {
            get { return "FeatureMainComponent.zip"; }
        }

        /// <summary>
        /// Holds the same archive name as WcPackageName, so code that picks a package through
        /// either property gets the same file.
        /// </summary>
        internal static string WebProtectionPackageName
        {
            get { return "WebCompanion.zip"; }
        }

        /// <summary>
        /// VPN Driver Installer 64 Bit Installer MSI
        /// </summary>
        internal static string VPNDriverInstaller64Bit
        {
            get { return "Installerx64.msi"; }
        }

        /// <summary>
        /// VPN Driver Installer 32 Bit Installer MSI
        /// </summary>
        internal static string VPNDriverInstaller32Bit
        {
            get { return "Installerx86.msi"; }
        }

        internal static string WcInstaller
        {
            get { return "WebCompanion.exe"; }
        }
        /// <summary>
        /// The folder that the web-protection file paths in WebprotectionRegistry are built from.
        /// Those paths append file names by plain concatenation, so any value assigned here must
        /// end with a directory separator.
        /// </summary>
        internal static string WCAppDataPath
        {
            get { return _wcAppDataPath; }
            set { _wcAppDataPath = value; }
        }

        /// <summary>
        /// The standard key that Windows lists installed programs from; the same relative path is
        /// used under both HKLM and HKCU.
        /// </summary>
        private static readonly string UninstallRegKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Defaults to the roaming AppData folder plus a fixed relative path with a trailing
        /// backslash, which the concatenation in WebprotectionRegistry relies on.
        /// </summary>
        private static string _wcAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Melraria\Web Companion\");

        /// <summary>
        /// Add here all WebProtectionRegistry <key,value> that needs to be added to registry as DWORD 
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, string> WebprotectionDWordRegistry = new Dictionary<string, string>
            {
                { "DCIEnabled", "1" },
                { "DCILearning", "1" },
                { "DCIDefAccept", "1" },
                { "DCILearnTimeout", "15180" },
                { "DCINotifyTimeout", "30" },
                { "ReportWhiteListed", "1" },
                { "ReportBlackListed", "1" },
                { "ReportGray", "1" },
            };



        #endregion

        #region Utilities

        /// <summary>
        /// Subtracts the Unix epoch from the current UTC time; the cast to long drops the
        /// fractional milliseconds instead of rounding them.
        /// </summary>
        internal static long GetMillisecondsSinceEpoch()
        {
            DateTime currentTime = DateTime.UtcNow;
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)(currentTime - epoch).TotalMilliseconds;
        }


        /// <summary>
        /// Reads the Win32 file-version resource of the running assembly's file, which can differ
        /// from its AssemblyVersion attribute.
        /// </summary>
        internal static string GetSelfVersion()
        {
            // Get the version of the execuing assembly (that is, this assembly).
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            var versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return versionInfo.FileVersion;

        }

        /// <summary>
        /// Takes the last name that GetSubKeyNames returns under the NDP key and maps it by
        /// substring. It assumes the key exists and has at least one subkey.
        /// </summary>
        internal static Definitions.FrameworkVersion GetDotNetVersion()
        {
            // Opens the registry key for the .NET Framework entry.
            var ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");

            // Retrieve the framework's subkeys
            var vNames = ndpKey.GetSubKeyNames();
            var strLastNetFramework = vNames[vNames.Length - 1].ToLower();

            // Once lowercased, names such as "v2.0.50727" fall into this branch.
            if (strLastNetFramework.Contains("v2"))
            {
                return Definitions.FrameworkVersion.V2;
            }

            // Must be tested before the plain "v3" check, because "v3.5" also contains "v3" and
            // would otherwise map to V30.
            if (strLastNetFramework.Contains("v3.5"))
            {
                return Definitions.FrameworkVersion.V35;
            }

            if (strLastNetFramework.Contains("v3"))
            {
                return Definitions.FrameworkVersion.V30;
            }

            // Both "v4" and "v4.0" contain "v4", so either name returns V40 here.
            if (strLastNetFramework.Contains("v4"))
            {
                return Definitions.FrameworkVersion.V40;
            }

            if (strLastNetFramework.Contains("v4.0"))
            {
                return Definitions.FrameworkVersion.V40;
            }

            // Names that match none of the patterns, for example "cdf", fall back to V2.
            return Definitions.FrameworkVersion.V2;
        }

        /// <summary>
        /// Opens the named subkey read-only, then reads the value, returning default(T) when the
        /// value is absent. The direct cast throws InvalidCastException if the stored kind does not
        /// match T, for example a DWORD read as string.
        /// </summary>
        private static T GetRegKeyValue<T>(Microsoft.Win32.RegistryKey main, string key, string name)
        {
            T retVal;

            using (Microsoft.Win32.RegistryKey mainKey = main.OpenSubKey(key))
            {
                retVal = (T)mainKey.GetValue(name, default(T), Microsoft.Win32.RegistryValueOptions.None);
            }

            return retVal;
        }

        /// <summary>
        /// Scans every subkey of the machine-wide Uninstall key and returns the InstallDate of the
        /// entry whose DisplayName equals Product. It returns null when the Uninstall key is
        /// missing or nothing matches.
        /// </summary>
        internal static string GetInstallDate()
        {
            string retVal = null;
            using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(UninstallRegKeyPath, false))
            {
                
                if (localMachineKey == null)
                { 
                  return retVal;  
                }

                try
                {
                    // If several entries match, the loop does not stop, so the last match in
                    // enumeration order decides the result.
                    var currentSubKey = localMachineKey.GetSubKeyNames();
                    foreach (var subKeyName in currentSubKey)
                    {
                        using (var subKey = localMachineKey.OpenSubKey(subKeyName))
                        {
                            if (subKey != null)
                            {
                                var productName = (string)subKey.GetValue("DisplayName");
                                // The string == operator compares ordinally and case-sensitively,
                                // so a DisplayName that differs only in case does not match.
                                if (productName == Product)
                                {
                                    retVal = (string)subKey.GetValue("InstallDate");

                                }
                            }
                        }

                    }

                }
                catch (System.Exception e)
                {
                    // An error part-way through is only traced; any date found before the failure
                    // is still returned.
                    Trace.WriteLine(e.Message);
                }
                return retVal;           
            }
        }

        /// <summary>
        /// Matches the service name exactly and case-sensitively. Any failure while enumerating
        /// services is reported as false rather than thrown.
        /// </summary>
        internal static bool CheckIfVPNServiceExists()
        {

            try
            {
                return ServiceController.GetServices().Any(serviceController => serviceController.ServiceName
                    .Equals("VPNService"));
            }

            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes every machine-wide uninstall entry whose DisplayName equals Product and returns
        /// the InstallDate of the last one deleted, or an empty string if none matched. The key is
        /// opened writable, so this needs rights to modify HKLM.
        /// </summary>
        internal static string RemoveUnInstaller()
        {
            string retValue = string.Empty;
            using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(UninstallRegKeyPath, true))
            {
                if (localMachineKey == null)
                {
                     throw new System.Exception("Uninstall registry key not found.");
                }

                    try
                    {
                        var currentSubKey = localMachineKey.GetSubKeyNames();
                        foreach (var subKeyName in currentSubKey)
                        {
                            // The match is decided inside the using block, so the subkey handle is
                            // already closed before the parent deletes that subkey.
                            var keyDeleted = false;
                            using (Microsoft.Win32.RegistryKey subKey = localMachineKey.OpenSubKey(subKeyName))
                            {
                                if (subKey != null)
                                {
                                    var productName = (string)subKey.GetValue("DisplayName");
                                    keyDeleted = productName == Product;
                                    if (keyDeleted)
                                    {
                                        retValue = (string) subKey.GetValue("InstallDate");
                                    }
                                }
                            }
                            

                            // if the sub-key name has been verified to be our uninstall register, remove the entry. 
                            if (keyDeleted)
                            {                            
                                // DeleteSubKey is called on the parent with the child's name; it
                                // throws if the subkey itself still has subkeys.
                                localMachineKey.DeleteSubKey(subKeyName);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Entries deleted before the failure stay deleted; the exception is
                        // wrapped and nothing is rolled back.
                        throw new System.Exception("An error occurred deleting uninstall information from the registry.", ex);
                    }
                return retValue;
            }           
        }

        /// <summary>
        /// Does the same as RemoveUnInstaller under HKEY_CURRENT_USER, which per-user installs
        /// register in and which does not need elevation.
        /// </summary>
        internal static string RemoveUnInstallerNonAdmin()
        {
            string retValue = string.Empty;
            using (Microsoft.Win32.RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(UninstallRegKeyPath, true))
            {
                if (currentUserKey == null)
                {
                    throw new System.Exception("Uninstall registry key not found.");
                }

                try
                {
                    var currentSubKey = currentUserKey.GetSubKeyNames();
                    foreach (var subKeyName in currentSubKey)
                    {
                        var keyDeleted = false;
                        using (Microsoft.Win32.RegistryKey subKey = currentUserKey.OpenSubKey(subKeyName))
                        {
                            if (subKey != null)
                            {
                                var productName = (string)subKey.GetValue("DisplayName");
                                keyDeleted = productName == Product;
                                if (keyDeleted)
                                {
                                    retValue = (string)subKey.GetValue("InstallDate");
                                }
                            }
                        }


                        // if the sub-key name has been verified to be our uninstall register, remove the entry. 
                        if (keyDeleted)
                        {
                            currentUserKey.DeleteSubKey(subKeyName);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("An error occurred deleting uninstall information from the registry.", ex);
                }
                return retValue;
            }
        }

        /// <summary>
        /// Moves per-user settings to the machine hive when an installation is raised from per-user
        /// to machine-wide. The IsNonAdmin flag is deleted from HKCU first, so it is not among the
        /// values RegistryWOW6432.CopyTo carries into HKLM.
        /// </summary>
        internal static void ReplaceRegistryForNonadminToAdmin()
        {            
            var keyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            using (Microsoft.Win32.RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath, true))
            {
                if (currentUserKey != null)
                {
                    var setnonadmin = currentUserKey.GetValue("IsNonAdmin");
                    if (setnonadmin != null)
                    {
                        currentUserKey.DeleteValue("IsNonAdmin");
                    }
                }
            }
            // HKCU is reopened after the first block disposed its handle. CreateSubKey on HKLM
            // opens the target key, or creates it when absent.
            using (Microsoft.Win32.RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath, true))
                using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    RegistryWOW6432.CopyTo(currentUserKey, localMachineKey);
                }
           
        }


        /// <summary>
        /// Registers a new Add/Remove Programs entry under HKLM and returns the installed
        /// executable's ProductVersion. A new GUID is drawn on every call, so calling twice leaves
        /// two entries; RemoveUnInstaller clears all of them by DisplayName.
        /// </summary>
        internal static String CreateUninstaller(string installedDate = null)
        {
            using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(UninstallRegKeyPath, true))
            {
                if (localMachineKey == null)
                {
                    throw new System.Exception("Uninstall registry key not found.");
                }

                try
                {
                    RegistryKey key = null;

                    try
                    {
                        // The "B" format gives a GUID in braces, for example
                        // {0f8fad5b-d9cb-469f-a165-70867728950e}, which becomes the subkey name.
                        var guidText = Guid.NewGuid().ToString("B");
                        key = localMachineKey.OpenSubKey(guidText, true) ??
                                          localMachineKey.CreateSubKey(guidText);

                        if (key == null)
                        {
                            throw new System.Exception(string.Format("Unable to create uninstaller '{0}\\{1}'", UninstallRegKeyPath, guidText));
                        }

                        // Reads the version from the executable already copied into the run
                        // folder, so the files must be in place first. A missing file throws
                        // FileNotFoundException, which is wrapped below.
                        var versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(GetWcRunFolder(), "WebCompanion.exe"));

                        key.SetValue("DisplayName",      Product);
                        key.SetValue("ApplicationVersion", versionInfo.ProductVersion);
                        key.SetValue("Publisher",        Company);
                        key.SetValue("DisplayIcon",      GetPathToIcon());
                        key.SetValue("DisplayVersion",   versionInfo.ProductVersion);
                        key.SetValue("URLInfoAbout", "http://www.vendor.example");
                        key.SetValue("Contact", "support@vendor.example");
                        // Passing the date returned by RemoveUnInstaller keeps the original
                        // install date across a reinstall; null falls back to the date held by
                        // CommunicationUtils.DataCollector.
                        key.SetValue("InstallDate", installedDate ?? CommunicationUtils.DataCollector.InstallDate);
                        // The path is quoted so that spaces in the Program Files path do not split
                        // the command line that Windows runs to uninstall.
                        key.SetValue("UninstallString",  "\"" + GetPathToInstallerExe() + "\" --uninstall");                    

                        return versionInfo.ProductVersion;
                    }
                    finally
                    {
                        // The finally block closes the new subkey even when a SetValue call
                        // throws, before the catch wraps the error.
                        if (key != null)
                            key.Close();
                    }
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("An error occurred writing uninstall information to the registry.  The service is fully installed but can only be uninstalled manually through the command line.", ex);
                }
            }
        }

        /// <summary>
        /// Writes a per-user uninstall entry under HKCU. Unlike the machine-wide version, it
        /// creates the Uninstall key when it does not exist yet, then hands the parent key to
        /// CreateUninstallerInfoKeys.
        /// </summary>
        internal static String CreateUninstallerNonAdmin(string installedDate = null)
        {
            using (RegistryKey userKey = Registry.CurrentUser.OpenSubKey(UninstallRegKeyPath, true))
            {
                try
                {
                    if (userKey == null)
                    {
                        var key = Registry.CurrentUser.CreateSubKey(UninstallRegKeyPath);
                        if(key!=null)
                        return CreateUninstallerInfoKeys(key, installedDate);
                        throw new System.Exception("Uninstall registry key can not be created.");
                    }
                    return CreateUninstallerInfoKeys(userKey, installedDate);                   
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("An error occurred writing uninstall information to the registry.  The service is fully installed but can only be uninstalled manually through the command line.", ex);
                }
            }
        }

        /// <summary>
        /// Builds the per-user entry under the given parent: a fresh brace-GUID subkey holding
        /// display, version, icon, date and uninstall-command values. It returns the ProductVersion
        /// of the executable in the per-user run folder.
        /// </summary>
        private static string CreateUninstallerInfoKeys(RegistryKey parent, string installDate = null)
        {
            RegistryKey key = null;
            try
            {
                var guidText = Guid.NewGuid().ToString("B");

                key = parent.OpenSubKey(guidText, true) ??
                                  parent.CreateSubKey(guidText);

                if (key == null)
                {
                    // The message names UninstallRegKeyPath without the hive, so it reads the same
                    // whether the parent is under HKCU or HKLM.
                    throw new System.Exception(string.Format("Unable to create uninstaller '{0}\\{1}'", UninstallRegKeyPath, guidText));
                }

                var versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(GetWcRunFolderNonAdmin(), "WebCompanion.exe"));

                key.SetValue("DisplayName", Product);
                key.SetValue("ApplicationVersion", versionInfo.ProductVersion);
                key.SetValue("Publisher", Company);
                key.SetValue("DisplayIcon", GetPathToIconNonAdmin());
                key.SetValue("DisplayVersion", versionInfo.ProductVersion);              
                key.SetValue("URLInfoAbout", "http://www.vendor.example");
                key.SetValue("Contact", "support@vendor.example");
                key.SetValue("InstallDate", installDate ?? CommunicationUtils.DataCollector.InstallDate);
                // The added --nonadmin switch, together with --uninstall, is what makes the
                // uninstaller launched by this entry run its per-user path.
                key.SetValue("UninstallString", "\"" + GetPathToInstallerExeNonAdmin() + "\" --uninstall --nonadmin");

                return versionInfo.ProductVersion;
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }


        /// <summary>
        /// Fully qualified path to the WebCompanion (Service) executable.
        /// </summary>
        /// <returns></returns>
        public static string GetPathToExe()
        {
            // Resolves under the machine-wide run folder, GetInstallFolder plus Application.
            return Path.Combine(GetWcRunFolder(), "WebCompanion.exe");
        }

        /// <summary>
        /// Fully qualified path to the WebCompanion installer.
        /// </summary>
        /// <returns></returns>
        public static string GetPathToInstallerExe()
        {
            // The machine-wide uninstall entries quote this path in their UninstallString.
            return Path.Combine(GetWcRunFolder(), "WebCompanion-Installer.exe");
        }

        public static string GetPathToInstallerExeNonAdmin()
        {
            // Same file name under the per-user run folder in roaming AppData.
            return Path.Combine(GetWcRunFolderNonAdmin(), "WebCompanion-Installer.exe");
        }

        /// <summary>
        /// Fully qualified path to the WebCompanion icon (*.ico).
        /// </summary>
        /// <returns></returns>
        public static string GetPathToIcon()
        {
            // Written as DisplayIcon of the machine-wide uninstall entry; the file is expected in
            // the run folder.
            return Path.Combine(GetWcRunFolder(), "WebCompanionIcon.ico");
        }

        public static string GetPathToIconNonAdmin()
        {
            return Path.Combine(GetWcRunFolderNonAdmin(), "WebCompanionIcon.ico");
        }

        /// <summary>
        /// Prefers ProgramFiles(x86), so on 64-bit Windows the application lands in the 32-bit
        /// Program Files folder even when this process is 64-bit. On 32-bit Windows that variable
        /// is absent and ProgramFiles is used.
        /// </summary>
        public static string GetProgramFilesFolder()
        {
            string progFilesPath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");  // 64-bit env
            if (string.IsNullOrEmpty(progFilesPath))
            {
                progFilesPath = Environment.GetEnvironmentVariable("ProgramFiles");          // 32-bit env
            }

            return progFilesPath;
        }

        /// <summary>
        /// Get the installation folder (ie. %PROGRAM_FILES%/MelraRia/WebCompanion
        /// PROGRAM_FILES = platform spesific folder
        /// </summary>
        /// <returns></returns>
        internal static string GetInstallFolder()
        {
            // Joins Company and Product with the platform separator, giving for example
            // "C:\Program Files (x86)\Company\Product" on 64-bit Windows.
            var combined = new[] { Company, Product };
            return Path.Combine(GetProgramFilesFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), combined));
        }
        /// <summary>
        /// Per-user counterpart: roaming AppData\Company\Product, which a standard user can write
        /// to without elevation.
        /// </summary>
        internal static string GetInstallFolderNonAdmin()
        {
            var combined = new[] { Company, Product };
            return Path.Combine(GetAppDataFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), combined));
        }
        /// <summary>
        /// Holds the executable, installer and icon; the single-element array keeps the same join
        /// pattern as the other folder helpers.
        /// </summary>
        internal static string GetWcRunFolder()
        {
            var combined = new[] { "Application" };
            return Path.Combine(GetInstallFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), combined));
        }
        /// <summary>
        /// The Service folder itself, without the architecture subfolder that GetServiceRunFolder
        /// adds.
        /// </summary>
        internal static string GetWebProtectionRunFolder()
        {
            var combined = new[] { "Service" };
            return Path.Combine(GetInstallFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), combined));
        }
        internal static string GetWcRunFolderNonAdmin()
        {
            var combined = new[] { "Application" };
            return Path.Combine(GetInstallFolderNonAdmin(), string.Join(Path.DirectorySeparatorChar.ToString(), combined));
        }
        /// <summary>
        /// Picks x64 or Win32 from Is64BitOs, which checks the OS and not this process, giving for
        /// example InstallFolder\Service\x64.
        /// </summary>
        internal static string GetServiceRunFolder()
        {
            string subDir = InstallUtils.Is64BitOs() ? "x64" : "Win32";
            var combined = new[] { "Service", subDir };
            return Path.Combine(GetInstallFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), combined));
        }
        /// <summary>
        /// Returns the same folder path as GetServiceRunFolder, not a file name; callers must
        /// append the log file name themselves.
        /// </summary>
        internal static string GetServiceLogFile()
        {
            string subDir = InstallUtils.Is64BitOs() ? "x64" : "Win32";
            var combined = new[] { "Service", subDir };
            return Path.Combine(GetInstallFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), combined));
        }
        /// <summary>
        /// Finds the build output next to the source tree while debugging. Example: a base
        /// directory "C:\src\Installer\bin\" splits at the first "Installer" into "C:\src\", giving
        /// "C:\src\_build\x86\Debug\". Without "Installer" in the path, the whole base directory is
        /// used as the prefix.
        /// </summary>
        internal static string GetWcDebugRunFolder()
        {            
            // Need to replace %CURRENT_DIRECTORY%\Installer\ => %CURRENT_DIRECTORY%_build\*\Debug 
            var curDir = AppDomain.CurrentDomain.BaseDirectory;
            var pattern = new string[] { "Installer" };
            var curDirSplit = curDir.Split(pattern, StringSplitOptions.None);
            var debugDir = curDirSplit[0] + "_build\x5Cx86\x5CDebug\x5C"; // 2 x  \\ excaped - making it 4, or \x5C
            return debugDir;
        }

        internal static string GetCultureWcRunFolder()
        {

            // LanguagesUtil maps the UI culture name to a code that names a language subfolder of
            // the run folder.
            var combined = new[] { LanguagesUtil.GetCurrentCultureCode(System.Globalization.CultureInfo.CurrentUICulture.Name) };
            return Path.Combine(GetWcRunFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), combined));
        }

        /// <summary>
        /// Get the MelraRia folder inside the installation folder "%PROGRAM_FILES%/MelraRia/Web Companion/MelraRia"
        /// PROGRAM_FILES = platform spesific folder
        /// </summary>
        /// <returns></returns>
        internal static string GetLavaProgramFilesFolder()
        {
            // Nests a Company folder inside the install folder, giving Program
            // Files\Company\Product\Company.
            var combined = new[] {Company};
            string melrariaKeyPath = Path.Combine(GetInstallFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), combined));
            return melrariaKeyPath;
        }

        /// <summary>
        /// Get the folder where MelraRia key and file data resides (%APP_DATA%/MelraRia)
        /// APP_DATA = roaming data of the current user
        /// </summary>
        /// <returns></returns>
        internal static string GetMelrariaAppDataFolder()
        {            
            // Uses a forward slash between the parts; Windows file APIs accept both separators.
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var melrariaAppFolder = string.Format(@"{0}/{1}", appDataFolder, Company);

            return melrariaAppFolder;
        }

        /// <summary>
        /// Get the folder where MelraRia key and file data resides (%PROGRAM_DATA%/MelraRia)
        /// PROGRAM_DATA = common data that is the same for all users
        /// </summary>
        /// <returns></returns>
        public static string GetMelrariaProgramDataFolder()
        {
            // Same layout under CommonApplicationData, which is shared by all users of the
            // machine.
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var melrariaAppFolder = string.Format(@"{0}/{1}", appDataFolder, Company);
            return melrariaAppFolder;
        }

        /// <summary>
        /// Uses the presence of the ProgramFiles(x86) variable, which 64-bit Windows sets for both
        /// 32-bit and 64-bit processes; 32-bit Windows does not set it.
        /// </summary>
        internal static bool Is64BitOs()
        {
            var progFilesPath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            var is64BitOs = !string.IsNullOrEmpty(progFilesPath);          
            return is64BitOs;
        }

        internal static String GetOsBit()
        {
            // Returns "32" or "64" as text for reports and user agents.
            var bit = "32";
            if (Is64BitOs())
                bit = "64";
            return bit;
        }

        /// <summary>
        /// True when HKLM SOFTWARE\Company\Product holds a nonzero Installed value. A missing key
        /// or value counts as not installed; the cast expects a DWORD and throws on any other value
        /// kind.
        /// </summary>
        internal static bool IsWcInstalled()
        {
            var regKeyPath = String.Format(@"SOFTWARE\{0}\{1}", Company,Product);
            int installed = 0;
            using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyPath))
            {
                if (localMachineKey != null)
                {
                    object installedValue = localMachineKey.GetValue("Installed");
                    if (installedValue != null)
                    {
                        installed = (int)installedValue;
                    }
                }
            }
            return installed != 0;
        }

        /// <summary>
        /// Same check against HKCU, where GenerateSuccessfullInstallMarkNonAdmin writes the marker.
        /// </summary>
        internal static bool IsWcNonAdminInstalled()
        {
            var regKeyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            int installed = 0;
            using (Microsoft.Win32.RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKeyPath))
            {
                if (currentUserKey != null)
                {
                    object installedValue = currentUserKey.GetValue("Installed");
                    if (installedValue != null)
                    {
                        installed = (int)installedValue;
                    }
                }
            }
            return installed != 0;
        }

        /// <summary>
        /// Clears the machine-wide install marker by setting Installed to 0 rather than deleting
        /// it, so IsWcInstalled then reports false. It also drops the IsNonAdmin flag when present.
        /// </summary>
        internal static void RemoveInstalledMark()
        {
            var regKeyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            using(Microsoft.Win32.RegistryKey localMachineKey =  Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyPath,true))
            {
                if (localMachineKey != null)
                {
                    try
                    {
                        localMachineKey.SetValue("Installed", 0);
                        var setnonadmin = localMachineKey.GetValue("IsNonAdmin");
                        if (setnonadmin != null)
                        {
                            localMachineKey.DeleteValue("IsNonAdmin");
                        }
                    }
                    catch (System.ArgumentException)
                    {
                        return;
                    }
                    
                }
                    return;
            }
        }

        /// <summary>
        /// Per-user counterpart of RemoveInstalledMark, acting on HKCU.
        /// </summary>
        internal static void RemoveInstalledMarkNonAdmin()
        {
            var regKeyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            using (Microsoft.Win32.RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKeyPath, true))
            {
                if (currentUserKey != null)
                {
                    try
                    {
                        currentUserKey.SetValue("Installed", 0);
                        var setnonadmin = currentUserKey.GetValue("IsNonAdmin");
                        if (setnonadmin != null)
                        {
                            currentUserKey.DeleteValue("IsNonAdmin");
                        }
                    }
                    catch (System.ArgumentException)
                    {
                        return;
                    }

                }
                return;
            }
        }

        /// <summary>
        /// Records a finished machine-wide install. It sets Installed to 1 in HKLM when it is
        /// missing or 0. It also writes IsNonAdmin = false, but to HKCU, whenever HKLM lacks a
        /// false IsNonAdmin value.
        /// </summary>
        internal static void GenerateSuccessfullInstallMark()
        {
            var keyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            int installed = 0;
            // Starts as true, so a missing IsNonAdmin value in HKLM leads to the HKCU write below.
            bool nonadmin = true;
            using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (localMachineKey != null)
                {
                    object installedValue = localMachineKey.GetValue("Installed");
                    if (installedValue != null)
                    {
                        installed = (int)installedValue;
                    }
                    object setnonadmin = localMachineKey.GetValue("IsNonAdmin");
                    if(setnonadmin!=null)
                    {
                        // SetValue stores a bool as the REG_SZ text "True" or "False", and
                        // Convert.ToBoolean parses that text back.
                        nonadmin = System.Convert.ToBoolean(setnonadmin);
                    }
                }
            }
            // Leaves an existing nonzero marker untouched; CreateSubKey opens the key or creates
            // it when absent.
            if (installed == 0)
            {
                installed = 1;
                using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    localMachineKey.SetValue("Installed", installed);
                }
            }
            if (nonadmin)
            {
                nonadmin = false;
                using (Microsoft.Win32.RegistryKey userKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    userKey.SetValue("IsNonAdmin", nonadmin);
                }
            }
        }

        /// <summary>
        /// Per-user counterpart: in HKCU, sets Installed to 1 when it is missing or 0, and sets
        /// IsNonAdmin to true when it is missing or false.
        /// </summary>
        internal static void GenerateSuccessfullInstallMarkNonAdmin()
        {
            var keyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            int installed = 0;
            bool nonadmin = false;
            using (Microsoft.Win32.RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath))
            {
                if (currentUserKey != null)
                {
                    object installedValue = currentUserKey.GetValue("Installed");
                    if (installedValue != null)
                    {
                        installed = (int)installedValue;
                    }
                    object setnonadmin = currentUserKey.GetValue("IsNonAdmin");
                    if (setnonadmin != null)
                    {
                        nonadmin =  System.Convert.ToBoolean(setnonadmin);
                    }
                }
            }
            if (installed == 0)
            {
                installed = 1;
                using (Microsoft.Win32.RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    currentUserKey.SetValue("Installed", installed);
                }
            }
            if (!nonadmin)
            {
                nonadmin = true;
                using (Microsoft.Win32.RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath))
                {                    
                    currentUserKey.SetValue("IsNonAdmin", nonadmin);
                }
            }
        }


        /// <summary>
        /// Returns the machine id cached in HKLM as MachineId. When the value is missing or empty
        /// it computes one with GetMachineId and stores it. If the OS GUID cannot be read, the
        /// empty string gets stored, and the next call tries to compute it again.
        /// </summary>
        internal static string GenerateMachineIdGuid()
        {
            string machineId = String.Empty;

            var keyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);            

            using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (localMachineKey != null)
                {
                    machineId = (string)localMachineKey.GetValue("MachineId");
                }                
            }
            if (string.IsNullOrEmpty(machineId))
            {
                // Create maching id form osguid
                machineId = GetMachineId();

                using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    localMachineKey.SetValue("MachineId", machineId);
                }
            }

            return machineId;
        }

        /// <summary>
        /// Builds the machine id as a guid made from the hash of the OS machine guid
        /// (HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography, "MachineGuid")
        /// </summary>
        public static string GetMachineId()
        {
            // Reads MachineGuid through RegistryWOW6432.GetRegKey64, so a 32-bit process reaches
            // the 64-bit view of the key rather than its redirected copy. An empty result is
            // returned as "".
            var osguidPath = @"SOFTWARE\Microsoft\Cryptography";
            string osguid = String.Empty;
            using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(osguidPath))
            {
                if (localMachineKey != null)
                {
                    osguid = RegistryWOW6432.GetRegKey64(localMachineKey, "MachineGuid");
                }
            }

            if (string.IsNullOrEmpty(osguid))
            {
                return "";
            }
            else 
            {
                // Hashes the OS GUID rather than exposing it. The hex digest of a 16-byte MD5 is
                // 32 hex digits, which the Guid constructor accepts, and the result is written in
                // lowercase hyphenated form.
                MD5Helper md5 = new MD5Helper();
                md5.StringValue = osguid;
            
                return new Guid(md5.HexDigest).ToString().ToLowerInvariant();
            }
        }

        /// <summary>
        /// Per-user counterpart of GenerateMachineIdGuid, caching MachineId under HKCU so no
        /// elevation is needed.
        /// </summary>
        internal static string GenerateMachineIdGuidInNonAdmin()
        {
            string machineId = String.Empty;
            var keyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
                       

            using (Microsoft.Win32.RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath))
            {
                if (currentUserKey != null)
                {
                    machineId = (string)currentUserKey.GetValue("MachineId");
                }
            }

            if (string.IsNullOrEmpty(machineId))
            {
                machineId = GetMachineId();

                using (Microsoft.Win32.RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    currentUserKey.SetValue("MachineId", machineId);
                }
            }
            return machineId;
        }

        #region WC-830

        /// <summary>
        /// Process the name of the executable and determine if a Tracking ID exists.
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        internal static string ProcessTrackingId(string processName)
        {
            // Pulls an id out of the installer's process name. Example: "WCInstaller-abc123"
            // yields "abc123", and "abc123-WCInstaller" yields "abc123". Names containing neither
            // marker yield an empty string.
            var tid = string.Empty;

            if (string.IsNullOrEmpty(tid))
            {
                if (processName.Contains("WCInstaller-"))
                {
                    var lookFor = "WCInstaller-";

                    // IndexOf finds the first occurrence, so everything after the first marker is
                    // kept, including any later markers.
                    tid = processName.Substring(processName.IndexOf(lookFor) + lookFor.Length);
                }
                else if (processName.Contains("-WCInstaller"))
                {
                    var lookFor = "-WCInstaller";

                    // Keeps the text before the first "-WCInstaller"; this branch runs only when
                    // the "WCInstaller-" form is absent.
                    tid = processName.Substring(0, processName.IndexOf(lookFor));
                }
            }

            Trace.WriteLine(String.Format("{0} :-> {1}", DateTime.Now, "Click Id= " + tid));
            Trace.Flush();

            return tid;
        }

        /// <summary>
        /// Call the tracking service and decode the TrackingParameters
        /// </summary>
        /// <param name="encryptedId"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetKeyValuePairFromTrackingId(string encryptedId)
        {
            // Sends the encrypted id as a query parameter through RestUtils.SendGetRequest and
            // returns the TrackingParameters of the JSON reply. An empty reply returns the
            // parameters of a default TrackingModel, and any exception returns null.
            TrackingModel trackingModel = new TrackingModel();
            try
            {
                // submit a HTTP GET request to the Tracking Service to obtain the decrypted tracking parameters
                string decodedResponseText = string.Empty;
                var url = "https://partner-tracking.vendor.example/api/Tracking/Decrypt";
                var parms = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("passphrase", encryptedId)
                    };

                decodedResponseText = RestUtils.SendGetRequest(url, parms);
                // The two-argument Trace.WriteLine overload treats its second argument as a
                // category, so the response text is logged as the category.
                Trace.WriteLine("response is.......", decodedResponseText);
                if (!string.IsNullOrEmpty(decodedResponseText))
                {
                    trackingModel = JsonConvert.DeserializeObject<TrackingModel>(decodedResponseText);
                }
                Trace.WriteLine("response after deserializing is.......", JsonConvert.SerializeObject(trackingModel));
                return trackingModel.TrackingParameters;
            }
            catch (System.Exception)
            {
                Trace.WriteLine("can't able to deserialize");
                return null;
            }
        }


        /// <summary>
        /// Set the flag needed for HMS to skip processing HiJackthis configuration files, where WC would be installed.
        /// WC.exe, WC-Installer.exe and *.idm
        /// </summary>
        internal static void SetIgnoreHms()
        {
            // Writes SkipHms = 1 only when the product key already exists; it does not create the
            // key.
            var regKeyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyPath, true))
            {
                if (localMachineKey != null) localMachineKey.SetValue("SkipHms", 1);
            }
        }

        /// <summary>
        /// Builds the string values for the WebProtection key. In the Update scenario, a wppath
        /// found in the product key replaces WCAppDataPath first. That change persists for every
        /// later reader of WCAppDataPath in this process.
        /// </summary>
        private static Dictionary<string, string> WebprotectionRegistry()

        {

            var keyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            if (CommunicationUtils.CurrentScenario == CommunicationUtils.Scenarion.Update)
            {               
                    var wpPath = GetWPPathFromRegistry(keyPath);
                    if (!string.IsNullOrEmpty(wpPath))
                        WCAppDataPath = wpPath;
            }



            // File paths are WCAppDataPath plus a file name with no separator added, which is why
            // the folder value must end in a backslash. The safety page switches on
            // CommunicationUtils.IsPreprod, not on the flag passed to
            // GenerateWebProtectionRegistry.
            var nvc = new Dictionary<String, string>
                            {
                                { "DCILicense"                      , "DCI_LICENSE_KEY_PLACEHOLDER" },
                                { "ListenPorts"                     , "80,443" },
                                { "DCISafetyPage"                   , CommunicationUtils.IsPreprod ? "http://pp.product.example/unsafe.php?utm_source=WC" : "https://product.example/unsafe.php?utm_source=WC"},
                                { "BlakListPath"                    , WCAppDataPath + "bllist.txt" },
                                { "WhiteListPath"                   , WCAppDataPath + "wtlist.txt" },
                                { "PermanentWhiteListPath"          , WCAppDataPath + "pwlist.txt" },
                                { "NotificationBlakListPath"        , WCAppDataPath + "notification_bllist.txt" },
                                { "ReportPath"                      , WCAppDataPath + "visited.txt" },
                                { "LogPath"                         , WCAppDataPath + "dcilog.txt" },
                                { "TypoListPath"                    , WCAppDataPath + "typolist.txt" },
                                { "DCILocation"                     , GetServiceRunFolder() }
                            };

            return nvc;
        }

        /// <summary>
        /// Creates HKLM SOFTWARE\Company\Product\WebProtection and writes the string values, then
        /// the DWORD values, then IsGenerateVisited from isPreprod. It always returns null; errors
        /// are traced and rethrown.
        /// </summary>
        internal static string GenerateWebProtectionRegistry(bool isPreprod)
        {

            var keyPath = String.Format(@"SOFTWARE\{0}\{1}\{2}", Company, Product, "WebProtection");

            try
            {
                using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    foreach (KeyValuePair<string, string> kvp in WebprotectionRegistry())
                    {
                        localMachineKey.SetValue(kvp.Key, kvp.Value);

                    }

                    // With RegistryValueKind.DWord, SetValue converts each string in
                    // WebprotectionDWordRegistry to a 32-bit integer, so every entry there must be
                    // a decimal number within Int32 range, such as "15180".
                    foreach (KeyValuePair<string, string> kvp in WebprotectionDWordRegistry)
                    {
                        localMachineKey.SetValue(kvp.Key, kvp.Value, RegistryValueKind.DWord);
                    }

                    // The bool is converted for the DWORD kind, so true is stored as 1 and false
                    // as 0.
                    localMachineKey.SetValue("IsGenerateVisited", isPreprod, RegistryValueKind.DWord);
                }

            }
            catch (System.Exception exp)
            {
                Trace.WriteLine(exp.Message);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Returns the wppath value of the given HKLM key, or an empty string when it is absent.
        /// CreateSubKey is used, so a missing key is created as a side effect and write access to
        /// HKLM is needed.
        /// </summary>
        internal static string GetWPPathFromRegistry(string key_name)
        {
            string retVal = string.Empty;

            using (RegistryKey localMachineKey = Registry.LocalMachine.CreateSubKey(key_name))
            {

                if (localMachineKey != null && localMachineKey.GetValue("wppath") != null)
                {
                    retVal = localMachineKey.GetValue("wppath").ToString();

                }
            }
            return retVal;
        }

        /// <summary>
        /// Checks the skipHms value in the Registry
        /// </summary>
        internal static bool GetIgnoreHms()
        {
            // True only when SkipHms exists and equals 1; a missing key or value gives false. The
            // cast expects a DWORD as written by SetIgnoreHms.
            var regKeyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyPath, true))
            {
                if (localMachineKey != null)
                {
                    var val = localMachineKey.GetValue("SkipHms");
                    if (val != null)
                    {
                        return (int)val == 1;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// WC-837: Remove the guid generate earlier. Returns the existing machine ID. 
        /// </summary>
        internal static String RemoveMachineIdGuid()
        {
            // Reads MachineId and then deletes the whole SOFTWARE\Company\Product tree. That also
            // removes Installed, SkipHms, IsNonAdmin and the WebProtection subkey. The id read
            // beforehand is returned, or null when the value did not exist.
            var companyKey = String.Format(@"SOFTWARE\{0}", Company);
            var melrariaKeyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            var retValue = string.Empty;

            using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(melrariaKeyPath))
            {
                if (localMachineKey != null)
                {
                    retValue = (string)localMachineKey.GetValue("MachineId");
                }
            }
            using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(companyKey, true))
            {
                if (localMachineKey != null)
                {
                    try
                    {
                        localMachineKey.DeleteSubKeyTree(Product);
                    }
                    catch (System.ArgumentException)
                    {
                        return retValue;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Read the install guid from the statistics file, or create the file with the given or a new guid
        /// </summary>
        /// <returns></returns>
        internal static string GenerateInstallIdGuid(string installId)
        {
            // When Statistics.txt exists in the shared Options folder, the id stored in it wins
            // and the installId argument is ignored. Otherwise the given id, or a new GUID when
            // none is given, is written to a new file.
            var strId = String.Empty;

            var installDir = GetOptionsFolder();
            var statisticsFile = String.Format(@"{0}/Statistics.txt", installDir);
            if (File.Exists(statisticsFile))
            {
                var content = File.ReadAllText(statisticsFile);
                // Splitting on quotes isolates the JSON tokens. For the content {"install_id" :
                // "X"} the pieces are "{ ", "install_id", " : ", "X" and "}", so X is the first
                // piece that parses as a GUID.
                var strarray = content.Split('"');
                foreach (var value in strarray)
                {
                    try
                    {
                        new Guid(value);
                        strId = value;
                    }
                    catch
                    {
                        // A piece that does not parse is skipped; break runs only after a
                        // successful parse, so the first GUID found is kept. If none parses, the
                        // result is an empty string.
                        continue;
                    }
                    break;
                }

            }
            else
            {
                if (String.IsNullOrEmpty(installId))
                {
                    strId = Guid.NewGuid().ToString("D");
                }
                else
                {
                    strId = installId;
                }
                // The folder is created and opened to all users before the file is written, so
                // processes running as other users can also modify it.
                Directory.CreateDirectory(installDir);
                SetAllowEveryone(installDir);
                // The doubled braces in the format string produce literal braces, giving {
                // "install_id" : "<id>"}, which the split above can read back.
                File.WriteAllText(statisticsFile, String.Format("{{ \"install_id\" : \"{0}\"}}", strId));
            }

            return strId;
        }

        /// <summary>
        /// Per-user counterpart of GenerateInstallIdGuid, using the Options folder under roaming
        /// AppData.
        /// </summary>
        internal static string GenerateInstallIdGuidNonAdmin(string installId)
        {
            var strId = String.Empty;

            var installDir = GetAppDataOptionsFolder();
            var statisticsFile = String.Format(@"{0}/Statistics.txt", installDir);
            if (File.Exists(statisticsFile))
            {
                var content = File.ReadAllText(statisticsFile);
                var strarray = content.Split('"');
                foreach (var value in strarray)
                {
                    try
                    {
                        new Guid(value);
                        strId = value;
                    }
                    catch
                    {
                        continue;
                    }
                    break;
                }

            }
            else
            {
                if (String.IsNullOrEmpty(installId))
                {
                    strId = Guid.NewGuid().ToString("D");
                }
                else
                {
                    strId = installId;
                }
                Directory.CreateDirectory(installDir);
                SetAllowEveryone(installDir);
                File.WriteAllText(statisticsFile, String.Format("{{ \"install_id\" : \"{0}\"}}", strId));
            }

            return strId;
        }

        /// <summary>
        /// This sets to everyone access to an editable folder,
        /// another option would be to create a new user and make it run WC under that user.
        /// </summary>
        /// <param name="path"></param>
		public static void SetAllowEveryone(string path)
        {
            // Adds an allow rule granting Modify to the Everyone SID and writes the ACL back. This
            // constructor sets no inheritance flags, so the rule is on the directory itself and is
            // not inherited by files created inside it.
            var directoryInfo = new DirectoryInfo(path);
            var directorySecurity = directoryInfo.GetAccessControl();
            var everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            directorySecurity.AddAccessRule(new FileSystemAccessRule(everyoneSid, FileSystemRights.Modify, AccessControlType.Allow));
            directoryInfo.SetAccessControl(directorySecurity);
        }

        /// <summary>
        /// Get the options folder in the common application data
        /// </summary>
        /// <returns></returns>
        public static string GetOptionsFolder()
        {
            // Builds ProgramData\Company\Product\Options with forward slashes; the install id,
            // partner and tracking files live here.
            var commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var installDir = String.Format(@"{0}/{1}/{2}/Options", commonPath,Company,Product);

            return installDir;
        }
        /// <summary>
        /// Get the folder where we keep roaming files i.e. files that can be changed by regular users (%APP_DATA%)
        /// WARNING! APP_DATA = roaming data, that is generated/changed by the user
        /// </summary>
        /// <returns></returns>
        public static string GetAppDataFolder()
        {
            // Returns the roaming AppData root with no company or product segment added.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        public static string GetAppDataWCFolder()
        {
            // Repeats the company and product names as a literal instead of reading Company and
            // Product, so changing those properties does not change this path.
            return Path.Combine(GetAppDataFolder(),@"Melraria\Web Companion\");
        }

        public static string GetAppDataOptionsFolder()
        {
            // Also a literal path; it matches GetNonAdminOptionsFolder only while Company and
            // Product keep their current values.
            return Path.Combine(InstallUtils.GetAppDataFolder(), @"Melraria\Web Companion\Options");
        }

        /// <summary>
        /// Get the start menu folder of the shortcuts for all users (%PROGRAM_DATA%/Microsoft/Windows/Start Menu/Programs/MelraRia)
        /// </summary>
        /// <returns></returns>
        public static string GetStartMenuPath()
        {
            // Builds the all-users Start Menu Programs path from CommonApplicationData, with a
            // fixed company-named folder at the end.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + 
                   "\\Microsoft\\Windows\\Start Menu\\Programs\\Melraria";
        }  

        public static string GetStartMenuPathNonAdmin()
        {
            // Per-user counterpart under roaming AppData, a location that needs no elevation to
            // write.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                   "\\Microsoft\\Windows\\Start Menu\\Programs\\Melraria";
        }

        public static bool IsVistaOrHigher()
        {
            OperatingSystem OSInfo = Environment.OSVersion;
            // Windows Vista has NT major version 6, so any NT version 6 or higher counts.
            return OSInfo.Platform == PlatformID.Win32NT && OSInfo.Version.Major >= 6;
        }

        public static string GetOSVersion()
        {
            var servicePack = Environment.OSVersion.ServicePack;
            // Queries WMI for the OS caption and appends the service-pack string directly, with no
            // separator; an empty service pack leaves the caption alone. If no object is returned,
            // the result is "Unknown".
            var edition = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem")
                .Get()
                .OfType<ManagementObject>()
                .Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();

            return edition != null ? edition + servicePack : "Unknown";
        }

        internal static string GetWCProgramDataFolder()
        {
            var commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Shared data folder ProgramData\Company\Product, written with forward slashes.
            string melrariaKeyPath = String.Format(@"{0}/{1}/{2}", commonPath, Company, Product);

            return melrariaKeyPath;
        }

        internal static string GetSearchProgramDataFolder()
        {
            var commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Sibling folder named Search beside the product folder under ProgramData\Company.
            string melrariaKeyPath = String.Format(@"{0}/{1}/{2}", commonPath, Company, "Search");

            return melrariaKeyPath;
        }

        internal static string GetLocalAppDataFolder()
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Unlike most helpers here, this result ends with a trailing slash.
            var melrariaAppFolder = String.Format(@"{0}/{1}/", appDataFolder, Company);
            return melrariaAppFolder;
        }

        /// <summary>
        /// melraria application data folder to hold user data like uninstallmod.dat
        /// </summary>
        /// <returns></returns>
        internal static string GetLocalAppDataWCFolder()
        {
            // Non-roaming per-user folder LocalAppData\Company\Product.
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var melrariaAppFolder = String.Format(@"{0}/{1}/{2}", appDataFolder, Company, Product);
            return melrariaAppFolder;
        }
        internal static string GetRoamingAppDataWCFolder()
        {
            // Roaming per-user folder; it points to the same place as GetInstallFolderNonAdmin,
            // written with forward slashes.
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var melrariaAppFolder = String.Format(@"{0}/{1}/{2}", appDataFolder, Company, Product);
            return melrariaAppFolder;
        }

        internal static string GetRoamingAppDataSearchFolder()
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Roaming Search folder beside the product folder under AppData\Company.
            var melrariaAppFolder = String.Format(@"{0}/{1}/{2}", appDataFolder, Company, "Search");
            return melrariaAppFolder;
        }

        internal static string GetNonAdminOptionsFolder()
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Same location as GetAppDataOptionsFolder while Company and Product keep their
            // current values, built here from the properties.
            var melrariaAppFolder = String.Format(@"{0}/{1}/{2}/Options", appDataFolder,Company,Product);
            return melrariaAppFolder;
        }

        internal static string GetHmsInstallFolder()
        {
            // SpecialFolder.ProgramFiles follows the bitness of the current process, unlike
            // GetProgramFilesFolder, so a 32-bit process on 64-bit Windows gets the x86 folder.
            var programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            var hmsAppFolder = String.Format(@"{0}/{1}", programFilesFolder, "AdAware");

            return hmsAppFolder;
        }

        internal static string GetRoamingAppDataMelrariaFolder()
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Roaming AppData\Company without a product segment.
            var melrariaAppFolder = String.Format(@"{0}/{1}", appDataFolder,Company);
            return melrariaAppFolder;
        }
        #endregion

        internal static string GetPlatform(params string[] args)
        {            
            // Checks the arguments in priority order: prod, then preprod, then update or the
            // Update scenario, then a process name ending in "-prod". Only the preprod argument
            // changes the result, to "internal", and only when the prod argument is absent; every
            // other path yields "prod".
            string retVal = "prod";
            var cmdLineArgs = new CmdLineArgs(args);

            if (cmdLineArgs.CheckArg("prod"))
            {
                retVal = "prod";
            }
            else if (cmdLineArgs.CheckArg("preprod"))
            {
                retVal = "internal";
            }
            else if (cmdLineArgs.CheckArg("update") || CommunicationUtils.CurrentScenario == CommunicationUtils.Scenarion.Update)
            {
                retVal = "prod";
            }
            else
            {
                var workingProcess = Process.GetCurrentProcess();
                var processName = workingProcess.ProcessName;

                if (processName.EndsWith("-prod"))
                {
                    retVal = "prod";
                }
            }            
            return retVal;
        }

        public static bool IsDirectoryEmpty(string path)
        {
            // Throws DirectoryNotFoundException for a missing path; callers must check existence
            // first.
            string[] subdirs = Directory.GetDirectories(path);
            string[] files = Directory.GetFiles(path);
            return subdirs.Length == 0 && files.Length == 0;
        }

        public static bool IsDirectoryEmptyPlusOne(string path)
        {
            // True when the folder holds exactly one subdirectory and no files, or when it does
            // not exist. Example: a folder containing only a Product subfolder returns true.
            if (Directory.Exists(path))
            {
                string[] subdirs = Directory.GetDirectories(path);
                string[] files = Directory.GetFiles(path);
                return subdirs.Length == 1 && files.Length == 0;
            }
            return true;
        }

        public static string fullPathToBeDeleted(string regularPath)
        {
            // If the parent holds nothing but this folder, the parent is returned so that deleting
            // it leaves no empty parent behind. Example: Company\Product, where Company contains
            // only Product, returns the Company folder.
            string parent = Directory.GetParent(regularPath).FullName;
            if (IsDirectoryEmptyPlusOne(parent))
            {
                return parent;
            }
            return regularPath;
        }
        public static void CloseFirefox()
        {
            // Delegates to BrowserUtils.CloseBrowser on a new instance.
            var browserUtils = new BrowserUtils();
            browserUtils.CloseBrowser();
        }


        /// <summary>
        /// The parameterless, void signature accepted by the two SafeCall wrappers; callers usually
        /// pass a lambda.
        /// </summary>
        public delegate void SafeCallFunction();
        /// <summary>
        /// used to safely call a method that may fail and the error is not important
        /// </summary>
        /// <param name="func"></param>
        public static void SafeCall(SafeCallFunction func)
        {
            try
            {
                // Every exception from func is swallowed, so a caller cannot tell whether the call
                // succeeded.
                func();
            }
// ReSharper disable once EmptyGeneralCatchClause
            catch {}
        }

        
        /// <summary>
        /// used to safely call a method that may fail but the error
        /// still warrants installation interruption.
        /// </summary>
        /// <param name="func"></param>
        public static void SafeCallInterruptable(bool bInterruptOnError, SafeCallFunction func)
        {
            try
            {
                // When bInterruptOnError is true, any failure is wrapped in an
                // InstallationException that keeps the original as its inner exception; otherwise
                // it is discarded like in SafeCall.
                func();
            }
            catch (System.Exception ex)
            {
                if (bInterruptOnError)
                {
                    throw new InstallationException(ex);   
                }
            }
        }

        
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Copies the files of the top level and, when copySubDirs is true, recurses into each
            // subdirectory. Missing destination folders are created at every level.
            var dir = new DirectoryInfo(sourceDirName);
            var dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: "+ sourceDirName);
            }

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            
            var files = dir.GetFiles();
           
            foreach (var file in files)
            {
                var temppath = Path.Combine(destDirName, file.Name);
                // Overwrite is false, so an existing file of the same name at the destination
                // makes CopyTo throw IOException and stops the copy part-way.
                file.CopyTo(temppath, false);
            }

            if (copySubDirs)
            {                
                foreach (var subdir in dirs)
                {                    
                    var temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
            
        }

        internal static bool IsConnectionUp()
        {
            try
            {
                // Opening the response stream succeeds only when the HTTP request gets through.
                // The stream is closed at once, and any exception, from DNS to HTTP error, gives
                // false.
                using (var client = new System.Net.WebClient())
                using (client.OpenRead("http://www.product.example"))
                    return true;
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch{} 
            
            return false;
        }

        #endregion

        #region Antivirus Reporting

        /// <summary>
        /// Used to polish the reporting infotmation on the antivirus products 
        /// </summary>
        private class TextAttribute : System.Attribute
        {
            /// <summary>
            /// The label that GetAvInfoFromState appends for a flag when it is present, or for a
            /// mask when it is empty.
            /// </summary>
            public string Text { get; set; }
            public TextAttribute(string txt)
            {
                Text = txt;
            }
        }
        /// <summary>
        /// Bit fields of the productState value that WMI SecurityCenter2 reports. Members whose
        /// names end in _MASK are whole ranges tested for zero; the others are single flags tested
        /// for presence.
        /// </summary>
        private enum _WSC_AV_INFO
        {
            [TextAttribute("Firewall")] WSC_SECURITY_PROVIDER_FIREWALL = 0x00010000,
            [TextAttribute("Autoupdate")] WSC_SECURITY_PROVIDER_AUTOUPDATE_SETTINGS = 0x00020000,
            [TextAttribute("Antivirus")] WSC_SECURITY_PROVIDER_ANTIVIRUS = 0x00040000,
            [TextAttribute("Antispyware")] WSC_SECURITY_PROVIDER_ANTISPYWARE = 0x00080000,
            [TextAttribute("Internet")] WSC_SECURITY_PROVIDER_INTERNET_SETTINGS = 0x00100000,
            [TextAttribute("UAC")] WSC_SECURITY_PROVIDER_USER_ACCOUNT_CONTROL = 0x00200000,
            [TextAttribute("Security")] WSC_SECURITY_PROVIDER_SERVICE = 0x00400000,
            [TextAttribute("No security")] WSC_SECURITY_PROVIDER_NONE_MASK = 0x00FF0000,
            [TextAttribute("Scanner is off")] WCS_SCANNER_UNKNOWN_MASK = 0x0000FF00,
            [TextAttribute("Scanner is on")] WCS_SCANNER_RUNNING = 0x00001000,
            [TextAttribute("Defs are too old")] WCS_TOO_OLD = 0x0000010,
            [TextAttribute("Defs are u2d")] WCS_UP_TO_DATE_MASK = 0x000000FF
        }

        private static TextAttribute GetAttributeOfType(Enum enumVal)
        {
            // Looks up the enum field by its name and returns the first TextAttribute on it, or
            // null. Every member of _WSC_AV_INFO carries one, which GetAvInfoFromState relies on
            // when it reads Text.
            var enumType = enumVal.GetType();
            var memberInfo = enumType.GetMember(enumVal.ToString());
            var attributes = memberInfo[0].GetCustomAttributes(typeof(TextAttribute), false);
            return attributes.Length > 0 ? (TextAttribute)attributes[0] : null;
        }

        public static string GetAvInfoFromState(int state)
        {
            // Enum.GetValues yields members in order of their numeric values, so labels appear
            // from the lowest bits upward. Example: 0x00041010 gives "Defs are too old,Scanner is
            // on,Antivirus," and 0 gives "Defs are u2d,Scanner is off,No security,". Each label
            // keeps a trailing comma.
            StringBuilder stateInfo = new StringBuilder();

            foreach (_WSC_AV_INFO avState in Enum.GetValues(typeof(_WSC_AV_INFO)))
            {
                var stateFlag = (int) avState;
                var name = avState.ToString();
                var text = GetAttributeOfType(avState).Text;

                // A mask label is added only when none of its bits are set; a flag label is added
                // when its bit is set.
                if (name.EndsWith("_MASK"))
                {
                    // the entry is actual a mask, double negation is not easy to read... but works
                    if ((state & stateFlag) == 0)
                    {
                        // No AV!
                        stateInfo.Append(text + ",");
                    }
                }
                else if ((state & stateFlag) != 0)
                {
                    // we have AV!
                    stateInfo.Append(text + ",");
                }
            }
            return stateInfo.ToString();
        }

        public static void ReportInstalledAntivirus()
        {
            var vista = IsVistaOrHigher();
            // Vista and later expose antivirus products under root\SecurityCenter2, while earlier
            // versions use root\SecurityCenter, whose objects have no productState property.
            string wmipathstr = @"\\" + Environment.MachineName + (vista ? @"\root\SecurityCenter2" : @"\root\SecurityCenter");
            
            try
            {
                var searcher = new ManagementObjectSearcher(wmipathstr, "SELECT * FROM AntivirusProduct");

                var instances = searcher.Get();
                if (instances.Count > 0)
                {
                    foreach (var queryObj in instances)
                    {
                        var info = string.Empty;
                        if (vista)
                        {
                            // productState is only read in the Vista branch; it is parsed from its
                            // text form and decoded into labels.
                            var state = int.Parse(queryObj["productState"].ToString());

                            info = string.Format("Antivirus detected: {0} [{1}]", queryObj["displayName"], GetAvInfoFromState(state));
                        }
                        else
                        {
                            info = string.Format("Antivirus detected: {0} [{1}]", queryObj["displayName"], queryObj["companyName"]);
                        }


                        // Sends one flow report per detected product, each under this method's
                        // name.
                        CommunicationUtils.SendFlowReport(System.Reflection.MethodInfo.GetCurrentMethod().Name, info);
                    }
                }
                else
                {
                    CommunicationUtils.SendFlowReport(System.Reflection.MethodInfo.GetCurrentMethod().Name, "Antivirus not detected");
                }
            }
            catch (System.Exception ex)
            {
                // Failures, such as a missing namespace on server editions, are reported with the
                // full exception text and traced, not rethrown.
                CommunicationUtils.SendFlowReport(System.Reflection.MethodInfo.GetCurrentMethod().Name,
            "Antivirus: failed to detect: " + ex);

                Trace.WriteLine(ex.Message);
            }
            
        }

        #endregion


        internal static void SaveRevertSettingsInfo(int reverthp, int revertse)
        {
            // CreateSubKey opens or creates the machine-wide product key, so this needs write
            // access to HKLM; both values are stored as DWORDs.
            var keyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);

            using (Microsoft.Win32.RegistryKey localMachineKey = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                localMachineKey.SetValue("RevertHP", reverthp);
                localMachineKey.SetValue("RevertSE", revertse);
            }
        }



        internal static void SaveDeepLinkingInfoToRegistry(string exePath)
        {
            // Registers a URL protocol in HKEY_CLASSES_ROOT named after Product without spaces. It
            // is skipped entirely when the key already exists, so a later call with a different
            // exePath does not update the command.
            if (!IsAvailableDeepLinkingInfoToRegistry())
            {
                var productName = Product.Replace(" ", "");
                RegistryKey classesRootKey = Registry.ClassesRoot.CreateSubKey(productName);
                var value = "URL:" + productName + " Protocol";
                classesRootKey.SetValue("", value);
                // An empty "URL Protocol" value is what marks the class as a URL scheme. The
                // command passes the full invoked URI as "%1", quoted, to the executable.
                classesRootKey.SetValue("URL Protocol", "");
                RegistryKey shellOpenKey = classesRootKey.CreateSubKey(@"shell\open\command");
                value = "\"" + exePath + "\" \"%1\"";
                shellOpenKey.SetValue("", value);
                shellOpenKey.Close();
                classesRootKey.Close();
            }
        }

        internal static bool IsAvailableDeepLinkingInfoToRegistry()
        {
            // True only when the protocol key can be opened; any exception while opening is traced
            // and reported as false.
            var productName = Product.Replace(" ", "");
            var result = false;
            try
            {
                var classesRootKey = Registry.ClassesRoot.OpenSubKey(productName);
                if (classesRootKey != null)
                {
                    classesRootKey.Close();
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            return result;
        }

        internal static void RemoveDeepLinkingInfoToRegistry()
        {
            // Deletes the protocol key tree only when IsAvailableDeepLinkingInfoToRegistry finds
            // it. A missing subkey raises ArgumentException and any other failure is traced, so
            // this method never throws.
            if (IsAvailableDeepLinkingInfoToRegistry())
            {
                var productName = Product.Replace(" ", "");
                try
                {
                    using (Microsoft.Win32.RegistryKey classesRootKey = Registry.ClassesRoot)
                    {
                        if (classesRootKey != null)
                        {
                            try
                            {
                                classesRootKey.DeleteSubKeyTree(productName);
                            }
                            catch (System.ArgumentException ex)
                            {
                                Trace.WriteLine(ex.Message);
                                return;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {

                    Trace.WriteLine(ex.Message);
                }
            }
        }

        internal static void SaveRevertSettingsInfoNonAdmin(int reverthp, int revertse)
        {
            // Per-user counterpart of SaveRevertSettingsInfo, writing both DWORDs to HKCU.
            var keyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);

            using (Microsoft.Win32.RegistryKey currentUserKey = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                currentUserKey.SetValue("RevertHP", reverthp);
                currentUserKey.SetValue("RevertSE", revertse);
            }
        }
        internal static void ReportIsMachineVM()
        {
            // Flags a virtual machine when any Win32_ComputerSystem row matches one of the three
            // manufacturer or model tests. The result is sent as "vm_check True" or "vm_check
            // False" under the ReportInstalledAntivirus report name.
            bool isMachineVM = false;
            using (var searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem"))
                using (var items = searcher.Get())
                {
                    foreach (var item in items)
                    {
                        var manufacturer = item["Manufacturer"].ToString().ToLower();
                        // The manufacturer is lowercased before the comparison, while the
                        // VirtualBox model test is exact and case-sensitive.
                        if ((manufacturer == "microsoft corporation" &&
                                 item["Model"].ToString().ToUpperInvariant().Contains("VIRTUAL"))
                                || manufacturer.Contains("vmware")
                                || item["Model"].ToString() == "VirtualBox")
                        {
                            isMachineVM = true;
                        }
                    }
                }
            CommunicationUtils.SendFlowReport("ReportInstalledAntivirus", "vm_check " + isMachineVM);            
        }

        internal static void RemoveWebProtectionRegistry()
        {
            // The trailing backslash in the path is accepted by OpenSubKey. Only the WebProtection
            // subtree is removed, leaving the other product values in place.
            var keyPath = String.Format(@"SOFTWARE\{0}\{1}\", Company, Product);
            try
            {
                using (Microsoft.Win32.RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(keyPath, true))
                {
                    if (localMachineKey != null)
                    {
                        try
                        {
                            localMachineKey.DeleteSubKeyTree("WebProtection");
                        }
                        catch (System.ArgumentException ex)
                        {
                            Trace.WriteLine(ex.Message);                           
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        internal static void ReportInstallFlag()
        {
            try
            {
                // Reports true only when Installed is exactly 1, which is stricter than the
                // nonzero test in IsWcInstalled. A value of another kind fails the cast, and the
                // catch then reports false.
                bool isInstalled = false;
                var regKeyPath = String.Format(@"SOFTWARE\{0}\{1}", Company, Product);
                using (Microsoft.Win32.RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyPath))
                {
                    if (localMachineKey != null)
                    {
                        object installedValue = localMachineKey.GetValue("Installed");
                        if (installedValue != null)
                        {
                            int installed = (int)installedValue;
                            isInstalled = installed == 1;
                        }
                    }
                }
                CommunicationUtils.SendFlowReport("ReportInstallFlag", "reg_check :" + isInstalled);
            }
            catch (System.Exception exp)
            {
                Trace.WriteLine(exp.Message);
                CommunicationUtils.SendFlowReport("ReportInstallFlag", "reg_check :false");
            }
        }

        /// <summary>
        /// Same as the single-argument CreateUninstaller, except that the UninstallString also
        /// carries --runbundle. The runBundle argument does not change what is written.
        /// </summary>
        internal static String CreateUninstaller(string installedDate, bool runBundle)
        {
            using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(UninstallRegKeyPath, true))
            {
                if (localMachineKey == null)
                {
                    throw new System.Exception("Uninstall registry key not found.");
                }
                try
                {
                    RegistryKey key = null;

                    try
                    {
                        var guidText = Guid.NewGuid().ToString("B");
                        key = localMachineKey.OpenSubKey(guidText, true) ??
                                          localMachineKey.CreateSubKey(guidText);

                        if (key == null)
                        {
                            throw new System.Exception(string.Format("Unable to create uninstaller '{0}\\{1}'", UninstallRegKeyPath, guidText));
                        }

                        var versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(GetWcRunFolder(), "WebCompanion.exe"));

                        key.SetValue("DisplayName", Product);
                        key.SetValue("ApplicationVersion", versionInfo.ProductVersion);
                        key.SetValue("Publisher", Company);
                        key.SetValue("DisplayIcon", GetPathToIcon());
                        key.SetValue("DisplayVersion", versionInfo.ProductVersion);
                        key.SetValue("URLInfoAbout", "http://www.vendor.example");
                        key.SetValue("Contact", "support@vendor.example");
                        key.SetValue("InstallDate", installedDate ?? CommunicationUtils.DataCollector.InstallDate);
                        key.SetValue("UninstallString", "\"" + GetPathToInstallerExe() + "\" --uninstall --runbundle");

                        return versionInfo.ProductVersion;
                    }
                    finally
                    {
                        if (key != null)
                            key.Close();
                    }
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("An error occurred writing uninstall information to the registry.  The service is fully installed but can only be uninstalled manually through the command line.", ex);
                }
            }
        }

        internal static bool CheckIfWebProtectionInstalled()
        {
            // True when either the WebProtection registry key exists or a service named bddci or
            // DCIService is installed.
            var regKeyPath = String.Format(@"SOFTWARE\{0}\{1}\{2}", Company, Product, "WebProtection");
            var reg = Registry.LocalMachine.OpenSubKey(regKeyPath);
            var svc = ServiceController.GetServices().Any(s => s.ServiceName == "bddci" || s.ServiceName == "DCIService");

            if (reg != null || svc)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Per-user entry whose UninstallString carries --runbundle. Unlike
        /// CreateUninstallerNonAdmin, it throws when the HKCU Uninstall key does not exist instead
        /// of creating it.
        /// </summary>
        internal static String CreateUninstallerNonAdmin(string installedDate, bool runBundle)
        {
            using (RegistryKey userKey = Registry.CurrentUser.OpenSubKey(UninstallRegKeyPath, true))
            {
                if (userKey == null)
                {
                    throw new System.Exception("Uninstall registry key not found.");
                }
                try
                {
                    RegistryKey key = null;

                    try
                    {
                        var guidText = Guid.NewGuid().ToString("B");
                        key = userKey.OpenSubKey(guidText, true) ??
                                          userKey.CreateSubKey(guidText);

                        if (key == null)
                        {
                            throw new System.Exception(string.Format("Unable to create uninstaller '{0}\\{1}'", UninstallRegKeyPath, guidText));
                        }

                        var versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(GetWcRunFolderNonAdmin(), "WebCompanion.exe"));

                        key.SetValue("DisplayName", Product);
                        key.SetValue("ApplicationVersion", versionInfo.ProductVersion);
                        key.SetValue("Publisher", Company);
                        key.SetValue("DisplayIcon", GetPathToIconNonAdmin());
                        key.SetValue("DisplayVersion", versionInfo.ProductVersion);
                        key.SetValue("URLInfoAbout", "http://www.vendor.example");
                        key.SetValue("Contact", "support@vendor.example");
                        key.SetValue("InstallDate", installedDate ?? CommunicationUtils.DataCollector.InstallDate);
                        key.SetValue("UninstallString", "\"" + GetPathToInstallerExeNonAdmin() + "\" --uninstall --runbundle --nonadmin");

                        return versionInfo.ProductVersion;
                    }
                    finally
                    {
                        if (key != null)
                            key.Close();
                    }
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("An error occurred writing uninstall information to the registry.  The service is fully installed but can only be uninstalled manually through the command line.", ex);
                }
            }
        }

        #region UA

        internal static string GetUserAgent()
        {
            try
            {
                string selfVersion = GetSelfVersion();
                bool is32bit = !InstallUtils.Is64BitOs();
                var osVer = GetOSVersion();
                var ua = ".NET Framework (" + osVer + "; " + (is32bit ? "x86" : "x64") + "; WC/" + selfVersion + ")";
                Trace.WriteLine(String.Format("{0} :-> user agenrt {1}", DateTime.Now, ua));
                Trace.Flush();
                return ua;
            }
            catch (System.Exception exp)
            {
                Trace.WriteLine(exp.Message);
                return null;
            }
        }
        #endregion

        #region Partner

        /// <summary>
        /// get the path to the Partner.txt file that 
        /// conotains the partner infomation that comes from the installation 
        /// that started up the WC
        /// </summary>
        private static string PartnerOptionsFile
        {
            // Lives in the shared ProgramData Options folder, the same folder as Statistics.txt.
            get { return Path.Combine(GetOptionsFolder(), "Partner.txt"); }
        }

        /// <summary>
        /// get the path to the TrackingData.txt file that 
        /// conotains the tracking infomation that comes from the installation 
        /// that started up the WC
        /// </summary>
        private static string TrackingDataFile
        {
            // Written once by CreateTrackingDataFile and read back by GetTrackingData.
            get { return Path.Combine(GetOptionsFolder(), "TrackingData.txt"); }
        }

        /// <summary>
        /// gets information from the initial install off partner program or something else
        /// </summary>
        public static PartnerInfo GetInstallPartnerInfo()
        {

            // Returns the deserialized partner record, or null when the file is missing or cannot
            // be read or parsed; errors are traced, not thrown.
            if (File.Exists(PartnerOptionsFile))
            {

                try
                {
                    var data = File.ReadAllText(PartnerOptionsFile);
                    var json = JsonConvert.DeserializeObject<PartnerInfo>(data);
                    return json;

                }
                catch (System.Exception exp)
                {
                    Trace.WriteLine(exp.Message);
                }

            }

            return null;
        }

        public static string GetPartnerId()
        {
            // An empty string means no partner file; a file without a Partner field can still
            // yield null here.
            var id = String.Empty;
            var info = GetInstallPartnerInfo();
            if (info != null)
            {
                id = info.Partner;
            }
            return id;
        }


        public static string GetCampaignId()
        {
            // Same pattern as GetPartnerId for the Campaign field.
            var id = String.Empty;
            var info = GetInstallPartnerInfo();
            if (info != null)
            {
                id = info.Campaign;
            }
            return id;
        }
        #endregion

        #region tracking data

        internal static void CreateTrackingDataFile()
        {
                // Writes the file only when it does not exist and tracking data is present, so the
                // first install's data is never overwritten. The Options folder must already
                // exist, or WriteAllText throws.
                if (!File.Exists(TrackingDataFile) && CommunicationUtils.TrackingData != null)
                {
                    var data = JsonConvert.SerializeObject(CommunicationUtils.TrackingData);
                    File.WriteAllText(TrackingDataFile, data);

                }

        }

        /// <summary>
        /// reads the saved tracking data from the file
        /// </summary>
        /// <returns>dictionary of keyvalue pairs, of tracking parameters from the file</returns>
        internal static Dictionary<string,object> GetTrackingData()
        {
            // Returns an empty dictionary when the file is absent or unreadable. JSON numbers and
            // nested objects come back as Json.NET value types rather than strings.
            var retVal = new Dictionary<string, object>();
            try
            {

                if (File.Exists(TrackingDataFile))
                {
                    var data = File.ReadAllText(TrackingDataFile);
                     retVal = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);

                }


            }
            catch (System.Exception exp)
            {
                Trace.WriteLine(exp.Message);
            }
            return retVal;
        }

        /// <summary>
        /// appends a querystring from a url
        /// </summary>
        /// <param name="url">the Url that needs the value appended</param>
        /// <param name="nvc">dictionary of key value pairs</param>
        /// <returns></returns>
        internal static string ToQueryString(string url, Dictionary<string, object> nvc)
        {
     
            // Appends the pairs with "&" when the URL already has a query, otherwise with "?".
            // Example: "/p" with {a:1, flag:true, b:"x y"} gives "/p?a=1&flag&b=x%20y". An empty
            // dictionary still appends the bare separator.
            StringBuilder sb;

            if (url.Contains("?"))
            {
                sb = new StringBuilder(@"&");
            }
            else
            {
                sb = new StringBuilder(@"?");
            }
            bool first = true;

            foreach (KeyValuePair<string, object> kvp in nvc)
            {
                if (!first)
                {
                    sb.Append(@"&");
                }
                // A true bool becomes a bare key with no "=value", while a false bool is written
                // as "key=False". A null value throws at GetType, so entries must not be null.
                if(kvp.Value.GetType()== typeof(bool) && (bool)kvp.Value)
                {
                    sb.AppendFormat("{0}", Uri.EscapeDataString(kvp.Key));
                }
                else
                {
                    // Both key and value are percent-escaped with Uri.EscapeDataString, so spaces
                    // become %20 rather than "+".
                    sb.AppendFormat("{0}={1}", Uri.EscapeDataString(kvp.Key), Uri.EscapeDataString(kvp.Value.ToString()));
                }

                first = false;
            }

            return url + sb.ToString();
        }

        #endregion

    }
}
