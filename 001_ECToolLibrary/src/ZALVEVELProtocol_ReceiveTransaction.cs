/*
 * Receive parser state for one link. It holds the bytes buffered so far, the current parse step,
 * the remaining length of a variable-length body, the command and group being decoded, and the
 * results collected so far.
 */
using System.Collections.Generic;

namespace ECToolLibrary
{
    /// <summary>
    /// 受信解析の状態（シリアルに一つ、TCP クライアントごとに一つ）
    /// </summary>
    public class ZALVEVELProtocol_ReceiveTransaction
    {
        public Queue<byte> m_queueReadByte = new Queue<byte>();
        // 0:待機 1:ヘッダー 2:長さ/データ 3:本体
        public int m_iCurrentStep = 0;
        public int m_iBytesToRead_Varlen = 0;
        public ECTool_ReceiveCommand m_pCurrentCommand;
        public Dictionary<byte[], ECTool_GroupParameter> m_pdicGroupParameter;
        public ECTool_GroupParameter m_pGroupParameter;
        public List<ECTool_ReadResult> m_listReceiveResult = new List<ECTool_ReadResult>();
    }
}
