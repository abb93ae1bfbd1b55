using System;

namespace WebCompanionInstaller.Utils
{
    /// <summary>
    /// Reads switches of the form "--name" and "--name=value". A name matches only the whole
    /// switch, case-insensitively, so "install" does not match "--uninstall".
    /// </summary>
    internal class CmdLineArgs
    {
        private readonly string[] _args;

        internal CmdLineArgs(string[] args)
        {
            _args = args ?? new string[0];
        }

        internal bool CheckArg(string name)
        {
            return Find(name) != null;
        }

        /// <summary>
        /// The text after the first '=', or an empty string for a switch without a value.
        /// </summary>
        internal string GetArgValue(string name)
        {
            var arg = Find(name);
            if (arg == null)
            {
                return null;
            }
            var separator = arg.IndexOf('=');
            return separator < 0 ? string.Empty : arg.Substring(separator + 1);
        }

        internal int GetIntArgValue(string name)
        {
            int value;
            int.TryParse(GetArgValue(name), out value);
            return value;
        }

        private string Find(string name)
        {
            foreach (var arg in _args)
            {
                if (arg == null || !arg.StartsWith("-"))
                {
                    continue;
                }
                var switchName = arg.TrimStart('-');
                var separator = switchName.IndexOf('=');
                if (separator >= 0)
                {
                    switchName = switchName.Substring(0, separator);
                }
                if (string.Equals(switchName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return arg;
                }
            }
            return null;
        }
    }
}
