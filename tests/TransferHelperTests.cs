/*
 * Exercises FileTransferManager and SendTransfer against a loopback UdpClient. Each test sends
 * through the global socket, reads datagrams back in the byte order IMRequest.Serialize writes,
 * and deserializes the message with BinaryFormatter. A static constructor sets the shared sender
 * identity and socket once, while each test instance gets its own listener and temp files, which
 * Dispose cleans up.
 */
using Solredex.CC.AppStaticHelper;
using Solredex.CC.ChatModel;
using Solredex.CC.MainModel;
using Solredex.CC.Protocol;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using Xunit;

namespace Solredex.CC.TransferHelper.Tests
{
    /// <summary>
    /// 数据报由127.0.0.1上的UdpClient接收
    /// </summary>
    public class TransferHelperTests : IDisposable
    {
        /// <summary>
        /// Holds one parsed datagram, field for field in the order Serialize writes them.
        /// </summary>
        private class Packet
        {
            public ushort Version;
            public uint Sequence;
            public byte Command, FragmentID;
            public string Sender, Receiver;
            public byte[] Message;
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port; xUnit builds a new instance per test, so each test
        /// listens on its own port.
        /// </summary>
        private UdpClient m_Listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private List<string> m_Files = new List<string>();
        private IPEndPoint m_ListenPoint
        {
            get { return (IPEndPoint)this.m_Listener.Client.LocalEndPoint; }
        }

        /// <summary>
        /// Runs once for the class, so every test sends as "me" from one socket; the sender
        /// assertions depend on this.
        /// </summary>
        static TransferHelperTests()
        {
            AppStaticData.CurrentUserInfo = new AccountInfoModel { UserIdentity = "me" };
            AppStaticData.NetWorkServer = new NetWorkServer(0);
        }

        public void Dispose()
        {
            this.m_Listener.Close();
            this.m_Files.ForEach(File.Delete);
        }

        private string MakeFile(int length)
        {
            byte[] bytes = new byte[length];
            // Seeding with the length gives the same content for the same size on every run.
            new Random(length).NextBytes(bytes);
            // GetTempFileName creates an empty file whose path is recorded for deletion in
            // Dispose.
            string path = Path.GetTempFileName();
            this.m_Files.Add(path);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// 按Serialize的顺序读回一个数据报，超时返回null
        /// </summary>
        private Packet Receive(int timeout = 3000)
        {
            // On timeout, Receive throws SocketException, which the catch turns into null.
            this.m_Listener.Client.ReceiveTimeout = timeout;
            IPEndPoint from = null;
            try
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(this.m_Listener.Receive(ref from)));
                // Object initializers run in written order, so the reads follow the wire order.
                // ReadString consumes the 7-bit length prefix BinaryWriter wrote, and ReadInt32
                // gives the message length.
                return new Packet { Version = reader.ReadUInt16(), Sequence = reader.ReadUInt32(), Command = reader.ReadByte(), FragmentID = reader.ReadByte(), Sender = reader.ReadString(), Receiver = reader.ReadString(), Message = reader.ReadBytes(reader.ReadInt32()) };
            }
            catch (SocketException)
            {
                return null;
            }
        }

        private static T Read<T>(Packet packet)
        {
            // Reverses P2PHelper.GetBinaryFormatData on the message bytes; a wrong T throws
            // InvalidCastException.
            return (T)new BinaryFormatter().Deserialize(new MemoryStream(packet.Message));
        }

        private FileTransferManager StartSending(int length, bool isSend = true)
        {
            FileTransferManager manager = new FileTransferManager(this.MakeFile(length));
            // Destination and IsSend are set before Start; passing false lets a test check that
            // nothing leaves until the flag changes.
            manager.m_FileTransferModel.RemotePoint = this.m_ListenPoint;
            manager.m_FileTransferModel.IsSend = isSend;
            manager.Start();
            return manager;
        }

