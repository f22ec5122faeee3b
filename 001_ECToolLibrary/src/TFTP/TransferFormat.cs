/*
 * Parses and builds TFTP packets. GetOPCode classifies a raw datagram by its leading 16-bit value,
 * and each nested format class either decodes a received byte array into public fields or encodes
 * its fields back into bytes through GetTransferData. The decoding constructors check a minimum or
 * exact length first and set Invalid instead of filling fields when the array is too short. The
 * base GetTransferData returns null, so each packet type overrides it. Reading and writing go
 * through TransferReader and TransferWriter over a MemoryStream.
 */
using System;
using System.IO;
using System.Linq;

namespace ECToolLibrary.TFTP
{
    public class TransferFormat
    {
        public enum OPCode
        {
            Invalid = 0,
            RRQ = 1,
            WRQ = 2,
            DATA = 3,
            ACK = 4,
            ERROR = 5,
        }

        public static OPCode GetOPCode(byte[] bData)
        {
            OPCode opcode = OPCode.Invalid;

            // At least two bytes are needed for the opcode; shorter input, including an empty
            // array, yields Invalid.
            if (bData.Length > 1)
            {
                using (MemoryStream ms = new MemoryStream(bData))
                {
                    TransferReader reader = new TransferReader(ms);
                    ushort header = reader.ReadUInt16();
                    // Values outside 1 to 5, such as 0 or 6, stay Invalid rather than being cast
                    // to an undefined enum member.
                    if (header >= 1 && header <= 5)
                    {
                        opcode = (OPCode)header;
                    }
                }
            }
            return opcode;
        }

        /// <summary>
        /// Invalid is set by the byte-array constructors when the input is too short; the other
        /// fields then keep their defaults.
        /// </summary>
        public class FormatBase
        {
            public OPCode OPCode;
            public bool Invalid;

            /// <summary>
            /// OPCODE_LAST_INDEX is the index of the opcode's second byte, so the payload starts at
            /// index 2.
            /// </summary>
            public const int OPCODE_LAST_INDEX = 1;

            public virtual byte[] GetTransferData()
            {
                return null;
            }
        }

        public class ReadWriteRequestFormat : FormatBase
        {
            public string FileName;
            public string Mode;

            public const int MINMUN_LENGTH = (2 + 2);  // (OPCODE長 + 1バイト文字列)の長さ

            /// <summary>
            /// インスタンス生成時 (2015/01/18)
            /// </summary>
            /// <param name="oPCode"></param>
            /// <param name="strFileName"></param>
            /// <param name="strMode"></param>
            public ReadWriteRequestFormat(OPCode oPCode, string strFileName, string strMode)
            {
                this.OPCode = oPCode;
                this.FileName = strFileName;
                this.Mode = strMode;
            }

            /// <summary>
            /// インスタンス生成時 (2015/01/18)
            /// </summary>
            /// <param name="bData"></param>
            public ReadWriteRequestFormat(byte[] bData)
            {
                // The check covers only total length; the expected layout is opcode, file name, a
                // zero byte, mode, a zero byte.
                if (bData.Length >= (ReadWriteRequestFormat.MINMUN_LENGTH))
                {
                    using (MemoryStream ms = new MemoryStream(bData))
                    {
                        TransferReader reader = new TransferReader(ms);
                        this.OPCode = (OPCode)reader.ReadUInt16();

                        //開始位置は(opcode長)から
                        int startIndex = OPCODE_LAST_INDEX + 1;
                        // Example: opcode (2 bytes), "a.bin", 0, "octet", 0 is 14 bytes; the
                        // search from index 1 finds the zero at index 7, so the name length is 7 -
                        // 2 = 5.
                        int zeroIndex = bData.ToList().IndexOf(0, OPCODE_LAST_INDEX);// | バイト値が0の最初の索引
                        int fileNameLength = zeroIndex - startIndex;// ファイル名長さ
                        // FileName stays null when the computed length is 1 or less, which
                        // includes the case where no zero byte follows and IndexOf returns -1.
                        if (fileNameLength > 1)
                        {
                            this.FileName = reader.ReadString(fileNameLength);
                        }

                        // 0xXX XX 0x01 　
                        // modeデータの開始位置はzeroIndexがNullのためzeroIndex+1の開始位置からデータを取得する必要あり
                        int modeStartIndex = zeroIndex + 1; //zeroIndexで見つけた0データ1byteを+するためにデータ開始を+1する必要あり
                        // Subtracting 1 drops the final terminator: in the 14-byte example,
                        // modeStartIndex is 8 and modeLength is 14 - 1 - 8 = 5.
                        int modeLength = bData.Length - 1 - modeStartIndex; // modeデータの長さは開始位置をプラスする必要あり

                        if (modeLength > 1)
                        {
                            Mode = reader.ReadString(modeLength);
                        }
                    }
                }
                else
                {
                    this.Invalid = true;
                }
            }

            public override byte[] GetTransferData()
            {
                byte[] bRet = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    TransferWriter writer = new TransferWriter(ms);

                    // Opcode
                    writer.WriteUInt16((ushort)this.OPCode);
                    // Each string is followed by a zero byte, matching the terminators the
                    // byte-array constructor searches for.
                    writer.WriteString(this.FileName);
                    writer.WriteByte(0);
                    writer.WriteString(this.Mode);
                    writer.WriteByte(0);

                    bRet = ms.ToArray();
                }
                return bRet;
            }
        }

