// Stand-in for the installed product's COM component DaltetecLaunchRegistry, which reads the
// launcher's settings and can't be had here. It reads them from the registry key
// HKEY_LOCAL_MACHINE\SOFTWARE\Daltetec\<key>; under Mono, MONO_REGISTRY_PATH moves that store.
using Microsoft.Win32;

namespace DaltetecLaunchRegistry
{
    /// <summary>
    /// Reads the launcher's settings
    /// </summary>
    public interface IDaltetecLaunchRegistry
    {
        /// <summary>
        /// Returns the string value name under the key, or "" where either is missing
        /// </summary>
        string GetParameter(string key, string name);
    }

    /// <summary>
    /// Reads the launcher's settings from HKEY_LOCAL_MACHINE\SOFTWARE\Daltetec
    /// </summary>
    public class CCoDaltetecLaunchRegistry : IDaltetecLaunchRegistry
    {
        public string GetParameter(string key, string name)
        {
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Daltetec\" + key))
            {
                return registryKey == null ? "" : registryKey.GetValue(name, "") as string ?? "";
            }
        }
    }
}
