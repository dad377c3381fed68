using System.Globalization;
using System.Linq;
using System.Threading;
using Pelreria.VisualInstaller;

namespace InstallerCommon.Ui.Localization
{
    /// <summary>
    /// Chooses the installer's language: the one stored for the product, else the UI culture's,
    /// else English, the first that the strings have.
    /// </summary>
    public class LanguageManager
    {
        private readonly Model model;
        private readonly MainWindowViewModel mainViewModel;
        private readonly string productName;

        public LanguageManager(Model model, MainWindowViewModel mainViewModel, string productName)
        {
            this.model = model;
            this.mainViewModel = mainViewModel;
            this.productName = productName;
        }

        /// <summary>
        /// Sets the chosen language as the reader's and the UI thread's culture and returns its
        /// two-letter code.
        /// </summary>
        public string SetLanguage()
        {
            var available = mainViewModel.LocalizationReader.Cultures.Select(c => c.TwoLetterISOLanguageName).ToList();
            string stored = new LanguageRegistryStore(productName).ReadLanguageFromRegistry();
            string language = new[] { stored, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName }
                .FirstOrDefault(candidate => available.Contains(candidate)) ?? "en";

            var culture = new CultureInfo(language);
            mainViewModel.LocalizationReader.Culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            model.Logger.Log("Installer language: " + language);
            return language;
        }
    }
}
