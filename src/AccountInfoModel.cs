using System.Net;

namespace Solredex.CC.MainModel
{
    /// <summary>
    /// 账号信息
    /// </summary>
    public class AccountInfoModel
    {
        public string UserIdentity { get; set; } //用户标识
        /// <summary>
        /// As a send target, IpAddress is the destination and UserIdentity is the receiver.
        /// </summary>
        public IPEndPoint IpAddress { get; set; } //用户地址
    }
}
