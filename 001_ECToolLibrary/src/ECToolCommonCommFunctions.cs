/*
 * Singleton that runs the connection check and the time notification over the shared ZALVEVELComm
 * link. The constructor subscribes to received transactions, and the handler sets a lock-guarded
 * flag when a Connect Response arrives. ConfirmConnection clears that flag, sends Connect Request,
 * and polls the flag until it is set or the timeout passes. TimeNotification writes the current
 * date, time and destination ID into the Time Notification parameters before sending. Both
 * requests choose the TCP or serial path through Send.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace ECToolLibrary
{
    /// <summary>
    /// 両アプリ共通の接続確認と時刻通知（シリアル・TCP の一つのリンクに対して）
    /// </summary>
    public class ECToolCommonCommFunctions
    {
        #region 変数宣言
        /// <summary>
        /// Created during type initialization, so the constructor's subscription exists before any
        /// caller can get the instance.
        /// </summary>
        private static ECToolCommonCommFunctions m_hInstance = new ECToolCommonCommFunctions();
        private ZALVEVELComm m_hZALVEVELComm = ZALVEVELComm.GetInstance();
        private object m_objLock = new object();
        /// <summary>
        /// Set on the receive path and read by the polling loop in ConfirmConnection, always under
        /// m_objLock.
        /// </summary>
        private bool m_bConnectResponse = false;
        #endregion

        public static ECToolCommonCommFunctions GetInstance()
        {
            return m_hInstance;
        }

        private ECToolCommonCommFunctions()
        {
            m_hZALVEVELComm.ZALVEVELTransactionReceived += OnZALVEVELTransactionReceived;
        }

        private void OnZALVEVELTransactionReceived(object sender, ZALVEVELEventArgs e)
        {
            // One transaction can carry several results. Any result named Connect Response sets
            // the flag, whichever link or client it came from.
            foreach (ECTool_ReadResult hReadResult in e.m_listReadResult)
            {
                if (hReadResult.m_strCommandName == "(ZALVEVEL システム仕様) Connect Response")
                {
                    lock (m_objLock)
                    {
                        m_bConnectResponse = true;
                    }
                }
            }
        }

        /// <summary>
        /// Connect Request（[1] = 3）を送り、Connect Response を g_iTimeoutCount 秒まで待つ
        /// </summary>
        /// <param name="IN_Type">通信タイプ（TCP の場合は全クライアントへ送る）</param>
        /// <returns>true : 応答あり</returns>
        public bool ConfirmConnection(ZALVEVELComm_Type IN_Type)
        {
            // Cleared before sending, so a response left from an earlier check does not count for
            // this one.
            lock (m_objLock)
            {
                m_bConnectResponse = false;
            }
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Connect Request"][1].List_ItemValue = "3";
            Send(IN_Type, "(ZALVEVEL システム仕様) Connect Request");

            // Blocks the calling thread for up to g_iTimeoutCount seconds, checking about every 10
            // ms. With the default of 10, a missing reply holds the caller for about 10 s, and on
            // the UI thread that freezes the UI.
            Stopwatch swWaiting = Stopwatch.StartNew();
            while (swWaiting.Elapsed.TotalSeconds < CommonUtil.g_iTimeoutCount)
            {
                lock (m_objLock)
                {
                    if (m_bConnectResponse)
                    {
                        return true;
                    }
                }
                // Waiting on the delay synchronously sleeps between checks instead of spinning the
                // CPU.
                Task.Delay(10).Wait();
            }
            return false;
        }

        /// <summary>
        /// 現在時刻（[3]-[8] 年～秒）と宛先 ID（[10]）を Time Notification で送る
        /// </summary>
        public bool TimeNotification(uint IN_uControllerID, ZALVEVELComm_Type IN_Type = ZALVEVELComm_Type.SERIAL)
        {
            // Local time from DateTime.Now, not UTC.
            System.DateTime hNow = System.DateTime.Now;
            uint[] values = { (uint)hNow.Year, (uint)hNow.Month, (uint)hNow.Day, (uint)hNow.Hour, (uint)hNow.Minute, (uint)hNow.Second };
            for (int i = 0; i < values.Length; i++)
            {
                // Index 3 + i maps values[0..5] to parameters [3]..[8]: year, month, day, hour,
                // minute, second. m_bUseRealValue is set so that m_uValue, not the configured
                // text, is the value used.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][3 + i].m_uValue = values[i];
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][3 + i].m_bUseRealValue = true;
            }
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][10].m_uValue = IN_uControllerID; // DESTINATION ID
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Time Notification"][10].m_bUseRealValue = true;
            Send(IN_Type, "(ZALVEVEL システム仕様) Time Notification");
            // The return value does not depend on the send.
            return true;
        }

        private void Send(ZALVEVELComm_Type IN_Type, string IN_strCommand)
        {
            // Only TCP goes to SendProtocol_TCP. Every other type, including the default SERIAL,
            // uses the serial path.
            if (IN_Type == ZALVEVELComm_Type.TCP)
            {
                m_hZALVEVELComm.SendProtocol_TCP(IN_strCommand);
            }
            else
            {
                m_hZALVEVELComm.SendProtocol_Serial(IN_strCommand);
            }
        }
    }
}
