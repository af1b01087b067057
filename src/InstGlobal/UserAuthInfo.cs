/*
 * Saves and reads one user's login, password hash and user id as string values in a per-user
 * registry key built from manufacturer, locale and product name.
 */
namespace InstGlobal
{
    using InstGlobal.UserAuth;

    using Microsoft.Win32;

    public static class UserAuthInfo
    {
        public static void StoreAuthInfoToRegistry(string manufacturer, string locale, string name, User user)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath(manufacturer, locale, name)))
            {
                // Null fields are stored as empty strings because RegistryKey.SetValue does not
                // accept null, so a null hash or id comes back empty rather than null.
                key.SetValue("Login", user.Login ?? string.Empty);
                key.SetValue("PasswordHash", user.PasswordHash ?? string.Empty);
                key.SetValue("UserId", user.UserId ?? string.Empty);
            }
        }

        public static User GetAuthInfoFromRegistry(string manufacturer, string locale, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath(manufacturer, locale, name)))
            {
                var login = key?.GetValue("Login") as string;
                // A missing key and an empty login both give null, so a record saved without a
                // login reads back as no user.
                if (string.IsNullOrEmpty(login))
                {
                    return null;
                }

                return new User
                {
                    Login = login,
                    PasswordHash = key.GetValue("PasswordHash") as string,
                    UserId = key.GetValue("UserId") as string
                };
            }
        }

        private static string KeyPath(string manufacturer, string locale, string name)
        {
            return $"SOFTWARE\\{manufacturer}\\{locale}\\{name}";
        }
    }
}
