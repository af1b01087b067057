// Stand-in for the vendor's account and licence server client, which is not to be had: it holds only
// the members the installer calls and always refuses (no user, sale or licence is ever granted).
namespace SupportLib
{
    using System;
    using System.Collections.Generic;

    using InstGlobal.UserAuth;

    using InstInterface;

    public class UserOperations
    {
        public Action<User, ErrCode> GetUserDone { get; set; }

        public Action<string> CreateHardwareFileDone { get; set; }

        public Action<List<SaleHardwareAccessibility>, ErrCode> GetAvailableSalesDone { get; set; }

        public Action<User, bool, ErrCode> AddDemoSaleDone { get; set; }

        public Action<ILicense, ErrCode> GetLicensesDone { get; set; }

        public Action<string> GetProxifierLicenseKeyDone { get; set; }

        public void Init()
        {
        }

        public void GetUser(User user)
        {
            this.GetUserDone?.Invoke(null, ErrCode.FailToConnectToAuthorizationServer);
        }

        public void RegisterDemoUser(User user, string locale)
        {
            this.GetUserDone?.Invoke(null, ErrCode.FailToConnectToAuthorizationServer);
        }

        public void CreateHardwareFile(string hidGenPath)
        {
            this.CreateHardwareFileDone?.Invoke(null);
        }

        public void GetAvailableSales(User user, ProductDescription product, string hardwareFile)
        {
            this.GetAvailableSalesDone?.Invoke(new List<SaleHardwareAccessibility>(), ErrCode.NoSales);
        }

        public void GetLicenses(User user, ProductDescription product, SaleHardwareAccessibility accessibility)
        {
            this.GetLicensesDone?.Invoke(null, ErrCode.NoSales);
        }

        public void AddDemoSaleForUser(User user, string locale, int typeId)
        {
            this.AddDemoSaleDone?.Invoke(user, false, ErrCode.FailToConnectToAuthorizationServer);
        }

        public void GetProxifierLicenseKey(User user, SaleDescription sale)
        {
            this.GetProxifierLicenseKeyDone?.Invoke(null);
        }
    }
}
