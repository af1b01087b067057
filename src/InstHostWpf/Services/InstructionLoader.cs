/*
 * Finds the product install instruction to run and decides from the registry whether this run
 * installs, updates, reinstalls or removes the product. LoadSoftInstructions chooses the
 * assemblies to scan: either every DLL next to the executable, or the single assembly holding the
 * type Loader.Init returns. LoadInstruction instantiates each implementing type. Only the first
 * instance is configured and kept in product, which also fills OtherProducts (newest version
 * first) and, for an already registered product, ChosenPath. Other services read these through
 * GetInstance, so LoadSoftInstructions must run before they use product.
 */
namespace InstHostWpf.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using InstHost;

    using InstInterface;

    using Instructions;

    using Microsoft.Win32;

    using SupportLib;

    class InstructionLoader
    {
        private static InstructionLoader instance;

        /// <summary>
        /// Stays null until LoadInstruction keeps an instruction.
        /// </summary>
        public IProductInstallInstruction product { get; private set; }

        /// <summary>
        /// Related registered products returned by Utils.CheckProductRegistration, sorted newest
        /// version first. It is empty before loading.
        /// </summary>
        public List<ProductDescription> OtherProducts { get; private set; }

        /// <summary>
        /// Set to the registered install folder, trimmed, when the product is already registered
        /// and a normal install runs.
        /// </summary>
        public string ChosenPath { get; set; }

        public static InstructionLoader GetInstance()
        {
            return instance ?? (instance = new InstructionLoader());
        }

        private InstructionLoader()
        {
            this.OtherProducts = new List<ProductDescription>();
        }

        /// <summary>
        /// In external mode, a DLL that fails to load or scan is logged and skipped, so one bad
        /// file does not end the search. In built-in mode, finding no instruction raises an
        /// exception that is only logged, leaving product null.
        /// </summary>
        public void LoadSoftInstructions(IProductInstallInstructionProcessor processor)
        {
            string nameSpace = "InstInterface", iname = "IProductInstallInstruction";
            if (EntryPoint.ExtInstallInstruction)
            {
                string exeDirForFiles = AppDomain.CurrentDomain.BaseDirectory;
                Logger.Write("插件目录" + exeDirForFiles);

                foreach (var file in Directory.GetFiles(exeDirForFiles, "*.dll"))
                {
                    try
                    {
                        Assembly asm;
                        try
                        {
                            asm = Assembly.LoadFile(file);
                        }
                        catch (Exception ex)
                        {
                            Logger.Write(string.Empty, ex);
                            continue;
                        }

                        this.LoadInstruction(asm, nameSpace, iname, processor);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Empty, ex);
                    }
                }
            }
            else
            {
                var assembly = Assembly.GetAssembly(Loader.Init());
                try
                {
                    this.LoadInstruction(assembly, nameSpace, iname, processor);
                    if (this.product == null)
                    {
                        throw new Exception("未发现安装指令");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(string.Empty, ex);
                }
            }
        }

        private void LoadInstruction(Assembly assembly, string interfaceNamespace, string interfaceName, IProductInstallInstructionProcessor processor)
        {
            IProductInstallInstruction prodInstruction;

            foreach (var item in assembly.GetTypes())
            {
                // A type qualifies if it implements the interface by full name and is declared
                // outside the interface's own namespace. Every qualifying type is instantiated,
                // but only the first is set up.
                if (item.GetInterface(interfaceNamespace + "." + interfaceName) != null && item.Namespace != interfaceNamespace)
                {
                    prodInstruction = (IProductInstallInstruction)Activator.CreateInstance(item);

                    if (this.product == null)
                    {
                        // The first instruction's locale becomes the user area localization only
                        // if none is set yet.
                        if (string.IsNullOrEmpty(UserAreaFunctions.UserAreaLocalization.Localization))
                        {
                            UserAreaFunctions.UserAreaLocalization.Localization = prodInstruction.ProductDescription.Locale;
                        }

                        prodInstruction.InstructionProcessor = processor;

                        Logger.Write(
                            $"Инструкция загружена: Продукт \"{prodInstruction.ProductDescription.Name}\", версия {prodInstruction.ProductDescription.Version}, " +
                            $"дата {prodInstruction.ProductDescription.BuildDate.ToShortDateString()}, BuildId {prodInstruction.ProductDescription.BuildId}");

                        bool prodRegistered = Utils.CheckProductRegistration(
                            prodInstruction.ProductDescription.Manufacturer,
                            prodInstruction.ProductDescription.Locale,
                            prodInstruction.ProductDescription.Name,
                            prodInstruction.ProductDescription.Version,
                            out ProductDescription productDescription,
                            out List<ProductDescription> otherProducts);
                        this.OtherProducts = otherProducts;

                        // Arguments are swapped, so the order is descending; for example 2.1 comes
                        // before 2.0, which makes OtherProducts[0] the newest and the default
                        // update target.
                        this.OtherProducts.Sort(
                            (a, b) => { return CompareVersions(b.Version, a.Version); });

                        string installDir = null;
                        if (prodRegistered)
                        {
                            string prodRegKey = $"SOFTWARE\\{prodInstruction.ProductDescription.Manufacturer}\\{prodInstruction.ProductDescription.Locale}\\{prodInstruction.ProductDescription.Name}\\{prodInstruction.ProductDescription.Version}";

                            installDir = RegistryActions.GetSubKeyValue(prodRegKey, "InstallDir") as string;
                            string successInstall = RegistryActions.GetSubKeyValue(prodRegKey, "SuccessInstall") as string;

                            // Drops the last three path segments. For example,
                            // "C:\Apps\Prod\en\Name\1.0" splits into 6 parts, and the loop keeps
                            // parts 0 to 2, giving "C:\Apps\Prod" with no trailing separator.
                            if (installDir != null)
                            {
                                char sep = Path.DirectorySeparatorChar;
                                var elements = installDir.Split(sep);
                                installDir = "";

                                for (int i = 0; i < elements.Length - 3; i++)
                                {
                                    installDir += elements[i];
                                    if (i < elements.Length - 4)
                                    {
                                        installDir += sep.ToString();
                                    }
                                }
                            }

                            // A missing SuccessInstall value counts as success. The product counts
                            // as registered only if the install also succeeded and InstallDir was
                            // found.
                            bool isSuccessInstall = successInstall == null ? true : bool.Parse(successInstall);

                            prodRegistered = isSuccessInstall && prodRegistered && installDir != null;
                        }

                        // For a normal install: a registered product is reinstalled in its folder;
                        // otherwise, if related products exist, the run goes to update-only mode
                        // or waits for the user; with neither, it is a fresh install.
                        if (!AppSettings.Instance.Uninstall)
                        {
                            #region 正常安装
                            if (prodRegistered)
                            {
                                Logger.Write(string.Format(
                                    "Продукт \"{0}\" уже установлен в системе. Версия: {1}, дата: {2}, BuildId: {3}",
                                    productDescription.Name, productDescription.Version, productDescription.BuildDate.ToShortDateString(), productDescription.BuildId));

                                prodInstruction.Status = ProductInstructionStatusEnum.UpdateProduct;

                                this.ChosenPath = installDir;

                                Logger.Write("Instruction state \"" + prodInstruction.ProductDescription.Name + "\": 重装中");
                            }
                            else if (this.OtherProducts.Count > 0)
                            {
                                // Update-only mode applies when the instruction demands updating
                                // an old version, or is a demo-with-license or free demo according
                                // to custom parameters equal to "true".
                                var productUpdateMode = prodInstruction.OnlyUpdateOldVersion || prodInstruction.GetCustomParam("IsDemoWithLicense") == "true" || prodInstruction.GetCustomParam("IsFreeDemo") == "true";
                                if (productUpdateMode)
                                {
                                    #region 自动安装

                                    // A silent standalone run ends with an error. A silent updater
                                    // run lets SilentInstallerService pick the target and status,
                                    // applied only when no error was recorded. An interactive run
                                    // updates the newest related product.
                                    if (SilentInstallerService.IsSilentMode)
                                    {
                                        if (SilentInstallerService.SilentInstallationType == SilentInstallationType.Standalone)
                                        {
                                            SilentInstallerService.ExitWithError("Инструкция устанавливаемого продукта не поддерживает отдельно стоящую установку", false);
                                        }
                                        else
                                        {
                                            var updatedProduct = SilentInstallerService.GetUpdatedProduct(
                                                this.OtherProducts,
                                                new Version(prodInstruction.ProductDescription.Version),
                                                out ProductInstructionStatusEnum productStatus,
                                                out PageName pageName);

                                            if (!SilentInstallerService.HasError)
                                            {
                                                prodInstruction.Status = productStatus;
                                                prodInstruction.UpdatedProduct = updatedProduct;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        prodInstruction.Status = ProductInstructionStatusEnum.UpdateOnlyModeAuth;
                                        prodInstruction.UpdatedProduct = this.OtherProducts[0];
                                    }
                                    #endregion
                                    Logger.Write("操作说明状态 \"" + prodInstruction.ProductDescription.Name + "\": 模式 \"仅升级\"");
                                }
                                else
                                {
                                    #region 等待选择
                                    prodInstruction.Status = ProductInstructionStatusEnum.WaitAuth;

                                    Logger.Write("操作说明状态 \"" + prodInstruction.ProductDescription.Name + "\": 等待用户选择");
                                    #endregion
                                }
                            }
                            else
                            {
                                // A silent updater run with nothing to update is reported through
                                // ExitWithError before the status is set.
                                if (SilentInstallerService.IsSilentMode && SilentInstallerService.SilentInstallationType == SilentInstallationType.Updater)
                                {
                                    SilentInstallerService.ExitWithError("Инструкция устанавливаемого продукта не поддерживает отдельно стоящую установку", false);
                                }

                                prodInstruction.Status = ProductInstructionStatusEnum.InstallProduct;

                                Logger.Write("指令状态\"" + prodInstruction.ProductDescription.Name + "\": 安装");
                            }
                            #endregion
                        }
                        else
                        {
                            // For uninstall, Delete is chosen only when the versions compare equal
                            // and the build dates match; any other case becomes UpdateProduct.
                            if (prodRegistered)
                            {
                                Logger.Write(string.Format(
                                    "Продукт \"{0}\" уже установлен в системе. Версия: {1}, дата: {2}, BuildId: {3}",
                                    productDescription.Name, productDescription.Version, productDescription.BuildDate.ToShortDateString(), productDescription.BuildId));

                                if (CompareVersions(prodInstruction.ProductDescription.Version, productDescription.Version) == 0
                                    && prodInstruction.ProductDescription.BuildDate == productDescription.BuildDate)
                                {
                                    // Keeps the install folder text before the first "\" plus
                                    // locale. For example, "C:\Apps\Prod\en\Name\1.0" with locale
                                    // "en" gives "C:\Apps\Prod".
                                    prodInstruction.InstructionProcessor.ChosenPath = productDescription.InstallDir.Split(new[] { "\\" + productDescription.Locale }, StringSplitOptions.RemoveEmptyEntries)[0];
                                    prodInstruction.Status = ProductInstructionStatusEnum.Delete;
                                    Logger.Write("指令状态\"" + prodInstruction.ProductDescription.Name + "\": 删除");
                                }
                                else
                                {
                                    prodInstruction.Status = ProductInstructionStatusEnum.UpdateProduct;
                                    Logger.Write("指令状态\"" + prodInstruction.ProductDescription.Name + "\": 锁定");
                                }
                            }
                            else
                            {
                                prodInstruction.Status = ProductInstructionStatusEnum.UpdateProduct;
                                Logger.Write("指令状态\"" + prodInstruction.ProductDescription.Name + "\": 锁定");
                            }
                        }

                        // Once this is assigned, later qualifying types skip the setup above.
                        this.product = prodInstruction;
                    }
                }
            }
        }

        /// <summary>
        /// Returns negative, zero or positive. Text from "beta" onward is split off, and the rest
        /// is compared as a System.Version. When those are equal, a release ranks above a beta;
        /// between two betas, the longer suffix ranks higher, and equal lengths compare as strings.
        /// For example, "2.0beta10" beats "2.0beta9" (6 characters vs 5), and "2.0" vs "2.0beta1"
        /// gives 1.
        /// </summary>
        private static int CompareVersions(string v1, string v2)
        {
            if (v1 == v2)
            {
                return 0;
            }

            string ver1 = v1;
            string beta1 = "";
            string ver2 = v2;
            string beta2 = "";

            if (v1.Contains("beta"))
            {
                ver1 = v1.Substring(0, v1.IndexOf("beta"));
                beta1 = v1.Substring(v1.IndexOf("beta"), v1.Length - v1.IndexOf("beta"));
            }

            if (v2.Contains("beta"))
            {
                ver2 = v2.Substring(0, v2.IndexOf("beta"));
                beta2 = v2.Substring(v2.IndexOf("beta"), v2.Length - v2.IndexOf("beta"));
            }

            var tempVer1 = new Version(ver1);
            var tempVer2 = new Version(ver2);

            if (!tempVer1.Equals(tempVer2))
            {
                return tempVer1.CompareTo(tempVer2);
            }

            if (beta1 == "" && beta2 != "")
            {
                return 1;
            }

            if (beta1 != "" && beta2 == "")
            {
                return -1;
            }

            return beta1.Length != beta2.Length ? beta1.Length.CompareTo(beta2.Length) : beta1.CompareTo(beta2);
        }
    }
}
