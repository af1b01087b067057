/*
 * One error-page message with an optional link, listed in ErrorPageInfo.Messages.
 */
namespace InstHostWpf.Forms
{
    public struct MessageStruct
    {
        public string Message { get; set; }
        public string ExternalLink { get; set; }
    }
}
