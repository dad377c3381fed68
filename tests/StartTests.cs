using BurnStandIn;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.VisualInstaller;
using Xunit;

namespace RenneVik.Ui.Tests
{
    public class StartTests
    {
        [Fact]
        public void FactoryCreatesTheInstallerApplicationFromRenneVikUi()
        {
            var engine = new BurnEngine(new StandInPackage("TelreZoPackage"));
            // Set before CreateApplication so the final assertion can read it back through the
            // installer's own engine reference.
            engine.Variables["Probe"] = "value";

            var application = engine.CreateApplication(LaunchAction.Install, Display.Full);

            var installer = Assert.IsType<VisualInstallerApplication>(application);
            Assert.Equal(LaunchAction.Install, installer.Command.Action);
            Assert.Equal("value", installer.Engine.StringVariables["Probe"]);
        }
    }
}
