/*
 * Tests the host services against the per-test temp folder and product key: the loader's status
 * choice, path checks, sign-in, e-mail and requirement checks, the reboot mark and switch parsing.
 * The constructor empties four singletons so each test builds them afresh. Load feeds the loader a
 * RecordingProcessor and returns its product.
 */
namespace Installer.Tests
{
    using System;
    using System.IO;
    using System.Reflection;

    using InstGlobal.UserAuth;

    using InstHost;

    using InstHostWpf.Services;

    using InstInterface;

    using Instructions;

    using Microsoft.Win32;

    using SupportLib;

    using Xunit;

    public class HostTests : TestEnvironment
    {
        public HostTests()
        {
            foreach (var type in new[] { typeof(InstructionLoader), typeof(AuthorizationService), typeof(RequirementService), typeof(PathValidationService) })
            {
                // Nulls each class's private static "instance" field, so the tests expect
                // GetInstance to build a new object; a field of another name makes GetField return
                // null and SetValue throw.
                type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        private static IProductInstallInstruction Load()
        {
            InstructionLoader.GetInstance().LoadSoftInstructions(new RecordingProcessor());
            return InstructionLoader.GetInstance().product;
        }

        [Fact]
        public void LoaderGivesFreshInstallOnCleanRegistry()
        {
            // The constructor deleted the product key, so nothing is registered and a fresh
            // install is expected.
            Assert.Equal(ProductInstructionStatusEnum.InstallProduct, Load().Status);
        }

        [Fact]
        public void LoaderGivesReinstallIntoChosenFolderForInstalledVersion()
        {
            RegisterVersion("1.0.0.0", Path.Combine(this.Folder, "CN", "Nortaria standard", "1.0.0.0"));

            Assert.Equal(ProductInstructionStatusEnum.UpdateProduct, Load().Status);
            Assert.Equal(this.Folder, InstructionLoader.GetInstance().ChosenPath);
        }

        [Fact]
        public void LoaderTreatsFailedInstallOfSameVersionAsNotInstalled()
        {
            // A SuccessInstall of "False" makes the registered copy count as absent.
            RegisterVersion("1.0.0.0", Path.Combine(this.Folder, "CN", "Nortaria standard", "1.0.0.0"), "False");

            Assert.Equal(ProductInstructionStatusEnum.InstallProduct, Load().Status);
        }

        [Fact]
        public void LoaderWaitsForChoiceWhenOlderVersionsAreInstalled()
        {
            RegisterVersion("0.8.0.0", Path.Combine(this.Folder, "CN", "Nortaria standard", "0.8.0.0"));
            RegisterVersion("0.9.0.0", Path.Combine(this.Folder, "CN", "Nortaria standard", "0.9.0.0"));
            RegisterVersion("0.9.0.0beta2", Path.Combine(this.Folder, "CN", "Nortaria standard", "0.9.0.0beta2"));
            RegisterVersion("0.9.0.0beta10", Path.Combine(this.Folder, "CN", "Nortaria standard", "0.9.0.0beta10"));

            // Only older versions exist, so the loader must wait. OtherProducts must list the
            // newest first: the release before its betas, and beta10 before beta2, so beta numbers
            // compare as numbers.
            Assert.Equal(ProductInstructionStatusEnum.WaitAuth, Load().Status);
            Assert.Equal(new[] { "0.9.0.0", "0.9.0.0beta10", "0.9.0.0beta2", "0.8.0.0" }, InstructionLoader.GetInstance().OtherProducts.ConvertAll(p => p.Version));
        }

        [Fact]
        public void LoaderUnderUninstallDeletesOnlyTheSameBuild()
        {
            // A real install into the temp folder registers the very build being loaded, which
            // under Uninstall must give Delete.
            new ProductInstruction { InstructionProcessor = new RecordingProcessor() }.Install(this.Folder);
            AppSettings.Instance.Uninstall = true;
            try
            {
                Assert.Equal(ProductInstructionStatusEnum.Delete, Load().Status);

                typeof(InstructionLoader).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                RegisterVersion("1.0.0.0", Path.Combine(this.Folder, "CN", "Nortaria standard", "1.0.0.0"));
                Assert.Equal(ProductInstructionStatusEnum.UpdateProduct, Load().Status);
            }
            finally
            {
                // Uninstall lives on the shared settings instance, so it is restored even when an
                // assert fails.
                AppSettings.Instance.Uninstall = false;
            }
        }

        [Theory]
        [InlineData("C:", PathState.Incorrect)]
        [InlineData(@"C:\程序", PathState.Incorrect)]
        [InlineData(@"C:\Program Files\CyneRex", PathState.FolderNotFound)]
        public void PathValidationTellsIncorrectAndMissingFolders(string path, PathState expected)
        {
            Load();
            var service = PathValidationService.GetInstance();

            service.Path = path;

            // Setting Path must update CurrentPathState at once. A bare drive and a path with
            // non-ASCII characters are Incorrect, and a path to a folder that does not exist is
            // FolderNotFound.
            Assert.Equal(expected, service.CurrentPathState);
        }

        [Fact]
        public void SignInAndDemoRegistrationAreRefusedByTheStandIn()
        {
            var service = AuthorizationService.GetInstance();
            service.CurrentProduct = Load();

            service.Authorize(new User { Login = "a@b.cn", Password = "p" });
            // The SupportLib client in this build answers GetUser and RegisterDemoUser with a null
            // user and FailToConnectToAuthorizationServer, so neither call may leave a logged
            // user.
            Assert.Equal(ErrCode.FailToConnectToAuthorizationServer, service.ErrorCode);
            Assert.Null(service.LoggedUser);

            service.Registration(new User { Login = "a@b.cn", Password = string.Empty });
            Assert.Equal(ErrCode.FailToConnectToAuthorizationServer, service.ErrorCode);
            Assert.Null(service.LoggedUser);
            Assert.False(service.GetLicense());
        }

        [Fact]
        public void EmailCheckTellsABadAddress()
        {
            var service = AuthorizationService.GetInstance();

            Assert.True(service.IsCorrectEmail("a@b.cn"));
            // An address without an @ must be rejected.
            Assert.False(service.IsCorrectEmail("a.b.cn"));
        }

        [Fact]
        public void RequirementCheckReportsMissingFramework()
        {
            var service = RequirementService.GetInstance();
            bool defined = false;
            service.Soft = new System.Collections.Generic.List<IProductInstallInstruction> { Load() };
            // The callback records whether the first requirement came out unavailable; the assert
            // right after Define expects it to have run by then.
            service.Defined = () => defined = !service.Requirements[0].IsAvailable;

            service.Define();

            Assert.True(defined);
            Assert.True(service.ContainsMissing);
            // The test machine is expected to lack the first requirement, and a missing
            // requirement must come with a link.
            Assert.NotNull(service.Requirements[0].ExternalLink);
        }

        [Fact]
        public void RebootMarkIsWrittenWhenVendorKeyIsMissing()
        {
            // Deletes the whole vendor key, product key included, so the private method must
            // create the key itself; false suppresses the error when it is already absent.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\CyneRex", false);

            typeof(RequirementService).GetMethod("NeedRebootToRegistry", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(RequirementService.GetInstance(), null);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\CyneRex"))
            {
                Assert.NotNull(key?.GetValue("NeedReboot"));
            }
        }

        [Fact]
        public void EntryPointReadsTheSwitches()
        {
            try
            {
                // "/password=p=1" checks that only the first '=' splits a switch, keeping "p=1" as
                // the value.
                EntryPoint.ReadArguments(new[] { "/uninstall", "/silent", "/hidden", "/type=updater", @"/path=D:\Soft", "/login=a@b.cn", "/password=p=1", "/saleid=42", "/activate", "/ext", "/trace", "/reloadlicense" });

                Assert.True(AppSettings.Instance.Uninstall && SilentInstallerService.IsSilentMode && SilentInstallerService.IsHiddenWindow && SilentInstallerService.ActivateHardware);
                Assert.True(EntryPoint.ExtInstallInstruction && EntryPoint.NeedTraceRequests && EntryPoint.ReloadLicense);
                Assert.Equal(SilentInstallationType.Updater, SilentInstallerService.SilentInstallationType);
                Assert.Equal(new[] { @"D:\Soft", "a@b.cn", "p=1", "42" }, new[] { SilentInstallerService.InputInstallPath, SilentInstallerService.InputLogin, SilentInstallerService.InputPassword, SilentInstallerService.SaleID });
            }
            finally
            {
                // These settings are static and process-wide, so all are restored even when an
                // assert fails.
                AppSettings.Instance.Uninstall = SilentInstallerService.IsSilentMode = SilentInstallerService.IsHiddenWindow = SilentInstallerService.ActivateHardware = false;
                EntryPoint.ExtInstallInstruction = EntryPoint.NeedTraceRequests = EntryPoint.ReloadLicense = false;
                SilentInstallerService.SilentInstallationType = SilentInstallationType.Standalone;
                SilentInstallerService.InputInstallPath = SilentInstallerService.InputLogin = SilentInstallerService.InputPassword = SilentInstallerService.SaleID = null;
            }
        }
    }
}
