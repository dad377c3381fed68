using System;
using System.Windows;

namespace InstallerCommon.Ui
{
    /// <summary>
    /// Adds shared resource dictionaries to the application.
    /// </summary>
    public class ResourceManager
    {
        public void Add(string packUri)
        {
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(packUri) });
        }
    }
}
