using System;
using System.Collections.Generic;
using System.Globalization;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// The welcome page: the licence check box and the language of the installer.
    /// </summary>
    public class WelcomePageViewModel : PageViewModelBase
    {
        public WelcomePageViewModel(MainWindowViewModel mainWindowViewModel) : base(mainWindowViewModel)
        {
        }

        public event EventHandler LanguageChanged;

        public bool AcceptLicenseChecked
        {
            get { return GetValue(() => AcceptLicenseChecked); }
            set { SetValue(() => AcceptLicenseChecked, value); }
        }

        /// <summary>
        /// The languages LocalizationStrings.xml has.
        /// </summary>
        public IEnumerable<CultureInfo> Languages
        {
            get { return LocalizationReader.Cultures; }
        }

        /// <summary>
        /// Setting a language switches the installer's strings to it and raises LanguageChanged.
        /// </summary>
        public CultureInfo SelectedLanguage
        {
            get { return LocalizationReader.Culture; }
            set
            {
                LocalizationReader.Culture = value;
                OnPropertyChanged("SelectedLanguage");
                LanguageChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
