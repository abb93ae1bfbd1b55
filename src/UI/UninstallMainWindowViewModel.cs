/*
 * Gathers the uninstall screen's starting state during construction from three sources. Two revert
 * flags come from a machine-wide registry key, partner and campaign identifiers from Partner.txt,
 * and a version string from uninstallInfo.txt; both files live in the folder from
 * InstallUtils.GetOptionsFolder. Each reader catches its own exceptions and writes them to Trace,
 * so a missing or malformed source leaves its fields at false or empty and never fails the
 * constructor. UninstallMessage, HpBox and SeBox raise PropertyChanged; the other three properties
 * do not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using System.ComponentModel;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.UI
{
    public class UninstallMainWindowViewModel : INotifyPropertyChanged
    {
        string uninstallmessage;
        bool hpbox;
        bool sebox;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These start as empty strings, not null, so they stay empty when Partner.txt is absent or
        /// unreadable.
        /// </summary>
        string partnerID = string.Empty;
        string campaignID = string.Empty;
        string versionType = string.Empty;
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
        /// Setting this raises no PropertyChanged, so a bound view would not see later changes.
        /// </summary>
        public string PartnerID
        {
            get { return partnerID; }
            set { partnerID = value; }
        }

        public string CampaignID
        {
            get { return campaignID; }
            set { campaignID = value; }
        }
        
        public string VersionType
        {
            get { return versionType; }
            set { versionType = value; }
        }

        public UninstallMainWindowViewModel()
        {
            // The three reads are independent, and each swallows its own errors, so one failing
            // does not stop the others.
            ReadRevertOptions();
            ReadUninstallPageInfo();
            ReadWebCompanionVersion();

            
        }


        private void ReadRevertOptions()
        {
            try
            {
                var key = "SOFTWARE\\Melraria\\Web Companion";
                using (var localMachineKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (localMachineKey != null)
                    {
                        var hp = localMachineKey.GetValue("RevertHP");
                        // This writes the backing field directly, so no PropertyChanged is raised.
                        // The unboxing cast expects a DWORD, and any nonzero number becomes true.
                        // A value stored in another type makes the cast throw; the catch logs it,
                        // and the flags after it stay unread.
                        if (hp != null) hpbox = Convert.ToBoolean((int) (hp));
                        var se = localMachineKey.GetValue("RevertSE");
                        if (se != null) sebox = Convert.ToBoolean((int) (se));
                    }
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("Error while reading settings from registry "+e.Message);
            }
        }

        private void ReadUninstallPageInfo(){
            try
            {
                string OptionsFolder = InstallUtils.GetOptionsFolder();
                string jsonInfoFile = Path.Combine(OptionsFolder, "Partner.txt");            

                if (File.Exists(jsonInfoFile))
                {
                    string json = File.ReadAllText(jsonInfoFile);
                    var serializer = new JavaScriptSerializer();
                    // The file must hold one flat JSON object. A missing "partner" or "campaign"
                    // key throws KeyNotFoundException, which the catch logs. If only "campaign" is
                    // missing, partnerID is already set while campaignID stays empty.
                    var items = serializer.Deserialize<Dictionary<string, string>>(json);
                    partnerID = items["partner"].ToString();
                    campaignID = items["campaign"].ToString();
                }
            }
            catch (System.Exception e)
            {

                Trace.WriteLine("Error while reading partner info from partner.txt " + e.Message);
            }
        }

        protected void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void ReadWebCompanionVersion()
        {
            try
            {
                string OptionsFolder = InstallUtils.GetOptionsFolder();
                string jsonInfoFile = Path.Combine(OptionsFolder, "uninstallInfo.txt");

                if (File.Exists(jsonInfoFile))
                {
                    string json = File.ReadAllText(jsonInfoFile);
                    var serializer = new JavaScriptSerializer();
                    var items = serializer.Deserialize<Dictionary<string, string>>(json);
                    // The same layout rule applies here: without a "version" key the lookup
                    // throws, and versionType stays empty.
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
