/*
 * Runs the server side of one TFTP transfer as a state machine. Each received packet goes to
 * GetNextSendData, which decodes its opcode and returns the packet to send back, or null when no
 * reply should go out. A read request loads a file from the app's local folder into
 * _readWriteData, which is then sent in DATA_LENGTH blocks as ACKs arrive. A write request
 * collects incoming DATA blocks there and writes them to the file once a short block arrives.
 * _uNextBlockNumber tracks the block to send or expect, FinishFlg and ResultFlg report the end and
 * its success, and UpdateProgressEvent reports progress of reads.
 */
using ECToolLibrary.TFTP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

namespace ECToolLibrary.TFTP
{
    public class ServerTransferInfo
    {
        /// <summary>
        /// Set by SetReadWriteRequestFormat, and its FileName is used again by CreatBinaryFile, so
        /// a request must be handled before any DATA.
        /// </summary>
        protected TransferFormat.ReadWriteRequestFormat _readWriteRequestFormat;
        /// <summary>
        /// For reads it holds the sent block number plus one. For writes it holds the DATA block
        /// number expected next. It starts at 0 on a new instance.
        /// </summary>
        protected ushort _uNextBlockNumber;
        /// <summary>
        /// Count of full blocks in the file, found by integer division; a file of 2.5 blocks gives
        /// 2. It only serves as the progress denominator.
        /// </summary>
        protected ushort _uAllBlockCount;
        /// <summary>
        /// Holds the file content for reads, or the received bytes for writes.
        /// </summary>
        protected List<byte> _readWriteData;
        protected Boolean _bFinishFlg;
        protected Boolean _bResultFlg;
        public Boolean FinishFlg { get { return (_bFinishFlg); } set { _bFinishFlg = value; } }
        public Boolean ResultFlg { get { return (_bResultFlg); } set { _bResultFlg = value; } }

        public event UpdateProgressEventHandler UpdateProgressEvent;
        public delegate void UpdateProgressEventHandler(Object sender, int iProgress);

        public ServerTransferInfo()
        {
            _readWriteData = new List<byte>();
        }
        public async Task<byte[]> GetNextSendData(byte[] rcvBytes)
        {
            byte[] sendBytes = null;

            // Ž¸”s‚µ‚½‚çI—¹
            if (FinishFlg)
            {
                // After the transfer has ended, every further packet, including a repeated one,
                // gets no reply.
                return (sendBytes);
            }

            // óM‚µ‚½ƒpƒPƒbƒgoŒû(*.*)‚ÉŠÖŒW–³‚µ
            TransferFormat.OPCode rcvOpCode = TransferFormat.GetOPCode(rcvBytes);
            // An unknown opcode falls to default, and null is returned.
            switch (rcvOpCode)
            {
                case TransferFormat.OPCode.RRQ:
                case TransferFormat.OPCode.WRQ:
                    // RRQ and WRQ share one parser. A malformed request is answered with a
                    // NotDefined error and ends the transfer.
                    TransferFormat.ReadWriteRequestFormat rwReqFmt = new TransferFormat.ReadWriteRequestFormat(rcvBytes);
                    if (!rwReqFmt.Invalid)
                    {
                        sendBytes = await SetReadWriteRequestFormat(rwReqFmt);
                    }
                    else
                    {
                        sendBytes = (new TransferFormat.ErrorFormat(TransferFormat.ErrorFormat.ErrorCodes.NotDefined, "")).GetTransferData();
                        FinishFlg = true;
                    }
                    break;
                case TransferFormat.OPCode.ACK:
                    TransferFormat.AckFormat ackFmt = new TransferFormat.AckFormat(rcvBytes);
                    if (!ackFmt.Invalid)
                    {
                        //Ž¸”s‚µ‚½‚çI—¹
                        if ((ackFmt.BlockNum + 1) == _uNextBlockNumber)
                        {
                            // Only the ACK for the block just sent moves the transfer on. For
                            // example, after block 2 is sent the counter is 3, so ACK 2 raises it
                            // to 4 and sends block 3. A stale or duplicate ACK returns null, so
                            // nothing is resent.
                            _uNextBlockNumber++;
                            sendBytes = GetNextDataForamtData((ushort)(ackFmt.BlockNum + 1));
                        }
                    }
                    else
                    {
                        // A malformed ACK ends the transfer with an IllegalTFTPOperation error.
                        sendBytes = (new TransferFormat.ErrorFormat(TransferFormat.ErrorFormat.ErrorCodes.IllegalTFTPOperation, "")).GetTransferData();
                        FinishFlg = true;
                    }
                    break;
                case TransferFormat.OPCode.DATA:
                    TransferFormat.DataFormat dataFmt = new TransferFormat.DataFormat(rcvBytes);
                    if (!dataFmt.Invalid)
                    {
                        // An in-order block is stored. The reply ACKs its number whether or not it
                        // is the last one.
                        if (dataFmt.BlockNum == _uNextBlockNumber)
                        {
                            _readWriteData.AddRange(dataFmt.Data.ToList<Byte>());
                            // A block shorter than DATA_LENGTH, including an empty one, is the
                            // final block.
                            if ((dataFmt.Data.Length == 0) || (dataFmt.Data.Length < TransferFormat.DataFormat.DATA_LENGTH))
                            {
                                //I—¹
                                if (!_bFinishFlg)
                                {
                                    // Success is set before the write, so that CreatBinaryFile can
                                    // clear it if writing fails.
                                    _bFinishFlg = true;
                                    _bResultFlg = true;
                                    CreatBinaryFile();
                                }
                            }
                            else
                            {
                                //Ÿ‚ÌDATA‚ğŠ„‚è“–‚Ä‚é
                                _uNextBlockNumber++;
                            }
                            // Žæ“¾‚Å‚«‚½‚Ì‚ÅACK‚ğ‘—‚é
                            sendBytes = (new TransferFormat.AckFormat(dataFmt.BlockNum)).GetTransferData();
                        }
                        else
                        {
                            // The block just before the expected number is acknowledged again, older
                            // ones are ignored with no reply, and one ahead of it gets an error.
                            if (dataFmt.BlockNum == (ushort)(_uNextBlockNumber - 1))
                            {
                                sendBytes = (new TransferFormat.AckFormat(dataFmt.BlockNum)).GetTransferData();
                            }
                            else if (dataFmt.BlockNum > _uNextBlockNumber)
                            {
                                sendBytes = (new TransferFormat.ErrorFormat(TransferFormat.ErrorFormat.ErrorCodes.IllegalTFTPOperation, "")).GetTransferData();
                            }
                        }
                    }
                    else
                    {
                        // A malformed DATA packet ends the transfer with an error.
                        sendBytes = (new TransferFormat.ErrorFormat(TransferFormat.ErrorFormat.ErrorCodes.IllegalTFTPOperation, "")).GetTransferData();
                        FinishFlg = true;
                    }
                    break;
                case TransferFormat.OPCode.ERROR:
                    TransferFormat.ErrorFormat errFmt = new TransferFormat.ErrorFormat(rcvBytes);
                    // An ERROR from the peer ends the transfer with no reply and leaves ResultFlg
                    // as it was.
                    _bFinishFlg = true;
                    break;                    
                default:
                    break;
            }
            return (sendBytes);
        }

