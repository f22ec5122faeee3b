/*
 * Keeps a serial link to a device open in the background. A shared instance is built by the static
 * initializer. Its constructor subscribes to USBManager and ZALVEVELComm events and starts Polling
 * on the thread pool. Polling does nothing until outside code sets m_bXMLSettingLoaded. After
 * that, every pass either reconnects a closed port through ConnectSerial and ConnectSerialPort, or
 * closes a port that differs from m_strComport so the next pass reopens the preferred one. Event
 * handlers and the loop share boolean flags, each guarded by its own lock object.
 */
using System;
using System.Threading.Tasks;

using ECToolLibrary;

namespace ECToolManager.Codes
{
    class ECToolManagerUSBConnection
    {
        /// <summary>
        /// Signature of USBDisconnected; Polling raises it with a null argument object, so handlers
        /// must not read e.
        /// </summary>
        public delegate void ECToolUSBConnectionEventHandler(object sender, ECToolManagerUSBConnectionEventArgs e);
        /// <summary>
        /// Raised by Polling when the serial port is found closed after a connection had been
        /// flagged, including after Polling itself closed a wrong port.
        /// </summary>
        public event ECToolUSBConnectionEventHandler USBDisconnected;

        #region 静的メンバ変数＆インスタンスの取得

        /// <summary>
        /// Built by the static initializer, so the constructor runs and the polling task starts as
        /// soon as the type is initialized.
        /// </summary>
        private static ECToolManagerUSBConnection m_hInstance = new ECToolManagerUSBConnection();

        /// <summary>
        /// Singletonのインスタンスを取得する
        /// </summary>
        /// <returns></returns> インスタンス
        public static ECToolManagerUSBConnection GetInstance()
        {
            return ECToolManagerUSBConnection.m_hInstance;
        }
        #endregion 静的メンバ変数＆インスタンスの取得

        #region メンバ変数
        private ECToolDeviceManager m_hDeviceManager = ECToolDeviceManager.GetInstance();
        /// <summary>
        /// Guard that lets only one ConnectSerial proceed; it stays true after a successful connect
        /// until Polling detects the port closed.
        /// </summary>
        private bool m_bSerialConnectionCalled = false;
        private object m_objLock_GetPortsEnd = new object();
        private object m_objLock_SerialConnected = new object();
        private object m_objLock_SerialConnectionCalled = new object();
        /// <summary>
        /// Public lock and flag set by outside code; Polling skips all connection work while the
        /// flag is false.
        /// </summary>
        public object m_objLock_XMLSetting = new object();
        public bool m_bXMLSettingLoaded = false;
        private ECToolLibrary.USBManager m_hUSBManager = ECToolLibrary.USBManager.GetInstance();
        private ECToolLibrary.ZALVEVELComm m_hZALVEVELComm = ECToolLibrary.ZALVEVELComm.GetInstance();
        /// <summary>
        /// Set by the port-list-finished event; ConnectSerialPort clears it before requesting ports
        /// and waits for it.
        /// </summary>
        private bool m_bGetPortsEnd = false;
        /// <summary>
        /// Set only when a serial-type connected event arrives; Polling reads it to tell a dropped
        /// link from a port never opened.
        /// </summary>
        public bool m_bSerialConnected = false;
        /// <summary>
        /// Preferred port name; empty means connect to the first port found, and Polling may
        /// overwrite it with the port actually in use.
        /// </summary>
        public String m_strComport = "";
        /// <summary>
        /// Milliseconds Polling waits between passes.
        /// </summary>
        private const int m_iPollingInterval = 100;
        #endregion メンバ変数

