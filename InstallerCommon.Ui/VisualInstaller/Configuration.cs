using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// InstallerConfiguration.xml: page settings, the page sequences and the system checks.
    /// </summary>
    public class Configuration
    {
        public UiConfiguration UI { get; set; }

        [XmlArrayItem("Check")]
        public List<SystemCheck> SystemChecks { get; set; }

        public static Configuration Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(stream);
            }
        }
    }

    public class UiConfiguration
    {
        public PagesConfiguration Pages { get; set; }

        [XmlArrayItem("Sequence")]
        public List<PageSequence> Sequences { get; set; }
    }

    public class PagesConfiguration
    {
        public InstallWelcomeConfiguration InstallWelcome { get; set; }
    }

    public class InstallWelcomeConfiguration
    {
        [XmlAttribute]
        public bool ShowInstallDirSelection { get; set; }
    }

    /// <summary>
    /// The pages of one flow (Install, Maintenance, NewerVersion), by page name, in order.
    /// </summary>
    public class PageSequence
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Page")]
        public List<string> Pages { get; set; }
    }

    /// <summary>
    /// A Burn condition that must be true, and the string id of the message shown when it is not.
    /// </summary>
    public class SystemCheck
    {
        [XmlAttribute]
        public string Condition { get; set; }

        [XmlAttribute]
        public string MessageId { get; set; }
    }
}
