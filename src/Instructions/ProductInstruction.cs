/*
 * Installs and removes one fixed product version for the current user. Files under the Files
 * folder next to the running program are copied into installPath\Locale\Name\Version, and a
 * per-version registry key records the install directory, build data and a success flag. An update
 * also removes the older version's folder and key once the new copy succeeds. Progress, abort
 * checks and the outcome go through InstructionProcessor, which must be set before Install or
 * Uninstall runs. Errors are logged and reported rather than thrown.
 */
namespace Instructions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    using InstInterface;
    using InstInterface.Requirements;

    using Microsoft.Win32;

    public class ProductInstruction : IProductInstallInstruction
    {
        /// <summary>
        /// Backs the custom parameter methods; adding an existing name replaces its value and a
        /// missing name reads as null.
        /// </summary>
        private readonly Dictionary<string, string> customParams = new Dictionary<string, string>();

        public ProductDescription ProductDescription { get; } = new ProductDescription
        {
            Manufacturer = "CyneRex",
            Locale = "CN",
            Name = "Nortaria standard",
            Version = "1.0.0.0",
            BuildDate = new DateTime(2026, 8, 1),
            BuildId = "1",
            ProductSize = 1,
            TypeID = 1
        };

        public ProductInstructionStatusEnum Status { get; set; }

        public ProductDescription UpdatedProduct { get; set; }

        public bool OnlyUpdateOldVersion => false;

        public IProductInstallInstructionProcessor InstructionProcessor { get; set; }

        public List<ILicense> Licenses { get; } = new List<ILicense>();

        public bool UninstallIsDeleteFromAppData { get; set; }

        public bool UninstallIsDeleteFromProgramFiles { get; set; }

        public string OldExternalAssembliesPath { get; set; }

        public string SaleId { get; set; }

        private static string PayloadPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files");

        public string GetCustomParam(string name)
        {
            string value;
            return this.customParams.TryGetValue(name, out value) ? value : null;
        }

        public void AddCustomParam(string name, string value)
        {
            this.customParams[name] = value;
        }

        public List<ProductRequirement> GetRequirements()
        {
            return new List<ProductRequirement> { new NetFrameworkRequirement() };
        }

        public void Install(string installPath)
        {
            var copied = new List<string>();
            try
            {
                var description = this.ProductDescription;
                // An update needs both the UpdateOnlyModeAuth status and a known older product.
                bool isUpdate = this.Status == ProductInstructionStatusEnum.UpdateOnlyModeAuth && this.UpdatedProduct != null;
                if (string.IsNullOrEmpty(installPath) && isUpdate)
                {
                    // Going three levels up undoes the Locale\Name\Version suffix, so
                    // 'D:\Apps\CN\Prod\0.9' gives 'D:\Apps' and the new version lands beside the
                    // old one.
                    installPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(this.UpdatedProduct.InstallDir)));
                }

                string installDir = Path.Combine(installPath, description.Locale, description.Name, description.Version);
                string keyPath = KeyPath(description);
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    key.SetValue("InstallDir", installDir);
                    key.SetValue("BuildDate", description.BuildDate.ToString("o", CultureInfo.InvariantCulture));
                    key.SetValue("BuildId", description.BuildId);
                    // SuccessInstall stays 'False' until every file is copied, so an interrupted
                    // install leaves the key marked unfinished.
                    key.SetValue("SuccessInstall", "False");
                }

                var files = FilesOf(PayloadPath, installDir);
                if (!string.IsNullOrEmpty(this.OldExternalAssembliesPath))
                {
                    // Files from the old external assemblies folder go into
                    // Progs\ExternalAssemblies under the new install directory, after the payload
                    // files.
                    files.AddRange(FilesOf(this.OldExternalAssembliesPath, Path.Combine(installDir, "Progs", "ExternalAssemblies")));
                }

                for (int i = 0; i < files.Count; i++)
                {
                    // Abort is checked before each file; files copied so far are deleted, while
                    // the registry key written above stays with SuccessInstall 'False'.
                    if (this.InstructionProcessor.IsAbortedByUser)
                    {
                        Logger.Write("撤销安装");
                        copied.ForEach(File.Delete);
                        this.InstructionProcessor.InstallProcessDone(false);
                        return;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(files[i].Value));
                    File.Copy(files[i].Key, files[i].Value, true);
                    copied.Add(files[i].Value);
                    // Progress uses integer division over the total count, so 3 files report 33,
                    // 66 and 100.
                    this.InstructionProcessor.ReportProgress(files[i].Value, (i + 1) * 100 / files.Count);
                }

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true))
                {
                    key.SetValue("SuccessInstall", "True");
                }

                // The old version's folder and key are removed only after the new one is marked
                // successful; passing false makes a missing key tolerated.
                if (isUpdate)
                {
                    if (Directory.Exists(this.UpdatedProduct.InstallDir))
                    {
                        Directory.Delete(this.UpdatedProduct.InstallDir, true);
                    }

                    Registry.CurrentUser.DeleteSubKeyTree(KeyPath(this.UpdatedProduct), false);
                }

                this.InstructionProcessor.InstallProcessDone(true);
            }
            catch (Exception e)
            {
                Logger.Write("安装出错", e);
                this.InstructionProcessor.InstallProcessError("安装出错", e.Message);
            }
        }

        public void Uninstall()
        {
            try
            {
                var description = this.ProductDescription;
                string keyPath = KeyPath(description);
                string installDir;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    // A missing key or InstallDir value throws here or in the deletes below, and
                    // the catch block reports it as an uninstall error.
                    installDir = (string)key.GetValue("InstallDir");
                }

                if (this.UninstallIsDeleteFromProgramFiles)
                {
                    Directory.Delete(installDir, true);
                }
                else
                {
                    // Without the Program Files option, only files whose relative paths match the
                    // current payload are deleted; other files and all folders remain.
                    FilesOf(PayloadPath, installDir).ForEach(file => File.Delete(file.Value));
                }

                this.InstructionProcessor.ReportProgress("删除程序文件", 50);

                // App data lives under the roaming ApplicationData folder by manufacturer and
                // product name, and is removed only when UninstallIsDeleteFromAppData is set.
                string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), description.Manufacturer, description.Name);
                if (this.UninstallIsDeleteFromAppData && Directory.Exists(appData))
                {
                    Directory.Delete(appData, true);
                }

                Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
                this.InstructionProcessor.ReportProgress("删除注册表项", 100);
                this.InstructionProcessor.InstallProcessDone(true);
            }
            catch (Exception e)
            {
                Logger.Write("删除出错", e);
                this.InstructionProcessor.InstallProcessError("删除出错", e.Message);
            }
        }

        private static string KeyPath(ProductDescription description)
        {
            // Gives the per-version key, one level below the product key that the registration
            // lookup enumerates.
            return $"SOFTWARE\\{description.Manufacturer}\\{description.Locale}\\{description.Name}\\{description.Version}";
        }

        private static List<KeyValuePair<string, string>> FilesOf(string sourceDir, string targetDir)
        {
            // Pairs every file under sourceDir, at any depth, with the same relative path under
            // targetDir; with sourceDir 'X\Files', 'X\Files\bin\a.dll' becomes
            // targetDir\bin\a.dll, and trimming separators makes a trailing slash on sourceDir
            // harmless.
            return Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories)
                .Select(file => new KeyValuePair<string, string>(
                    file,
                    Path.Combine(targetDir, file.Substring(sourceDir.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))))
                .ToList();
        }
    }
}
