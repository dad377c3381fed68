using System;
using System.IO;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.VisualInstaller.Utilities;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// What every part of the installer shares: the logger and the configuration read from the
    /// folder Burn extracted the bootstrapper application to.
    /// </summary>
    public class Model
    {
        public Model(BootstrapperApplication bootstrapper)
        {
            Logger = new Logger(bootstrapper.Engine);
            Configuration = Configuration.Load(Path.Combine(BootstrapperFolder, "InstallerConfiguration.xml"));
        }

        /// <summary>
        /// The folder of the bootstrapper application's assemblies and its payloads; the code
        /// base, as the host may run shadow copies of the assemblies.
        /// </summary>
        public static string BootstrapperFolder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(Model).Assembly.CodeBase).LocalPath); }
        }

        public Logger Logger { get; private set; }

        public Configuration Configuration { get; private set; }
    }
}
