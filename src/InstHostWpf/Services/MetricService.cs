/*
 * Builds a web address describing this installation and opens it later. AuthorizationService calls
 * SetAttributes after a user is retrieved. It derives app, edition, version, language, user id and
 * an install-type value from the product, the local registry and the user's sales, and keeps the
 * result in a static field. OpenPage launches that address only when it is non-empty. Any failure
 * while building clears the field, so OpenPage then does nothing.
 */
namespace InstHostWpf.Services
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using InstGlobal.UserAuth;

    using InstHost;

    using InstInterface;

    using Microsoft.Win32;

    using SupportLib;

    internal static class MetricService
    {
        private static readonly string _sourceLink = "https://cynerex.com/";

        private static string _preparedLink;

        /// <summary>
        /// Only these five edition words count; null or any other text gives false.
        /// </summary>
        private static bool IsValidAppType(string appType)
        {
            if (appType == "lite" || appType == "standard" || appType == "pro" || appType == "demo" || appType == "enterprise")
                return true;

            return false;
        }

        public static void SetAttributes(IProductInstallInstruction product, User user)
        {
            try
            {
                var desc = product.ProductDescription;

                // The name is lowercased and split on spaces. For example, "Foo Pro" gives app
                // "foo" and appType "pro", while "Foo Beta" leaves appType empty because "beta" is
                // not a valid edition.
                var split = desc.Name.ToLower().Split(' ');

                string app = split[0];
                string appType = split.Length > 1 ? split[1] : null;

                if (!IsValidAppType(appType))
                    appType = string.Empty;

                bool isDroidEnterprise = false;
                // A single-word name made of the prefix followed directly by a valid edition is
                // split: prefix plus "pro" becomes app = prefix, appType = "pro". The flag makes
                // curDesc rebuild the name without a space.
                if (split.Length == 1 && app.StartsWith("nortaria") && app != "nortaria")
                {
                    var tempApptype = app.Substring("nortaria".Length);
                    if (IsValidAppType(tempApptype))
                    {
                        app = "nortaria";
                        appType = tempApptype;
                        isDroidEnterprise = true;
                    }
                }

                var appVersion = desc.Version;
                var appLang = desc.Locale.ToLower();

                var uId = user.UserId;

                var typeOfInstall = string.Empty;

                // Any status other than these three throws, is caught below, and clears the link.
                switch (product.Status)
                {
                    case ProductInstructionStatusEnum.UpdateOnlyModeAuth:
                        typeOfInstall = "update";
                        break;

                    case ProductInstructionStatusEnum.UpdateProduct:
                        typeOfInstall = "repeat_install";
                        break;

                    // A fresh install counts as first_install only when no matching local install
                    // exists and none of the user's sales has any hardware bound. For a demo, the
                    // user must also own no purchased product whose name contains app. An empty
                    // sales list passes the hardware check.
                    case ProductInstructionStatusEnum.InstallProduct:
                        typeOfInstall = "repeat_install";
                        if (!ExistsLocal(app, appType))
                        {
                            // Не установлен локально, возможно первая установка
                            var curDesc = app + (string.IsNullOrEmpty(appType) ? "" : (!isDroidEnterprise ? " " + appType : appType));
                            // Ищем продажи пользователя
                            var sales = UserAreaFunctions.Instance.GetSalesForUser(user.Login, user.PasswordHash, curDesc);

                            if (sales.All(s => s.HardwareList.Count == 0))
                            {
                                if (appType == "demo")
                                {
                                    if (UserAreaFunctions.Instance.GetPurchasedProducts(user.Login, user.Password).Count(pName => pName.ToLower().Contains(app)) == 0)
                                    {
                                        // first_install только если пользователь ни разу не использовал demo для app 
                                        typeOfInstall = "first_install";
                                    }
                                }
                                else
                                {
                                    typeOfInstall = "first_install";
                                }
                            }
                        }
                        break;
                    default:
                        throw new InvalidOperationException("Unknown Product installation status");
                }

                // Locale "cn" becomes "zh" only in the path segment; app_lang keeps the original
                // value.
                _preparedLink =
                    _sourceLink + (appLang == "cn" ? "zh" : appLang) +
                    "/installed/?app=" + app + (string.IsNullOrEmpty(appType) ? "" : "&app_type=" + appType) +
                    "&app_ver=" + appVersion +
                    "&app_lang=" + appLang + "&toi=" + typeOfInstall + "&uid=" + uId;
            }
            catch (Exception ex)
            {
                Logger.WriteE("Ошибка подготовки ссылки успешной установки: " + ex.Message + Environment.NewLine + ex.StackTrace);
                _preparedLink = string.Empty;
            }
        }

        /// <summary>
        /// Process.Start with an address hands it to the system's default handler.
        /// </summary>
        public static void OpenPage()
        {
            if (!string.IsNullOrEmpty(_preparedLink))
            {
                Process.Start(_preparedLink);
            }
        }

        /// <summary>
        /// Walks three levels of current-user subkeys (locale, app, version) under the vendor key.
        /// It returns true as soon as an app key whose lowercased full name contains both app and
        /// appType has a version subkey with a non-empty InstallDir. A missing root key yields no
        /// subkeys and so false.
        /// </summary>
        private static bool ExistsLocal(string app, string appType)
        {
            var cyneRexKey = Registry.CurrentUser.OpenSubKey(@"Software\CyneRex");
            var localeSubKeys = RegistryActions.GetSubKeys(cyneRexKey);
            cyneRexKey?.Close();

            foreach (RegistryKey localeSubKey in localeSubKeys)
            {
                var appsSubKeys = RegistryActions.GetSubKeys(localeSubKey);
                localeSubKey.Close();

                foreach (RegistryKey appsSubKey in appsSubKeys)
                {
                    var name = appsSubKey.Name.ToLower();

                    if (name.Contains(app) && name.Contains(appType))
                    {
                        var prodVersionSubKeys = RegistryActions.GetSubKeys(appsSubKey);

                        foreach (RegistryKey prodVersionSubKey in prodVersionSubKeys)
                        {
                            var installDir = prodVersionSubKey.GetValue("InstallDir")?.ToString();
                            prodVersionSubKey.Close();
                            if (!string.IsNullOrEmpty(installDir))
                            {
                                // Closes every key collected so far before the early return.
                                localeSubKeys.Concat(appsSubKeys).Concat(prodVersionSubKeys).ToList().ForEach(key => key.Close());
                                return true;
                            }
                        }
                    }

                    appsSubKey.Close();
                }
            }

            return false;
        }
    }
}
