using System.Net;

namespace Solredex.CC.ChatModel
{
    /// <summary>
    /// 好友名片
    /// </summary>
    public class FriedCarte
    {
        /// <summary>
        /// This goes out as the receiver identity, and RemotePoint is the destination.
        /// </summary>
        public string UserAccount { get; set; } //好友账号
        public IPEndPoint RemotePoint { get; set; } //好友地址
    }
}
