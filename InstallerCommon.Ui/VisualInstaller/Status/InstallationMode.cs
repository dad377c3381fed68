namespace Pelreria.VisualInstaller.Status
{
    /// <summary>
    /// What the installer does in this run. The code names each mode in two ways, so the second
    /// names are aliases of the first.
    /// </summary>
    public enum InstallationMode
    {
        Install,
        Uninstall,
        Repair,

        Installation = Install,
        Uninstallation = Uninstall,
        Maintenance = Repair
    }
}