        /// <summary>
        /// Validates the file name. For RRQ it then loads the whole file. On success it answers
        /// with block 1 (read) or ACK 0 (write). On any failure it sends an ERROR and finishes. It
        /// is virtual, so a derived class can replace this handling.
        /// </summary>
        public virtual async Task<byte[]> SetReadWriteRequestFormat(TransferFormat.ReadWriteRequestFormat readWriteRequestFormat)
        {
            byte[] sendBytes = null;
            _readWriteRequestFormat = readWriteRequestFormat;
            Boolean bErrFlg = false;
            // Nothing assigns this again, so every error from this method goes out with the
            // NotDefined code.
            TransferFormat.ErrorFormat.ErrorCodes eErrCd = TransferFormat.ErrorFormat.ErrorCodes.NotDefined;
            String sErrMsg = string.Empty;
            // Names that resolve outside the local folder are refused before any file access.
            if (!IsInsideFolder(ApplicationData.Current.LocalFolder, _readWriteRequestFormat.FileName))
            {
                sErrMsg = "Invalid file name";
                bErrFlg = true;
            }
            if (!bErrFlg && (_readWriteRequestFormat.OPCode == TransferFormat.OPCode.RRQ))
            {
                try
                {
                    var itemDir = ApplicationData.Current.LocalFolder;
                    var file = await itemDir.GetFileAsync(_readWriteRequestFormat.FileName);
                    IBuffer buf = await FileIO.ReadBufferAsync(file);
                    byte[] buf1 = new byte[buf.Length];
                    using (var dataReader1 = Windows.Storage.Streams.DataReader.FromBuffer(buf))
                    {
                        dataReader1.ReadBytes(buf1);
                    }
                    // The whole file is held in memory and cut into blocks later by GetBlockData.
                    _readWriteData = buf1.ToList<byte>();
                }
                catch (Exception ex)
                {
                    var message = ex.Message;
                    // The exception text becomes the message of the ERROR packet sent to the
                    // client.
                    sErrMsg = message;
                    bErrFlg = true;
                }
            }
            if (!bErrFlg)
            {
                if (_readWriteRequestFormat.OPCode == TransferFormat.OPCode.RRQ)
                {
                    _uNextBlockNumber = 1;
                    // The count is taken before the first block is sent, so the progress computed
                    // for block 1 already uses it.
                    _uAllBlockCount = (ushort)(_readWriteData.Count / TransferFormat.DataFormat.DATA_LENGTH);
                    sendBytes = GetNextDataForamtData(_uNextBlockNumber);
                }
                else
                {
                    // ACK 0 invites the client to send DATA block 1.
                    sendBytes = (new TransferFormat.AckFormat(0)).GetTransferData();
                }
                // Both request kinds step the counter: a read goes from 1 to 2 and a write from 0
                // to 1.
                _uNextBlockNumber++;
            }
            else
            {
                sendBytes = (new TransferFormat.ErrorFormat(eErrCd, sErrMsg)).GetTransferData();
                _bFinishFlg = true;
            }
            return (sendBytes);
        }

