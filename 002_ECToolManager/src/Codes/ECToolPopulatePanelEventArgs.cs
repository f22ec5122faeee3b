/*
 * Event data that holds only the panel number, which the constructor sets as passed.
 */
using System;

namespace ECToolManager.Codes
{
    public class ECToolPopulatePanelEventArgs: EventArgs
    {
        public int         m_iPanelNum;          // PanelNum
        public ECToolPopulatePanelEventArgs(int IN_iPanelNum)
        {
            m_iPanelNum = IN_iPanelNum;
        }
    }
}
