/*
 * Offers a local file to a peer over UDP and then streams its segments. It prepares the file, sets
 * the global sender identity and socket, and sends a text line and the serialized file model. It
 * then starts the manager and polls its progress until sending ends or stalls.
 */
using Solredex.CC.AppStaticHelper;
using Solredex.CC.ChatModel;
using Solredex.CC.MainModel;
using Solredex.CC.Protocol;
using Solredex.CC.TransferHelper;
using System;
using System.Net;
using System.Threading;

namespace SendFile
{
    /// <summary>
    /// 示例：向HOST PORT发送一条文字、文件信息和文件
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: SendFile FILE HOST PORT");
                return;
            }
            FileTransferManager manager = new FileTransferManager(args[0]);
            FileTransferModel model = manager.m_FileTransferModel;
            if (model == null)
            {
                Console.WriteLine(args[0] + " is empty: nothing to send");
                return;
            }
            AppStaticData.CurrentUserInfo = new AccountInfoModel { UserIdentity = Environment.UserName };
            AppStaticData.NetWorkServer = new NetWorkServer(0);
            // IPAddress.Parse accepts only a literal address, and the same text also serves as the
            // receiver identity.
            FriedCarte carte = new FriedCarte { UserAccount = args[1], RemotePoint = new IPEndPoint(IPAddress.Parse(args[1]), int.Parse(args[2])) };

            SendTransfer.SendiMRequestInfo(1, carte, "sending " + model.FileName);
            SendTransfer.SendiMRequestInfo(2, carte, model);
            // Destination and IsSend are set before Start; the tests show that no segment leaves
            // while IsSend is false.
            model.RemotePoint = carte.RemotePoint;
            model.IsSend = true;
            manager.Start();
            //等到最后一个分包发出，或30个分包未确认
            while (model.CurrentReceiver <= model.FileSumLengh && manager.m_TransferInfoList.Count < 30)
            {
                Thread.Sleep(50);
            }
            manager.Stop();
            // Segments are numbered from 0, so a file whose last index is 2 has 3 segments.
            Console.WriteLine("sent " + model.FileName + " (" + model.FileLength + "): " + model.CurrentReceiver + " of " + (model.FileSumLengh + 1) + " segments");
        }
    }
}
