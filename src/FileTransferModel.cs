/*
 * Serializable description of an offered file that is sent to the receiver in the file offer and
 * also tracks local sending progress and destination.
 */
using System;
using System.Net;

namespace Solredex.CC.ChatModel
{
    /// <summary>
    /// 文件传输信息
    /// </summary>
    [Serializable]
    public class FileTransferModel
    {
        public string ID { get; set; } //GUID唯一标识
        public string FileName { get; set; } //文件名
        public string FileSuffix { get; set; } //扩展名
        public string FilePath { get; set; } //文件完整路径
        public string FileLength { get; set; } //文件大小
        /// <summary>
        /// A 2000-byte file cut into 760-byte segments ends at index 2.
        /// </summary>
        public long FileSumLengh { get; set; } //最后一个分包的序号
        public long CurrentReceiver { get; set; } //当前传输的分包序号
        public bool IsSend { get; set; } //是否发送
        public IPEndPoint RemotePoint { get; set; } //接收方地址
    }
}
