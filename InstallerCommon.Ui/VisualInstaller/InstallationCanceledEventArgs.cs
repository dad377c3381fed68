using System;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// Raised by MainWindowViewModel when the user cancels the installer.
    /// </summary>
    public class InstallationCanceledEventArgs : EventArgs
    {
    }
}
