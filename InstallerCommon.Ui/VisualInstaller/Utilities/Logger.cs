using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Pelreria.VisualInstaller.Utilities
{
    /// <summary>
    /// Writes the installer's messages to Burn's log.
    /// </summary>
    public class Logger
    {
        private readonly Engine engine;

        public Logger(Engine engine)
        {
            this.engine = engine;
        }

        public void Log(string text)
        {
            engine.Log(LogLevel.Standard, text);
        }
    }
}
