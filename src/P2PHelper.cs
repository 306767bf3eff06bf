/*
 * Turns a [Serializable] object graph into a byte array with BinaryFormatter; a non-serializable
 * type throws SerializationException.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Solredex.CC.Protocol
{
    /// <summary>
    /// P2P辅助
    /// </summary>
    public static class P2PHelper
    {
        /// <summary>
        /// 对象转为二进制格式数据
        /// </summary>
        public static byte[] GetBinaryFormatData(object data)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, data);
                // ToArray copies only the written bytes, not the spare buffer capacity.
                return stream.ToArray();
            }
        }
    }
}
