/*
 * Splits a file into fixed-size segments and sends them over the network on a background thread,
 * with a second thread resending segments at intervals. The path constructor opens the file,
 * counts the segments and builds the shared m_FileTransferModel. Start then launches both threads,
 * which share that model and m_TransferInfoList. The send thread reads the segment at
 * CurrentReceiver, sends it through SendTransfer with fragment ID 66, advances CurrentReceiver and
 * records the segment in the list. The resend thread walks a snapshot of the list and sends again
 * any entry last sent more than five seconds ago.
 */
using Solredex.CC.ChatModel;
using Solredex.CC.DigitalHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Solredex.CC.TransferHelper
{
    public class FileTransferManager
    {
        /// <summary>
        /// The enum index is the number of 1024 divisions done by FormatBytes, so 0 prints B and 3
        /// prints GB. Counter 4 maps to ER, and higher counts print as a bare number.
        /// </summary>
        private enum Unit { B, KB, MB, GB, ER }

        /// <summary>
        /// Shared by both constructors, ReadSegment and the send thread; CurrentReceiver holds the
        /// zero-based index of the next segment to read.
        /// </summary>
        public FileTransferModel m_FileTransferModel;
        /// <summary>
        /// Opened by the path constructor and kept open by this manager; ReadSegment repositions it
        /// for every segment.
        /// </summary>
        public FileStream m_FileStream;
        public Thread m_SendThread;
        public Thread m_AgainThread;

        /// <summary>
        /// Guarded by locking the list itself; the send thread adds to it and the resend thread
        /// copies it under that lock.
        /// </summary>
        private List<TransferInfo> m_transferInfoList = new List<TransferInfo>();
        public List<TransferInfo> m_TransferInfoList
        {
            get { return m_transferInfoList; }
            set { m_transferInfoList = value; }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the path constructor counts
        /// segments with this value; changing it later moves ReadSegment offsets but not
        /// FileSumLengh.
        /// </summary>
        public int file_SubcontractSize = 760; //分包大小
        public FileTransferManager(FileTransferModel fileTransferModel)
        {
            this.m_FileTransferModel = fileTransferModel;
        }
        /// <summary>
        /// For an empty file, m_FileTransferModel and m_FileStream stay null.
        /// </summary>
        public FileTransferManager(string listFname)
        {
            FileInfo info = new FileInfo(listFname);
            if (info.Length != 0)
            {
                FileStream fileStream = info.OpenRead();
                // FileSumLengh ends up as the zero-based index of the last segment, not the
                // segment count. For 2000 bytes, 2000/760 = 2, minus 1 gives 1, and the remainder
                // 480 adds 1 to make 2, so segments 0 to 2. For 1520 bytes, the remainder is 0, so
                // the result stays 1.
                long Subcontract = fileStream.Length / file_SubcontractSize;
                Subcontract--;
                if (fileStream.Length % file_SubcontractSize != 0)//非整数分包
                {
                    if (fileStream.Length % file_SubcontractSize < file_SubcontractSize)
                    {
                        Subcontract++;
                    }
                }
                this.m_FileTransferModel = new FileTransferModel()
                {
                    ID = Guid.NewGuid().ToString(),//GUID唯一标识
                    FileName = info.Name,//文件名
                    FileSuffix = info.Extension,//扩展名
                    FilePath = info.FullName,
                    FileLength = FormatBytes(info.Length),//文件大小
                    FileSumLengh = Subcontract,//文件段落个数
                    CurrentReceiver = 0,//当前传输
                    IsSend = false
                };
                this.m_FileStream = fileStream;
            }
        }

        /// <summary>
        /// Loops forever and sends one segment per 50 ms pass at most. It waits while IsSend is
        /// false, while 30 entries are in m_TransferInfoList, or after the last index has been
        /// passed, which is why the condition uses &lt;=. Exceptions are swallowed, and the loop
        /// continues.
        /// </summary>
        private void StartSendThread()
        {
            while (true)
            {
                try
                {
                    if (m_FileTransferModel.IsSend && m_TransferInfoList.Count < 30 && m_FileTransferModel.CurrentReceiver <= m_FileTransferModel.FileSumLengh)
                    {
                        TransferModel transferModel = new TransferModel
                        {
                            Id = this.m_FileTransferModel.ID,
                            FileNumber = this.m_FileTransferModel.CurrentReceiver,
                            FileByte = ReadSegment()
                        };
                        SendTransfer.SendiMRequestInfo(66, this.m_FileTransferModel.RemotePoint, transferModel);
                        // Advanced only after the send call returns, so an exception there retries
                        // the same segment on the next pass.
                        this.m_FileTransferModel.CurrentReceiver++;

                        lock (this.m_TransferInfoList)
                        {
                            this.m_TransferInfoList.Add(new TransferInfo
                            {
                                RemotePoint = m_FileTransferModel.RemotePoint,
                                SendCount = 1,
                                SendDateTime = DateTime.Now,
                                Transfer = transferModel
                            });
                        }
                    }
                }
                catch (Exception)
                {

                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Copies the list under the lock and iterates the copy, so the send thread can keep adding
        /// entries during the loop. It checks every 2 seconds, so an entry is resent roughly 5 to 7
        /// seconds after its last send.
        /// </summary>
        private void AgainSendThread()
        {
            while (true)
            {
                try
                {
                    TransferInfo[] items;
                    lock (this.m_TransferInfoList)
                    {
                        items = this.m_TransferInfoList.ToArray();
                    }
                    foreach (TransferInfo item in items)
                    {
                        TimeSpan ts = DateTime.Now - item.SendDateTime;
                        if (ts.TotalSeconds > 5)
                        {
                            SendTransfer.SendiMRequestInfo(66, item.RemotePoint, item.Transfer);
                            item.SendDateTime = DateTime.Now;
                            item.SendCount++;
                        }
                    }
                }
                catch (Exception)
                {

                }
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Always returns a file_SubcontractSize array. For 2000 bytes and segment 2, the offset is
        /// 1520 and 480 bytes remain, so only 480 bytes are copied and the last 280 stay zero.
        /// </summary>
        private byte[] ReadSegment()
        {
            byte[] b_FileBuffer = new byte[file_SubcontractSize];
            int fileOffset = DigitalConvert.ToInt(m_FileTransferModel.CurrentReceiver * file_SubcontractSize);
            byte[] FileBuffer = new byte[file_SubcontractSize];
            m_FileStream.Position = fileOffset;
            m_FileStream.Read(FileBuffer, 0, file_SubcontractSize);
            Buffer.BlockCopy(FileBuffer, 0, b_FileBuffer, 0, DigitalConvert.ToInt(m_FileStream.Length - fileOffset < file_SubcontractSize ? m_FileStream.Length - fileOffset : file_SubcontractSize));
            return b_FileBuffer;
        }

        /// <summary>
        /// Divides by 1024 while the value exceeds 1024, so exactly 1024 stays "1024.00 B". 2000
        /// becomes 1.953125 with counter 1, giving "1.95 KB" in compact form or "1KB" otherwise.
        /// </summary>
        public string FormatBytes(double bytes, bool _compactFormat = true)
        {
            int counter = 0;
            while (bytes > 1024)
            {
                bytes /= 1024.0;
                counter++;
            }
            string unitstring = _compactFormat ?
                bytes.ToString("F") + " " :
                ((int)bytes).ToString();
            return unitstring + ((Unit)counter).ToString();
        }

        /// <summary>
        /// Does nothing while a send thread exists. Both threads are background threads, so they do
        /// not keep the process alive.
        /// </summary>
        public void Start()
        {
            if (this.m_SendThread == null)
            {
                this.m_SendThread = new Thread(new ThreadStart(StartSendThread));
                this.m_SendThread.IsBackground = true;
                this.m_SendThread.Name = "SendFile_" + Math.Round((double)DateTime.Now.Ticks).ToString();
                this.m_SendThread.Start();

                this.m_AgainThread = new Thread(new ThreadStart(AgainSendThread));
                this.m_AgainThread.IsBackground = true;
                this.m_AgainThread.Name = "m_AgainSend_" + Math.Round((double)DateTime.Now.Ticks).ToString();
                this.m_AgainThread.Start();
            }
        }
        /// <summary>
        /// Aborts both threads and clears the references so that a later Start creates new ones;
        /// m_FileStream is left open.
        /// </summary>
        public void Stop()
        {
            if (this.m_SendThread != null)
            {
                this.m_SendThread.Abort();
                this.m_SendThread = null;
                this.m_AgainThread.Abort();
                this.m_AgainThread = null;
            }
        }
    }
}
