/*
 * Chat protocol packet whose version, sequence and command are fixed at construction. Serialize
 * writes every field in one fixed binary order that a reader must follow exactly.
 */
using System.IO;
using System.Text;

namespace Solredex.CC.Protocols
{
    /// <summary>
    /// 消息包
    /// </summary>
    public class IMRequest
    {
        private Version m_Version;
        private uint m_Sequence;
        private byte m_Command;

        public byte FragmentID { get; set; } //包ID
        public string SendUserIdentity { get; set; } //发送方标识
        public string ReceiveUserIdentity { get; set; } //接收方标识
        public byte[] Message { get; set; } //消息内容
        /// <summary>
        /// 文字编码
        /// </summary>
        public Encoding Encode
        {
            get { return Encoding.UTF8; }
        }

        public IMRequest(Version version, uint sequence, byte command)
        {
            this.m_Version = version;
            this.m_Sequence = sequence;
            this.m_Command = command;
        }

        /// <summary>
        /// 写入流：版本、序号、命令、包ID、发送方、接收方、消息长度和内容
        /// </summary>
        public void Serialize(Stream stream)
        {
            // leaveOpen is true so the caller's stream stays usable after the writer is disposed.
            using (BinaryWriter writer = new BinaryWriter(stream, this.Encode, true))
            {
                // BinaryWriter is little-endian: 2 bytes of version, 4 of sequence, then one byte
                // each for command and fragment ID.
                writer.Write((ushort)this.m_Version);
                writer.Write(this.m_Sequence);
                writer.Write(this.m_Command);
                writer.Write(this.FragmentID);
                // Strings get a 7-bit length prefix followed by UTF-8 bytes; null is written as an
                // empty string.
                writer.Write(this.SendUserIdentity ?? string.Empty);
                writer.Write(this.ReceiveUserIdentity ?? string.Empty);
                // A 4-byte length precedes the message bytes so the reader knows how many to take;
                // a null Message throws here.
                writer.Write(this.Message.Length);
                writer.Write(this.Message);
            }
        }
    }
}
