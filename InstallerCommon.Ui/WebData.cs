using System.Runtime.Serialization;

namespace InstallerCommon.Ui
{
    /// <summary>
    /// The installer data the web service gives for this setup file.
    /// </summary>
    [DataContract]
    public class WebData
    {
        [DataMember(Name = "referrer")]
        public string Referrer { get; set; }

        [DataMember(Name = "analyticsId")]
        public string AnalyticsId { get; set; }

        [DataMember(Name = "permile")]
        public int? Permile { get; set; }
    }
}
