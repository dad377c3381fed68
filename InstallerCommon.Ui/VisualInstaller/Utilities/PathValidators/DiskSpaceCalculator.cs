/*
 * Checks install paths one by one and stops at the first that fails, turning the resource key from
 * GetError into a localized message in ErrorMessage.
 */
using System;
using System.IO;

namespace Pelreria.VisualInstaller.Utilities.PathValidators
{
    /// <summary>
    /// Checks that install paths are usable: well formed, rooted, and on a drive that exists and
    /// is ready.
    /// </summary>
    public class DiskSpaceCalculator
    {
        private readonly MainWindowViewModel mainViewModel;

        public DiskSpaceCalculator(MainWindowViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Why the last Validate failed.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public bool Validate(params string[] paths)
        {
            foreach (string path in paths)
            {
                string error = GetError(path);
                // GetError gives null for a usable path; any key ends the loop, so later paths go
                // unchecked.
                if (error != null)
                {
                    ErrorMessage = mainViewModel.LocalizationReader.GetString(error);
                    return false;
                }
            }

            // Also reached for an empty paths array.
            return true;
        }

        private static string GetError(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return "ErrorMessage_InvalidPath_EmptyPath";
            }

            try
            {
                // Relative paths fail here, before GetFullPath could resolve them against the
                // current directory.
                if (!Path.IsPathRooted(path))
                {
                    return "ErrorMessage_InvalidPath";
                }

                // For "D:\Apps\Tool" the root is "D:\"; a drive that isn't ready gives the drive
                // key.
                var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
                return drive.IsReady ? null : "ErrorMessage_InvalidPath_Drive";
            }
            catch (Exception)
            {
                // Malformed paths that the path or drive calls reject by throwing get the generic
                // key.
                return "ErrorMessage_InvalidPath";
            }
        }
    }
}
