/*
 * Reads TFTP packet fields from a stream: 16-bit values high byte first, runs of raw bytes, and
 * UTF-8 text of a given byte length.
 */
using System;
using System.IO;
using System.Text;

namespace ECToolLibrary.TFTP
{
    public class TransferReader
    {
        private Stream _stream;

        public TransferReader(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// 符号なし16bit整数を読み込む
        /// </summary>
        /// <returns>符号なし16 bit 整数</returns>
        public UInt16 ReadUInt16()
        {
            int high, low;

            // ReadByte gives -1 at the end of the stream, and the byte cast turns that into 0xFF.
            // The bytes 0x00 0x03 read as 3.
            high = _stream.ReadByte();
            low = _stream.ReadByte();

            return ((UInt16)(((byte)high << 8) | (byte)low));
        }

        /// <summary>
        /// バイト列を読み込み
        /// </summary>
        /// <param name="length">バイト数</param>
        /// <returns>バイト列</returns>
        public byte[] ReadBytes(int length)
        {
            byte[] bytes = new byte[length];
            int readLen;

            // Read may return fewer bytes than asked for, so the array is trimmed to the count
            // read. At the end of the stream it becomes empty.
            readLen = _stream.Read(bytes, 0, length);
            if (readLen < 0)
            {
                bytes = null;
            }
            else
            {
                Array.Resize<byte>(ref bytes, readLen);
            }
            return bytes;
        }

        /// <summary>
        /// 文字列を読み込み
        /// </summary>
        /// <param name="length">文字列長</param>
        /// <returns>文字列</returns>
        public string ReadString(int length)
        {
            string str = string.Empty;
            byte[] bytes = ReadBytes(length);

            if (bytes != null)
            {
                // length counts bytes, not characters.
                str = Encoding.UTF8.GetString(bytes);
            }
            return (str);
        }
    }
}
