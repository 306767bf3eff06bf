using System;

namespace Solredex.CC.ChatModel
{
    /// <summary>
    /// 文件分包
    /// </summary>
    [Serializable]
    public class TransferModel
    {
        public string Id { get; set; } //文件标识
        public long FileNumber { get; set; } //分包序号
        /// <summary>
        /// Each segment is 760 bytes, and the last one is zero-filled past the end of the file.
        /// </summary>
        public byte[] FileByte { get; set; } //分包内容
    }
}
