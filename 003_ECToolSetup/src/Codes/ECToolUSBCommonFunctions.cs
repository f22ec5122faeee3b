/*
 * Tracks USB and serial link state from events raised by the communication and USB singletons, and
 * offers blocking or awaitable calls built on that state. Event handlers set boolean flags under
 * locks. Request methods clear the matching flags, send on a new task, then poll the flags until
 * they are set or a timeout passes. Response records are parsed field by field into the shared
 * setup data singleton, so callers read the values there after a request returns true.
 * CheckUSBConnection waits for USB enumeration, and ConnectSerialPort opens the serial port that
 * the upload requests send on.
 */
using ECToolLibrary;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ECToolSetup.Codes
{
    /// <summary>
    /// Singleton that subscribes to ZALVEVELComm and USBManager events, records connection and response
    /// state in flags, and exposes blocking request methods that wait on those flags.
    /// </summary>
    internal class ECToolUSBCommonFunctions
    {
        /// <summary>
        /// Raised at most once per transaction that holds at least one Beacon record, and only
        /// after every record in it has been parsed; the args carry no data.
        /// </summary>
        public delegate void BeaconReceivedEventHandler(object sender, BeaconReceivedEventArgs e);
        public event BeaconReceivedEventHandler BeaconReceived = null;

        private ZALVEVELComm m_hZALVEVELComm = ZALVEVELComm.GetInstance();
        private ECToolSetupData m_hSetupData = ECToolSetupData.GetInstance();
        private USBManager m_hUSBManager = USBManager.GetInstance();

        /// <summary>
        /// Eager static instance: the first use of the class runs the private constructor, which
        /// subscribes the handlers and starts the USB watcher.
        /// </summary>
        private static ECToolUSBCommonFunctions m_hInstance = new ECToolUSBCommonFunctions();

        public static ECToolUSBCommonFunctions GetInstance()
        {
            return m_hInstance;
        }

        /// <summary>
        /// Set by the enumeration-completed event and never cleared in this class, so
        /// CheckUSBConnection waits only for the first enumeration.
        /// </summary>
        private bool m_bUSBEnumerationCompleted = false;
        /// <summary>
        /// Set true on ZALVEVELConnected; nothing in this class sets it back to false.
        /// </summary>
        public bool m_bSerialConnected = false;
        /// <summary>
        /// Time of the last transaction whose first record was not a Beacon. It is written together
        /// with m_bKeepAliveReceived under m_objLock_KeepAlive, so reading both under that lock
        /// gives a matching pair.
        /// </summary>
        public DateTime m_dt_LastKeepAlive;
        public bool m_bKeepAliveReceived = false;

        /// <summary>
        /// Guards the enumeration, serial-connected and get-ports-end flags, which are shared
        /// between event threads and the polling loops.
        /// </summary>
        private object m_lockConnectionCheck = new object();

        /// <summary>
        /// Handshake between ConnectSerialPort's poll loop and OnZALVEVELSerialGetPortsEnd.
        /// </summary>
        private bool m_bGetPortsEnd = false;

        /// <summary>
        /// Loaded marks that a response arrived, and ResultOK holds its result code check. ResultOK
        /// is set while the records are parsed, and callers read it only after they see Loaded.
        /// </summary>
        private bool m_bSystemConfigurationLoaded = false;
        private bool m_bSystemConfigurationResultOK = false;

        private bool m_bProductInformationLoaded = false;
        private bool m_bProductInformationResultOK = false;


        /// <summary>
        /// Singletonパターン
        /// </summary>
        private ECToolUSBCommonFunctions()
        {
            // Handlers are attached before StartWatcher, so events raised as soon as the watcher
            // runs reach this instance.
            this.m_hZALVEVELComm.ZALVEVELConnected += new ZALVEVELComm.ZALVEVELEventHandler(this.OnZALVEVELConnected);
            this.m_hZALVEVELComm.ZALVEVELTransactionReceived += new ZALVEVELComm.ZALVEVELEventHandler(this.OnZALVEVELTransactionReceived);
            this.m_hZALVEVELComm.ZALVEVELSerialGetPortsEnd += new ZALVEVELComm.ZALVEVELEventHandler(this.OnZALVEVELSerialGetPortsEnd);

            this.m_hUSBManager.USBConnected += new USBManager.USBManagerEventHandler(this.OnUSBConnected);
            this.m_hUSBManager.USBDisconnected += new USBManager.USBManagerEventHandler(this.OnUSBDisconnected);
            this.m_hUSBManager.USBEnumerationCompleted += new USBManager.USBManagerEventHandler(this.OnUSBEnemurationCompleted);

            m_hUSBManager.StartWatcher();
        }


        ~ECToolUSBCommonFunctions()
        {
            this.m_hZALVEVELComm.ZALVEVELConnected -= new ZALVEVELComm.ZALVEVELEventHandler(this.OnZALVEVELConnected);
            this.m_hZALVEVELComm.ZALVEVELTransactionReceived -= new ZALVEVELComm.ZALVEVELEventHandler(this.OnZALVEVELTransactionReceived);
            this.m_hZALVEVELComm.ZALVEVELSerialGetPortsEnd -= new ZALVEVELComm.ZALVEVELEventHandler(this.OnZALVEVELSerialGetPortsEnd);

            this.m_hUSBManager.USBConnected -= new USBManager.USBManagerEventHandler(this.OnUSBConnected);
            this.m_hUSBManager.USBDisconnected -= new USBManager.USBManagerEventHandler(this.OnUSBDisconnected);
            this.m_hUSBManager.USBEnumerationCompleted -= new USBManager.USBManagerEventHandler(this.OnUSBEnemurationCompleted);
        }


        public object m_objLock_KeepAlive = new object();

        private void OnUSBConnected(object sender, EventArgs e)
        {
        }

        private void OnUSBDisconnected(object sender, EventArgs e)
        {
        }

        private void OnUSBEnemurationCompleted(object sender, EventArgs e)
        {
            lock (m_lockConnectionCheck)
            {
                this.m_bUSBEnumerationCompleted = true;
            }
        }

        /// <summary>
        /// Guards the two Loaded flags shared between the transaction handler and the request poll
        /// loops.
        /// </summary>
        private object m_objLock = new object();

        private void OnZALVEVELConnected(object obj, ZALVEVELEventArgs e)
        {
            lock (m_lockConnectionCheck)
            {
                this.m_bSerialConnected = true;
            }
        }

        private void OnZALVEVELTransactionReceived(object obj, ZALVEVELEventArgs e)
        {
            // These locals record which response types appeared. The shared Loaded flags are set
            // only after the loop, so a waiting request never sees Loaded before the setup data
            // fields are written.
            bool bSystemConfigurationLoaded = false;
            bool bProductInformationLoaded = false;
            bool bReceivedBeacon = false;

            // A transaction is judged by its first record. A list that starts with a System
            // Configuration response counts as a keep-alive, while one that starts with a Beacon
            // does not.
            if (e.m_listReadResult.Count > 0 && e.m_listReadResult[0].m_strCommandName != "(ZALVEVEL システム仕様) Beacon")
            {
                lock (m_objLock_KeepAlive)
                {
                    m_dt_LastKeepAlive = DateTime.Now;
                    m_bKeepAliveReceived = true;
                }
            }

            // Each record is one field of a response, picked out by its command, group and field
            // name.
            foreach (ECTool_ReadResult readResult in e.m_listReadResult)
            {
                if (readResult.m_strCommandName == "(ZALVEVEL システム仕様) Beacon")
                {
                    bReceivedBeacon = true;
                }
                else if (readResult.m_strCommandName == "(ZALVEVEL システム仕様) Keep Alive")
                {

                }
                else if (readResult.m_strCommandName == "(ZALVEVEL システム仕様) System Configuration Upload Response")
                {
                    bSystemConfigurationLoaded = true;

                    // The result code record sets ResultOK, and zero means success. Data fields
                    // that come before this record are skipped, because the request method reset
                    // ResultOK to false before sending.
                    if (readResult.m_strGroupName == "Result of Request" && readResult.m_strName == "結果コード")
                    {
                        if (readResult.m_uData == 0)
                        {
                            m_bSystemConfigurationResultOK = true;
                        }
                        else
                        {
                            m_bSystemConfigurationResultOK = false;
                        }
                    }

                    // For example, if the result record comes first with data 0, the Controller ID
                    // and Device handle records that follow are copied. If it has data 3, they are
                    // ignored.
                    if (m_bSystemConfigurationResultOK)
                    {
                        if (readResult.m_strGroupName == "Controller ID" && readResult.m_strName == "ID")
                        {
                            // Values go straight into the shared setup data, where callers read
                            // them after SystemConfigurationUploadRequest returns true.
                            this.m_hSetupData.m_uDevice_ControllerID = readResult.m_uData;
                        }
                        else if (readResult.m_strGroupName == "Controller Name" && readResult.m_strName == "Controller名")
                        {
                            this.m_hSetupData.m_strDevice_ControllerName = readResult.m_strData;
                        }
                        else if (readResult.m_strGroupName == "Device handle" && readResult.m_strName == "ID")
                        {
                            this.m_hSetupData.m_uDevice_DeviceID = readResult.m_uData;
                        } 
                        else if (readResult.m_strGroupName == "Device handle" && readResult.m_strName == "Description 1")
                        {
                            this.m_hSetupData.m_strDevice_DeviceDescription1 = readResult.m_strData;
                        }
                        else if (readResult.m_strGroupName == "Device handle" && readResult.m_strName == "Description 2")
                        {
                            this.m_hSetupData.m_strDevice_DeviceDescription2 = readResult.m_strData;
                        }
                    }
                }
                else if (readResult.m_strCommandName == "(ZALVEVEL システム仕様) Product Information Upload Response")
                {
                    bProductInformationLoaded = true;

                    if (readResult.m_strGroupName == "Result of Request" && readResult.m_strName == "結果コード")
                    {
                        if (readResult.m_uData == 0)
                        {
                            m_bProductInformationResultOK = true;
                        }
                        else
                        {
                            m_bProductInformationResultOK = false;
                        }
                    }

                    // Same rule as the system configuration branch: fields are stored only after a
                    // result code of zero has been seen in this response.
                    if (m_bProductInformationResultOK)
                    {
                        if (readResult.m_strGroupName == "Model Name" && readResult.m_strName == "型式名")
                        {
                            this.m_hSetupData.m_strModelName = readResult.m_strData;
                        }
                        else if (readResult.m_strGroupName == "Model Name" && readResult.m_strName == "仕向地情報")
                        {

                        }
                        else if (readResult.m_strGroupName == "WLAN I/F Information" && readResult.m_strName == "MAC Address")
                        {

                        }
                        else if (readResult.m_strGroupName == "WLAN I/F Information" && readResult.m_strName == "対応規格")
                        {
                            this.m_hSetupData.m_uWLANPlan = readResult.m_uData;
                        }
                    }
                }
            }

            // The beacon event is raised on the thread that raised the transaction event, after
            // all parsing is done.
            if (bReceivedBeacon)
            {
                if (BeaconReceived != null)
                {
                    BeaconReceived(this, new BeaconReceivedEventArgs());
                }
            }

            // Setting the flag under the lock releases SystemConfigurationUploadRequest's poll
            // loop.
            if (bSystemConfigurationLoaded)
            {
                lock (m_objLock)
                {
                    this.m_bSystemConfigurationLoaded = true;
                }
            }

            if (bProductInformationLoaded)
            {
                lock (m_objLock)
                {
                    this.m_bProductInformationLoaded = true;
                }
            }
        }

        private void OnZALVEVELSerialGetPortsEnd(object obj, ZALVEVELEventArgs e)
        {
            lock (m_lockConnectionCheck)
            {
                this.m_bGetPortsEnd = true;
            }
        }

        /// <summary>
        /// USB接続状態の確認
        /// </summary>
        /// <returns></returns>
        public Boolean CheckUSBConnection()
        {
            // Blocks the calling thread until the first enumeration event arrives; there is no
            // timeout.
            while (true)
            {
                lock (m_lockConnectionCheck)
                {
                    if (this.m_bUSBEnumerationCompleted)
                    {
                        break;
                    }
                }
                Task.Delay(1);
            }

            Boolean b_flag = false;

            // The result comes from USBManager's own connection state, not from the connect or
            // disconnect events.
            if (m_hUSBManager.isConnected() == true)
            {
                b_flag = true;
            }

            return b_flag;
        }

        /// <summary>
        /// USB接続状態の確認とシリアルポートの確認
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ConnectSerialPort()
        {
            // If the port is already open, this returns true without listing ports or touching the
            // keep-alive flag.
            if (m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.SERIAL) == true)
            {
                return true;
            }

            // Cleared so that only transactions received after this point set it again.
            m_bKeepAliveReceived = false;

            lock (m_lockConnectionCheck)
            {
                this.m_bGetPortsEnd = false;
            }

            // If the port opened while the flags were being reset, listing is marked done and the
            // method reports success.
            if (m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.SERIAL))
            {
                lock (m_lockConnectionCheck)
                {
                    this.m_bGetPortsEnd = true;
                }
                return true;
            }

            // The port listing runs on its own task. Its end is signalled by
            // OnZALVEVELSerialGetPortsEnd setting m_bGetPortsEnd.
            new Task(() =>
            {
                // RequestSerialPorts is async void, so this task ends at its first await. The end
                // of the listing is seen only through m_bGetPortsEnd.
                RequestSerialPorts();
            }).Start();

            // No timeout; this depends on GetPorts raising ZALVEVELSerialGetPortsEnd.
            while (true)
            {
                lock (m_lockConnectionCheck)
                {
                    if (this.m_bGetPortsEnd)
                    {
                        break;
                    }
                }
                await Task.Delay(1);
            }

            // An empty port list leaves nothing to try, so this returns false without calling
            // Open_Serial.
            if (m_hZALVEVELComm.SerialPorts.Count == 0)
            {
                return false;
            }

            bool bRet = false;
            try
            {
                // The saved port is tried first. If none is saved or it fails, each listed port is
                // tried in order until one opens. With a saved COM5 that fails and a list of COM3
                // and COM5, COM3 is tried next, then COM5 again.
                if (m_hSetupData.m_strComport != "")
                {
                    bRet = await m_hZALVEVELComm.Open_Serial(m_hSetupData.m_strComport);
                }
                if (bRet == false)
                {
                    foreach (var port in m_hZALVEVELComm.SerialPorts)
                    {
                        bRet = await m_hZALVEVELComm.Open_Serial(port);
                        if (bRet)
                        {
                            break;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception from opening is reported as false, not passed to the caller.
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// シリアルポート一覧の取得
        /// </summary>
        private async void RequestSerialPorts()
        {
            // Completion is signalled by the ZALVEVELSerialGetPortsEnd event, not by this method
            // returning.
            await m_hZALVEVELComm.GetPorts();
        }

        /// <summary>
        /// システムコンフィグの取得リクエストとレスポンス
        /// </summary>
        /// <returns></returns>
        public Boolean SystemConfigurationUploadRequest()
        {
            // Both flags are reset before sending, so a response left over from an earlier call
            // cannot satisfy this one.
            m_bSystemConfigurationLoaded = false;
            m_bSystemConfigurationResultOK = false;
            // Sending on a separate task lets the poll loop start at once; the reply arrives
            // through OnZALVEVELTransactionReceived.
            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) System Configuration Upload Request");

                Debug.WriteLine("System Configuration Upload Request Send OK");
            }).Start();

            Stopwatch sw = new Stopwatch();
            sw.Start();

            bool bResult = false;

            while (true)            {

                lock (m_objLock)
                {
                    bResult = this.m_bSystemConfigurationLoaded;
                }

                if (bResult == true)
                {
                    Debug.WriteLine("System Configuration Upload Response OK");
                    break;
                }

                // CommonUtil.g_iTimeoutCount is read as seconds. With a value of 5, the loop gives
                // up after 5 seconds and the method returns false.
                if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount) 
                {
                    break;
                }

                Task.Delay(1);
            }

            // The result is true only if a response arrived and its result code was zero. After a
            // timeout, bResult is already false.
            bResult &= m_bSystemConfigurationResultOK;

            return bResult;
        }

        /// <summary>
        /// 製品情報の取得リクエストとレスポンス
        /// </summary>
        /// <returns></returns>
        public Boolean ProductInformationUploadRequest()
        {
            // Reset first, as in SystemConfigurationUploadRequest, so only a response to this
            // request can end the wait.
            m_bProductInformationLoaded = false;
            m_bProductInformationResultOK = false;

            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) Product Information Upload Request");

                Debug.WriteLine("Product Information Upload Request Send OK");
            }).Start();

            Stopwatch sw = new Stopwatch();
            sw.Start();

            bool bResult = false;

            while (true)
            {

                lock (m_objLock)
                {
                    bResult = this.m_bProductInformationLoaded;
                }

                if (bResult == true)
                {
                    Debug.WriteLine("Product Information Upload Response OK");
                    break;
                }


                if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount) 
                {
                    break;
                }

                Task.Delay(1);
            }

            // The result is true only if the response arrived in time and carried a zero result
            // code. The parsed fields are then in the setup data.
            bResult &= m_bProductInformationResultOK;


            return bResult;
        }

        /// <summary>
        /// 基本設定画面表示用の設定を取得する
        /// </summary>
        /// <returns></returns>
        public Boolean LoadSettings_NotCorrespond()
        {
            // Both LoadSettings variants run only the product information request and return its
            // result.
            return ProductInformationUploadRequest();
        }

        /// <summary>
        /// 基本設定画面表示用の設定を取得する
        /// </summary>
        /// <returns></returns>
        public Boolean LoadSettings_Correspond()
        {
            return ProductInformationUploadRequest();
        }
    }


    public enum DHCPSetting
    {
        Not_Use = 0,
        /// <summary>
        /// AutoSetting is 0xFF (255), not 1, so code that casts raw values must not assume the
        /// members are consecutive.
        /// </summary>
        AutoSetting = 0xFF,
    }

    public enum WLANSetting
    {
        Not_Use = 0,
        Use = 1,
    }

    public enum WLAN_CRYPTOTYPE
    {
        Not_Use = 0,
        /// <summary>
        /// The numbering skips 1 and 2, so only 0, 3 and 4 map to named members.
        /// </summary>
        WPA_PSK_TKIP = 3,
        WPA2_PSK_AES = 4,
    }

    public enum ECToolUSBCommStatus
    {
        Disconnected = 0,
        CommFailed = 1,
    }    
}
