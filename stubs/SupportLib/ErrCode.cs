// Stand-in for the vendor's account and licence server client, which is not to be had: it holds only
// the members the installer calls and always refuses (no user, sale or licence is ever granted).
namespace SupportLib
{
    using System.ComponentModel;

    public enum ErrCode
    {
        [Description("无错误")]
        None,

        [Description("登录尝试过多，请稍后再试")]
        CreateSessionUsersLimitError,

        [Description("未连接到授权服务器")]
        FailToConnectToAuthorizationServer,

        [Description("未找到可用的授权")]
        NoSales,

        [Description("此电子邮件已具有与之关联的试用版授权")]
        TrialExists,

        NONE = None,
        WAN_PROTOCOL_ERROR_NEED_CALM = CreateSessionUsersLimitError,
        LoginWithPasswordShouldBeBlocked = CreateSessionUsersLimitError,
        WAN_PROTOCOL_ERROR_CANT_CONNECT = FailToConnectToAuthorizationServer
    }
}
