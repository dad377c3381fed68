namespace Pelreria.Base.UI
{
    /// <summary>
    /// Which colour set a ThemedDialog uses: its own palette, or the system colours of Windows'
    /// high contrast mode.
    /// </summary>
    public enum Theme
    {
        Default,
        HighContrast
    }

    /// <summary>
    /// The light or dark palette that the default theme is built on.
    /// </summary>
    public enum ThemeBase
    {
        Light,
        Dark
    }
}
