/*
 * Reports a disconnected panel by its number, with flags saying whether the panel was deleted and
 * whether its device information should be deleted.
 */
using System;

namespace ECToolManager.Codes
{
    public class ECToolPanelDisconnectedEventArgs: EventArgs
    {
        public int      m_iPanelNum;          // PanelNum
        public bool     m_bPanelDeleted;      // パネル削除か
        public bool     m_bDeleteDeviceInfo;  // デバイス情報を削除するか

        /// <summary>
        /// Values are stored exactly as passed, without any checks.
        /// </summary>
        public ECToolPanelDisconnectedEventArgs(int IN_iPanelNum, bool IN_bPanelDeleted, bool IN_bDeleteDeviceInfo)
        {
            m_iPanelNum         = IN_iPanelNum;
            m_bPanelDeleted     = IN_bPanelDeleted;
            m_bDeleteDeviceInfo = IN_bDeleteDeviceInfo;
        }
    }
}
