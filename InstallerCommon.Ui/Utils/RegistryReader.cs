using System;
using Microsoft.Win32;
using Pelreria.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.Utils
{
    public static class RegistryReader
    {
        /// <summary>
        /// Reads a value from the hive in the given registry view. False, logged, when the key or
        /// value is missing, the value is of another type, or the read fails.
        /// </summary>
        public static bool TryReadRegistry<T>(RegistryHive hive, string keyPath, string valueName, out T value, RegistryView view, Logger logger)
        {
            value = default(T);
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey key = baseKey.OpenSubKey(keyPath))
                {
                    object read = key?.GetValue(valueName);
                    if (read is T)
                    {
                        value = (T)read;
                        return true;
                    }
                }

                logger.Log("Registry value " + keyPath + "\\" + valueName + " (" + view + ") is missing or not a " + typeof(T).Name);
            }
            catch (Exception e)
            {
                logger.Log("Failed to read registry value " + keyPath + "\\" + valueName + ": " + e.Message);
            }

            return false;
        }
    }
}
