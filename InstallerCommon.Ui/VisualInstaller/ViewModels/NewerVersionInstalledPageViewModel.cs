namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// Tells that a newer version is installed; there is nothing to install.
    /// </summary>
    public class NewerVersionInstalledPageViewModel : PageViewModelBase
    {
        public NewerVersionInstalledPageViewModel(MainWindowViewModel mainWindowViewModel) : base(mainWindowViewModel)
        {
            Message = LocalizationReader.GetString("NewerVersionInstalledMessage");
        }

        public string Message { get; private set; }

        public override bool OnSilentMode()
        {
            return false;
        }

        public override bool OnPassiveMode()
        {
            return false;
        }
    }
}
