using System.Windows.Input;
using Pelreria.Base.MVVM;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// The finish page: its texts and the command that ends the installer.
    /// </summary>
    public class FinishPageViewModel : PageViewModelBase
    {
        public FinishPageViewModel(MainWindowViewModel mainWindowViewModel) : base(mainWindowViewModel)
        {
            Title = LocalizationReader.GetString("FinishPageTitle");
            CloseCommand = new RelayCommand(param => MainWindowViewModel.Quit());
        }

        public string Subtitle
        {
            get { return GetValue(() => Subtitle); }
            set { SetValue(() => Subtitle, value); }
        }

        public ICommand CloseCommand { get; private set; }
    }
}
