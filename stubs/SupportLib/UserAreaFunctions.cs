// Stand-in for the vendor's account and licence server client, which is not to be had: it holds only
// the members the installer calls and always refuses (no user, sale or licence is ever granted).
namespace SupportLib
{
    using System.Collections.Generic;

    public class UserAreaFunctions
    {
        public static UserAreaFunctions Instance { get; } = new UserAreaFunctions();

        public bool NeedTraceRequests { get; set; }

        public ErrCode? Error { get; }

        public string ResolveUserLogin(string login, out ErrCode error)
        {
            error = ErrCode.FailToConnectToAuthorizationServer;
            return login;
        }

        public List<SaleDescription> GetSalesForUser(string login, string passwordHash, string productName)
        {
            return new List<SaleDescription>();
        }

        public List<string> GetPurchasedProducts(string login, string password)
        {
            return new List<string>();
        }

        public static class UserAreaLocalization
        {
            public static string Localization { get; set; }
        }
    }
}