        /// <summary>
        /// Block n covers bytes (n-1)*DATA_LENGTH up to DATA_LENGTH bytes. With 2*DATA_LENGTH+10
        /// bytes, block 3 returns 10 bytes and block 4 returns null. With exactly 2*DATA_LENGTH
        /// bytes, block 3 returns an empty array, so the last DATA packet is empty. Expects
        /// uBlockNum of at least 1.
        /// </summary>
        protected byte[] GetBlockData(ushort uBlockNum)
        {
            byte[] blockData = null;
            int iSize = TransferFormat.DataFormat.DATA_LENGTH;
            int iStart = (uBlockNum - 1) * TransferFormat.DataFormat.DATA_LENGTH;
            int iNowSize = _readWriteData.Count - iStart;
            if (iNowSize < iSize)
            {
                iSize = iNowSize;
            }
            if (iSize >= 0)
            {
                blockData = new byte[iSize];
                Array.Copy(_readWriteData.ToArray(), iStart, blockData, 0, iSize);
            }
            return (blockData);
        }

        /// <summary>
        /// Wraps a block in a DATA packet, or returns null past the end of the data. A short block
        /// marks the transfer finished and successful as soon as it is sent, before its ACK
        /// arrives.
        /// </summary>
        protected byte[] GetNextDataForamtData(ushort uNextBlockNumber)
        {
            byte[] sendBytes = null;
            byte[] blockData = GetBlockData(uNextBlockNumber);
            if (blockData != null)
            {
                sendBytes = (new TransferFormat.DataFormat(uNextBlockNumber, blockData)).GetTransferData();
                if (blockData.Length < TransferFormat.DataFormat.DATA_LENGTH)
                {
                    if (!_bFinishFlg)
                    {
                        _bFinishFlg = true;
                    }
                    _bResultFlg = true;
                }
                // Progress is reported only for full blocks. With 3 full blocks, block 1 gives
                // Ceiling(33.3) = 34 and block 3 gives 100. A file smaller than one block has a
                // count of 0 and raises no event.
                if ((UpdateProgressEvent != null) && (uNextBlockNumber <= _uAllBlockCount))
                {
                    int iProgress = (int)Math.Ceiling(uNextBlockNumber / (double)_uAllBlockCount * 100);
                    UpdateProgressEvent(this, iProgress);
                }
            }
            return (sendBytes);
        }
        /// <summary>
        /// Writes the file on a pool thread and waits for it, so a failed write has cleared
        /// ResultFlg before the reply to the last block is sent.
        /// </summary>
        protected Boolean CreatBinaryFile()
        {
            // The result is true on every path. Whether the write succeeded shows only in
            // ResultFlg.
            Boolean bRet = true;   // Žæ“¾‚Å‚«‚½FALSE
            try
            {
                Task.Run(async () =>
                {
                    try
                    {
                        var itemDir = ApplicationData.Current.LocalFolder;
                        // The name is checked again here, because CreatBinaryFile reads the stored
                        // request directly.
                        if (!IsInsideFolder(itemDir, _readWriteRequestFormat.FileName))
                        {
                            return;
                        }
                        // ReplaceExisting overwrites any file of the same name.
                        StorageFile storageFile = await itemDir.CreateFileAsync(_readWriteRequestFormat.FileName, CreationCollisionOption.ReplaceExisting);
                        var writeBuf = Windows.Security.Cryptography.CryptographicBuffer.CreateFromByteArray(_readWriteData.ToArray());
                        await FileIO.WriteBufferAsync(storageFile, writeBuf);
                    }
                    catch (Exception ex)
                    {
                        var message = ex.Message;
                        // Because the task is waited on, this cleared flag is in place before
                        // GetNextSendData returns the final ACK.
                        _bResultFlg = false;
                    }
                }).Wait();
            }
            catch (Exception)
            {
                bRet = true;
            }
            return (bRet);
        }

        /// <summary>
        /// Gives false for an empty or rooted name. Otherwise it resolves the name against the
        /// folder and checks the prefix: "sub\a.bin" stays inside and gives true, while "..\a.bin"
        /// leaves the folder and gives false. The trailing separator on the prefix stops a sibling
        /// such as "Data2" from matching "Data". The comparison ignores case.
        /// </summary>
        private static Boolean IsInsideFolder(StorageFolder folder, string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || Path.IsPathRooted(fileName))
            {
                return false;
            }
            string basePath = Path.GetFullPath(folder.Path);
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
