using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Pelreria.VisualInstaller.Status
{
    /// <summary>
    /// What the installer knows of this run: the action Burn was started with, the bundle's
    /// packages and the result of apply.
    /// </summary>
    public class StatusInfo
    {
        private static readonly XNamespace DataNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        /// <summary>
        /// Reads the packages from Burn's BootstrapperApplicationData.xml.
        /// </summary>
        public StatusInfo(LaunchAction burnAction, string bootstrapperApplicationDataPath)
        {
            BurnAction = burnAction;
            FinalResult = new FinalResult();
            Packages = XDocument.Load(bootstrapperApplicationDataPath).Root
                .Elements(DataNamespace + "WixPackageProperties")
                .Select(element => new Package(element))
                .ToList();
        }

        public LaunchAction BurnAction { get; private set; }

        public IList<Package> Packages { get; private set; }

        public FinalResult FinalResult { get; private set; }

        /// <summary>
        /// The package with this id, or null.
        /// </summary>
        public Package GetPackageById(string packageId)
        {
            return Packages.FirstOrDefault(package => package.PackageId == packageId);
        }
    }

    /// <summary>
    /// How apply ended: the package that failed, if one did, and the error code.
    /// </summary>
    public class FinalResult
    {
        public string PackageId { get; internal set; }

        public int ErrorCode { get; internal set; }

        /// <summary>
        /// Burn's message for an error that no package owns.
        /// </summary>
        public string ErrorMessage { get; internal set; }
    }

    /// <summary>
    /// The error Burn reported for a package.
    /// </summary>
    public class InstallResult
    {
        public string ErrorMessage { get; internal set; }
    }

    /// <summary>
    /// The space a package takes once installed.
    /// </summary>
    public class InstallSize
    {
        public ulong TotalMaxSize { get; internal set; }
    }
}
