/*
 * Parses a firmware update package file of one of two layouts and splits it into per-device update
 * records. GetUpdateInfo reads the whole file and checks a checksum stored in its first four bytes
 * against the byte sum of the header. It then lists the destination and version of each image.
 * GetUpdateData reuses that list from the shared field, calling GetUpdateInfo itself if needed,
 * then reads the file again and fills in file names, headers and payloads. Numeric header fields
 * are stored as ASCII hex text, not binary, and parse or checksum failures in both public readers
 * come back as a null list rather than an exception.
 */
using System;
using System.Collections.Generic;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace ECToolLibrary
{
    // <summary>
    // Firmware 更新パッケージを分析し、各機器のプログラムイメージに分ける
    // </summary>
    public class FirmwareUpdatePackage
    {
        /// <summary>
        /// Selects the layout the parsers expect: ECTOOL_PACKAGE takes the multi-ROM branch, and
        /// any other value takes the wireless LAN one.
        /// </summary>
        private PackageKind m_pkind;
        private StorageFile m_sfPackageFile;

        /// <summary>
        /// Filled by GetUpdateInfo and reused by GetUpdateData; a null value after a failed parse
        /// makes GetUpdateData parse again.
        /// </summary>
        private List<FirmwareUpdateInfo> m_hUpdateInfoList;

        /// <summary>
        /// Multi-ROM layout: a 64-byte common header with the ROM count at byte 34, then one
        /// 256-byte block per ROM, with the name length at offset 16 and an 80-byte file header at
        /// offset 176.
        /// </summary>
        private const int ECTOOL_HEADER_COMMON_SIZE  = 64;
        private const int ECTOOL_HEADER_ROM_SIZE     = 256;
        private const int ECTOOL_UPDATE_ROM_COUNT_INDEX  = 34;
        private const int ECTOOL_ROM_NAME_LEN_INDEX      = 16;
        private const int ECTOOL_ROM_FILE_HEADER_INDEX   = 176;
        /// <summary>
        /// Wireless LAN layout: a single 128-byte info block with the name length at 14 and the
        /// version at 80, followed by the image itself.
        /// </summary>
        private const int WLAN_FILE_INFO_SIZE       = 128;
        private const int WLAN_NAME_LEN_INDEX       = 14;
        private const int WLAN_VERSION_INDEX        = 80;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="kind">パッケージ種別</param>
        /// <param name="file">Firmware更新パッケージファイル</param>
        public FirmwareUpdatePackage(PackageKind kind, StorageFile file)
        {
            m_pkind = kind;
            m_sfPackageFile = file;
        }

        public async Task<List<FirmwareUpdateInfo>> GetUpdateInfo()
        {
            m_hUpdateInfoList = new List<FirmwareUpdateInfo>();

            try
            {
                byte[] byData = await ReadFile();

                // The stored checksum is four ASCII hex characters at the start of the file, so
                // bytes 0 to 3 are left out of the summed range, which begins at 4.
                ushort checkSum = GetUInt16Value(byData, 0);
                if (m_pkind == PackageKind.ECTOOL_PACKAGE)
                {
                    // ECツールパッケージの場合
                    byte romCount = GetByteValue(byData, ECTOOL_UPDATE_ROM_COUNT_INDEX);

                    // チェックサムの検索範囲
                    int lastIndex = ECTOOL_HEADER_COMMON_SIZE + romCount * ECTOOL_HEADER_ROM_SIZE - 1;

                    // Example: with a ROM count of 2 the sum covers bytes 4 to 64 + 2*256 - 1 =
                    // 575, that is the common header and both ROM blocks but none of the image
                    // data after them.
                    ushort checkSumCalc = CalcCheckSum(byData, 4, lastIndex);

                    if (checkSum != checkSumCalc)
                    {
                        // チェックサムエラー
                        m_hUpdateInfoList = null;
                        return m_hUpdateInfoList;
                    }

                    int startIndex = 0;

                    for (int index = 0; index < romCount; index++)
                    {
                        FirmwareUpdateInfo info = new FirmwareUpdateInfo();

                        // Destination and version are the first two 8-byte fields of each ROM
                        // block, cut at the first NUL; for ROM 1 the block starts at 64 + 256 =
                        // 320.
                        startIndex = ECTOOL_HEADER_COMMON_SIZE + ECTOOL_HEADER_ROM_SIZE * index;

                        info.m_strDestination = GetString(byData, startIndex, 8, true);

                        startIndex += 8;

                        info.m_strVersion = GetString(byData, startIndex, 8, true);

                        m_hUpdateInfoList.Add(info);
                    }
                }
                else
                {
                    // 無線LANパッケージの場合

                    // チェックサムの検索範囲
                    int lastIndex = WLAN_FILE_INFO_SIZE - 1;

                    // Only the 128-byte info block is summed; the image after it is not covered.
                    ushort checkSumCalc = CalcCheckSum(byData, 4, lastIndex);

                    if (checkSum != checkSumCalc)
                    {
                        // チェックサムエラー
                        return null;
                    }

                    FirmwareUpdateInfo info = new FirmwareUpdateInfo();

                    // The destination is fixed rather than read, so this branch yields exactly one
                    // entry.
                    info.m_strDestination = "WLAN";

                    int startIndex = WLAN_VERSION_INDEX;

                    info.m_strVersion = GetString(byData, startIndex, 8, true);

                    m_hUpdateInfoList.Add(info);
                }
            }
            catch
            {
                // Any exception, such as non-hex text in a numeric field or a ROM count pointing
                // past the end of the file, yields null instead of a partial list.
                m_hUpdateInfoList = null;
            }

            return m_hUpdateInfoList;
        }
        
        public async Task<List<FirmwareUpdateData>> GetUpdateData()
        {
            List<FirmwareUpdateData> datalist = null;

            try
            {
                // Lets callers skip GetUpdateInfo; a null field also covers an earlier failed
                // parse.
                if (m_hUpdateInfoList == null)
                { m_hUpdateInfoList = await GetUpdateInfo(); }

                if (m_hUpdateInfoList == null || m_hUpdateInfoList.Count == 0)
                    return datalist;

                datalist = new List<FirmwareUpdateData>();
                for (int index = 0; index < m_hUpdateInfoList.Count; index++)
                {
                    FirmwareUpdateData data = new FirmwareUpdateData();
                    data.m_hUpdateInfo = m_hUpdateInfoList[index];

                    datalist.Add(data);
                }

                // The file is read again here rather than kept from GetUpdateInfo.
                byte[] packageData = await ReadFile();

                int startIndex, keepIndex;

                bool bResult;

                if (m_pkind == PackageKind.ECTOOL_PACKAGE)
                {
                    // Everything after the last ROM header block is image text; with two ROMs it
                    // starts at 64 + 2*256 = 576.
                    keepIndex = ECTOOL_HEADER_COMMON_SIZE + datalist.Count * ECTOOL_HEADER_ROM_SIZE;
                    byte[] byRomFWData = new byte[packageData.Length - keepIndex];

                    Array.Copy(packageData, keepIndex, byRomFWData, 0, byRomFWData.Length);

                    // Each chunk ends with the terminator sequence; chunks beyond the header count
                    // are ignored, and too few chunks are treated as a broken package.
                    List<byte[]> RomFwDataList = GetROMFWData(byRomFWData);
                    
                    // ROMファイルの数
                    if (RomFwDataList.Count < datalist.Count)
                    {
                        datalist = null;
                        return datalist;
                    }

                    for (int index = 0; index < datalist.Count; index++)
                    {
                        // The name length is two ASCII hex characters at offset 16 of the ROM
                        // block, so the name itself begins two bytes later, at offset 18.
                        startIndex = ECTOOL_HEADER_COMMON_SIZE + ECTOOL_ROM_NAME_LEN_INDEX + ECTOOL_HEADER_ROM_SIZE * index;
                        byte byLen = GetByteValue(packageData, startIndex);

                        startIndex += 2;

                        datalist[index].m_strFileName = GetString(packageData, startIndex, byLen, true);

                        startIndex = ECTOOL_HEADER_COMMON_SIZE + ECTOOL_ROM_FILE_HEADER_INDEX + ECTOOL_HEADER_ROM_SIZE * index;
                        // Copies exactly 80 bytes, the header size allocated by the
                        // FirmwareUpdateData constructor.
                        Array.Copy(packageData, startIndex, datalist[index].m_byFileHeader, 0, datalist[index].m_byFileHeader.Length);
                        IntelHexAnalysis hexObj = new IntelHexAnalysis(RomFwDataList[index]);
                        datalist[index].m_byData = hexObj.ConvertHexToBinary();

                        // Setting the list to null makes the method return null for the whole
                        // package, not just for this ROM.
                        if (datalist[index].m_byData == null)
                        {
                            datalist = null;
                            break;
                        }

                        // The 16-bit byte sum of the converted binary, computed the same way as
                        // the header checksum; an empty image gives 0.
                        datalist[index].m_uiCheckSum = CalcCheckSum(datalist[index].m_byData, 0, datalist[index].m_byData.Length -1);
                    }

                    // Only the order changes: when the first ROM's destination contains COM, the
                    // list is reversed and that entry moves to the end; a single ROM is left as it
                    // is.
                    if (datalist.Count >= 2 && datalist[0].m_hUpdateInfo.m_strDestination.Contains("COM"))
                    {
                        datalist.Reverse();
                    }

                }
                else
                {
                    // The same two-hex-character length field as in the ROM blocks, here at byte
                    // 14, with the name starting at byte 16.
                    startIndex = WLAN_NAME_LEN_INDEX;
                    byte len = GetByteValue(packageData, startIndex);
                    startIndex += 2;
                    datalist[0].m_strFileName = GetString(packageData, startIndex, len, true);

                    // 128Byte移動する（ファイル情報の部分をなくしてオリジナルbinと同じ状態に）
                    byte[] fwdata = new byte[packageData.Length - WLAN_FILE_INFO_SIZE];

                    keepIndex = WLAN_FILE_INFO_SIZE;
                    Array.Copy(packageData, keepIndex, fwdata, 0, fwdata.Length);

                    // ローカルフォルダに無線LANのスタックファイルを作成する

                    bResult = await CreateUpdateData(datalist[0].m_strFileName, fwdata);
                    // The wireless LAN entry's m_byData stays empty; its image exists only as the
                    // file written to the local folder.
                    if (bResult == false)
                    {
                        datalist = null;
                        return datalist;
                    }
                }
            }
            catch
            {
                // Any exception here also ends in a null list, not a partly filled one.
                datalist = null;
            }

            return datalist;
        }

        private async Task<byte[]> ReadFile()
        {
            byte[] byData = new byte[0];

            // Loads the whole package into memory in one read; the buffer length sets the array
            // size.
            IBuffer buff = await FileIO.ReadBufferAsync(m_sfPackageFile);
            byData = new byte[buff.Length];

            using (DataReader reader = DataReader.FromBuffer(buff))
            {
                reader.ReadBytes(byData);
            }

            return byData;
        }

        private string GetString(byte[] byData, int startIndex, int count, bool checkInvalid = false)
        {
            byte[] byTemp = new byte[count];

            Array.Copy(byData, startIndex, byTemp, 0, byTemp.Length);

            // With the ASCII encoding, bytes above 0x7F decode to '?'.
            string strvalue = Encoding.ASCII.GetString(byTemp);

            if (checkInvalid)
            {
                // Example: the bytes 'V', '1', NUL, 'x' give "V1"; without a NUL the full count of
                // characters is kept.
                int index = strvalue.IndexOf("\0");
                if (index >= 0)
                {
                    // 文字列の途中に不正文字がある場合、途中で切る
                    strvalue = strvalue.Substring(0, index);
                }
            }

            return strvalue;
        }
        
        private ushort GetUInt16Value(byte[] byData, int startIndex)
        {
            // Numeric fields are ASCII hex text: "1A2B" gives 0x1A2B = 6699, and non-hex text
            // throws FormatException, which both public readers catch.
            string strtemp = GetString(byData, startIndex, 4);

            return Convert.ToUInt16(strtemp, 16);
        }

        private byte GetByteValue(byte[] byData, int startIndex)
        {
            // Two hex characters, e.g. "0C" gives 12, so values range from 0 to 255.
            string strtemp = GetString(byData, startIndex, 2);

            return Convert.ToByte(strtemp, 16);
        }

        /// <summary>
        /// Adds every byte from startIndex to lastIndex inclusive and keeps the low 16 bits; bytes
        /// FF, FF, 02 sum to 0x200 = 512, while a sum of 0x10005 becomes 5. A lastIndex below
        /// startIndex returns 0.
        /// </summary>
        private ushort CalcCheckSum(byte[] data, int startIndex, int lastIndex)
        {
            ushort checksum = 0;
            uint   sum      = 0;

            for (int index = startIndex; index <= lastIndex; index++)
            {
                sum += data[index];
            }

            checksum += (ushort)(sum & 0xFFFF);

            return checksum;
        }
        
        /// <summary>
        /// Splits the image text into chunks that each end with, and include, the terminator; bytes
        /// after the last terminator are dropped, and no terminator gives an empty list.
        /// </summary>
        private List<byte[]> GetROMFWData(byte[] packageData)
        {
            List<byte[]> datalist = new List<byte[]>();

            byte[] strTemp = new byte[] { 0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x31,0x46,0x46,0x0d,0x0a };

            // 各ROMデータの終端 パターン[00000001FF\0x0d\0x0a]を検索する
            List<int> headerIndex = GetPatternIndex(packageData, strTemp);

            int startIndex = 0;

            for (int index = 0; index < headerIndex.Count; index++)
            {
                if (index > 0)
                {
                    // Example: terminators found at 100 and 250 give a first chunk of bytes 0 to
                    // 111 (100 + 12) and a second starting at 112 with 250 + 12 - 112 = 150 bytes.
                    startIndex = headerIndex[index - 1] + strTemp.Length;
                }

                byte[] tempData = new byte[headerIndex[index] + strTemp.Length - startIndex];

                Array.Copy(packageData, startIndex, tempData, 0, tempData.Length);

                datalist.Add(tempData);
            }

            return datalist;
        }

        /// <summary>
        /// Tests each position in turn and returns the start of every match in ascending order, so
        /// overlapping matches are all reported.
        /// </summary>
        public List<int> GetPatternIndex(byte[] src, byte[] pattern)
        {
            List<int> position = new List<int>();

            for (int index = 0; index < src.Length; index++)
            {
                if (IsMatch(src, index, pattern))
                {
                    position.Add(index);
                }
            }

            return position;
        }

        private bool IsMatch(byte[] src, int position, byte[] pattern)
        {
            // Stops a match from reading past the end of src when fewer bytes than the pattern
            // length remain.
            if (pattern.Length > (src.Length - position))
            {
                return false;
            }

            for (int index = 0; index < pattern.Length; index++)
            {
                if (src[position + index] != pattern[index])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the bytes to a file of that name in the app's local folder, replacing an existing
        /// one; an empty name or any write failure returns false.
        /// </summary>
        public async Task<bool> CreateUpdateData(string fileName, byte[] updateData)
        {
            if (fileName.Length <= 0)
            {
                return false;
            }

            try
            {
                StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                IBuffer buff = CryptographicBuffer.CreateFromByteArray(updateData);

                await FileIO.WriteBufferAsync(file, buff);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes a file from the local folder, returning false when the name is empty or the file
        /// can't be found or deleted.
        /// </summary>
        public async Task<bool> DeleteUpdateFile(string fileName)
        {
            if (fileName.Length <= 0)
            {
                return false;
            }

            try
            {
                StorageFile file = await ApplicationData.Current.LocalFolder.GetFileAsync(fileName);

                await file.DeleteAsync();
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
