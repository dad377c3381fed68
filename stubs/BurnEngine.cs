// Stand-in for Burn, the WiX 3 bundle engine (a Windows program) that hosts the installer UI.
// It is not rebuilt: this keeps the bundle's variables and log, evaluates simple conditions and
// runs detect, plan and apply over the packages it is given, calling the bootstrapper
// application back as Burn does. It installs nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnStandIn
{
    /// <summary>
    /// A package of the stand-in bundle: its detected state, and the error it fails with, if any.
    /// </summary>
    public class StandInPackage
    {
        public StandInPackage(string id, PackageState state = PackageState.Absent)
        {
            Id = id;
            State = state;
        }

        public string Id { get; private set; }

        public PackageState State { get; set; }

        /// <summary>
        /// A Windows error code (such as 1603) that executing the package fails with.
        /// </summary>
        public int FailWith { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// A related bundle that detect reports, with the operation Burn would plan for it.
    /// </summary>
    public class RelatedBundle
    {
        public string ProductCode { get; set; }

        public Version Version { get; set; }

        public RelatedOperation Operation { get; set; }
    }

    public class BurnEngine : IBootstrapperEngine
    {
        private const int S_OK = 0;
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int ErrorInstallUserExit = 1602;

        private readonly List<StandInPackage> packages;
        private readonly ManualResetEvent quit = new ManualResetEvent(false);
        private LaunchAction plannedAction;

        public BurnEngine(params StandInPackage[] packages)
        {
            this.packages = packages.ToList();
            Variables = new Dictionary<string, object>();
            RelatedBundles = new List<RelatedBundle>();
            LogLines = new List<string>();
        }

        /// <summary>
        /// The bundle's variables: strings, numbers (long) and versions.
        /// </summary>
        public Dictionary<string, object> Variables { get; private set; }

        public List<RelatedBundle> RelatedBundles { get; private set; }

        public List<string> LogLines { get; private set; }

        /// <summary>
        /// Whether this bundle is registered as installed.
        /// </summary>
        public bool Installed { get; set; }

        public IBootstrapperApplication Application { get; private set; }

        public LaunchAction? PlannedAction { get; private set; }

        public bool RolledBack { get; private set; }

        public int? QuitCode { get; private set; }

        /// <summary>
        /// Creates the bootstrapper application as Burn's managed host does: through WiX's
        /// factory, which reads the wix.bootstrapper/host section of the configuration file.
        /// </summary>
        public IBootstrapperApplication CreateApplication(LaunchAction action, Display display)
        {
            object command = new Command();
            typeof(Command).GetField("action", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(command, action);
            typeof(Command).GetField("display", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(command, display);
            var burnCommand = (Command)command;

            Application = new BootstrapperApplicationFactory().Create(this, ref burnCommand);
            return Application;
        }

        public void WaitForQuit()
        {
            quit.WaitOne();
        }

        public void GetPackageCount(out int pcPackages)
        {
            pcPackages = packages.Count;
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            object value;
            pllValue = Variables.TryGetValue(wzVariable, out value) ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : 0;
            return value == null ? E_NOTFOUND : S_OK;
        }

        /// <summary>
        /// Copies the value with its terminating null when the buffer holds it; else gives the
        /// size needed, null included.
        /// </summary>
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            object value;
            if (!Variables.TryGetValue(wzVariable, out value))
            {
                return E_NOTFOUND;
            }

            string text = Convert.ToString(value, CultureInfo.InvariantCulture) + "\0";
            if (wzValue == IntPtr.Zero || pcchValue < text.Length)
            {
                pcchValue = text.Length;
                return E_MOREDATA;
            }

            Marshal.Copy(text.ToCharArray(), 0, wzValue, text.Length);
            pcchValue = text.Length - 1;
            return S_OK;
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            object value;
            pqwValue = Variables.TryGetValue(wzVariable, out value) ? VersionToLong(ToVersion(value)) : 0;
            return value == null ? E_NOTFOUND : S_OK;
        }

        /// <summary>
        /// Replaces each [Variable] with the variable's value; an unknown one with nothing.
        /// </summary>
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            string text = Regex.Replace(wzIn ?? string.Empty, @"\[([^\[\]]+)\]", match =>
            {
                object value;
                return Variables.TryGetValue(match.Groups[1].Value, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
            });

            return CopyOut(text, wzOut, ref pcchOut);
        }

        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            return CopyOut(Regex.Replace(wzIn, @"[\[\]{}]", "[\\$0]"), wzOut, ref pcchOut);
        }

        /// <summary>
        /// Evaluates "Variable" (set and not 0) or "Variable op value" with =, &lt;&gt;, &lt;, &lt;=, &gt;,
        /// &gt;=, comparing versions (v1.2), numbers or quoted strings.
        /// </summary>
        public void EvaluateCondition(string wzCondition, out bool pf)
        {
            // This stub handles only a bare variable or a single comparison. Real Burn's condition
            // grammar also has AND, OR, NOT and parentheses, so such conditions do not evaluate
            // here as they would under Burn.
            Match match = Regex.Match(wzCondition.Trim(), @"^(\w+)\s*(?:(<>|<=|>=|=|<|>)\s*(.+))?$");
            object value;
            Variables.TryGetValue(match.Groups[1].Value, out value);

            if (!match.Groups[2].Success)
            {
                pf = value != null && Convert.ToString(value, CultureInfo.InvariantCulture) != "0" && Convert.ToString(value, CultureInfo.InvariantCulture) != string.Empty;
                return;
            }

            string right = match.Groups[3].Value.Trim();
            int comparison;
            if (right.StartsWith("v"))
            {
                comparison = value == null ? -1 : ToVersion(value).CompareTo(Version.Parse(right.Substring(1)));
            }
            else if (right.StartsWith("\""))
            {
                comparison = string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), right.Trim('"'), StringComparison.Ordinal);
            }
            else
            {
                comparison = value == null ? -1 : Convert.ToInt64(value, CultureInfo.InvariantCulture).CompareTo(long.Parse(right, CultureInfo.InvariantCulture));
            }

            switch (match.Groups[2].Value)
            {
                case "=": pf = comparison == 0; break;
                case "<>": pf = comparison != 0; break;
                case "<": pf = comparison < 0; break;
                case "<=": pf = comparison <= 0; break;
                case ">": pf = comparison > 0; break;
                default: pf = comparison >= 0; break;
            }
        }

        public void Log(LogLevel level, string wzMessage)
        {
            // This stub keeps log lines in memory and prints them to the console. Real Burn writes
            // them to the bundle's log file.
            LogLines.Add(wzMessage);
            Console.WriteLine("[Burn " + level + "] " + wzMessage);
        }

        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult)
        {
            // This stub always answers Ok and sends nothing. Under real Burn, an embedded bundle
            // passes the error to its parent bundle and returns the parent's answer.
            pnResult = (int)Result.Ok;
        }

        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult)
        {
            pnResult = (int)Result.Ok;
        }

        /// <summary>
        /// This stub has an empty body, so no update source is recorded. Real Burn registers the
        /// update it describes.
        /// </summary>
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash)
        {
        }

        /// <summary>
        /// This stub ignores the new path. Real Burn uses it as the package's or container's
        /// source.
        /// </summary>
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath)
        {
        }

        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword)
        {
        }

        public void SetVariableNumeric(string wzVariable, long llValue)
        {
            Variables[wzVariable] = llValue;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            Variables[wzVariable] = wzValue == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(wzValue);
        }

        public void SetVariableVersion(string wzVariable, long qwValue)
        {
            Variables[wzVariable] = new Version((int)(qwValue >> 48 & 0xFFFF), (int)(qwValue >> 32 & 0xFFFF), (int)(qwValue >> 16 & 0xFFFF), (int)(qwValue & 0xFFFF));
        }

        /// <summary>
        /// This stub does nothing. Real Burn closes the bundle's splash screen here.
        /// </summary>
        public void CloseSplashScreen()
        {
        }

        /// <summary>
        /// Reports whether the bundle is installed, the related bundles and each package's state.
        /// </summary>
        public void Detect(IntPtr hwndParent)
        {
            Application.OnDetectBegin(Installed, packages.Count);
            foreach (RelatedBundle bundle in RelatedBundles)
            {
                // This stub reports every related bundle as an Upgrade with an empty tag and
                // per-machine scope. Real Burn reports each bundle's actual relation type, tag and
                // scope.
                Application.OnDetectRelatedBundle(bundle.ProductCode, RelationType.Upgrade, string.Empty, true, VersionToLong(bundle.Version), bundle.Operation);
            }

            foreach (StandInPackage package in packages)
            {
                Application.OnDetectPackageBegin(package.Id);
                Application.OnDetectPackageComplete(package.Id, S_OK, package.State);
            }

            Application.OnDetectComplete(S_OK);
        }

        /// <summary>
        /// Plans every package for the action: present for install and repair, absent for
        /// uninstall.
        /// </summary>
        public void Plan(LaunchAction action)
        {
            plannedAction = action;
            PlannedAction = action;
            Application.OnPlanBegin(packages.Count);
            foreach (StandInPackage package in packages)
            {
                RequestState requested = action == LaunchAction.Uninstall ? RequestState.Absent : action == LaunchAction.Repair ? RequestState.Repair : RequestState.Present;
                Application.OnPlanPackageBegin(package.Id, ref requested);
                // This stub passes ActionState.None as both the execute and the rollback action.
                // Real Burn passes the action it planned, such as Install or Uninstall.
                Application.OnPlanPackageComplete(package.Id, S_OK, package.State, requested, ActionState.None, ActionState.None);
            }

            Application.OnPlanComplete(S_OK);
        }

        /// <summary>
        /// This stub never elevates and always answers S_OK. Real Burn starts an elevated companion
        /// process here, which can show a UAC prompt and can fail.
        /// </summary>
        public int Elevate(IntPtr hwndParent)
        {
            return S_OK;
        }

        /// <summary>
        /// Caches and executes the planned packages with progress. A Cancel answer, or a package
        /// that fails (after Error), rolls every executed package back to its detected state.
        /// </summary>
        public void Apply(IntPtr hwndParent)
        {
            var detected = packages.ToDictionary(p => p, p => p.State);
            int status = S_OK;
            Application.OnApplyBegin();

            Application.OnCacheBegin();
            for (int i = 0; i < packages.Count && status == S_OK; i++)
            {
                string id = packages[i].Id;
                int percent = 100 * (i + 1) / packages.Count;
                if (Application.OnCachePackageBegin(id, 1, 0) == Result.Cancel || Application.OnCacheAcquireProgress(id, id, 1, 1, percent) == Result.Cancel)
                {
                    status = HResultOf(ErrorInstallUserExit);
                }

                Application.OnCachePackageComplete(id, status, (int)Result.None);
            }

            Application.OnCacheComplete(status);

            Application.OnExecuteBegin(packages.Count);
            for (int i = 0; i < packages.Count && status == S_OK; i++)
            {
                StandInPackage package = packages[i];
                int percent = 100 * (i + 1) / packages.Count;
                if (Application.OnExecutePackageBegin(package.Id, true) == Result.Cancel
                    || Application.OnExecuteProgress(package.Id, 100, percent) == Result.Cancel
                    || Application.OnProgress(100, percent) == Result.Cancel)
                {
                    status = HResultOf(ErrorInstallUserExit);
                }
                else if (package.FailWith != 0)
                {
                    Application.OnError(ErrorType.WindowsInstaller, package.Id, package.FailWith, package.ErrorMessage, 0, 0, new string[0], (int)Result.Ok);
                    status = HResultOf(package.FailWith);
                }
                else
                {
                    package.State = plannedAction == LaunchAction.Uninstall ? PackageState.Absent : PackageState.Present;
                }

                Application.OnExecutePackageComplete(package.Id, status, ApplyRestart.None, (int)Result.None);
            }

            if (status != S_OK)
            {
                foreach (StandInPackage package in packages)
                {
                    package.State = detected[package];
                }

                RolledBack = true;
            }

            Application.OnExecuteComplete(status);
            Application.OnApplyComplete(status, ApplyRestart.None);
        }

        public void Quit(int dwExitCode)
        {
            QuitCode = dwExitCode;
            quit.Set();
        }

        /// <summary>
        /// This stub has an empty body and launches nothing. Real Burn starts the approved
        /// executable, elevated.
        /// </summary>
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout)
        {
        }

        private static int CopyOut(string text, StringBuilder output, ref int capacity)
        {
            if (capacity < text.Length + 1)
            {
                capacity = text.Length + 1;
                return E_MOREDATA;
            }

            output.Clear().Append(text);
            capacity = text.Length;
            return S_OK;
        }

        private static int HResultOf(int windowsError)
        {
            return unchecked((int)0x80070000) | windowsError;
        }

        private static Version ToVersion(object value)
        {
            return value as Version ?? Version.Parse(Convert.ToString(value, CultureInfo.InvariantCulture).TrimStart('v'));
        }

        private static long VersionToLong(Version version)
        {
            return (long)version.Major << 48 | (long)version.Minor << 32 | (long)Math.Max(version.Build, 0) << 16 | (long)Math.Max(version.Revision, 0);
        }
    }
}
