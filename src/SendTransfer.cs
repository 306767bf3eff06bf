/*
 * Builds an IMRequest packet and sends it through the shared network server, with one static
 * SendiMRequestInfo overload per kind of target and payload. Each overload takes the next sequence
 * number from AppStaticData, creates the request with version V_0001, sets the fragment ID and the
 * current user as sender, fills Message, serializes it into a MemoryStream and sends the bytes.
 * The overloads differ only in where the receiver identity and endpoint come from, and in the
 * body. String messages are encoded with the request's Encode, while FileTransferModel and
 * TransferModel objects go through P2PHelper.GetBinaryFormatData. FileTransferManager uses the
 * TransferModel overload with fragment ID 66 for file segments.
 */
using Solredex.CC.AppStaticHelper;
using System;
using System.IO;
using Solredex.CC.MainModel;
using Solredex.CC.ChatModel;
using Solredex.CC.Protocol;
using Solredex.CC.Protocols;
using Solredex.CC.DigitalHelper;
using System.Net;

namespace Solredex.CC.TransferHelper
{
    public class SendTransfer
    {
        /// <summary>
        /// 发送消息包
        /// </summary>
        /// <param name="FragmentID">包ID</param>
        /// <param name="FriedCarte">Carte</param>
        /// <param name="Message">消息</param>
        public static void SendiMRequestInfo(byte FragmentID, FriedCarte FriedCarte, string Message)
        {
            //获取序号
            uint Seq = AppStaticData.Sequence;
            // The sequence number is read once per packet, so every overload call gets its own
            // value from AppStaticData.Sequence.
            IMRequest imRequest = new IMRequest(Protocols.Version.V_0001, Seq, 0xaa);//创建发送包
            imRequest.FragmentID = FragmentID;
            imRequest.SendUserIdentity = AppStaticData.CurrentUserInfo.UserIdentity;
            imRequest.ReceiveUserIdentity = FriedCarte.UserAccount;
            imRequest.Message = imRequest.Encode.GetBytes(Message);//聊天内容
            using (MemoryStream stream = new MemoryStream())
            {
                imRequest.Serialize(stream);
                // ToArray copies only the bytes written by Serialize, so the datagram length
                // matches the serialized packet.
                AppStaticData.NetWorkServer.Send(stream.ToArray(), FriedCarte.RemotePoint);
            }
        }
        /// <summary>
        /// 发送消息包
        /// </summary>
        /// <param name="FragmentID">包ID</param>
        /// <param name="accountInfoModel">AccountInfoModel</param>
        /// <param name="Message">消息</param>
        public static void SendiMRequestInfo(byte FragmentID, AccountInfoModel accountInfoModel, string Message)
        {
            //获取序号
            uint Seq = AppStaticData.Sequence;
            // Same as the FriedCarte form, except the receiver identity comes from UserIdentity
            // and the destination from IpAddress.
            IMRequest imRequest = new IMRequest(Protocols.Version.V_0001, Seq, 0xaa);//创建发送包
            imRequest.FragmentID = FragmentID;
            imRequest.SendUserIdentity = AppStaticData.CurrentUserInfo.UserIdentity;
            imRequest.ReceiveUserIdentity = accountInfoModel.UserIdentity;
            imRequest.Message = imRequest.Encode.GetBytes(Message);//聊天内容
            using (MemoryStream stream = new MemoryStream())
            {

                imRequest.Serialize(stream);
                AppStaticData.NetWorkServer.Send(stream.ToArray(), accountInfoModel.IpAddress);
            }
        }

        /// <summary>
        /// 发送消息包
        /// </summary>
        /// <param name="FragmentID">包ID</param>
        /// <param name="FriedCarte">Carte</param>
        /// <param name="fileTransferModel">FileTransferModel</param>
        public static void SendiMRequestInfo(byte FragmentID, FriedCarte FriedCarte, FileTransferModel fileTransferModel)
        {
            //获取序号
            uint Seq = AppStaticData.Sequence;
            IMRequest imRequest = new IMRequest(Protocols.Version.V_0001, Seq, 0xaa);//创建发送包
            imRequest.FragmentID = FragmentID;
            imRequest.SendUserIdentity = AppStaticData.CurrentUserInfo.UserIdentity;
            imRequest.ReceiveUserIdentity = FriedCarte.UserAccount;
            // The body is the binary form of the whole FileTransferModel, not text, so the
            // receiver must decode it the same way.
            imRequest.Message = P2PHelper.GetBinaryFormatData(fileTransferModel);//聊天内容
            using (MemoryStream stream = new MemoryStream())
            {
                imRequest.Serialize(stream);
                AppStaticData.NetWorkServer.Send(stream.ToArray(), FriedCarte.RemotePoint);
            }
        }

        /// <summary>
        /// 发送消息包
        /// </summary>
        /// <param name="FragmentID">包ID</param>
        /// <param name="accountInfoModel">AccountInfoModel</param>
        /// <param name="fileTransferModel">FileTransferModel</param>
        public static void SendiMRequestInfo(byte FragmentID, AccountInfoModel accountInfoModel, FileTransferModel fileTransferModel)
        {
            //获取序号
            uint Seq = AppStaticData.Sequence;
            IMRequest imRequest = new IMRequest(Protocols.Version.V_0001, Seq, 0xaa);//创建发送包
            imRequest.FragmentID = FragmentID;
            imRequest.SendUserIdentity = AppStaticData.CurrentUserInfo.UserIdentity;
            imRequest.ReceiveUserIdentity = accountInfoModel.UserIdentity;
            imRequest.Message = P2PHelper.GetBinaryFormatData(fileTransferModel);//聊天内容
            using (MemoryStream stream = new MemoryStream())
            {
                imRequest.Serialize(stream);
                AppStaticData.NetWorkServer.Send(stream.ToArray(), accountInfoModel.IpAddress);
            }
        }

        /// <summary>
        /// 发送消息包
        /// </summary>
        /// <param name="FragmentID">包ID</param>
        /// <param name="remotePoint">IPEndPoint</param>
        /// <param name="transferModel">TransferModel</param>
        public static void SendiMRequestInfo(byte FragmentID, IPEndPoint remotePoint, TransferModel transferModel)
        {
            //获取序号
            uint Seq = AppStaticData.Sequence;
            IMRequest imRequest = new IMRequest(Protocols.Version.V_0001, Seq, 0xaa);//创建发送包
            imRequest.FragmentID = FragmentID;
            imRequest.SendUserIdentity = AppStaticData.CurrentUserInfo.UserIdentity;
            imRequest.Message = P2PHelper.GetBinaryFormatData(transferModel);//聊天内容
            using (MemoryStream stream = new MemoryStream())
            {
                imRequest.Serialize(stream);
                AppStaticData.NetWorkServer.Send(stream.ToArray(), remotePoint);
            }
        }
        /// <summary>
        /// Holds no state; every member is static, so an instance is never needed to send.
        /// </summary>
        public SendTransfer()
        {

        }
    }
}
