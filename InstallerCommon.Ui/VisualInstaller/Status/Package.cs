using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Pelreria.VisualInstaller.Status
{
    /// <summary>
    /// One package of the bundle, from its WixPackageProperties element, with the state detect
    /// found and the error apply reported.
    /// </summary>
    public class Package
    {
        internal Package(XElement properties)
        {
            PackageId = (string)properties.Attribute("Package");
            DisplayName = (string)properties.Attribute("DisplayName");
            PackageSize = (ulong?)properties.Attribute("PackageSize") ?? 0;
            RequiredInstallSize = new InstallSize { TotalMaxSize = (ulong?)properties.Attribute("InstalledSize") ?? 0 };
        }

        public string PackageId { get; private set; }

        public string DisplayName { get; private set; }

        public ulong PackageSize { get; private set; }

        public InstallSize RequiredInstallSize { get; private set; }

        public PackageState InitialState { get; internal set; }

        public InstallResult InstallResult { get; internal set; }
    }
}
