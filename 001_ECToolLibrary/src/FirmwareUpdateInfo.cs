/*
 * Holds the destination and version text read from one package header entry, both empty until
 * parsed.
 */
namespace ECToolLibrary
{
    public class FirmwareUpdateInfo
    {
        public string m_strDestination;
        public string m_strVersion;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FirmwareUpdateInfo()
        {
            m_strDestination = string.Empty;
            m_strVersion     = string.Empty;
        }
    }
}