        public ECToolManagerUSBConnection()
        {
            // hook ZALVEVELComm events
            m_hUSBManager.USBConnected += new ECToolLibrary.USBManager.USBManagerEventHandler(OnUSBConnected);
            m_hUSBManager.USBDisconnected += new ECToolLibrary.USBManager.USBManagerEventHandler(OnUSBDisconnected);
            m_hZALVEVELComm.ZALVEVELSerialGetPortsEnd += new ECToolLibrary.ZALVEVELComm.ZALVEVELEventHandler(OnZALVEVELSerialGetPortsEnd);
            m_hZALVEVELComm.ZALVEVELConnected += new ECToolLibrary.ZALVEVELComm.ZALVEVELEventHandler(OnZALVEVELConnected);
            // The loop is started without awaiting it, so the constructor returns while polling
            // keeps running.
            Task.Run(() => Polling());
        }
        /// <summary>
        /// ZALVEVELConnected is not unhooked here, so it stays subscribed after the other handlers are
        /// removed.
        /// </summary>
        ~ECToolManagerUSBConnection()
        {
            // Removing a newly built delegate works because delegates with the same target and
            // method compare equal.
            m_hUSBManager.USBConnected -= new ECToolLibrary.USBManager.USBManagerEventHandler(OnUSBConnected);
            m_hUSBManager.USBDisconnected -= new ECToolLibrary.USBManager.USBManagerEventHandler(OnUSBDisconnected);
            m_hZALVEVELComm.ZALVEVELSerialGetPortsEnd -= new ECToolLibrary.ZALVEVELComm.ZALVEVELEventHandler(OnZALVEVELSerialGetPortsEnd);
        }

        private void OnZALVEVELSerialGetPortsEnd(object obj, ZALVEVELEventArgs e)
        {
            // Uses the same lock ConnectSerialPort holds while reading the flag, so the wait loop
            // sees the update.
            lock (m_objLock_GetPortsEnd)
            {
                m_bGetPortsEnd = true;
            }
        }
        private void OnZALVEVELConnected(object obj, ZALVEVELEventArgs e)
        {
            // Connected events of other communication types leave the flag unchanged.
            if (e.m_CommType == ZALVEVELComm_Type.MLPCOMM_SERIAL)
            {
                lock (m_objLock_SerialConnected)
                {
                    m_bSerialConnected = true;
                }
            }
        }

        private void OnUSBConnected(object obj, USBManagerEventArgs e)
        {
        }


        private void OnUSBDisconnected(object obj, USBManagerEventArgs e)
        {
        }

        /// <summary>
        /// 任意のUSBデバイスを指定しないで、
        /// 自動でつないだり、つがなかったりする。
        /// </summary>
        public async Task<bool> ConnectSerial()
        {
            // Check and set happen under one lock, so a second concurrent caller gets false at
            // once instead of opening the port twice.
            lock (m_objLock_SerialConnectionCalled)
            {
                if (m_bSerialConnectionCalled) return false;
                m_bSerialConnectionCalled = true;
            }

            bool bResult = await ConnectSerialPort();

            // Clearing the guard only on failure lets the next polling pass retry; after success
            // later calls return false until Polling clears it.
            if (!bResult)
            {
                lock (m_objLock_SerialConnectionCalled)
                {
                    m_bSerialConnectionCalled = false;
                }
                return bResult;
            }

            return bResult;
        }

        /// <summary>
        /// シリアルポートの任意接続
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ConnectSerialPort()
        {
            // An already open port is reported as false, which ConnectSerial treats as a failed
            // attempt and clears its guard.
            if(m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.MLPCOMM_SERIAL))
            {
                return false;
            }
            // Reset so a true left from an earlier request cannot end the wait below before the
            // new port list arrives.
            lock (m_objLock_GetPortsEnd)
            {
                m_bGetPortsEnd = false;
            }
            // ポートのリストを取得するにはUI thread上で行わないといけないので、別スレッドを立てる。
            if(m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.MLPCOMM_SERIAL))
            {
                // Port opened between the two checks; the wait is skipped and success is reported.
                lock (m_objLock_GetPortsEnd)
                {
                    m_bGetPortsEnd = true;
                }
                return true;
            }
            // Started fire-and-forget. The loop below waits for the ZALVEVELSerialGetPortsEnd event
            // rather than for this task. If that event never arrives, the loop spins forever.
            new Task(async () => { await m_hZALVEVELComm.GetPorts(); }).Start();

            // Yields for 1 ms per check so the event handler can set the flag between reads.
            while (true)
            {
                lock (m_objLock_GetPortsEnd)
                {
                    if (m_bGetPortsEnd) break;
                }

                await Task.Delay(1);
            }


