/*
 * Lets the user pick an interface language and applies it by restarting: a selection change copies
 * the program folder into a new temporary directory, launches the copied executable with the
 * current arguments plus a --lang option, and kills the current process. The combo box lists
 * LanguagesUtil.Languages, and the view model starts with the current UI culture's name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using WebCompanionInstaller.AppCore;
using WebCompanionInstaller.Utils;
using System.Diagnostics;
using System.Windows.Documents;
using System.Linq;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace WebCompanionInstaller.UI
{
    /// <summary>
    /// Interaction logic for LanguageSelectionHeader.xaml
    /// </summary>
    public partial class LanguageSelectionHeader : UserControl
    {
        private LanguageSelectionHeaderViewModel viewModel;

        public LanguageSelectionHeader()
        {
            InitializeComponent();
            LanguageCombo.ItemsSource = Utils.LanguagesUtil.Languages;
            ViewModel = new LanguageSelectionHeaderViewModel(System.Globalization.CultureInfo.CurrentUICulture.Name);
        }


        public LanguageSelectionHeaderViewModel ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; DataContext = value; }
        }

        /// <summary>
        /// Any exception during the restart is swallowed and the current process keeps running;
        /// once Perform has launched the copy, Kill ends this process without a normal WPF
        /// shutdown.
        /// </summary>
        private void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var language = LanguageCombo.SelectedValue as string;

                var thisExeFullPath = Assembly.GetExecutingAssembly().Location;
                var thisDir = Path.GetDirectoryName(thisExeFullPath);

                var currentArgs = Environment.GetCommandLineArgs();
                var currentArgsList = new List<string>();          
                // Starts at 1 because element 0 of GetCommandLineArgs is the program itself.
                // Example: [program, "a", "--lang=de"] with "fr" selected gives ["a",
                // "--lang=fr"].
                for(int i = 1; i < currentArgs.Length; i++)
                {
                    currentArgsList.Add(currentArgs[i]);
                }
                // Drops every argument containing --lang anywhere in it; a null selection adds a
                // bare "--lang=".
                currentArgsList.RemoveAll(a => a.Contains("--lang"));
                currentArgsList.Add("--lang=" + language); 

                var newArgs = currentArgsList.ToArray();

                var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(tempPath); 
                InstallUtils.DirectoryCopy(thisDir, tempPath, true);

                var executeStep = new ExecuteCommandStep(
                    Path.Combine(tempPath, AppDomain.CurrentDomain.FriendlyName),
                    newArgs); 

                executeStep.WorkingFolder = tempPath;
                executeStep.WaitForExit = false;
                executeStep.Perform(); 
                Process.GetCurrentProcess().Kill();      
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Subscribing here rather than in the constructor keeps selection changes made while the
        /// control is built from restarting the process.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LanguageCombo.SelectionChanged += LanguageCombo_SelectionChanged;
        }


    }




}
