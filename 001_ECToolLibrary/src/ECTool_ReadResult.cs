/*
 * Carries one decoded item of a received response, tagged with its command, group and item names.
 * Three constructors cover numeric, string and Hex items. The string and Hex constructors chain to
 * the numeric one with 0, so m_uData is 0 for strings until set, and m_strData stays empty for
 * numbers and Hex.
 */
namespace ECToolLibrary
{
    /// <summary>
    /// 受信したレスポンスの1項目（コマンド名・グループ名・項目名と値）
    /// </summary>
    public class ECTool_ReadResult
    {
        public string m_strCommandName = "";
        public string m_strGroupName = "";
        public string m_strName = "";
        public uint m_uData;
        public string m_strData = "";
        public byte[] m_szData;

        /// <summary>
        /// 数値の項目
        /// </summary>
        public ECTool_ReadResult(string IN_strCommandName, string IN_strGroupName, string IN_strName, uint IN_uData)
        {
            m_strCommandName = IN_strCommandName;
            m_strGroupName = IN_strGroupName;
            m_strName = IN_strName;
            m_uData = IN_uData;
        }

        /// <summary>
        /// 文字列の項目
        /// </summary>
        public ECTool_ReadResult(string IN_strCommandName, string IN_strGroupName, string IN_strName, string IN_strData)
            : this(IN_strCommandName, IN_strGroupName, IN_strName, 0u)
        {
            m_strData = IN_strData;
        }

        /// <summary>
        /// Hex の項目：生のバイト列と、その値（ビッグエンディアン）
        /// </summary>
        public ECTool_ReadResult(string IN_strCommandName, string IN_strGroupName, string IN_strName, byte[] IN_szData)
            : this(IN_strCommandName, IN_strGroupName, IN_strName, 0u)
        {
            m_szData = IN_szData;
            // Folds the bytes in big-endian order: {0x01, 0x02} gives 0x0102 = 258. With more than
            // four bytes, the earlier bytes are shifted out of the uint and only the last four
            // remain.
            foreach (byte b in IN_szData)
            {
                m_uData = (m_uData << 8) | b;
            }
        }
    }
}
