using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Pelreria.VisualInstaller.Utilities;

namespace InstallerCommon.Ui
{
    public static class InstallerWebDataProvider
    {
        /// <summary>
        /// Gets the installer data of this setup file: the {0} slot of urlFormat takes its iid,
        /// the file's name without extension. Any failure is logged and gives null.
        /// </summary>
        public static async Task<WebData> Get(Logger logger, string urlFormat)
        {
            try
            {
                string iid = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
                string url = string.Format(urlFormat, Uri.EscapeDataString(iid));

                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                using (Stream response = await client.GetStreamAsync(url).ConfigureAwait(false))
                {
                    return (WebData)new DataContractJsonSerializer(typeof(WebData)).ReadObject(response);
                }
            }
            catch (Exception e)
            {
                logger.Log("Failed to get installer web data: " + e.Message);
                return null;
            }
        }
    }
}
