using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using InstallerCommon.Ui;
using InstallerCommon.Ui.Analytics;
using InstallerCommon.Ui.Localization;
using Microsoft.Win32;
using Pelreria.VisualInstaller.Status;
using RenneVik.Ui.Analytics;
using RenneVik.Ui.ViewModels;
using Xunit;

namespace RenneVik.Ui.Tests
{
    /// <summary>
    /// Running TelreZo windows, analytics, installer data, the registry, languages and the
    /// platform checks.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// This is the key whose InstallLocation value the running-apps scan and the install path
        /// lookup are tested against.
        /// </summary>
        private const string ProductKey = @"Software\Quarefen\TelreZo";

        [Fact]
        public void TelreZoRunningFromTheInstallFolderIsListedAndClosed()
        {
            // A GUID suffix keeps each run's folder unique. The second folder begins with the same
            // text, so a plain string-prefix match on the path would list both processes.
            string folder = Path.Combine(Path.GetTempPath(), "TelreZo-" + Guid.NewGuid().ToString("N"));
            string elsewhere = folder + "-elsewhere";
            Process telreZo = null, other = null;
            try
            {
                telreZo = StartTelreZo(folder);
                other = StartTelreZo(elsewhere);
                SetLocalMachineValue(ProductKey, "InstallLocation", folder);

                Installer.OnOwnThread(() =>
                {
                    var logger = new Installer().Create().Model.Logger;
                    // The Installer constructor cleared the cached scan, so this call scans anew
                    // and finds only the process in the recorded folder.
                    var apps = RunningDocumentsPageViewModel.GetRunningApps(logger);
                    Assert.Single(apps);

                    apps[0].TryClose(logger);

                    // The loop runs up to 100 rounds of 50 ms, about 5 seconds, while waiting for
                    // the close to empty the list. Each round ends a pushed frame through a
                    // Background item, so work queued at higher priority runs first.
                    for (int i = 0; i < 100 && apps.Count > 0; i++)
                    {
                        var frame = new DispatcherFrame();
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                        Dispatcher.PushFrame(frame);
                        Thread.Sleep(50);
                    }

                    Assert.Empty(apps);
                });
                // These checks come after the thread ends: the process in the install folder
                // exited, and the one elsewhere still runs.
                Assert.True(telreZo.HasExited);
                Assert.False(other.HasExited);
            }
            finally
            {
                DeleteLocalMachineKey(ProductKey);
                // Anything still running is killed and waited for before its folder is deleted.
                foreach (var process in new[] { telreZo, other }.Where(p => p != null && !p.HasExited))
                {
                    process.Kill();
                    process.WaitForExit();
                }

                Directory.Delete(folder, true);
                Directory.Delete(elsewhere, true);
            }
        }

        [Fact]
        public void AnalyticsEventsNameTheModeAndCarryDimensions()
        {
            var installer = new Installer();
            MSAnalytics.Setup(installer.Create().Model.Logger, "account", "app", string.Empty, string.Empty);

            // The cancel event name depends on the mode: Install, Uninstall and Maintenance give
            // InstallationCanceled, UninstallCanceled and RepairCanceled, in log order.
            TelreZoInstallerAnalytics.TrackInstallationCancel(InstallationMode.Install);
            TelreZoInstallerAnalytics.TrackInstallationCancel(InstallationMode.Uninstall);
            TelreZoInstallerAnalytics.TrackInstallationCancel(InstallationMode.Maintenance);
            TelreZoInstallerAnalytics.TrackInstallationFailed("1603");
            TelreZoInstallerAnalytics.TrackUninstallationFinish(30);

            var events = installer.Engine.LogLines.Where(line => line.StartsWith("Analytics event")).ToList();
            Assert.StartsWith("Analytics event 'InstallationCanceled'", events[0]);
            Assert.StartsWith("Analytics event 'UninstallCanceled'", events[1]);
            Assert.StartsWith("Analytics event 'RepairCanceled'", events[2]);
            Assert.Contains("'InstallationFailed' category 'Installer' dimensions [ErrorCode=1603]", events[3]);
            Assert.Contains("'UninstallFinished' category 'Installer' dimensions [LifeTime=30]", events[4]);
        }

