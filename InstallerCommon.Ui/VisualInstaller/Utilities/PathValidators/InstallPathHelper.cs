using System.IO;

namespace Pelreria.VisualInstaller.Utilities.PathValidators
{
    public static class InstallPathHelper
    {
        /// <summary>
        /// True when the drive of installDir has less free space than requiredBytes. Throws
        /// when the drive can't be read.
        /// </summary>
        public static bool IsRequiredSizeOverflowed(string installDir, ulong requiredBytes)
        {
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(installDir)));
            return (ulong)drive.AvailableFreeSpace < requiredBytes;
        }
    }
}
