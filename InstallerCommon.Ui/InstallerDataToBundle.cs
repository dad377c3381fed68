using System;
using System.Threading.Tasks;
using InstallerCommon.Ui.Analytics;
using Pelreria.VisualInstaller.Utilities;

namespace InstallerCommon.Ui
{
    /// <summary>
    /// Writes the installer data into bundle variables: PERMILE always, REFERRER and ANALYTICSID
    /// when the web service gave them.
    /// </summary>
    public class InstallerDataToBundle
    {
        private static readonly Random Random = new Random();

        private readonly Logger logger;
        private readonly CommonInstallerAnalytics analytics;
        private readonly string productionUrl;
        private readonly string testUrl;

        public InstallerDataToBundle(Logger logger, CommonInstallerAnalytics analytics, string productionUrl, string testUrl)
        {
            this.logger = logger;
            this.analytics = analytics;
            this.productionUrl = productionUrl;
            this.testUrl = testUrl;
        }

        /// <summary>
        /// Asks the production or test service, by BUILDTYPE. The permille comes from the web
        /// when it gave one, else it is a random 0 to 999; analytics is told which.
        /// </summary>
        public async Task Write(Func<string, string> readVariable, Action<string, string> writeVariable)
        {
            string url = BuildChecker.IsProduction(readVariable("BUILDTYPE")) ? productionUrl : testUrl;
            WebData webData = await InstallerWebDataProvider.Get(logger, url);

            int permile;
            if (webData?.Permile != null)
            {
                permile = webData.Permile.Value;
                analytics.TrackPermileReceivedFromWeb();
            }
            else
            {
                permile = Random.Next(0, 1000);
                analytics.TrackPermileGenerated();
            }

            writeVariable("PERMILE", permile.ToString());
            if (webData?.Referrer != null)
            {
                writeVariable("REFERRER", webData.Referrer);
            }

            if (webData?.AnalyticsId != null)
            {
                writeVariable("ANALYTICSID", webData.AnalyticsId);
            }
        }
    }
}
