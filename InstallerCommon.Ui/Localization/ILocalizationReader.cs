using System.Collections.Generic;
using System.Globalization;

namespace InstallerCommon.Ui.Localization
{
    /// <summary>
    /// The installer's strings in the chosen language.
    /// </summary>
    public interface ILocalizationReader
    {
        /// <summary>
        /// The language strings are read in.
        /// </summary>
        CultureInfo Culture { get; set; }

        /// <summary>
        /// The languages there are strings for.
        /// </summary>
        IEnumerable<CultureInfo> Cultures { get; }

        string GetString(string id);
    }
}
