/*
 * Backs the uninstall window with values gathered once, in the constructor: two revert checkboxes
 * from the registry, partner and campaign from Partner.txt, and a version from uninstallInfo.txt
 * in the options folder. Each reader catches its own exceptions and writes them to Trace, so a
 * missing or malformed source leaves that value at its default (false or empty) and construction
 * still succeeds. Only UninstallMessage, HpBox and SeBox raise PropertyChanged; the three string
 * properties are plain get/set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Diagnostics;
using WebCompanionInstaller.Utils;
using System.Web.Script.Serialization;

namespace WebCompanionInstaller.UI
{
    public class WPUninstallMainWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These start empty rather than null, so a view binding them shows nothing when
        /// Partner.txt or uninstallInfo.txt is absent or unreadable.
        /// </summary>
        private string partnerID = string.Empty;
        private string campaignID = string.Empty;
        private string versionType = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        private string uninstallmessage;
        private bool hpbox;
        private bool sebox;

        public string UninstallMessage
        {
            get { return uninstallmessage; }
            set
            {
                uninstallmessage = value;
                NotifyPropertyChanged("UninstallMessage");
            }
        }

        public bool HpBox
        {
            get { return hpbox; }
            set
            {
                hpbox = value;
                NotifyPropertyChanged("HpBox");

            }
        }

        public bool SeBox
        {
            get { return sebox; }
            set
            {
                sebox = value;
                NotifyPropertyChanged("SeBox");
            }
        }

        /// <summary>
        /// These setters raise no PropertyChanged, so a bound view doesn't refresh when they are
        /// changed after construction.
        /// </summary>
        public string PartnerID { get { return partnerID; } set { partnerID = value; } }
        public string CampaignID { get { return campaignID; } set { campaignID = value; } }
        public string VersionType { get { return versionType; } set { versionType = value; } }

        public WPUninstallMainWindowViewModel()
        {
            // The readers set backing fields directly, so no change notifications fire here; a
            // view bound afterwards reads the loaded values.
            this.ReadRevertOptions();
            this.ReadUninstallPageInfo();
            this.ReadWebCompanionVersion();
        }

        private void ReadRevertOptions()
        {
            try
            {
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Melraria\Web Companion"))
                {
                    if (registryKey != null)
                    {
                        // The values are expected to be DWORDs: a non-zero number gives true, 0
                        // gives false, and an absent value leaves the box false. A value of
                        // another registry type fails the (int) cast, and if RevertHP is the bad
                        // one, the catch also skips RevertSE.
                        object revertHp = registryKey.GetValue("RevertHP");
                        if (revertHp != null)
                        {
                            this.hpbox = Convert.ToBoolean((int)revertHp);
                        }
                        object revertSe = registryKey.GetValue("RevertSE");
                        if (revertSe != null)
                        {
                            this.sebox = Convert.ToBoolean((int)revertSe);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("Error while reading settings from registry " + e.Message);
            }
        }

        private void ReadUninstallPageInfo()
        {
            try
            {
                //Read campaign and partner values from partner.txt, to sow specific uninstall.
                string OptionsFolder = InstallUtils.GetOptionsFolder();
                string partnerFile = Path.Combine(OptionsFolder, "Partner.txt");
                if (File.Exists(partnerFile))
                {
                    string jsonString = System.IO.File.ReadAllText(partnerFile);

                    var serializer = new JavaScriptSerializer();
                    // The file must hold a flat JSON object of string values, e.g.
                    // {"partner":"p1","campaign":"c1"}. A missing key throws KeyNotFoundException
                    // into the catch; when only campaign is missing, partnerID is already set and
                    // campaignID stays empty.
                    var items = serializer.Deserialize<Dictionary<string, string>>(jsonString);

                    partnerID = items["partner"].ToString();
                    campaignID = items["campaign"].ToString();
                    
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("Error while reading partner info from partner.txt " + e.Message);
            }
        }

        #region notify

        protected void NotifyPropertyChanged(String property)
        {
            // Raising is skipped when nothing has subscribed, since invoking a null delegate would
            // throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion notify

        private void ReadWebCompanionVersion()
        {
            try
            {
                string optionsFolder = InstallUtils.GetOptionsFolder();
                string uninstallInfoFile = Path.Combine(optionsFolder, "uninstallInfo.txt");
                if (File.Exists(uninstallInfoFile))
                {
                    string jsonstring = System.IO.File.ReadAllText(uninstallInfoFile);

                    var serializer = new JavaScriptSerializer();
                    var items = serializer.Deserialize<Dictionary<string, string>>(jsonstring);

                    // Only the "version" key is read and other keys are ignored; a null value
                    // makes ToString throw into the catch, leaving versionType empty.
                    versionType = items["version"].ToString();
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("Error while reading version info from uninstallInfo.txt " + e.Message);
            }
        }
    }
}
