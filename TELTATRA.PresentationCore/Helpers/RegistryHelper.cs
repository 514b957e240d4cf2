using Microsoft.Win32;

namespace TELTATRA.PresentationCore.Helpers
{
    /// <summary>
    /// Reads the product's settings from the registry.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// The key under HKEY_LOCAL_MACHINE that holds the product's settings.
        /// </summary>
        private const string ProductKey = @"SOFTWARE\TELTATRA";

        /// <summary>
        /// The value of the product key's entry of that name, or the default when the key or entry
        /// is missing or cannot be read.
        /// </summary>
        public static object GetValueFromRegistry(string name, object defaultValue)
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(ProductKey))
                {
                    return key?.GetValue(name, defaultValue) ?? defaultValue;
                }
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
