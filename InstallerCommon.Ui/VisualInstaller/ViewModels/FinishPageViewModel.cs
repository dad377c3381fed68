using System.Windows.Input;
using Pelreria.Base.MVVM;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// The finish page: its texts and the command that closes the installer.
    /// </summary>
    public class FinishPageViewModel : PageViewModelBase
    {
        public FinishPageViewModel(MainWindowViewModel mainWindowViewModel) : base(mainWindowViewModel)
        {
            CloseCommand = new RelayCommand(param => MainWindowViewModel.Close());
        }

        public string Subtitle
        {
            get { return GetValue(() => Subtitle); }
            set { SetValue(() => Subtitle, value); }
        }

        public ICommand CloseCommand { get; private set; }
    }
}
