/*
 * Looks up a product's installed versions in the current user's registry. Each version is a subkey
 * under manufacturer, locale and name that holds its install directory and build data. The caller
 * learns whether the requested version is registered and gets the other versions that still have
 * an install directory.
 */
namespace InstHost
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using InstInterface;

    using Microsoft.Win32;

    public static class Utils
    {
        public static bool CheckProductRegistration(string manufacturer, string locale, string name, string version, out ProductDescription registered, out List<ProductDescription> others)
        {
            registered = null;
            others = new List<ProductDescription>();
            using (RegistryKey productKey = Registry.CurrentUser.OpenSubKey($"SOFTWARE\\{manufacturer}\\{locale}\\{name}"))
            {
                if (productKey == null)
                {
                    // With no product key, registered stays null and others stays empty.
                    return false;
                }

                foreach (var keyName in productKey.GetSubKeyNames())
                {
                    using (RegistryKey versionKey = productKey.OpenSubKey(keyName))
                    {
                        var description = new ProductDescription
                        {
                            Manufacturer = manufacturer,
                            Locale = locale,
                            Name = name,
                            Version = keyName,
                            InstallDir = versionKey.GetValue("InstallDir") as string,
                            BuildId = versionKey.GetValue("BuildId") as string
                        };
                        var buildDate = versionKey.GetValue("BuildDate") as string;
                        if (buildDate != null)
                        {
                            // RoundtripKind reads back the round-trip "o" text that the install
                            // step writes, keeping its DateTimeKind.
                            description.BuildDate = DateTime.Parse(buildDate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                        }

                        // Version names are compared ignoring case; other versions without an
                        // InstallDir are left out of others, and the result is false when no
                        // subkey matches.
                        if (string.Equals(keyName, version, StringComparison.OrdinalIgnoreCase))
                        {
                            registered = description;
                        }
                        else if (!string.IsNullOrEmpty(description.InstallDir))
                        {
                            others.Add(description);
                        }
                    }
                }
            }

            return registered != null;
        }
    }
}
