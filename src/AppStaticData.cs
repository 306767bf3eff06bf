/*
 * Process-wide state shared by the sending code: a sequence counter, the current user's identity
 * and the single UDP socket.
 */
using System.Threading;
using Solredex.CC.MainModel;
using Solredex.CC.Protocol;

namespace Solredex.CC.AppStaticHelper
{
    /// <summary>
    /// 全局数据
    /// </summary>
    public static class AppStaticData
    {
        private static int m_Sequence;

        /// <summary>
        /// 发送序号，每次读取递增
        /// </summary>
        public static uint Sequence
        {
            // Interlocked gives each read a distinct value across threads. The first read returns
            // 1, and past int.MaxValue the unchecked uint cast keeps counting from 2147483648.
            get { return (uint)Interlocked.Increment(ref m_Sequence); }
        }
        /// <summary>
        /// 当前登录用户
        /// </summary>
        public static AccountInfoModel CurrentUserInfo { get; set; }
        /// <summary>
        /// 客户端UDP套接字
        /// </summary>
        public static NetWorkServer NetWorkServer { get; set; }
    }
}
