/*
 * Holds one receive group definition: its name, the m_bNeedFunction flag and its ordered
 * parameters. The parameter list starts empty and is filled after construction.
 */
using System.Collections.Generic;

namespace ECToolLibrary
{
    /// <summary>
    /// 受信グループの定義（ZALVEVEL_Receive.xml の group / group2 要素）
    /// </summary>
    public class ECTool_GroupParameter
    {
        public string m_strName;
        public bool m_bNeedFunction;
        public List<ECTool_Parameter> m_listParameters = new List<ECTool_Parameter>();

        public ECTool_GroupParameter(string IN_strName, bool IN_bNeedFunction)
        {
            m_strName = IN_strName;
            m_bNeedFunction = IN_bNeedFunction;
        }
    }
}
