using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.VisualInstaller;

// The class Burn creates from this assembly, which BootstrapperCore.config names.
[assembly: BootstrapperApplication(typeof(VisualInstallerApplication))]
