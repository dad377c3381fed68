using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pelreria.VisualInstaller;

namespace InstallerCommon.Ui.Localization
{
    /// <summary>
    /// Reads LocalizationStrings.xml beside the bootstrapper application: Language elements,
    /// by Culture, of String elements, by Id. A string missing in the culture comes from
    /// English. Setting the culture refreshes the texts bound through the indexer.
    /// </summary>
    public class LocalizationReader : ILocalizationReader, INotifyPropertyChanged
    {
        private const string English = "en";

        private readonly Dictionary<string, Dictionary<string, string>> languages;
        private CultureInfo culture;

        public event PropertyChangedEventHandler PropertyChanged;

        public LocalizationReader(MainWindowViewModel mainViewModel)
        {
            languages = XDocument.Load(Path.Combine(Model.BootstrapperFolder, "LocalizationStrings.xml")).Root
                .Elements("Language")
                .ToDictionary(
                    language => new CultureInfo((string)language.Attribute("Culture")).TwoLetterISOLanguageName,
                    language => language.Elements("String").ToDictionary(s => (string)s.Attribute("Id"), s => s.Value));
        }

        /// <summary>
        /// The culture set, or the UI culture until one is set.
        /// </summary>
        public CultureInfo Culture
        {
            get { return culture ?? CultureInfo.CurrentUICulture; }
            set
            {
                culture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            }
        }

        public IEnumerable<CultureInfo> Cultures
        {
            get { return languages.Keys.Select(name => new CultureInfo(name)); }
        }

        /// <summary>
        /// GetString for views: {Binding LocalizationReader[Id]}.
        /// </summary>
        public string this[string id]
        {
            get { return GetString(id); }
        }

        /// <summary>
        /// The string in the culture's language, else in English, else the id itself.
        /// </summary>
        public string GetString(string id)
        {
            Dictionary<string, string> strings;
            string text;
            if (languages.TryGetValue(Culture.TwoLetterISOLanguageName, out strings) && strings.TryGetValue(id, out text))
            {
                return text;
            }

            return languages[English].TryGetValue(id, out text) ? text : id;
        }
    }
}
