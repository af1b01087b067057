/*
 * Small helpers over HKEY_CURRENT_USER: a key existence check, a value write with optional key
 * creation, a single value read, and opening every direct subkey of a key that is already open.
 */
namespace InstHostWpf.Services
{
    using System.Collections.Generic;

    using Microsoft.Win32;

    static class RegistryActions
    {
        public static bool IsSubKeyExists(string registryPath)
        {
            using (RegistryKey masterKey = Registry.CurrentUser.OpenSubKey(registryPath, false))
            {
                if (masterKey == null)
                {
                    return false;
                }

                masterKey.Close();
                return true;
            }
        }

        /// <summary>
        /// When the key is absent and create is false, nothing is written and false is returned;
        /// otherwise the value is written and true is returned.
        /// </summary>
        public static bool WriteValueToSubKey(string registryPath, string name, object value, bool create = false)
        {
            if (!IsSubKeyExists(registryPath))
            {
                if (!create)
                {
                    return false;
                }

                using (RegistryKey masterKey = Registry.CurrentUser.CreateSubKey(registryPath))
                {
                    masterKey.SetValue(name, value);
                    masterKey.Close();
                    return true;
                }
            }

            using (RegistryKey masterKey = Registry.CurrentUser.OpenSubKey(registryPath, true))
            {
                masterKey.SetValue(name, value);
                masterKey.Close();
                return true;
            }
        }

        /// <summary>
        /// Opens the key read-only and returns the stored object, or null when the value name is
        /// absent.
        /// </summary>
        public static object GetSubKeyValue(string registryPath, string name)
        {
            using (RegistryKey masterKey = Registry.CurrentUser.OpenSubKey(registryPath))
            {
                var result = masterKey.GetValue(name);
                masterKey.Close();
                return result;
            }
        }

        /// <summary>
        /// Subkeys are opened read-only, and a null parent gives an empty list. The caller owns the
        /// returned keys and must close them, as ExistsLocal does.
        /// </summary>
        public static List<RegistryKey> GetSubKeys(RegistryKey parent)
        {
            var allSubKeys = new List<RegistryKey>();

            if (parent != null)
            {
                var subKeyNames = parent.GetSubKeyNames();
                foreach (var keyName in subKeyNames)
                {
                    if (string.IsNullOrEmpty(keyName))
                    {
                        continue;
                    }

                    var subKey = parent.OpenSubKey(keyName);
                    if (subKey != null)
                    {
                        allSubKeys.Add(subKey);
                    }
                }
            }

            return allSubKeys;
        }
    }
}
