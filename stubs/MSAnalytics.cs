// Stand-in for the analytics service client, which is not rebuilt here: it sends nothing and
// writes each event to the installer's log instead. Compiled into InstallerCommon.Ui.
using System.Collections.Generic;
using System.Linq;
using Pelreria.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.Analytics
{
    public static class MSAnalytics
    {
        private static Logger logger;
        private static string accountId;
        private static string referrer;
        private static string analyticsId;

        /// <summary>
        /// Keeps the logger and the account the events would go to.
        /// </summary>
        public static void Setup(Logger installerLogger, string msAccountId, string msAppName, string webAccountId, string webAppName)
        {
            logger = installerLogger;
            accountId = msAccountId + "/" + msAppName;
        }

        /// <summary>
        /// Keeps the referrer and analytics id of this setup file, which later events carry.
        /// </summary>
        public static void Init(string setupReferrer, string setupAnalyticsId, string userId)
        {
            referrer = setupReferrer;
            analyticsId = setupAnalyticsId;
        }

        /// <summary>
        /// Logs one line for the event: name, category, dimensions and label.
        /// </summary>
        public static void TrackEvent(string eventName, string category, Dictionary<Dimension, string> dimensions, string label, int? value, bool interactive)
        {
            string dimensionText = dimensions == null ? string.Empty : string.Join(", ", dimensions.Select(d => d.Key + "=" + d.Value));
            logger?.Log("Analytics event '" + eventName + "' category '" + category + "' dimensions [" + dimensionText
                        + "] label '" + label + "' account " + accountId + " referrer '" + referrer + "' id '" + analyticsId + "'");
        }
    }
}
