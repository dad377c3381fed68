using Pelreria.VisualInstaller;

namespace InstallerCommon.Ui.ViewModels
{
    /// <summary>
    /// The page shown when apply failed: its title names the product, and the error message is
    /// Burn's when the failure has one.
    /// </summary>
    public class FinishErrorPageCustomViewModel : FinishPageViewModel
    {
        public FinishErrorPageCustomViewModel(MainWindowViewModel mainViewModel, string productName) : base(mainViewModel)
        {
            Title = string.Format(LocalizationReader.GetString("FinishErrorPageTitle"), productName);
            ErrorMessage = mainViewModel.StatusInfo.FinalResult.ErrorMessage;
        }

        public string ErrorMessage
        {
            get { return GetValue(() => ErrorMessage); }
            set { SetValue(() => ErrorMessage, value); }
        }
    }
}
