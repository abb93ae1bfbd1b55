/*
 * Resolves a culture string through LanguagesUtil.GetCurrentCultureCode once, at construction. It
 * exposes the result as CurrentLanguages, which raises PropertyChanged whenever it is set.
 */
using System.ComponentModel;

namespace WebCompanionInstaller.UI
{
    public class LanguageSelectionHeaderViewModel : INotifyPropertyChanged
    {
        string culture;
        public LanguageSelectionHeaderViewModel(string culture)
        {
            // This runs inside the constructor, before any handler can be attached, so the
            // notification it raises reaches no subscriber. Bindings pick up the value when they
            // attach.
            SetLanguage(culture);
        }

        private void SetLanguage(string culture) {
            CurrentLanguages = Utils.LanguagesUtil.GetCurrentCultureCode(culture);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string CurrentLanguages {
            get { return culture; }
            set {
                culture = value;
                NotifyPropertyChanged("CurrentLanguages");
            }
        }


        protected void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }


    }
}
