/*
 * Singleton that keeps a USB virtual serial link to the device alive and runs a one-time device
 * check. The private constructor subscribes to USBManager events and starts an endless Polling
 * loop. Once the XML setup is loaded, each tick does one of three things: it retries ConnectSerial
 * while USB comm is closed, reconciles the saved COM port name with the open port, or closes the
 * port when keep-alives stop arriving. CallCheckUSBDevice runs CheckUSBDevice, which picks one of
 * three callbacks from a controller ID comparison. Progress flags sit behind separate locks, and
 * LetResetUSBConnectStatus clears them all so both entry points can run again.
 */
using System;
using ECToolLibrary;
using static ECToolSetup.Codes.ECToolCommonUtil;
using static ECToolLibrary.CommonUtil;
using System.Threading.Tasks;
using System.Diagnostics;

namespace ECToolSetup.Codes
{
    class ECToolUSBConnection
    {
        public delegate void USBConnectionEventHandler(object sender, USBConnectionEventArgs e);
        public delegate void USBDeviceConnectionAction();
        /// <summary>
        /// When false, OnUSBConnected does not forward the event to USBConnected subscribers.
        /// </summary>
        public bool bUseConnectEvent = false;

        public event USBConnectionEventHandler USBConnected;
        public event USBConnectionEventHandler LoadingScreenOn;
        public event USBConnectionEventHandler LoadingScreenOff;
        public event USBConnectionEventHandler USBDisconnected;

        private USBManager m_hUSBManager = USBManager.GetInstance();
        private ECToolSetupData m_hSetupData = ECToolSetupData.GetInstance();
        private ECToolUSBCommonFunctions m_hUSBFunctions = ECToolUSBCommonFunctions.GetInstance();
        private ECToolCommonCommFunctions m_hCommonCommFunctions = ECToolCommonCommFunctions.GetInstance();
        private ZALVEVELComm m_hZALVEVELComm = ZALVEVELComm.GetInstance();

        object m_objLock = new object();
        /// <summary>
        /// m_objLock_USB3 guards m_bCheckUSBDeviceCalled and m_objLock_USB2 guards
        /// m_bSerialConnectionCalled.
        /// </summary>
        object m_objLock_USB3 = new object();
        object m_objLock_USB2 = new object();

        /// <summary>
        /// These flags are set on entry by CallCheckUSBDevice and ConnectSerial and cleared by
        /// LetResetUSBConnectStatus; the serial flag is also cleared when a ConnectSerial attempt
        /// fails.
        /// </summary>
        bool m_bCheckUSBDeviceCalled = false;
        bool m_bSerialConnectionCalled = false;

        /// <summary>
        /// The static initializer creates the instance, so polling has already started by the time
        /// GetInstance first returns.
        /// </summary>
        private static ECToolUSBConnection m_hInstance = new ECToolUSBConnection();
        private ECToolUSBConnection()
        {
            m_hUSBManager.USBConnected += OnUSBConnected;
            m_hUSBManager.USBDisconnected += OnUSBDisconnected;
            // Polling never returns, and the task from Task.Run is not kept.
            Task.Run(() =>
            {
                Polling();
            });
        }

        public static ECToolUSBConnection GetInstance()
        {
            return m_hInstance;
        }

        /// <summary>
        /// Returns at once if a check has already run since the last reset. Otherwise it marks the
        /// check as called and runs CheckUSBDevice on the thread pool, so all the actions run off
        /// the caller's thread.
        /// </summary>
        public async Task CallCheckUSBDevice(USBDeviceConnectionAction IN_pAction1, USBDeviceConnectionAction IN_pAction2, USBDeviceConnectionAction IN_pAction3, USBDeviceConnectionAction IN_pAfterAction = null)
        {
            bool bCalled = false;
            lock (m_objLock_USB3)
            {
                bCalled = m_bCheckUSBDeviceCalled;
            }
            if (bCalled) return;

            lock (m_objLock_USB3)
            {
                m_bCheckUSBDeviceCalled = true;
            }
            await Task.Run(() => {
                CheckUSBDevice(IN_pAction1, IN_pAction2, IN_pAction3, IN_pAfterAction);
            });
        }