        [Fact]
        public void InstallerDataComesFromTheWebOrIsGenerated()
        {
            var installer = new Installer();
            var logger = installer.Create().Model.Logger;
            MSAnalytics.Setup(logger, "account", "app", string.Empty, string.Empty);
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            string requested = null;
            // The server answers a single request with JSON. Its three fields come back as
            // upper-case bundle variables, and the query is kept to check the {0} was filled as
            // iid.
            Task.Run(() =>
            {
                var context = listener.GetContext();
                requested = context.Request.Url.Query;
                byte[] body = Encoding.UTF8.GetBytes("{\"referrer\":\"partner\",\"analyticsId\":\"A-1\",\"permile\":123}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });

            var fromWeb = Write(logger, "http://127.0.0.1:" + port + "/data?iid={0}");
            // Stopping first means the second write finds nothing listening on its fresh port. It
            // falls back to a generated permile within 0 to 999 and sets no referrer.
            listener.Stop();
            var generated = Write(logger, "http://127.0.0.1:" + FreePort() + "/data?iid={0}");

            Assert.StartsWith("?iid=", requested);
            Assert.Equal("123", fromWeb["PERMILE"]);
            Assert.Equal("partner", fromWeb["REFERRER"]);
            Assert.Equal("A-1", fromWeb["ANALYTICSID"]);
            Assert.InRange(int.Parse(generated["PERMILE"]), 0, 999);
            Assert.False(generated.ContainsKey("REFERRER"));
            Assert.Contains(installer.Engine.LogLines, line => line.StartsWith("Analytics event 'PermileReceivedFromWeb'"));
            Assert.Contains(installer.Engine.LogLines, line => line.StartsWith("Analytics event 'PermileGenerated'"));
        }

        [Fact]
        public void BundleUpgradeCodeAndInstallPathAreReadFromTheRegistry()
        {
            string bundleKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{TelreZo-test-bundle}";
            var logger = new Installer().Create().Model.Logger;
            try
            {
                SetLocalMachineValue(bundleKey, "DisplayName", "TelreZo");
                // A string array is stored as a multi-string value, which is the form the
                // upgrade-code lookup is given here.
                SetLocalMachineValue(bundleKey, "BundleUpgradeCode", new[] { "{UPGRADE}" });
                SetLocalMachineValue(ProductKey, "InstallLocation", "/opt/TelreZo");
                var helper = new BundleHelper();
                string code;

                Assert.True(helper.FindBundleUpgradeCode("{TelreZo-test-bundle}", "TelreZo", out code));
                Assert.Equal("{UPGRADE}", code);
                // The display name must match in case as well, and an unknown bundle key gives
                // false.
                Assert.False(helper.FindBundleUpgradeCode("{TelreZo-test-bundle}", "telrezo", out code));
                Assert.False(helper.FindBundleUpgradeCode("{missing}", "TelreZo", out code));
                Assert.Equal("/opt/TelreZo", TelreZoInstallPath.Get(logger));

                // Once the product key is gone, the install path lookup returns null.
                DeleteLocalMachineKey(ProductKey);
                Assert.Null(TelreZoInstallPath.Get(logger));
            }
            finally
            {
                DeleteLocalMachineKey(bundleKey);
                DeleteLocalMachineKey(ProductKey);
            }
        }

        [Fact]
        public void StringsFallBackToEnglishAndTheStoredLanguageIsUsed()
        {
            var viewModel = new Installer().Create();
            var reader = viewModel.LocalizationReader;
            reader.Culture = new CultureInfo("de-DE");
            // There is no German text for this key, so the English string is returned.
            Assert.Equal("Close", reader.GetString("Button_Close"));

            var store = new LanguageRegistryStore("TelreZoTests");
            store.WriteLanguageToRegistry("en");
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                // The stored "en" wins over the fr-FR UI culture: SetLanguage returns it, puts it
                // on the reader and leaves it in the store.
                Assert.Equal("en", new LanguageManager(viewModel.Model, viewModel, "TelreZoTests").SetLanguage());
                Assert.Equal("en", reader.Culture.Name);
                Assert.Equal("en", store.ReadLanguageFromRegistry());
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Quarefen\TelreZoTests", false);
            }
        }

        [Fact]
        public void DotNet48AndPlatformChecks()
        {
            string ndpKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
            try
            {
                // The higher release value is not reported as below 4.8, the lower one is, and a
                // missing key also counts as below.
                SetLocalMachineValue(ndpKey, "Release", 528040);
                Assert.False(new DotNetVersion48Detector().IsDotNetVersionLessThan48());
                SetLocalMachineValue(ndpKey, "Release", 461808);
                Assert.True(new DotNetVersion48Detector().IsDotNetVersionLessThan48());
                DeleteLocalMachineKey(ndpKey);
                Assert.True(new DotNetVersion48Detector().IsDotNetVersionLessThan48());
            }
            finally
            {
                DeleteLocalMachineKey(ndpKey);
            }

            // The x86 installer is not flagged; the x64 one is flagged exactly when the operating
            // system is 32-bit.
            Assert.False(new X64InstallerOnX86OSDetector().Detect("x86"));
            Assert.Equal(!Environment.Is64BitOperatingSystem, new X64InstallerOnX86OSDetector().Detect("x64"));
        }

        /// <summary>
        /// The getter returns an empty string for every variable, and the setter records each
        /// write. Wait blocks until the write task ends.
        /// </summary>
        private static Dictionary<string, string> Write(Pelreria.VisualInstaller.Utilities.Logger logger, string url)
        {
            var written = new Dictionary<string, string>();
            new InstallerDataToBundle(logger, new TelreZoInstallerAnalytics(), url, url)
                .Write(name => string.Empty, (name, value) => written[name] = value).Wait();
            return written;
        }

        /// <summary>
        /// Copies /bin/sleep under the product's file name, marks it executable and runs it for 60
        /// seconds, long enough to be found and closed.
        /// </summary>
        private static Process StartTelreZo(string folder)
        {
            Directory.CreateDirectory(folder);
            string exe = Path.Combine(folder, "TelreZo");
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", "+x " + exe).WaitForExit();
            return Process.Start(exe, "60");
        }

        /// <summary>
        /// Binding port 0 lets the system pick a free port, which is read and released; another
        /// process may take it before it is used.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static void SetLocalMachineValue(string keyPath, string name, object value)
        {
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = localMachine.CreateSubKey(keyPath))
            {
                key.SetValue(name, value);
            }
        }

        private static void DeleteLocalMachineKey(string keyPath)
        {
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // Passing false makes a missing key no error, so this works mid-test and again in
                // finally blocks.
                localMachine.DeleteSubKeyTree(keyPath, false);
            }
        }
    }
}
