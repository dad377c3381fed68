using System.Windows;
using System.Windows.Media;
using Pelreria.Base.UI;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// The installer's window, found by MEF.
    /// </summary>
    public interface IBootstrapperMainWindow
    {
        Window Window { get; }

        /// <summary>
        /// Applies the theme with ThemeBase and the accent colours, so set those first.
        /// </summary>
        Theme Theme { set; }

        ThemeBase ThemeBase { get; set; }

        Color? AccentColor { get; set; }

        Color? AccentContrastColor { get; set; }
    }
}
