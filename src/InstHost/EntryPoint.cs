/*
 * Starts the installer by first copying command-line arguments into static flags and
 * silent-install settings. It then either runs the license reload dialog on its own, or starts the
 * WPF message loop with the installation window. ReadArguments must finish before any window is
 * created.
 */
namespace InstHost
{
    using System;
    using System.Windows;

    using InstHostWpf.Forms;
    using InstHostWpf.Services;

    using InstInterface;

    public static class EntryPoint
    {
        public static bool NeedTraceRequests;

        public static bool ExtInstallInstruction;

        public static bool ReloadLicense;

        [STAThread]
        public static void Main(string[] args)
        {
            ReadArguments(args);
            // Constructed before the branch, so Application.Current exists in both paths.
            var application = new Application();
            if (ReloadLicense)
            {
                // Instructions are loaded first so the product description exists for the dialog;
                // the license is requested only when the dialog returns true, and the message loop
                // never starts here.
                InstructionLoader.GetInstance().LoadSoftInstructions(null);
                var window = new ReloadLicenseWindow(InstructionLoader.GetInstance().product.ProductDescription);
                if (window.ShowDialog() == true)
                {
                    AuthorizationService.GetInstance().GetLicense();
                }

                return;
            }

            application.Run(new InstallationWindow());
        }

        internal static void ReadArguments(string[] args)
        {
            foreach (var arg in args)
            {
                // Splits on the first '=' only, so '/path=C:\a=b' gives key '/path' and value
                // 'C:\a=b'; an argument without '=' gets a null value.
                var parts = arg.Split(new[] { '=' }, 2);
                var value = parts.Length > 1 ? parts[1] : null;
                // Only the key is lower-cased, so switches match in any case while values keep
                // theirs; a repeated switch overwrites the earlier value.
                switch (parts[0].ToLowerInvariant())
                {
                    case "/uninstall":
                        AppSettings.Instance.Uninstall = true;
                        break;
                    case "/trace":
                        NeedTraceRequests = true;
                        break;
                    case "/ext":
                        ExtInstallInstruction = true;
                        break;
                    case "/silent":
                        SilentInstallerService.IsSilentMode = true;
                        break;
                    case "/hidden":
                        SilentInstallerService.IsHiddenWindow = true;
                        break;
                    case "/type":
                        // Matches the member name ignoring case; a missing or unknown name makes
                        // Enum.Parse throw.
                        SilentInstallerService.SilentInstallationType = (SilentInstallationType)Enum.Parse(typeof(SilentInstallationType), value, true);
                        break;
                    case "/path":
                        SilentInstallerService.InputInstallPath = value;
                        break;
                    case "/login":
                        SilentInstallerService.InputLogin = value;
                        break;
                    case "/password":
                        SilentInstallerService.InputPassword = value;
                        break;
                    case "/saleid":
                        SilentInstallerService.SaleID = value;
                        break;
                    case "/activate":
                        SilentInstallerService.ActivateHardware = true;
                        break;
                    case "/reloadlicense":
                        ReloadLicense = true;
                        break;
                    default:
                        // Unknown arguments are logged and do not stop startup.
                        Logger.Write("未知参数 " + arg);
                        break;
                }
            }
        }
    }
}