        [Fact]
        public void PrepareCutsFileInto760ByteSegments()
        {
            string path = this.MakeFile(2000);
            FileTransferManager manager = new FileTransferManager(path);
            FileTransferModel model = manager.m_FileTransferModel;
            Assert.True(Guid.TryParse(model.ID, out _));
            // 2000 bytes divided by 1024 is 1.953, shown as "1.95 KB".
            Assert.Equal(new[] { Path.GetFileName(path), Path.GetExtension(path), path, "1.95 KB" }, new[] { model.FileName, model.FileSuffix, model.FilePath, model.FileLength });
            // 760-byte segments covering 0 to 759, 760 to 1519 and 1520 to 1999 give a last index
            // of 2.
            Assert.Equal(2, model.FileSumLengh);
            Assert.Equal(0, model.CurrentReceiver);
            Assert.False(model.IsSend);
            Assert.Equal(path, manager.m_FileStream.Name);

            // 1520 bytes is exactly two segments, so the last index is 1 and no empty segment is
            // added; an empty file gives no model.
            Assert.Equal(1, new FileTransferManager(this.MakeFile(1520)).m_FileTransferModel.FileSumLengh);
            Assert.Null(new FileTransferManager(this.MakeFile(0)).m_FileTransferModel);
        }

        [Fact]
        public void FormatBytesGivesSizeText()
        {
            FileTransferManager manager = new FileTransferManager(new FileTransferModel());
            Assert.Equal("500.00 B", manager.FormatBytes(500));
            // With false, the expected text drops the decimals and the space.
            Assert.Equal("1KB", manager.FormatBytes(2000, false));
        }

        [Fact]
        public void ChatTextGoesToCardAndToAccount()
        {
            SendTransfer.SendiMRequestInfo(7, new FriedCarte { UserAccount = "friend", RemotePoint = this.m_ListenPoint }, "你好");
            Packet toCard = this.Receive();
            SendTransfer.SendiMRequestInfo(8, new AccountInfoModel { UserIdentity = "account", IpAddress = this.m_ListenPoint }, "hi");
            Packet toAccount = this.Receive();

            // The text packet carries version 1 and command 0xaa, passes the first argument
            // through as FragmentID, and takes the receiver from UserAccount.
            Assert.Equal(new object[] { (ushort)1, (byte)0xaa, (byte)7, "me", "friend", "你好" }, new object[] { toCard.Version, toCard.Command, toCard.FragmentID, toCard.Sender, toCard.Receiver, Encoding.UTF8.GetString(toCard.Message) });
            // Consecutive sends draw consecutive values from AppStaticData.Sequence.
            Assert.Equal(toCard.Sequence + 1, toAccount.Sequence);
            Assert.Equal(new object[] { (byte)8, "account", "hi" }, new object[] { toAccount.FragmentID, toAccount.Receiver, Encoding.UTF8.GetString(toAccount.Message) });
        }

        [Fact]
        public void FileOfferReadsBackAsTheModel()
        {
            FileTransferModel model = new FileTransferManager(this.MakeFile(2000)).m_FileTransferModel;
            SendTransfer.SendiMRequestInfo(9, new FriedCarte { UserAccount = "friend", RemotePoint = this.m_ListenPoint }, model);
            SendTransfer.SendiMRequestInfo(9, new AccountInfoModel { UserIdentity = "account", IpAddress = this.m_ListenPoint }, model);
            // The loop expects the two offers in the order they were sent.
            foreach (string receiver in new[] { "friend", "account" })
            {
                Packet packet = this.Receive();
                FileTransferModel offer = Read<FileTransferModel>(packet);
                Assert.Equal(receiver, packet.Receiver);
                Assert.Equal(new object[] { model.ID, model.FileName, model.FileLength, model.FileSumLengh }, new object[] { offer.ID, offer.FileName, offer.FileLength, offer.FileSumLengh });
            }
        }

