namespace InstallerCommon.Ui.Enums
{
    /// <summary>
    /// The page recorded in MainWindow.NavigatedFrom. Install and Uninstall name the progress
    /// page by the action it ran.
    /// </summary>
    public enum InstallatorPage
    {
        Welcome,
        MaintenanceWelcome,
        Progress,
        ProgressRemoving,
        Finish,
        FinishError,
        NewerVersionInstalled,
        SystemValidationError,

        Install = Progress,
        Uninstall = ProgressRemoving
    }
}
