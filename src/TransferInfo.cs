/*
 * Bookkeeping for one sent segment awaiting acknowledgement: where it went, how often it was sent,
 * and when it was last sent.
 */
using System;
using System.Net;

namespace Solredex.CC.ChatModel
{
    /// <summary>
    /// 已发送未确认的分包
    /// </summary>
    public class TransferInfo
    {
        public IPEndPoint RemotePoint { get; set; } //接收方地址
        public int SendCount { get; set; } //发送次数
        public DateTime SendDateTime { get; set; } //最后发送时间
        public TransferModel Transfer { get; set; } //分包
    }
}
