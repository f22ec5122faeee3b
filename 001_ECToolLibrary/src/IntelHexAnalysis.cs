/*
 * Turns the ASCII text of an Intel HEX image into raw bytes by appending the data field of each
 * type-00 record in line order. Each such record's length and checksum are checked, and any
 * mismatch or parse exception makes the result null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ECToolLibrary
{
	public class IntelHexAnalysis
	{
		private byte[] m_bHexData = null;
		private const int BYTE_COUNT_INDEX = 1;
		private const int RECORD_TYPE_INDEX = 7;
		private const int RECORD_TYPE_SIZE = 2;
		private const string RECORD_TYPE_DATA = "00";
		private const int CHECKSUM_SIZE = 2;
		private const int DATA_INDEX = 9;
		public IntelHexAnalysis(byte[] bHexData)
		{
			m_bHexData = bHexData;
		}
		public byte[] ConvertHexToBinary()
		{
			List<byte> bBinaryDataList = new List<byte>();
			try
			{
				string strHexSource = Encoding.ASCII.GetString(m_bHexData);
				// Only CRLF separates records, and the first empty line ends parsing.
				string[] HexLines = strHexSource.Split(new string[] { "\r\n" }, StringSplitOptions.None);
				for (int i = 0; i < HexLines.Length; i++)
				{
					if (HexLines[i] == "")
					{
						break;
					}
					if (HexLines[i].Substring(RECORD_TYPE_INDEX, RECORD_TYPE_SIZE) == RECORD_TYPE_DATA)
					{
						int Index = 1;
						int SumIndex = 0;
						byte ChkSum = 0;
						List<byte> DataList = new List<byte>();
						while (Index < HexLines[i].Length)
						{
							byte temp = Convert.ToByte(HexLines[i].Substring(Index, 2), 16);
							// The line must hold exactly 9 + 2×count + 2 characters; for
							// ":0100000001FE", count 1 gives 13.
							if (Index == BYTE_COUNT_INDEX && ((DATA_INDEX + temp * 2 + CHECKSUM_SIZE) != (HexLines[i]).Length))
							{
								ChkSum = 0;
								// Setting 255 against checksum 0 gives an expected value of 1,
								// forcing the mismatch path.
								SumIndex = 255;
								break;
							}
							if ((Index + 2) >= HexLines[i].Length)
							{
								ChkSum = temp;
								break;
							}
							if (Index >= DATA_INDEX)
							{
								DataList.Add(temp);
							}						
							SumIndex += temp;
							Index+=2;
						}
						// Two's complement of the low byte; for ":0100000001FE", the sum 2 gives
						// 0xFE.
						byte Chk = (byte)((SumIndex & 0xFF ^ 0xFF) + 1);
						if (ChkSum != Chk)
						{
							bBinaryDataList = null;
							break;
						}
						bBinaryDataList.AddRange(DataList);
					}
				}
			}			
			catch (Exception)
			{
				// Short lines or non-hex digits throw here, yielding null.
				bBinaryDataList = null;
			}
			byte[] Result = null;
			if (bBinaryDataList != null)
			{
				Result = bBinaryDataList.ToArray();
			}
			return Result;
		}
	}
}