        /// <summary>
        /// The flag is tested and set inside one lock, so a concurrent second caller gets false at
        /// once. After a success the flag stays true and blocks later calls until a reset; after a
        /// failure it is cleared so the next polling tick can retry.
        /// </summary>
        public async Task<bool> ConnectSerial()
        {
            lock (m_objLock_USB2)
            {
                if (m_bSerialConnectionCalled)
                {
                    Debug.WriteLine("ConnectSerial Rejected");
                    return false;
                }
                m_bSerialConnectionCalled = true;
            }

            Debug.WriteLine("ConnectSerial Invoked.");

            bool bRet = false;

            bRet = await m_hUSBFunctions.ConnectSerialPort();
            if(bRet == false)
            {
                lock (m_objLock_USB2)
                {
                    m_bSerialConnectionCalled = false;
                }
                Debug.WriteLine("ConnectSerial Failed");
                return bRet;
            }
            Debug.WriteLine("ConnectSerial Succeeded");
            return bRet;
        }

        async void Polling()
        {
            while (true)
            {
                if (m_hSetupData.GetXMLLoadingStatus())
                {
                    // A true serial flag while the port is closed means an earlier attempt was
                    // admitted, so state is reset and listeners are notified before a fresh
                    // attempt.
                    if (!m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.COMM_USB))
                    {
                        bool bConnectSerial = false;
                        lock (m_objLock_USB2)
                        {
                            bConnectSerial = m_bSerialConnectionCalled;
                        }
                        if (bConnectSerial)
                        {
                            LetResetUSBConnectStatus(); //仮想COMポートのオープン中にUSB抜線が発生した際
                            USBDisconnected?.Invoke(this, null);
                        }
                        // Returns false immediately if another attempt holds the flag, and is
                        // retried every tick while the port stays closed.
                        await ConnectSerial();
                    }
                    else
                    {
                        // The port that is open differs from the port name saved in the setup
                        // data.
                        if (!m_hZALVEVELComm.ConnectingPortName.Equals(m_hSetupData.m_strComport))
                        {
                            if (m_hSetupData.m_strComport == "")
                            {
                                //ポート名が無い→初めてのUSB接続or他のパソコンから持ってきたsetup.xml
                            }
                            else if (m_hZALVEVELComm.SerialPorts.IndexOf(m_hSetupData.m_strComport) == -1)
                            {
                                // The saved port no longer appears in SerialPorts, so the
                                // currently connected name is adopted as the saved one.
                                m_hSetupData.m_strComport = m_hZALVEVELComm.ConnectingPortName;
                            }
                            else
                            {   //Windowsのポート番号バグにより、ポート番号のみではアプリを起動し直した時に
                                //PCを差し替えたのか、WindowsがCOMポートを差し替えたのか判断できなかった
                                await Task.Delay(20);
                                // The saved port still exists, so the open port is closed instead
                                // of overwriting the saved name.
                                m_hZALVEVELComm.Close_Serial(true);
                            }
                        }
                        else
                        {
                            // Keep-alive timeout check, made only after at least one keep-alive
                            // has arrived. With g_iTimeoutCount = 5, a last keep-alive at t=100 s
                            // and a tick at t=105 s, the gap of 5 is at least 5, so the port is
                            // closed.
                            int iTO_Count = CommonUtil.g_iTimeoutCount;
                            DateTime dt = DateTime.Now;
                            lock (m_hUSBFunctions.m_objLock_KeepAlive)
                            {
                                if (m_hUSBFunctions.m_bKeepAliveReceived)
                                {
                                    if ((dt - m_hUSBFunctions.m_dt_LastKeepAlive).TotalSeconds >= iTO_Count)
                                    {
                                        // Clearing m_bKeepAliveReceived stops the same timeout
                                        // from firing again on every tick. With
                                        // m_bCheckUSBConnectProcess false, IsUSBConnectProcessOK
                                        // reports false.
                                        m_hZALVEVELComm.Close_Serial(true);
                                        m_hUSBFunctions.m_bKeepAliveReceived = false;
                                        m_bCheckUSBConnectProcess = false;
                                        USBDisconnected?.Invoke(this, null);
                                    }
                                }
                            }
                        }
                    }
                }
                // The 100 ms wait also applies while the XML is not yet loaded.
                await Task.Delay(m_iPollingInterval);
            }
        }

        /// <summary>
        /// Raises USBConnected with null arguments, and only when bUseConnectEvent is set.
        /// </summary>
        void OnUSBConnected(object obj, USBManagerEventArgs e)
        {
            if(bUseConnectEvent && USBConnected != null)
            {
                USBConnected(this, null);
            }
        }

