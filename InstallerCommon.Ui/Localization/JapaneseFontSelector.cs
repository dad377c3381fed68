using System.Windows;
using System.Windows.Media;

namespace InstallerCommon.Ui.Localization
{
    /// <summary>
    /// Gives Japanese a Japanese UI font: the WindowFontFamily resource that the window uses.
    /// </summary>
    public class JapaneseFontSelector
    {
        public void Initialize(string language)
        {
            if (language == "ja")
            {
                Application.Current.Resources["WindowFontFamily"] = new FontFamily("Yu Gothic UI, Meiryo UI, MS UI Gothic");
            }
        }
    }
}
