// Example host: does what Burn does to start the installer UI, with the Burn stand-in as the
// engine. On Windows the installer window opens; elsewhere WPF is missing and Run fails.
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var engine = new BurnEngine(new StandInPackage("TelreZoPackage"));
            engine.Variables["InstallFolder"] = @"[ProgramFiles64Folder]TelreZo";
            engine.Variables["ProgramFiles64Folder"] = @"C:\Program Files\";

            IBootstrapperApplication application = engine.CreateApplication(LaunchAction.Install, Display.Full);
            application.OnStartup();
            engine.WaitForQuit();
            application.OnShutdown();

            Console.WriteLine("Installer UI quit with exit code " + engine.QuitCode);
            return engine.QuitCode ?? 0;
        }
    }
}
