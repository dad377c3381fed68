using System;

namespace InstallerCommon.Ui
{
    public class X64InstallerOnX86OSDetector
    {
        /// <summary>
        /// True when the package's PLATFORM is x64 and Windows is 32-bit.
        /// </summary>
        public bool Detect(string platform)
        {
            return string.Equals(platform, "x64", StringComparison.OrdinalIgnoreCase) && !Environment.Is64BitOperatingSystem;
        }
    }
}
