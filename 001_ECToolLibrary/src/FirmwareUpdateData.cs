/*
 * Holds one device's update image: its destination and version, the converted binary with its
 * checksum, an 80-byte raw file header and the file name, all empty when constructed.
 */
namespace ECToolLibrary
{
    public class FirmwareUpdateData
    {
        public FirmwareUpdateInfo m_hUpdateInfo;

        public byte[] m_byData;
        public uint m_uiCheckSum;

        private const byte FILE_HEADER_SIZE = 80;

        public byte[] m_byFileHeader;
        public string m_strFileName;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FirmwareUpdateData()
        {
            m_byData = new byte[0];

            m_byFileHeader = new byte[FILE_HEADER_SIZE];

            m_strFileName = string.Empty;
        }
    }
}
