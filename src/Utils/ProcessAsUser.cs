/*
 * Starts a program in an interactive user's session from a process that runs under another
 * account, and reads which user owns a process. Launch picks the session with GetSessionId, which
 * finds that user's Explorer through GetProcessOwner or falls back to the console session. It then
 * duplicates the session's user token, builds that user's environment and calls
 * CreateProcessAsUser. Every native handle and environment block is released in finally blocks,
 * and native failures surface as Win32Exception, except in GetProcessOwner, which returns an empty
 * string.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace WebCompanionInstaller.Utils
{
    /// <summary>
    /// Starts a program in the interactive user's session, for an installer that runs under a
    /// system account (the update service), and tells who owns a process.
    /// </summary>
    internal static class ProcessAsUser
    {
        /// <summary>
        /// The only access GetProcessOwner needs to read the user from a process token.
        /// </summary>
        private const uint TOKEN_QUERY = 0x0008;
        private const uint MAXIMUM_ALLOWED = 0x02000000;
        /// <summary>
        /// DuplicateTokenEx makes a primary token with these values, and Launch passes that copy,
        /// not the queried token, to CreateProcessAsUser.
        /// </summary>
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;
        /// <summary>
        /// CreateEnvironmentBlock yields a Unicode block, so this flag must come with it or the
        /// block would be read as ANSI.
        /// </summary>
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint CREATE_NO_WINDOW = 0x08000000;
        /// <summary>
        /// Without this flag wShowWindow is ignored, and the hide or show choice would have no
        /// effect.
        /// </summary>
        private const int STARTF_USESHOWWINDOW = 0x00000001;
        private const short SW_HIDE = 0;
        private const short SW_SHOW = 5;

        /// <summary>
        /// Sequential layout must match the native STARTUPINFO field for field, and CharSet.Unicode
        /// marshals the strings as wide text for the Unicode CreateProcessAsUser.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        /// <summary>
        /// Filled by CreateProcessAsUser; Launch keeps the id and closes both handles.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes,
                                                    int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
                                                       IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles,
                                                       uint creationFlags, IntPtr environment, string currentDirectory,
                                                       ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(int sessionId, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern int WTSGetActiveConsoleSessionId();

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// "DOMAIN\user" of the process, or an empty string when it cannot be read.
        /// </summary>
        internal static string GetProcessOwner(int pid)
        {
            // Starts at zero, so finally closes the token only if OpenProcessToken set it.
            IntPtr token = IntPtr.Zero;
            try
            {
                using (var process = Process.GetProcessById(pid))
                {
                    if (!OpenProcessToken(process.Handle, TOKEN_QUERY, out token))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                    using (var identity = new WindowsIdentity(token))
                    {
                        return identity.Name ?? string.Empty;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, such as an exited process or denied access, becomes an empty
                // string; GetSessionId depends on a non-null result because it calls Equals on it.
                Trace.WriteLine("Reading the owner of process " + pid + " failed: " + ex.Message);
                return string.Empty;
            }
            finally
            {
                if (token != IntPtr.Zero)
                {
                    CloseHandle(token);
                }
            }
        }

        /// <summary>
        /// Starts fileName in the session of userName (its Explorer), else in the active console
        /// session, with that user's token and environment. Returns the new process id.
        /// </summary>
        internal static int Launch(string userName, string fileName, string arguments, string workingFolder, bool hideWindow)
        {
            IntPtr userToken = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;
            try
            {
                // The calls short-circuit, so the first one that fails supplies the error code.
                // WTSQueryUserToken succeeds only for a caller with the TCB privilege, such as a
                // LocalSystem service.
                if (!WTSQueryUserToken(GetSessionId(userName), out userToken) ||
                    !DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken) ||
                    !CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // cb must hold the struct's size, and winsta0\default puts the window on the
                // interactive desktop.
                var startupInfo = new STARTUPINFO
                {
                    cb = Marshal.SizeOf(typeof(STARTUPINFO)),
                    lpDesktop = @"winsta0\default",
                    dwFlags = STARTF_USESHOWWINDOW,
                    wShowWindow = hideWindow ? SW_HIDE : SW_SHOW
                };
                PROCESS_INFORMATION processInfo;
                // The program path is quoted so spaces stay in one token: C:\Program
                // Files\App\app.exe with --silent becomes "C:\Program Files\App\app.exe" --silent.
                // The arguments are appended as given.
                var commandLine = string.Format("\"{0}\" {1}", fileName, arguments);
                var flags = CREATE_UNICODE_ENVIRONMENT | (hideWindow ? CREATE_NO_WINDOW : 0);
                // With applicationName null, the first token of the command line names the
                // program; a null or empty workingFolder passes null and leaves the directory to
                // the system.
                if (!CreateProcessAsUser(primaryToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, flags,
                                         environment, string.IsNullOrEmpty(workingFolder) ? null : workingFolder,
                                         ref startupInfo, out processInfo))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                // Both handles are closed at once; only the process id goes back to the caller.
                CloseHandle(processInfo.hThread);
                CloseHandle(processInfo.hProcess);
                return processInfo.dwProcessId;
            }
            finally
            {
                // Each resource is released only if it was obtained, so a failure partway through
                // the chain above still frees what was acquired.
                if (environment != IntPtr.Zero)
                {
                    DestroyEnvironmentBlock(environment);
                }
                if (primaryToken != IntPtr.Zero)
                {
                    CloseHandle(primaryToken);
                }
                if (userToken != IntPtr.Zero)
                {
                    CloseHandle(userToken);
                }
            }
        }

        private static int GetSessionId(string userName)
        {
            if (!string.IsNullOrEmpty(userName))
            {
                // FirstOrDefault stops at the first match, so owners are read only until one
                // Explorer fits.
                var explorer = Process.GetProcessesByName("explorer")
                    .FirstOrDefault(p =>
                    {
                        var owner = GetProcessOwner(p.Id);
                        return owner.Equals(userName, StringComparison.OrdinalIgnoreCase) ||
                               owner.EndsWith("\\" + userName, StringComparison.OrdinalIgnoreCase);
                    });
                if (explorer != null)
                {
                    return explorer.SessionId;
                }
            }
            // Also used for a null or empty userName; with no user logged on at the console,
            // WTSQueryUserToken then fails and Launch throws.
            return WTSGetActiveConsoleSessionId();
        }
    }
}
