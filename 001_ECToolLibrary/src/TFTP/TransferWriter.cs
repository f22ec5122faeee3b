/*
 * Writes packet fields in the same layout TransferReader reads: 16-bit values high byte first, raw
 * bytes, and UTF-8 text.
 */
using System;
using System.Text;
using System.IO;

namespace ECToolLibrary.TFTP
{
    public class TransferWriter
    {
        private Stream _stream;
        public TransferWriter(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// 符号なし16bit整数を書き込む
        /// </summary>
        /// <param name="uData">符号なし16bit整数</param>
        public void WriteUInt16(UInt16 uData)
        {
            // 0x0104 is written as 0x01 and then 0x04.
            _stream.WriteByte((byte)(uData >> 8));
            _stream.WriteByte((byte)(uData & 0xff));
        }

        /// <summary>
        /// 符号なし8bit整数を書き込む
        /// </summary>
        /// <param name="bData">符号なし8bit整数</param>
        public void WriteByte(byte bData)
        {
            _stream.WriteByte(bData);
        }

        /// <summary>
        /// バイト列を書き込む
        /// </summary>
        /// <param name="bData">バイト列</param>
        public void WriteBytes(byte[] bData)
        {
            _stream.Write(bData, 0, bData.Length);
        }

        /// <summary>
        /// 文字列を書き込む
        /// </summary>
        /// <param name="strData">文字列</param>
        public void WriteString(string strData)
        {
            // No terminating byte is added. WriteByte(0) can append one where a field needs it.
            byte[] bData = Encoding.UTF8.GetBytes(strData);
            WriteBytes(bData);
        }
    }
}
