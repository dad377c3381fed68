using System;
using System.Diagnostics;
using System.IO;

namespace InstallerCommon.Ui
{
    public class InstallDateTimeReader
    {
        /// <summary>
        /// When the running setup file was created, in UTC. An installed bundle runs from its
        /// copy in the package cache, made when it was installed.
        /// </summary>
        public DateTime GetInstallDateTime()
        {
            return File.GetCreationTimeUtc(Process.GetCurrentProcess().MainModule.FileName);
        }
    }
}
