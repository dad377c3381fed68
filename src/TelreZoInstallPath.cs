/*
 * Reads the program's install location from the local machine registry, trying the 64-bit registry
 * view first and the 32-bit view only when that read fails.
 */
using Microsoft.Win32;
using Pelreria.VisualInstaller.Utilities;

namespace RenneVik.Ui
{
	public class TelreZoInstallPath
	{
		private static readonly string RegistryPath = @"Software\Quarefen\TelreZo";
		private const string RegistryName = "InstallLocation";

		public static string Get(Logger logger)
		{
			string installationLocation;
			if (!InstallerCommon.Ui.Utils.RegistryReader.TryReadRegistry<string>(RegistryHive.LocalMachine, RegistryPath, RegistryName, out installationLocation, RegistryView.Registry64, logger))
			{
				InstallerCommon.Ui.Utils.RegistryReader.TryReadRegistry<string>(RegistryHive.LocalMachine, RegistryPath, RegistryName, out installationLocation, RegistryView.Registry32, logger);
			}

			// Whatever the last read left in the out value is returned, even when both reads
			// report failure.
			return installationLocation;
		}

	}
}