        public class DataFormat : FormatBase
        {
            public ushort BlockNum;
            public byte[] Data;

            public const int DATA_LENGTH = 512;
            public const int MINMUN_LENGTH = (2 + 2);  // (OPCODE長 + Blockデータ)の長さ

            public DataFormat(ushort uBlockNum, byte[] data)
            {
                this.OPCode = OPCode.DATA;
                this.BlockNum = uBlockNum;
                this.Data = data;
            }

            public DataFormat(byte[] bData)
            {
                if (bData.Length >= DataFormat.MINMUN_LENGTH)
                {
                    using (MemoryStream ms = new MemoryStream(bData))
                    {
                        TransferReader reader = new TransferReader(ms);
                        this.OPCode = (OPCode)reader.ReadUInt16();
                        this.BlockNum = reader.ReadUInt16();
                        // Everything after the 4-byte header becomes Data, so a 4-byte packet
                        // yields an empty array and a 516-byte packet yields 512 bytes.
                        this.Data = reader.ReadBytes(bData.Length - MINMUN_LENGTH);
                    }
                }
                else
                {
                    this.Invalid = true;
                }
            }

            public override byte[] GetTransferData()
            {
                byte[] bRet = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    TransferWriter writer = new TransferWriter(ms);

                    // Opcode
                    writer.WriteUInt16((ushort)this.OPCode);
                    writer.WriteUInt16(this.BlockNum);
                    // No terminator is written; the decoding constructor above takes the payload
                    // length from the array length instead.
                    writer.WriteBytes(this.Data);

                    bRet = ms.ToArray();
                }
                return bRet;
            }
        }

        public class AckFormat : FormatBase
        {
            public ushort BlockNum;

            public const int FORMAT_LENGTH = (2 + 2);  // (OPCODE長 + Blockデータ)の長さ

            /// <summary>
            /// Block 0 is the default, the block number TFTP uses in the ACK that answers a write
            /// request.
            /// </summary>
            public AckFormat(ushort blockNum = 0)
            {
                this.OPCode = OPCode.ACK;
                this.BlockNum = blockNum;
            }

            public AckFormat(byte[] bData)
            {
                // An ACK must be exactly 4 bytes; any other length, longer or shorter, marks it
                // Invalid.
                if (bData.Length == AckFormat.FORMAT_LENGTH)
                {
                    using (MemoryStream ms = new MemoryStream(bData))
                    {
                        TransferReader reader = new TransferReader(ms);
                        this.OPCode = (OPCode)reader.ReadUInt16();
                        this.BlockNum = reader.ReadUInt16();
                    }
                }
                else
                {
                    this.Invalid = true;
                }
            }
            public override byte[] GetTransferData()
            {
                byte[] bRet = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    TransferWriter writer = new TransferWriter(ms);

                    // Opcode
                    writer.WriteUInt16((ushort)this.OPCode);
                    writer.WriteUInt16(this.BlockNum);

                    bRet = ms.ToArray();
                }
                return bRet;
            }
        }

        public class ErrorFormat : FormatBase
        {
            /// <summary>
            /// The numeric values are written unchanged as the 16-bit error code.
            /// </summary>
            public enum ErrorCodes
            {
                NotDefined = 0,
                FileNotFound = 1,
                AccessViolation = 2,
                DiskFullOrAllocationExceeded = 3,
                IllegalTFTPOperation = 4,
                UnkownTransferID = 5,
                FileAlreadyExists = 6,
                NoSuchUser = 7,
            }

            public ErrorCodes ErrorCode;
            public string ErrorMessage;
            /// <summary>
            /// MINMUN_LENGTH counts the message terminator, so an error packet with an empty
            /// message is exactly 5 bytes.
            /// </summary>
            public const int MINMUN_LENGTH = (2 + 2 + 1);  // (OPCODE(2) + ErrorCode(2) + 0(1) )の長さ ErrorMessageはオプション


            /// <summary>
            /// ErrorMessage defaults to an empty string, which GetTransferData still follows with a
            /// zero byte.
            /// </summary>
            public ErrorFormat(ErrorCodes errorCode, string errorMessage = "")
            {
                this.OPCode = OPCode.ERROR;
                this.ErrorCode = errorCode;
                this.ErrorMessage = errorMessage;
            }

            public ErrorFormat(byte[] bData)
            {
                if (bData.Length >= ErrorFormat.MINMUN_LENGTH)
                {
                    using (MemoryStream ms = new MemoryStream(bData))
                    {
                        TransferReader reader = new TransferReader(ms);

                        this.OPCode = (OPCode)reader.ReadUInt16();
                        this.ErrorCode = (ErrorCodes)reader.ReadUInt16();

                        // The message length excludes the trailing zero: a 4-byte header, "abc"
                        // and 0 make 8 bytes, giving 8 - 5 = 3.
                        int errorMessageLength = bData.Length - MINMUN_LENGTH;
                        this.ErrorMessage = reader.ReadString(errorMessageLength);
                    }
                }
                else
                {
                    this.Invalid = true;
                }
            }

            public override byte[] GetTransferData()
            {
                byte[] bRet = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    TransferWriter writer = new TransferWriter(ms);

                    // Opcode
                    writer.WriteUInt16((ushort)this.OPCode);
                    writer.WriteUInt16((ushort)this.ErrorCode);

                    writer.WriteString(this.ErrorMessage);
                    writer.WriteByte(0);

                    bRet = ms.ToArray();
                }
                return bRet;
            }
        }
    }
}
