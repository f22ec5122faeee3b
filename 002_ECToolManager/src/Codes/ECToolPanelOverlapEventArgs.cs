/*
 * Carries a panel number, a show-or-hide flag for the overlap overlay, and which of two receptions
 * is under way, all set by the constructor.
 */
using System;

namespace ECToolManager.Codes
{
    public class ECToolPanelOverlapEventArgs: EventArgs
    {
        public int      m_iPanelNum;          // PanelNum
        public bool     m_bDisp;              // OverlapOverlayの表示⇒ true、非表示⇒ false
        public OverlapKind m_OverlapKind;
        public enum OverlapKind
        {
            ReceivingTighteningResult,          // 締結結果受信中
            ReceivingSensorTransitionData,      // センサー遷移データ受信中
            none
        }

        /// <summary>
        /// The fields are public, so handlers can still change them after construction.
        /// </summary>
        public ECToolPanelOverlapEventArgs(int IN_iPanelNum, bool IN_bDisp, OverlapKind IN_OverlapKind)
        {
            m_iPanelNum = IN_iPanelNum;
            m_bDisp = IN_bDisp;
            m_OverlapKind = IN_OverlapKind;
        }
    }
}
