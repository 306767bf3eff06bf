/*
 * Owns one UDP socket, bound at construction, through which callers send datagrams to an endpoint
 * given per call.
 */
using System.Net;
using System.Net.Sockets;

namespace Solredex.CC.Protocol
{
    /// <summary>
    /// 客户端UDP套接字
    /// </summary>
    public class NetWorkServer
    {
        private UdpClient m_UdpClient;

        /// <summary>
        /// 绑定本地端口，0为系统分配
        /// </summary>
        public NetWorkServer(int port)
        {
            this.m_UdpClient = new UdpClient(port);
        }

        /// <summary>
        /// 发送一个数据报
        /// </summary>
        public void Send(byte[] data, IPEndPoint remotePoint)
        {
            // Each call is one datagram with no delivery confirmation.
            this.m_UdpClient.Send(data, data.Length, remotePoint);
        }
    }
}
