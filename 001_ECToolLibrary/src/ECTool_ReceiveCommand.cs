/*
 * Describes one receive command: its name, a variable-length flag, its parameter list, and for
 * each EID byte sequence which group table (1 or 2) to use. MyComparer makes that dictionary match
 * keys by content, so a freshly built byte array finds its entry.
 */
using System.Collections.Generic;

namespace ECToolLibrary
{
    /// <summary>
    /// 受信コマンドの定義（ZALVEVEL_Receive.xml の command 要素）
    /// </summary>
    public class ECTool_ReceiveCommand
    {
        public string m_strName;
        public bool m_bVarLen;
        public List<ECTool_Parameter> m_listParameters = new List<ECTool_Parameter>();
        // EID ごとのグループ関数テーブルの指定（1 または 2）
        public Dictionary<byte[], int> m_dicGroupSelection = new Dictionary<byte[], int>(new MyComparer());

        public ECTool_ReceiveCommand(string IN_strName, bool IN_bVarLen)
        {
            m_strName = IN_strName;
            m_bVarLen = IN_bVarLen;
        }
    }
}
