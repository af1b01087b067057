/*
 * Runs the installer's account and licensing flow through one lazily created service. The
 * constructor attaches callbacks to a UserOperations object. Public methods start each step, and
 * the callbacks record results in ErrorCode, LoggedUser, Accessibilities and ProductLicense. The
 * expected order is: set CurrentProduct, call Authorize or Registration to fill LoggedUser, call
 * GetLicense to build a hardware file, and call GetLicenses with the chosen entry when several
 * sales end up in Accessibilities. Each callback feeds the next request: a hardware file starts a
 * sales lookup, a single sale goes straight to a license request, and a license may trigger an
 * extra key request stored on the product.
 */
namespace InstHostWpf.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Mail;
    using System.Threading;
    using System.Threading.Tasks;

    using InstGlobal;
    using InstGlobal.UserAuth;

    using InstHost;

    using InstInterface;

    using Microsoft.Win32;

    using Instructions;

    using SupportLib;

    public class AuthorizationService
    {
        private SupportLib.UserOperations userOperations;
        private IProductInstallInstruction product;
        /// <summary>
        /// Sale the license is requested for. It is chosen automatically when exactly one is
        /// available, or by GetLicenses, and is reused for the extra key request.
        /// </summary>
        private SaleDescription selectedSale;

        private static AuthorizationService instance;

        public SupportLib.ErrCode ErrorCode { get; set; }
        public InstGlobal.UserAuth.User LoggedUser { get; set; }
        public List<SaleHardwareAccessibility> Accessibilities { get; set; }
        public ILicense ProductLicense { get; private set; }
        public bool DemoWithLicense { get; set; }

        /// <summary>
        /// Each read extracts the embedded "hidgen" resource to HID.exe inside a hidgen folder
        /// under the temp path, overwriting any earlier copy, and returns that file path.
        /// GetLicense deletes the whole folder afterwards, so read this once per use.
        /// </summary>
        private string HidGenPath
        {
            get
            {
                var exeFileBytes = ResourcesProvider.GetResource("hidgen");
                string exeFileFolder = string.Format(@"{0}\hidgen", Path.GetTempPath());
                string exeFilePath = string.Format(@"{0}\HID.exe", exeFileFolder);

                if (!Directory.Exists(exeFileFolder))
                {
                    Directory.CreateDirectory(exeFileFolder);
                }

                File.WriteAllBytes(exeFilePath, exeFileBytes);
                return exeFilePath;
            }
        }

        public IProductInstallInstruction CurrentProduct
        {
            get
            {
                return this.product;
            }

            // A null assignment is ignored and the previous product and description stay. A
            // non-null one also refreshes CurrentProductDescription, which the registry writes and
            // the service requests read.
            set
            {
                if (value != null)
                {
                    this.product = value;
                    this.CurrentProductDescription = this.product.ProductDescription;
                }
            }
        }

        public ProductDescription CurrentProductDescription { get; set; }

        /// <summary>
        /// Every callback is attached here once. An exception during setup is logged and swallowed,
        /// which can leave later callbacks unattached.
        /// </summary>
        private AuthorizationService()
        {
            try
            {
                Logger.Write("初始化验证服务");

                this.userOperations = new UserOperations();
                this.userOperations.Init();
                UserAreaFunctions.Instance.NeedTraceRequests = EntryPoint.NeedTraceRequests;

                // On failure only ErrorCode is set, so Authorize then leaves LoggedUser unset. On
                // success it prepares the metric link and stores the auth info under the current
                // product's manufacturer, locale and name. It then starts old license removal and,
                // in demo-with-license mode, requests a demo sale on a background task whose
                // outcome reaches ErrorCode through AddDemoSaleDone.
                this.userOperations.GetUserDone = (user, errCode) =>
                {
                    if ((user == null) || (errCode != ErrCode.None))
                    {
                        this.ErrorCode = errCode;
                        return;
                    }

                    // The metric link is built from InstructionLoader's product, not from
                    // CurrentProduct.
                    MetricService.SetAttributes(InstructionLoader.GetInstance().product, user);

                    UserAuthInfo.StoreAuthInfoToRegistry(
                        this.CurrentProductDescription.Manufacturer,
                        this.CurrentProductDescription.Locale,
                        this.CurrentProductDescription.Name,
                        user);

                    DeleteOldLicense();

                    if (this.DemoWithLicense)
                    {
                        Task.Run(() =>
                            {
                                this.userOperations.AddDemoSaleForUser(user, this.CurrentProductDescription.Locale, this.CurrentProductDescription.TypeID);
                            });
                    }
                };

                // A new hardware file drops any earlier sale choice. Empty content ends the flow
                // here without changing ErrorCode.
                this.userOperations.CreateHardwareFileDone = fileContent =>
                    {
                        this.selectedSale = null;

                        if (string.IsNullOrEmpty(fileContent))
                        {
                            return;
                        }

                        this.userOperations.GetAvailableSales(this.LoggedUser, this.CurrentProductDescription, fileContent);
                    };

                // Zero entries becomes NoSales. With one entry, that sale is picked, saved, marked
                // NeedActivate and licensed at once. With three entries, they are kept in
                // Accessibilities for the user to choose from, and the flow waits for GetLicenses.
                this.userOperations.GetAvailableSalesDone = (accessibilities, errCode) =>
                    {
                        this.ErrorCode = errCode;
                        if (errCode != ErrCode.None)
                        {
                            return;
                        }

                        if (accessibilities.Count == 0)
                        {
                            this.ErrorCode = ErrCode.NoSales;
                            return;
                        }

                        if (accessibilities.Count == 1)
                        {
                            this.selectedSale = accessibilities[0].Sale;
                            this.WriteSaleIdToRegistry(this.selectedSale);
                            accessibilities[0].Sale.NeedActivate = true;
                            this.userOperations.GetLicenses(this.LoggedUser, this.CurrentProductDescription, accessibilities[0]);
                        }
                        else if (accessibilities.Count > 1)
                        {
                            this.Accessibilities = accessibilities;

                            // The comparer subtracts costs, so costs 30 and 10 give 20 and the
                            // entry costing 10 moves first; the list ends in ascending cost.
                            this.Accessibilities.Sort((item1, item2) => item1.Cost - item2.Cost);
                        }
                    };

                this.userOperations.AddDemoSaleDone = (user, result, error) =>
                     {
                         this.ErrorCode = error;
                     };

                // ErrorCode is overwritten on every call, but a null license keeps any earlier
                // ProductLicense. The extra key is requested for selectedSale only when the
                // product's "IsNeedProxifierLicense" parameter is exactly "true".
                this.userOperations.GetLicensesDone = (license, errCode) =>
                    {
                        this.ErrorCode = errCode;
                        if (license == null)
                        {
                            return;
                        }

                        this.ProductLicense = license;
                        if (this.CurrentProduct.GetCustomParam("IsNeedProxifierLicense") == "true")
                        {
                            this.userOperations.GetProxifierLicenseKey(this.LoggedUser, this.selectedSale);
                        }
                    };

                // A non-empty key is added to the product as the "ProxifierKey" custom parameter;
                // an empty result changes nothing.
                this.userOperations.GetProxifierLicenseKeyDone = proxifierKey =>
                    {
                        if (string.IsNullOrEmpty(proxifierKey))
                        {
                            return;
                        }

                        this.CurrentProduct.AddCustomParam("ProxifierKey", proxifierKey);
                    };
            }
            catch (Exception e)
            {
                Logger.Write("安装出错", e);
            }
        }

        /// <summary>
        /// The first call builds the instance, and later calls return the same object, so the
        /// callbacks are attached only once.
        /// </summary>
        public static AuthorizationService GetInstance()
        {
            return instance ?? (instance = new AuthorizationService());
        }

        /// <summary>
        /// Returns false when no user is logged in or when an exception escapes. True only means
        /// the hardware file step ran; its results arrive later through the callbacks.
        /// </summary>
        public bool GetLicense()
        {
            try
            {
                if (this.LoggedUser == null)
                {
                    return false;
                }

                var hidGenPath = this.HidGenPath;
                try
                {
                    this.userOperations.CreateHardwareFile(hidGenPath);
                }
                finally
                {
                    // The extracted executable's folder is removed even when CreateHardwareFile
                    // throws. A failed delete is only logged and does not change the return value.
                    try
                    {
                        string tempFolder = Path.GetDirectoryName(hidGenPath);
                        if (tempFolder != null && Directory.Exists(tempFolder))
                        {
                            Directory.Delete(tempFolder, true);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Write(string.Format("无法删除 HidGen.exe: {0}", e), e);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Write("获取授权出错", e);
                return false;
            }
        }

        /// <summary>
        /// For a sale picked from Accessibilities. It follows the single-sale path but leaves
        /// NeedActivate unchanged.
        /// </summary>
        public void GetLicenses(SaleHardwareAccessibility accessibility)
        {
            this.selectedSale = accessibility.Sale;
            this.WriteSaleIdToRegistry(this.selectedSale);
            this.userOperations.GetLicenses(this.LoggedUser, this.CurrentProductDescription, accessibility);
        }

        public void Authorize(InstGlobal.UserAuth.User user)
        {
            try
            {
                Logger.Write("用户认证程序");

                // A pending error from UserAreaFunctions is copied into ErrorCode, and no user
                // request is made.
                if (UserAreaFunctions.Instance.Error.HasValue)
                {
                    this.ErrorCode = UserAreaFunctions.Instance.Error.Value;
                    return;
                }

                // ErrorCode is reset before the call so that a failure reported through
                // GetUserDone during GetUser keeps LoggedUser from being set.
                this.ErrorCode = ErrCode.None;
                this.userOperations.GetUser(user);
                if (this.ErrorCode == ErrCode.None)
                {
                    this.LoggedUser = user;
                }
            }
            catch (Exception e)
            {
                Logger.Write("授权出错", e);
            }
        }

        /// <summary>
        /// Relies on the MailAddress parser: any input it rejects, including null or empty text, is
        /// logged and gives false.
        /// </summary>
        public bool IsCorrectEmail(string email)
        {
            try
            {
                var tempEmail = new MailAddress(email);
                return true;
            }
            catch (Exception e)
            {
                Logger.Write(string.Empty, e);
                return false;
            }
        }

        /// <summary>
        /// Reads this.product directly, so CurrentProduct must be set first; otherwise the
        /// exception is logged and LoggedUser stays as it was.
        /// </summary>
        public void Registration(InstGlobal.UserAuth.User user)
        {
            try
            {
                Logger.Write("用户注册程序");

                this.ErrorCode = ErrCode.None;
                this.userOperations.RegisterDemoUser(user, this.product.ProductDescription.Locale);
                if (this.ErrorCode == ErrCode.None)
                {
                    this.LoggedUser = user;
                }
            }
            catch (Exception e)
            {
                Logger.Write("注册出错", e);
            }
        }

        /// <summary>
        /// Acts only when the product's "IsNeedDeleteOldLicense" parameter is "true" and the loader
        /// found other registered products. Deletion runs on a new thread so the caller does not
        /// wait. Every *.license file under each install folder and its subfolders is deleted, and
        /// errors are logged per file and per product so one failure does not stop the rest.
        /// </summary>
        public void DeleteOldLicense()
        {
            if (this.CurrentProduct == null)
            {
                return;
            }

            if (this.CurrentProduct.GetCustomParam("IsNeedDeleteOldLicense") == "true" && InstructionLoader.GetInstance().OtherProducts.Count > 0)
            {
                Logger.Write("Need to delete old licenses files");
                new Thread(() =>
                {
                    try
                    {
                        foreach (var productDescription in InstructionLoader.GetInstance().OtherProducts)
                        {
                            var installationFolderPath = productDescription.InstallDir.ToLower();
                            try
                            {
                                var files = Directory.GetFiles(installationFolderPath, "*.license", SearchOption.AllDirectories);
                                foreach (var file in files)
                                {
                                    try
                                    {
                                        File.Delete(file);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Write(string.Format("Error in DeleteOldLicense: File deletion problem {1} - {0}", ex, file), ex);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(string.Format("Error in DeleteOldLicense: Files deletion problem for product {1} ({2}) - {0}", ex, productDescription, installationFolderPath), ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Error in DeleteOldLicense: {0}", ex), ex);
                    }

                    Logger.Write("Deletion of old licenses files is end");
                }).Start();
            }
        }

        /// <summary>
        /// Saves the sale id under a current-user key built from the description's locale, name and
        /// version. The key is opened writable or created if missing. The id is also copied onto
        /// the product, and any error is logged rather than thrown.
        /// </summary>
        private void WriteSaleIdToRegistry(SaleDescription saleDescription)
        {
            try
            {
                string subKeyRegPath = string.Format(
                    @"SOFTWARE\CyneRex\{0}\{1}\{2}",
                    this.CurrentProductDescription.Locale,
                    this.CurrentProductDescription.Name,
                    this.CurrentProductDescription.Version);

                using (RegistryKey softKey = Registry.CurrentUser.OpenSubKey(subKeyRegPath, true)
                                             ?? Registry.CurrentUser.CreateSubKey(subKeyRegPath))
                {
                    if (softKey != null)
                    {
                        softKey.SetValue("SaleId", saleDescription.Id);
                    }
                }

                if (this.product != null)
                {
                    this.product.SaleId = saleDescription.Id;
                }
            }
            catch (Exception ex)
            {
                Logger.Write("添加 SaleId 到注册表出错" + ex, ex);
            }
        }
    }
}
