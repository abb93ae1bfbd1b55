/*
 * Runs a program through ExecuteCommandStep with extra command-line switches taken from its own
 * properties marked with CommandLineParameterAttribute. On first use, Executer reflects over those
 * properties and adds a "--name" switch for each true bool and "--geo=value" when geo is set. It
 * then appends that text to the constructor's arguments and builds an inner ExecuteCommandStep
 * that copies the launch settings. Init, Perform and Report all go through that inner step, so the
 * properties must be set before the first of these calls.
 */
using System;
using System.Text;
using System.Linq;
using System.Reflection;

namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Marker with no members; only its presence on a property matters when Executer builds the
    /// switches.
    /// </summary>
    class CommandLineParameterAttribute : Attribute
    {
    }

    internal class RunWebCompanion : ExecuteCommandStep, IInstallationStep
    {
        /// <summary>
        /// Built once by Executer and cached; set to the inner step that does the real work.
        /// </summary>
        private ExecuteCommandStep _executer;

        [CommandLineParameter]
        public bool silent { get; set; }

        [CommandLineParameter]
        public bool install { get; set; }

        [CommandLineParameter]
        public bool preprod { get; set; }

        [CommandLineParameter]
        public bool update { get; set; }

        [CommandLineParameter]
        public bool afterupdate { get; set; }

        [CommandLineParameter]
        public bool afterinstall { get; set; }

        [CommandLineParameter]
        public string geo { get; set; }

        [CommandLineParameter]
        public bool featureassistant { get; set; }

        [CommandLineParameter]
        public bool chromesearch { get; set; }

        [CommandLineParameter]
        public bool searchenbl { get; set; }

        [CommandLineParameter]
        public bool componentupdate { get; set; }
        
        internal RunWebCompanion(string fileName, params string[] args)
            : base(fileName, args)
        {
            
        }
        ExecuteCommandStep Executer
        {
            get
            {
                // The build happens once. Switches and settings changed after the first Init,
                // Perform or Report call are ignored, because the cached step is reused.
                if (_executer == null)
                {
                    var sb = new StringBuilder();
                    // Public properties whose attribute list includes
                    // CommandLineParameterAttribute, inherited ones included. Each switch uses the
                    // property name exactly as declared, so renaming a property changes the
                    // switch.
                    var parameterProperties = GetType()
                        .GetProperties()
                        .Where(prop => prop.GetCustomAttributes(typeof(CommandLineParameterAttribute), true).Any());

                    foreach (var property in parameterProperties)
                    {
                        // geo is the only string switch and is emitted with a value. If geo is
                        // null, no switch is added. If reading it throws, the property is skipped.
                        if(property.Name == "geo")
                        {
                            try
                            {
                                var geo = (string)property.GetValue(this, null);
                                if(geo != null) sb.AppendFormat(@"--{0}={1} ", property.Name, geo);
                                continue;
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        
                        // Every other marked property is cast to bool, so a new marked property of
                        // another type would throw here. Example: with silent and install true and
                        // the rest false, the text is "--silent --install ", in the order
                        // GetProperties returns.
                        if((bool)property.GetValue(this, null))
                            sb.AppendFormat("--{0} ", property.Name);
                    }

                    // All switches go into one extra argument at the end. Example: constructor
                    // args {"a"} with silent true give {"a", "--silent "}.
                    var totalArgs = new string[_args.Length + 1];
                    Array.Copy(_args, totalArgs, _args.Length);
                    totalArgs[totalArgs.Length - 1] = sb.ToString();

                    // The inner step gets a copy of this object's launch settings at build time.
                    // Settings changed on this object later do not reach it.
                    _executer = new ExecuteCommandStep(_fileName, totalArgs)
                                    {
                                        WaitForExit = WaitForExit,
                                        AsAdmin = AsAdmin,
                                        AsUser = AsUser,
                                        HideWindow = HideWindow,
                                        InitMessage = InitMessage,
                                        WorkingFolder = WorkingFolder,
                                        UserName = UserName
                                    };
                }
                return _executer;
            }
        }


        #region IInstallationStep Members

        public string StepName
        {
            get { return "RunWebCompanion"; }
        }

        public void Report()
        {
            Executer.Report();
        }

        public void Perform()
        {
            Executer.Perform();
        }

        public void Init()
        {
            Executer.Init();
        }

        #endregion
    }
}
