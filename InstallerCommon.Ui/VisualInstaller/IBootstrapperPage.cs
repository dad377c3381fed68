namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// A page of the installer, found by MEF. The window shows the page's own Page property.
    /// </summary>
    public interface IBootstrapperPage
    {
        /// <summary>
        /// The name the page sequences and SetPage use.
        /// </summary>
        string PageName { get; }

        /// <summary>
        /// The page's view model, set by Initialize.
        /// </summary>
        object DataContext { get; }

        void Initialize(MainWindowViewModel mainViewModel);

        /// <summary>
        /// Called for each page before Progress in a silent run; false stops the run.
        /// </summary>
        bool OnSilentInstall();

        /// <summary>
        /// Called for each page before Progress in a passive run; false stops the run.
        /// </summary>
        bool OnPassiveInstall();

        /// <summary>
        /// False skips the page.
        /// </summary>
        bool OnBeforeShowPage();
    }
}
