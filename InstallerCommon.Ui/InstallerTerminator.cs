using System.Windows;
using Pelreria.VisualInstaller;

namespace InstallerCommon.Ui
{
    public static class InstallerTerminator
    {
        /// <summary>
        /// ERROR_INSTALL_FAILURE: the exit code of a run stopped before installing.
        /// </summary>
        private const int ErrorInstallFailure = 1603;

        /// <summary>
        /// Shows the localized message (formatted with the product name) under the localized
        /// caption, logs it and quits with an error, installing nothing. A silent or embedded run
        /// only logs.
        /// </summary>
        public static void ShowMessageAndTerminate(MainWindowViewModel mainViewModel, string productName, string messageId, string captionId)
        {
            string message = string.Format(mainViewModel.LocalizationReader.GetString(messageId), productName);
            mainViewModel.Model.Logger.Log("Setup stopped: " + message);

            if (!mainViewModel.Silent)
            {
                ShowMessage(message, mainViewModel.LocalizationReader.GetString(captionId));
            }

            mainViewModel.ExitCode = ErrorInstallFailure;
            mainViewModel.Quit();
        }

        private static void ShowMessage(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
