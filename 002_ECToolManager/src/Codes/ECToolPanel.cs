/*
 * Mutable record of one panel's device link: controller and device IDs, position, connection state
 * and port, plus two flags with set defaults.
 */
using System;

namespace ECToolManager.Codes
{
    public class ECToolPanel
    {
        public ECToolPanel()
        {
        }

        public ECToolDevice m_pDevice = null;
        public UInt32 m_uControllerID;
        public UInt32 m_uDeviceID;
        public int m_iPosition;
        public Boolean m_bConnected;
        public String m_strPort;

        public Boolean m_bProcessRing = false;
        public int m_iOverlapKind = 2;
    }




}