            // シリアルポートがついてなかったら終わる。
            if (m_hZALVEVELComm.SerialPorts.Count == 0) return false;


            // Cleared before opening, so only an ZALVEVELConnected event raised by this open attempt
            // can set it again.
            lock (m_objLock_SerialConnected)
            {
                m_bSerialConnected = false;
            }

            bool bConnected = false;
            try
            {
                // Example: ports ["COM3","COM5"]; m_strComport "COM5" opens COM5, while "" or
                // "COM7" (not in the list) opens COM3.
                if (m_strComport == "" || m_hZALVEVELComm.SerialPorts.IndexOf(m_strComport) == -1)
                {
                    // XMLに何も書かれていない場合→見つかった最初のポートにつなぐ
                    bConnected = await m_hZALVEVELComm.Open_Serial(m_hZALVEVELComm.SerialPorts[0]);
                }
                else
                {
                    // 前回の接続情報を利用して意図的につないだCOM番号とつなぐPC
                    // 他と違うPCにつながれてしまった場合も、ここで
                    // 強制的につないだ COM番号のPC に繋ぎ直す。
                    bConnected = await m_hZALVEVELComm.Open_Serial(m_strComport);
                }
            }
            catch (Exception)
            {
                // Any exception from opening counts as not connected; m_bSerialConnected stays
                // false unless a connected event arrived.
                bConnected = false;
            }
            // Result of the open call only; the connected flag is set separately by the event
            // handler.
            return bConnected;
        }
        

        /// <summary>
        /// ポーリング処理がここから始まる
        /// </summary>
        private async void Polling()
        {
            // Runs for the life of the process; there is no exit condition.
            while (true)
            {
                bool bXMLSetting;
                lock (m_objLock_XMLSetting)
                {
                    // The flag is copied and the lock released before any await, because C# does
                    // not allow await inside a lock body.
                    bXMLSetting = m_bXMLSettingLoaded;
                }

                if (!bXMLSetting)
                    continue;

                // シリアル機器が指定されていないとき
                if (!m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.MLPCOMM_SERIAL))
                {
                    // 未接続なのにシリアル接続中（通信なし）と認識されている場合
                    bool bSerialConnected;
                    lock (m_objLock_SerialConnected)
                    {
                        bSerialConnected = m_bSerialConnected;
                    }
                    // The flag was set by an earlier ZALVEVELConnected, but the port is now closed, so
                    // the link dropped. Both flags are cleared before notifying, so the reconnect
                    // below is not blocked by the guard.
                    if (bSerialConnected)
                    {
                        // 切断されたぞ、と通知する
                        lock (m_objLock_SerialConnected)
                        {
                            m_bSerialConnected = false;
                        }
                        lock (m_objLock_SerialConnectionCalled)
                        {
                            m_bSerialConnectionCalled = false;
                        }
                        // Raised before the reconnect attempt, so listeners learn of the drop even
                        // if reconnecting fails.
                        USBDisconnected?.Invoke(this, null);
                    }
                    // 新規接続
                    await ConnectSerial();
                } 
                else 
                {
                    // つながれていたら、つながれている先をチェックして違っていたら
                    // 強制的につないだ COM番号のPC かに繋ぎ直す。
                    if (!m_hZALVEVELComm.ConnectingPortName.Equals(m_strComport) && m_strComport != "")
                    {
                        // An empty m_strComport accepts any port. Example: connected to COM3 with
                        // m_strComport "COM5": if COM5 is not listed the setting becomes COM3;
                        // otherwise the port is closed and the next pass reports a drop and
                        // reopens COM5.
                        if (m_hZALVEVELComm.SerialPorts.IndexOf(m_strComport) == -1)//XMLの情報に書かれているポートが見つからない
                        {
                            //接続中のポートを設定とする
                            m_strComport = m_hZALVEVELComm.ConnectingPortName;
                        }
                        else
                        {
                            await Task.Delay(20);

                            m_hZALVEVELComm.Close_Serial(true);
                        }
                    }
                }
                // Fixed pause between passes, also after a reconnect attempt.
                await Task.Delay(m_iPollingInterval);
            }
        }
    }
}
