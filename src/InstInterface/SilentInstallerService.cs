/*
 * Holds process-wide static switches for unattended runs and picks which older installed product
 * an update replaces. Static values stay in force for every later caller until something resets
 * them.
 */
namespace InstInterface
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class SilentInstallerService
    {
        public static bool IsSilentMode { get; set; }

        public static bool IsHiddenWindow { get; set; }

        public static bool ActivateHardware { get; set; }

        public static bool HasError { get; private set; }

        public static string InputInstallPath { get; set; }

        public static string InputLogin { get; set; }

        public static string InputPassword { get; set; }

        public static string SaleID { get; set; }

        public static SilentInstallationType SilentInstallationType { get; set; }

        /// <summary>
        /// Logs, sets HasError and ends the process with exit code 0 if isSuccess is true, else 1;
        /// nothing after the call runs, so GetUpdatedProduct never returns null.
        /// </summary>
        public static void ExitWithError(string message, bool isSuccess)
        {
            Logger.WriteE(message);
            HasError = true;
            Environment.Exit(isSuccess ? 0 : 1);
        }

        public static ProductDescription GetUpdatedProduct(List<ProductDescription> otherProducts, Version newVersion, out ProductInstructionStatusEnum status, out PageName nextPage)
        {
            status = ProductInstructionStatusEnum.UpdateOnlyModeAuth;
            nextPage = PageName.LoginPage;

            var candidates = otherProducts.Where(p => ParseVersion(p.Version) < newVersion);
            if (!string.IsNullOrEmpty(InputInstallPath))
            {
                candidates = candidates.Where(p => p.InstallDir.StartsWith(InputInstallPath, StringComparison.OrdinalIgnoreCase));
            }

            var updatedProduct = candidates.OrderByDescending(p => ParseVersion(p.Version)).FirstOrDefault();
            if (updatedProduct == null)
            {
                ExitWithError("未找到可升级的产品", false);
            }

            return updatedProduct;
        }

        private static Version ParseVersion(string version)
        {
            int beta = version.IndexOf("beta", StringComparison.Ordinal);
            return new Version(beta < 0 ? version : version.Substring(0, beta));
        }
    }
}
