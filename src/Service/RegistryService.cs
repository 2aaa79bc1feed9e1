using Microsoft.Win32;

namespace SetupHelper.Service
{
    public static class RegistryService
    {
        /// <summary>
        /// Reads a value given as "HKEY_…\key\valueName".
        /// </summary>
        /// <returns>The value, or null when the key or the value is absent.</returns>
        public static object GetRegistryValue(string path)
        {
            var separator = path.LastIndexOf('\\');
            return Registry.GetValue(path.Substring(0, separator), path.Substring(separator + 1), null);
        }
    }
}
