using System;
using System.Globalization;
using Microsoft.Win32;

namespace drasaTro
{
    /// <summary>
    /// Per-user settings store: one flat key under HKEY_CURRENT_USER, every value a string.
    /// (Under Mono the registry lives in ~/.mono/registry.)
    /// </summary>
    internal static class vxFormUtil
    {
        private static string _key = @"SOFTWARE\PrilaVik\drasaTro";

        public static void Initialize(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                _key = key;
            }
        }

        /// <summary>Returns the stored text, or <paramref name="defaultValue"/> only when the value is missing. Never throws.</summary>
        public static string ReadOneItemFromRegistry(string name, string defaultValue = null)
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(_key))
                {
                    object v = k?.GetValue(name);
                    return v == null ? defaultValue : Convert.ToString(v, CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>Stores <paramref name="value"/> as a string (null as ""). Never throws.</summary>
        public static void WriteOneItemToRegistry(string name, string value)
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(_key))
                {
                    k.SetValue(name, value ?? "", RegistryValueKind.String);
                }
            }
            catch { }
        }
    }
}