        void OnUSBDisconnected(object obj, USBManagerEventArgs e)
        {

        }

        /// <summary>
        /// Only if ConfirmConnection succeeds over USB does it mark the process OK and choose a
        /// callback. IN_pAction1 runs when no controller ID loads from the XML, IN_pAction2 runs on
        /// an ID mismatch, and IN_pAction3 runs after a time notification on a match. If the
        /// configuration upload request fails, neither action 2 nor action 3 runs. The loading
        /// screen is turned off and the after-action runs whether or not the connection was
        /// confirmed.
        /// </summary>
        void CheckUSBDevice(USBDeviceConnectionAction IN_pAction1, USBDeviceConnectionAction IN_pAction2, USBDeviceConnectionAction IN_pAction3, USBDeviceConnectionAction IN_pAfterAction = null)
        {
            if (LoadingScreenOn != null)
                LoadingScreenOn(this, null);

            if (m_hCommonCommFunctions.ConfirmConnection(ZALVEVELComm_Type.COMM_USB))
            {
                lock (m_lockUSBConnectProcess)
                {
                    m_bCheckUSBConnectProcess = true;
                }
                // Public flag set on each confirmed connection; nothing in this class clears it.
                m_bNeedBeaconReturn = true;
                if (m_hSetupData.LoadControllerID())
                {
                    //接続した機器のIDが点検するアプリで保持しているIDと一致するかチェック
                    if (m_hUSBFunctions.SystemConfigurationUploadRequest())
                    {
                        if (m_hSetupData.m_uApp_ControllerID == m_hSetupData.m_uDevice_ControllerID)
                        {
                            //時刻通知
                            m_hCommonCommFunctions.TimeNotification(m_hSetupData.m_uApp_ControllerID);

                            //IDが一致する場合、最新のパラメータ群が送信される事を期待
                            IN_pAction3();
                        }
                        else
                        {
                            //IDが一致しない場合
                            IN_pAction2();
                        }
                    }
                }
                else
                {
                    //XMLからIDをロードできなかった場合、初めて接続する機器の可能性があるため下記処理を実施
                    IN_pAction1();
                }
                // Finished is set whenever the connection was confirmed, even if no callback ran.
                lock(m_lockCheckUSBDeviceFinished)
                {
                    m_bCheckUSBConnectProcessFinished = true;
                }
            }

            if (LoadingScreenOff != null)
                LoadingScreenOff(this, null);

            if (IN_pAfterAction != null)
                IN_pAfterAction();
        }

        /// <summary>
        /// These two flags are read through IsUSBConnectProcessOK and IsUSBConnectProcessFinished.
        /// </summary>
        bool m_bCheckUSBConnectProcess = false;
        bool m_bCheckUSBConnectProcessFinished = false;

        object m_lockUSBConnectProcess = new object();
        object m_lockCheckUSBDeviceFinished = new object();

        public bool IsUSBConnectProcessOK()
        {
            bool bRet = false;
            lock(m_lockUSBConnectProcess)
            {
                bRet = m_bCheckUSBConnectProcess;
            }
            return bRet;
        }

        public bool IsUSBConnectProcessFinished()
        {
            bool bRet = false;
            lock (m_lockCheckUSBDeviceFinished)
            {
                bRet = m_bCheckUSBConnectProcessFinished;
            }
            return bRet;
        }

        /// <summary>
        /// Clears all four flags, each under its own lock, which re-enables both CallCheckUSBDevice
        /// and ConnectSerial. Polling calls this when it finds the port closed after a serial
        /// attempt was admitted.
        /// </summary>
        public void LetResetUSBConnectStatus()
        {
            lock (m_objLock_USB3)
            {
                m_bCheckUSBDeviceCalled = false;
            }

            lock (m_lockUSBConnectProcess)
            {
                m_bCheckUSBConnectProcess = false;
            }

            lock (m_lockCheckUSBDeviceFinished)
            {
                m_bCheckUSBConnectProcessFinished = false;
            }

            lock (m_objLock_USB2)
            {
                m_bSerialConnectionCalled = false;
            }
        }

        public bool m_bNeedBeaconReturn = false;

        /// <summary>
        /// Milliseconds passed to Task.Delay between polling ticks.
        /// </summary>
        const int m_iPollingInterval = 100;
    }
}
