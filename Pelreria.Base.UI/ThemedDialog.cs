using System.Windows;
using System.Windows.Media;

namespace Pelreria.Base.UI
{
    /// <summary>
    /// A window drawn by its own template (Themes/Generic.xaml) in the colours of a Theme. The
    /// colours are brushes in the window's resources, which the template and pages use as
    /// DynamicResource: ThemeBackgroundBrush, ThemeForegroundBrush, ThemeAccentBrush and
    /// ThemeAccentContrastBrush.
    /// </summary>
    public class ThemedDialog : Window
    {
        static ThemedDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ThemedDialog), new FrameworkPropertyMetadata(typeof(ThemedDialog)));
        }

        public ThemedDialog()
        {
            SetTheme(Theme.Default, ThemeBase.Light, null, null);
        }

        public ThemedDialog(Theme theme)
        {
            SetTheme(theme, ThemeBase.Light, null, null);
        }

        /// <summary>
        /// Applies the palette of themeBase, with the accent colours given or the palette's own.
        /// HighContrast ignores all of them and uses the system colours.
        /// </summary>
        protected void SetTheme(Theme theme, ThemeBase themeBase, Color? accentColor, Color? accentContrastColor)
        {
            bool dark = themeBase == ThemeBase.Dark;
            Color background = dark ? Color.FromRgb(0x1F, 0x1F, 0x1F) : Colors.White;
            Color foreground = dark ? Colors.White : Color.FromRgb(0x1F, 0x1F, 0x1F);
            Color accent = accentColor ?? (dark ? Color.FromRgb(0x4C, 0xA3, 0xF0) : Color.FromRgb(0x00, 0x67, 0xC0));
            Color accentContrast = accentContrastColor ?? Colors.White;

            if (theme == Theme.HighContrast)
            {
                background = SystemColors.WindowColor;
                foreground = SystemColors.WindowTextColor;
                accent = SystemColors.HighlightColor;
                accentContrast = SystemColors.HighlightTextColor;
            }

            Resources["ThemeBackgroundBrush"] = new SolidColorBrush(background);
            Resources["ThemeForegroundBrush"] = new SolidColorBrush(foreground);
            Resources["ThemeAccentBrush"] = new SolidColorBrush(accent);
            Resources["ThemeAccentContrastBrush"] = new SolidColorBrush(accentContrast);
        }
    }
}