        [Fact]
        public void StartSendsEachSegmentOnceWhenIsSend()
        {
            FileTransferManager manager = this.StartSending(2000, false);
            byte[] content = File.ReadAllBytes(manager.m_FileTransferModel.FilePath);
            // The last segment holds bytes 1520 to 1999, so the expectation pads content with
            // zeros to 3 × 760 = 2280 bytes to compare full 760-byte payloads.
            Array.Resize(ref content, 3 * 760);
            // Nothing may arrive while IsSend is false.
            Assert.Null(this.Receive(300));

            manager.m_FileTransferModel.IsSend = true;
            for (int number = 0; number <= 2; number++)
            {
                Packet packet = this.Receive();
                TransferModel segment = Read<TransferModel>(packet);
                // Segments use fragment ID 66 and carry the file's ID and their own index.
                Assert.Equal(new object[] { (byte)66, manager.m_FileTransferModel.ID, (long)number }, new object[] { packet.FragmentID, segment.Id, segment.FileNumber });
                Assert.Equal(new ArraySegment<byte>(content, number * 760, 760), segment.FileByte);
            }
            // No segment is repeated within 500 ms, and each info entry shows exactly one send.
            Assert.Null(this.Receive(500));
            manager.Stop();
            Assert.Equal(new[] { 1, 1, 1 }, manager.m_TransferInfoList.ConvertAll(info => info.SendCount));
        }

        [Fact]
        public void ThirtyUnacknowledgedSegmentsHoldTheNext()
        {
            // 40 segments exceed the limit of 30 unacknowledged ones, so sending pauses after
            // segment 29.
            FileTransferManager manager = this.StartSending(40 * 760);
            for (int i = 0; i < 30; i++)
            {
                Assert.NotNull(this.Receive());
            }
            Assert.Null(this.Receive(500));

            lock (manager.m_TransferInfoList)
            {
                // Removing the oldest entry frees one slot, so segment 30, the 31st, goes out
                // next.
                manager.m_TransferInfoList.RemoveAt(0);
            }
            Assert.Equal(30, Read<TransferModel>(this.Receive()).FileNumber);
            manager.Stop();
        }

        [Fact]
        public void UnacknowledgedSegmentIsSentAgainAfterFiveSeconds()
        {
            // A 100-byte file is one segment, number 0, and the listener never acknowledges it.
            FileTransferManager manager = this.StartSending(100);
            Assert.NotNull(this.Receive());
            Stopwatch watch = Stopwatch.StartNew();
            // The 10 s timeout leaves room for the resend expected after more than 5 s.
            Packet again = this.Receive(10000);

            Assert.True(watch.Elapsed.TotalSeconds > 5);
            Assert.Equal(0, Read<TransferModel>(again).FileNumber);
            // SpinUntil polls for up to 1000 ms, since the count may be updated after the datagram
            // is already seen.
            Assert.True(SpinWait.SpinUntil(() => manager.m_TransferInfoList[0].SendCount == 2, 1000));
            manager.Stop();
        }

        [Fact]
        public void StopEndsBothThreads()
        {
            // A 40-segment file leaves work pending, so both threads are still running at Stop.
            FileTransferManager manager = this.StartSending(40 * 760);
            Assert.NotNull(this.Receive());
            Thread send = manager.m_SendThread;
            Thread again = manager.m_AgainThread;
            manager.Stop();

            // Both threads must end within 2 s each.
            Assert.True(send.Join(2000) && again.Join(2000));
            // Datagrams already in flight are drained, then 1000 ms of silence shows nothing more
            // is sent.
            while (this.Receive(200) != null)
            {
            }
            Assert.Null(this.Receive(1000));
        }

        [Fact]
        public void OneSegmentGoesWithoutReceiver()
        {
            SendTransfer.SendiMRequestInfo(66, this.m_ListenPoint, new TransferModel { Id = "file", FileNumber = 5, FileByte = new byte[] { 1, 2, 3 } });
            Packet packet = this.Receive();
            TransferModel segment = Read<TransferModel>(packet);
            // The endpoint overload sends with an empty receiver but still names "me" as sender.
            Assert.Equal(new object[] { (byte)66, "me", "", "file", 5L }, new object[] { packet.FragmentID, packet.Sender, packet.Receiver, segment.Id, segment.FileNumber });
            Assert.Equal(new byte[] { 1, 2, 3 }, segment.FileByte);
        }
    }
}
