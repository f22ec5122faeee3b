/*
 * Singleton holding the manager's shared state and its SQLite storage. Connect and disconnect
 * events from ZALVEVELComm and the USB connection create or drop per-link candidates and
 * disconnect the matching panel. ECTool.db supplies the panels (t_panel_setting), the PLC settings
 * (t_plc_data, t_plc_sequence) and the per-device counters (t_ectool_mng). Tightening results wait
 * in m_listNewTighteningData until SaveNewTighteningData writes them to the device's own database.
 * Each saved result gets a pending sensor-transition row that later calls read, extend, mark or
 * delete. Pages learn about changes through the five events declared here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ECToolLibrary;
using Microsoft.Data.Sqlite;

namespace ECToolManager.Codes
{
    /// <summary>
    /// マネージャー全体の状態：アプリのコントローラID、パネル（最大 8 枠）と機器の対応、接続候補、
    /// パネルイベント、SQLite（ECTool.db と機器ごとの締付データベース）の読み書き
    /// </summary>
    public class ECToolDeviceManager
    {
        #region イベント
        public delegate void ECToolManagerPanelPopulateEventHandler(object sender, ECToolPopulatePanelEventArgs e);
        public delegate void ECToolManagerPanelDisconnectedEventHandler(object sender, ECToolPanelDisconnectedEventArgs e);
        public delegate void ECToolManagerPanelOverEventHandler(object sender, ECToolPanelOverEventArgs e);
        public delegate void ECToolManagerCIDMissmatchEventHandler(object sender, ECToolCIDMissmatchEventArgs e);
        /// <summary>
        /// Unlike the other handlers, this one receives no event args.
        /// </summary>
        public delegate void ECToolManagerPanelSemiAutoFailureEventHandler(object sender);

        /// <summary>
        /// Each Raise method invokes its event synchronously on the caller's thread, so UI handlers
        /// have to marshal to the dispatcher themselves.
        /// </summary>
        public event ECToolManagerPanelPopulateEventHandler PanelPopulateEvent;
        public event ECToolManagerPanelDisconnectedEventHandler PanelDisconnectedEvent;
        public event ECToolManagerPanelOverEventHandler PanelOverEvent;
        public event ECToolManagerCIDMissmatchEventHandler CIDMissmatchEvent;
        public event ECToolManagerPanelSemiAutoFailureEventHandler PanelSemiAutoFailureEvent;
        #endregion

        #region 静的メンバ変数＆インスタンスの取得
        /// <summary>
        /// Built during type initialization, which runs InitPLCData through the private
        /// constructor, so the PLC list has 4 entries of 8 rows before GetInstance first returns.
        /// </summary>
        private static ECToolDeviceManager m_hInstance = new ECToolDeviceManager();

        /// <summary>
        /// Singletonのインスタンスを取得する
        /// </summary>
        public static ECToolDeviceManager GetInstance()
        {
            return m_hInstance;
        }
        #endregion

        #region メンバ変数
        /// <summary>
        /// LAN の EC tool が接続する TCP サーバーのポート（コードのどこにも番号がないため、ここで決める）と接続数（パネル枠数）
        /// </summary>
        public const int c_iTCPServerPort = 50000;
        public const int c_iTCPClients = 8;

        // アプリに設定したコントローラID・名称（LocalFolder\ECTool.xml）
        public uint m_uApp_ControllerID;
        /// <summary>
        /// Stays empty until LoadControllerID finds a Controller_Name element. SaveContollerID
        /// writes it back to ECTool.xml.
        /// </summary>
        public string m_strApp_ControllerName = "";
        // 最後に拒否したコントローラのID（ID不一致ダイアログ用）
        public uint m_uControllerID;
        public int m_iCurrentTappedPanelNum;

        /// <summary>
        /// Holds the panels loaded for one controller, with 0-based m_iPosition. GetPanelData
        /// clears and refills it, and Disconnect with IN_bPanelDeleted removes entries.
        /// </summary>
        public List<ECToolPanel> m_listPanelData = new List<ECToolPanel>();
        public List<ECToolDevice> m_listDevice = new List<ECToolDevice>();
        /// <summary>
        /// OnUSBDisconnected only disconnects this device's panel while that panel still points to
        /// this same object.
        /// </summary>
        public ECToolDevice m_pUSBDevice;
        // まだ保存していない締付結果（SaveNewTighteningData が保存して空にする）
        public List<ECToolTighteningData> m_listNewTighteningData = new List<ECToolTighteningData>();
        // PLC 設定 4 件 × 機種・シーケンス 8 行
        public List<ECToolPLCData> m_listPLCData = new List<ECToolPLCData>();

        // シリアル回線の候補と、TCP 接続（外部番号）ごとの候補
        private ECToolClientCandidate m_pSerialCandidate;
        /// <summary>
        /// Keyed by the external connection number from the event. A new TCP connection on the same
        /// number replaces the stored entry.
        /// </summary>
        private Dictionary<int, ECToolClientCandidate> m_dicTCPCandidate = new Dictionary<int, ECToolClientCandidate>();
        /// <summary>
        /// Makes Open_TCP subscribe only once, so repeated calls do not add duplicate handlers.
        /// </summary>
        private bool m_bEventHooked;
        /// <summary>
        /// Keys (folder, controller, device) of tightening databases whose tables were created in
        /// this run. See InitTighteningDB.
        /// </summary>
        private HashSet<string> m_setTighteningDB = new HashSet<string>();
        /// <summary>
        /// Guards m_pSerialCandidate and m_dicTCPCandidate.
        /// </summary>
        private object m_objLock = new object();
        #endregion

        private ECToolDeviceManager()
        {
            InitPLCData();
        }

        #region 起動・接続
        /// <summary>
        /// ECTool.db にマネージャーの表を作る（無ければ）
        /// </summary>
        public void InitDB()
        {
            // Every statement uses IF NOT EXISTS, so InitDB can run on every launch. Its key
            // (CONTROLLER_ID, POSITION) allows one device per slot per controller, with POSITION
            // stored 1-based.
            DBManager.DoNonQuery("CREATE TABLE IF NOT EXISTS `t_panel_setting` (`CONTROLLER_ID` int NOT NULL, `DEVICE_ID` int NOT NULL, `POSITION` int NOT NULL, PRIMARY KEY(`CONTROLLER_ID`, `POSITION`));");
            // Columns 4-7 default to 0, which the Get methods below read as no saved state.
            DBManager.DoNonQuery("CREATE TABLE IF NOT EXISTS `t_ectool_mng` (`DEVICE_ID` int NOT NULL, `DEVICE_DESCRIPTION1` text, `DEVICE_DESCRIPTION2` text, `MAC_ADDRESS` text, `OPERATING_STATE` int DEFAULT 0, `REQUEST_SEQUENCE_ID` int DEFAULT 0, `JOB_SHIFT_PROGRESS_COUNTER_NOW` int DEFAULT 0, `JOB_SHIFT_PROGRESS_COUNTER_ALL` int DEFAULT 0, PRIMARY KEY(`DEVICE_ID`));");
            DBManager.DoNonQuery("CREATE TABLE IF NOT EXISTS `t_plc_data` (`PLC_NO` int NOT NULL, `VEHICLE_ID` text, `PROCESS_ID` text, PRIMARY KEY(`PLC_NO`));");
            DBManager.DoNonQuery("CREATE TABLE IF NOT EXISTS `t_plc_sequence` (`PLC_NO` int NOT NULL, `NO` int NOT NULL, `DEVICE_ID` text, `SEQUENCE_ID` text, PRIMARY KEY(`PLC_NO`, `NO`));");
        }

        /// <summary>
        /// LAN の EC tool 用 TCP サーバーを開き、接続ごとに候補を作るよう ZALVEVELComm と USB 接続のイベントを受ける
        /// </summary>
        public bool Open_TCP(int IN_iPort, int IN_iClients)
        {
            ZALVEVELComm hComm = ZALVEVELComm.GetInstance();
            if (!m_bEventHooked)
            {
                m_bEventHooked = true;
                hComm.ZALVEVELConnected += OnZALVEVELConnected;
                hComm.ZALVEVELDisconnected += OnZALVEVELDisconnected;
                // The USB disconnect handler is attached here too, so USB disconnects reach panels
                // only once Open_TCP has run.
                ECToolManagerUSBConnection.GetInstance().USBDisconnected += OnUSBDisconnected;
            }
            // Returns what ZALVEVELComm.Open_TCP reports. The handlers stay attached even when it
            // returns false.
            return hComm.Open_TCP(IN_iPort, IN_iClients);
        }

        private void OnZALVEVELConnected(object sender, ZALVEVELEventArgs e)
        {
            lock (m_objLock)
            {
                if (e.m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    // シリアル回線の候補は 1 つ（失敗しても次の Beacon を待ち続ける）
                    if (m_pSerialCandidate == null)
                    {
                        m_pSerialCandidate = new ECToolClientCandidate(ZALVEVELComm_Type.SERIAL, e.m_strPort);
                    }
                    // The existing candidate is kept and only its port is refreshed, so a port
                    // change reaches it without creating a new object.
                    m_pSerialCandidate.m_strComPort = e.m_strPort;
                }
                else
                {
                    // Each TCP connect creates a fresh candidate for its external number.
                    m_dicTCPCandidate[e.m_iExternalNum] = new ECToolClientCandidate(ZALVEVELComm_Type.TCP, e.m_iExternalNum);
                }
            }
        }

        private void OnZALVEVELDisconnected(object sender, ZALVEVELEventArgs e)
        {
            // Only TCP disconnects are handled here, and the serial candidate stays in place.
            if (e.m_CommType != ZALVEVELComm_Type.TCP) return;
            lock (m_objLock)
            {
                if (m_dicTCPCandidate.TryGetValue(e.m_iExternalNum, out ECToolClientCandidate pCandidate))
                {
                    // Unregistered and removed while the lock is held.
                    pCandidate.UnregisterEvent();
                    m_dicTCPCandidate.Remove(e.m_iExternalNum);
                }
            }
            // Searched outside the lock. The connected panel whose TCP device uses this external
            // number is disconnected but keeps its device and its t_panel_setting row.
            ECToolPanel pPanel = m_listPanelData.FirstOrDefault(p => p.m_bConnected && p.m_pDevice != null
                && p.m_pDevice.m_CommType == ZALVEVELComm_Type.TCP && p.m_pDevice.m_iTCPNum == e.m_iExternalNum);
            if (pPanel != null) Disconnect(pPanel.m_iPosition, false, false, false);
        }

        private void OnUSBDisconnected(object sender, ECToolManagerUSBConnectionEventArgs e)
        {
            ECToolPanel pPanel = m_pUSBDevice?.m_pPanel;
            // The identity check keeps a stale USB event from disconnecting a panel that has since
            // been given another device.
            if (pPanel != null && pPanel.m_bConnected && pPanel.m_pDevice == m_pUSBDevice)
            {
                Disconnect(pPanel.m_iPosition, false, false, false);
            }
        }

        /// <summary>
        /// パネルの接続を切る。IN_bReleaseDevice は機器をパネルから外す（USB の機器が入れ替わったとき）、
        /// IN_bPanelDeleted はパネル（t_panel_setting の行）を削除する
        /// </summary>
        public void Disconnect(int IN_iPanelPos, bool IN_bReleaseDevice, bool IN_bPanelDeleted, bool IN_bDeleteDeviceInfo)
        {
            // An unknown position skips the panel work, but PanelDisconnectedEvent is still
            // raised.
            ECToolPanel pPanel = m_listPanelData.FirstOrDefault(p => p.m_iPosition == IN_iPanelPos);
            if (pPanel != null)
            {
                bool bConnected = pPanel.m_bConnected;
                pPanel.m_bConnected = false;
                // The device's Disconnect runs only if the panel was connected before this call,
                // so a second Disconnect for the same panel does not repeat it.
                if (pPanel.m_pDevice != null && bConnected)
                {
                    pPanel.m_pDevice.Disconnect();
                }
                if (IN_bReleaseDevice)
                {
                    // Releasing only clears the reference. The panel entry and its row stay unless
                    // IN_bPanelDeleted is also set.
                    pPanel.m_pDevice = null;
                }
                if (IN_bPanelDeleted)
                {
                    // The row is matched by the panel's own controller ID and by position + 1,
                    // because rows use 1-8 while m_iPosition uses 0-7; e.g. panel 0 deletes
                    // POSITION 1.
                    DBManager.DoNonQuery("DELETE FROM `t_panel_setting` WHERE `CONTROLLER_ID` = @cid AND `POSITION` = @pos;",
                        new SqliteParameter("@cid", pPanel.m_uControllerID), new SqliteParameter("@pos", IN_iPanelPos + 1));
                    // Removed from the list whether or not the DELETE succeeded.
                    m_listPanelData.Remove(pPanel);
                }
            }
            // Raised after the state change. The position and both flags go through unchanged for
            // the handler to act on.
            PanelDisconnectedEvent?.Invoke(this, new ECToolPanelDisconnectedEventArgs(IN_iPanelPos, IN_bPanelDeleted, IN_bDeleteDeviceInfo));
        }
        #endregion

        #region パネルイベント
        /// <summary>
        /// 999 はパネルタイトルだけの更新
        /// </summary>
        public void RaisePanelPopulateEvent(int IN_iPanelPos)
        {
            // The position goes through unchanged and is not range-checked here.
            PanelPopulateEvent?.Invoke(this, new ECToolPopulatePanelEventArgs(IN_iPanelPos));
        }

        public void RaiseCIDMissmatchEvent()
        {
            CIDMissmatchEvent?.Invoke(this, new ECToolCIDMissmatchEventArgs());
        }

        public void RaisePanelOverEvent()
        {
            PanelOverEvent?.Invoke(this, new ECToolPanelOverEventArgs());
        }

        public void RaisePanelSemiAutoFailureEvent()
        {
            PanelSemiAutoFailureEvent?.Invoke(this);
        }
        #endregion

        #region 設定（ECTool.xml・パネル・PLC）
        /// <summary>
        /// LocalFolder\ECTool.xml からコントローラID・名称・COM ポートを読み、USB のポーリングを始めさせる
        /// </summary>
        public bool LoadControllerID()
        {
            bool bRet = false;
            ECToolManagerUSBConnection hUSBConnection = ECToolManagerUSBConnection.GetInstance();
            try
            {
                // A missing or malformed file, or a missing value attribute, ends in the catch
                // with false. Fields assigned before the error keep their new values, and the rest
                // stay as they were.
                XElement hRoot = XDocument.Load(Path.Combine(CommonUtil.g_szWorkPath, "ECTool.xml")).Root;
                XElement hID = hRoot.Element("Controller_ID");
                XElement hName = hRoot.Element("Controller_Name");
                XElement hPort = hRoot.Element("COMPort");
                // Parsed as uint, so a non-numeric or negative ID throws before the name and port
                // are read.
                if (hID != null) m_uApp_ControllerID = uint.Parse(hID.Attribute("value").Value);
                if (hName != null) m_strApp_ControllerName = hName.Attribute("value").Value;
                if (hPort != null) hUSBConnection.m_strComport = hPort.Attribute("value").Value;
                // Success needs both ID and name. COMPort is optional and does not affect the
                // result.
                bRet = hID != null && hName != null;
            }
            catch (Exception)
            {
                bRet = false;
            }
            // 読込が終わったこと（成否は問わない）を知らせる
            lock (hUSBConnection.m_objLock_XMLSetting)
            {
                // Set under the USB connection's lock after m_strComport was assigned, whether or
                // not reading succeeded.
                hUSBConnection.m_bXMLSettingLoaded = true;
            }
            return bRet;
        }

        /// <summary>
        /// LocalFolder\ECTool.xml にコントローラID・名称・COM ポートを書く
        /// </summary>
        public void SaveContollerID()
        {
            try
            {
                // Rewrites the whole file with all three values, using the element names
                // LoadControllerID reads. Errors such as an unwritable folder are ignored.
                new XElement("ECTool",
                    new XElement("Controller_ID", new XAttribute("value", m_uApp_ControllerID)),
                    new XElement("Controller_Name", new XAttribute("value", m_strApp_ControllerName)),
                    new XElement("COMPort", new XAttribute("value", ECToolManagerUSBConnection.GetInstance().m_strComport)))
                    .Save(Path.Combine(CommonUtil.g_szWorkPath, "ECTool.xml"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// t_panel_setting からコントローラのパネル配置を読み直す（POSITION 1-8 → m_iPosition 0-7）
        /// </summary>
        public void GetPanelData(uint IN_uControllerID)
        {
            // The list is cleared even if the query then fails, which leaves no panels.
            m_listPanelData.Clear();
            using (SqliteDataReader hReader = DBManager.DoQuery("SELECT `DEVICE_ID`, `POSITION` FROM `t_panel_setting` WHERE `CONTROLLER_ID` = @cid ORDER BY `POSITION`;",
                new SqliteParameter("@cid", IN_uControllerID)).QueryReader)
            {
                while (hReader.Read())
                {
                    // Example: a row with POSITION 3 becomes m_iPosition 2. Only the controller
                    // ID, device ID and position are filled.
                    m_listPanelData.Add(new ECToolPanel
                    {
                        m_uControllerID = IN_uControllerID,
                        m_uDeviceID = Convert.ToUInt32(hReader.GetInt64(0)),
                        m_iPosition = hReader.GetInt32(1) - 1
                    });
                }
            }
        }

        /// <summary>
        /// Builds 4 PLC entries of 8 rows. Rows are labeled "1" to "8", while their list indexes
        /// and the NO column use 0-7.
        /// </summary>
        private void InitPLCData()
        {
            m_listPLCData.Clear();
            for (int i = 0; i < 4; i++)
            {
                ECToolPLCData pData = new ECToolPLCData();
                for (int j = 1; j <= 8; j++)
                {
                    pData.m_listSequence.Add(new ECToolPLC_Sequence(j.ToString(), "", ""));
                }
                m_listPLCData.Add(pData);
            }
        }

        /// <summary>
        /// t_plc_data / t_plc_sequence から PLC 設定を読む（無い値は空）
        /// </summary>
        public void GetPLCData()
        {
            // Resets to empty defaults first, so entries missing from the tables come back empty
            // instead of keeping earlier values.
            InitPLCData();
            using (SqliteDataReader hReader = DBManager.DoQuery("SELECT `PLC_NO`, `VEHICLE_ID`, `PROCESS_ID` FROM `t_plc_data`;").QueryReader)
            {
                while (hReader.Read())
                {
                    int iPLC = hReader.GetInt32(0);
                    // A row whose PLC_NO is outside 0-3 is skipped instead of throwing.
                    if (iPLC < 0 || iPLC >= m_listPLCData.Count) continue;
                    // SavePLCData writes "" in place of null, so rows it stored always hold text
                    // here.
                    m_listPLCData[iPLC].m_strVehicleID = hReader.GetString(1);
                    m_listPLCData[iPLC].m_strProcessID = hReader.GetString(2);
                }
            }
            using (SqliteDataReader hReader = DBManager.DoQuery("SELECT `PLC_NO`, `NO`, `DEVICE_ID`, `SEQUENCE_ID` FROM `t_plc_sequence`;").QueryReader)
            {
                while (hReader.Read())
                {
                    int iPLC = hReader.GetInt32(0);
                    int iNo = hReader.GetInt32(1);
                    // Both indexes are checked against the current lists, so NO values outside 0-7
                    // are ignored.
                    if (iPLC < 0 || iPLC >= m_listPLCData.Count || iNo < 0 || iNo >= m_listPLCData[iPLC].m_listSequence.Count) continue;
                    m_listPLCData[iPLC].m_listSequence[iNo].m_strDeviceID = hReader.GetString(2);
                    m_listPLCData[iPLC].m_listSequence[iNo].m_strSequenceID = hReader.GetString(3);
                }
            }
        }

        /// <summary>
        /// PLC 設定を t_plc_data / t_plc_sequence に書く
        /// </summary>
        public void SavePLCData()
        {
            // Each save rewrites all 4 entries and 32 rows with INSERT OR REPLACE on their primary
            // keys: 36 statements, each on its own connection, with no transaction around them.
            for (int i = 0; i < m_listPLCData.Count; i++)
            {
                DBManager.DoNonQuery("INSERT OR REPLACE INTO `t_plc_data` (`PLC_NO`, `VEHICLE_ID`, `PROCESS_ID`) VALUES (@plc, @vid, @pid);",
                    new SqliteParameter("@plc", i), new SqliteParameter("@vid", m_listPLCData[i].m_strVehicleID ?? ""),
                    new SqliteParameter("@pid", m_listPLCData[i].m_strProcessID ?? ""));
                for (int j = 0; j < m_listPLCData[i].m_listSequence.Count; j++)
                {
                    ECToolPLC_Sequence pSequence = m_listPLCData[i].m_listSequence[j];
                    DBManager.DoNonQuery("INSERT OR REPLACE INTO `t_plc_sequence` (`PLC_NO`, `NO`, `DEVICE_ID`, `SEQUENCE_ID`) VALUES (@plc, @no, @dev, @seq);",
                        new SqliteParameter("@plc", i), new SqliteParameter("@no", j),
                        new SqliteParameter("@dev", pSequence.m_strDeviceID ?? ""), new SqliteParameter("@seq", pSequence.m_strSequenceID ?? ""));
                }
            }
        }
        #endregion

        #region t_ectool_mng
        /// <summary>
        /// 列 0-3（ID・説明・MAC）を書き、列 4-7 は残す
        /// </summary>
        public void SetEcToolManageTable(uint IN_uDeviceID, string IN_strDescription1, string IN_strDescription2, string IN_strMacAddress)
        {
            // The upsert only replaces the three text columns of an existing DEVICE_ID. A new row
            // gets 0 in columns 4-7 from their DEFAULT.
            DBManager.DoNonQuery("INSERT INTO `t_ectool_mng` (`DEVICE_ID`, `DEVICE_DESCRIPTION1`, `DEVICE_DESCRIPTION2`, `MAC_ADDRESS`) VALUES (@id, @d1, @d2, @mac) " +
                "ON CONFLICT(`DEVICE_ID`) DO UPDATE SET `DEVICE_DESCRIPTION1` = excluded.`DEVICE_DESCRIPTION1`, `DEVICE_DESCRIPTION2` = excluded.`DEVICE_DESCRIPTION2`, `MAC_ADDRESS` = excluded.`MAC_ADDRESS`;",
                new SqliteParameter("@id", IN_uDeviceID), new SqliteParameter("@d1", IN_strDescription1 ?? ""),
                new SqliteParameter("@d2", IN_strDescription2 ?? ""), new SqliteParameter("@mac", IN_strMacAddress ?? ""));
        }

        /// <summary>
        /// 0 is the value GetEcToolManage_RequestSequenceID reads as no saved sequence.
        /// </summary>
        public void InitEcToolManage_RequestSequenceID(uint IN_uDeviceID)
        {
            UpdateEcToolManage_RequestSequenceID(IN_uDeviceID, 0);
        }

        /// <summary>
        /// A total of 0 makes GetEcToolManage_JobShiftProgress report no saved progress.
        /// </summary>
        public void InitEcToolManage_JobShiftProgress(uint IN_uDeviceID)
        {
            UpdateEcToolManage_JobShiftProgress(IN_uDeviceID, 0, 0);
        }

        /// <summary>
        /// A plain UPDATE, so it writes nothing for a device that has no t_ectool_mng row yet.
        /// </summary>
        public void UpdateEcToolManage_RequestSequenceID(uint IN_uDeviceID, uint IN_uSequenceID)
        {
            DBManager.DoNonQuery("UPDATE `t_ectool_mng` SET `REQUEST_SEQUENCE_ID` = @seq WHERE `DEVICE_ID` = @id;",
                new SqliteParameter("@seq", IN_uSequenceID), new SqliteParameter("@id", IN_uDeviceID));
        }

        public void UpdateEcToolManage_JobShiftProgress(uint IN_uDeviceID, uint IN_uNow, uint IN_uAll)
        {
            DBManager.DoNonQuery("UPDATE `t_ectool_mng` SET `JOB_SHIFT_PROGRESS_COUNTER_NOW` = @now, `JOB_SHIFT_PROGRESS_COUNTER_ALL` = @all WHERE `DEVICE_ID` = @id;",
                new SqliteParameter("@now", IN_uNow), new SqliteParameter("@all", IN_uAll), new SqliteParameter("@id", IN_uDeviceID));
        }

        /// <summary>
        /// 前回実行していたシーケンスID（0 以外が残っていれば true）
        /// </summary>
        public bool GetEcToolManage_RequestSequenceID(uint IN_uDeviceID, ref uint OUT_uSequenceID)
        {
            // A missing row, NULL (read as 0) and 0 all return false and leave OUT_uSequenceID
            // unchanged.
            uint[] values = ReadEcToolManage(IN_uDeviceID, "`REQUEST_SEQUENCE_ID`");
            if (values == null || values[0] == 0) return false;
            OUT_uSequenceID = values[0];
            return true;
        }

        /// <summary>
        /// 前回の JobShift 進捗（全 Job 数が 0 以外で残っていれば true）
        /// </summary>
        public bool GetEcToolManage_JobShiftProgress(uint IN_uDeviceID, ref uint OUT_uNow, ref uint OUT_uAll)
        {
            uint[] values = ReadEcToolManage(IN_uDeviceID, "`JOB_SHIFT_PROGRESS_COUNTER_NOW`, `JOB_SHIFT_PROGRESS_COUNTER_ALL`");
            // Only the total is tested: now = 0 with all = 5 is reported as progress 0 of 5.
            if (values == null || values[1] == 0) return false;
            OUT_uNow = values[0];
            OUT_uAll = values[1];
            return true;
        }

        private uint[] ReadEcToolManage(uint IN_uDeviceID, string IN_strColumns)
        {
            // The column list becomes part of the SQL text, while the device ID is bound as a
            // parameter. Values come back in the listed order.
            using (SqliteDataReader hReader = DBManager.DoQuery("SELECT " + IN_strColumns + " FROM `t_ectool_mng` WHERE `DEVICE_ID` = @id;",
                new SqliteParameter("@id", IN_uDeviceID)).QueryReader)
            {
                if (!hReader.Read()) return null;
                // NULL becomes 0. Values are read as Int64 and converted, so a negative stored
                // value throws OverflowException.
                return Enumerable.Range(0, hReader.FieldCount).Select(i => hReader.IsDBNull(i) ? 0u : Convert.ToUInt32(hReader.GetInt64(i))).ToArray();
            }
        }
        #endregion

        #region 締付データ・センサ推移データ（機器ごとの締付データベース）
        /// <summary>
        /// A new DBManager is created for each call. The two ID strings select the file; e.g.
        /// device 5 under controller 1 gives Tightening_1_5.db.
        /// </summary>
        private DBManager TighteningDB(uint IN_uDeviceID, uint IN_uControllerID)
        {
            return new DBManager { m_strDeviceID = IN_uDeviceID.ToString(), m_strControllerID = IN_uControllerID.ToString() };
        }

        private SqliteDataReader TighteningQuery(uint IN_uDeviceID, string IN_strSQL, params SqliteParameter[] IN_Parameters)
        {
            // Always names the file after m_uApp_ControllerID. InitTighteningDB is the only method
            // here that takes the controller as an argument.
            return TighteningDB(IN_uDeviceID, m_uApp_ControllerID).DoTighteningQuery(IN_strSQL, IN_Parameters).QueryReader;
        }

        private void TighteningNonQuery(uint IN_uDeviceID, string IN_strSQL, params SqliteParameter[] IN_Parameters)
        {
            // Runs the statement through the reader path and disposes the reader at once, which
            // closes the connection. Success or failure is not reported.
            TighteningQuery(IN_uDeviceID, IN_strSQL, IN_Parameters).Dispose();
        }

        /// <summary>
        /// t_tightening_data の列：TighteningDataEnum（TRANSITDATA_STATUS を除く）、ステップ 1-6 ごとの TransitDataEnum、
        /// 最後に TRANSITDATA_STATUS（ECToolDevice.ReadTighteningData が位置で読む）
        /// </summary>
        private static readonly string[] c_strTighteningColumns =
            Enum.GetNames(typeof(TighteningDataEnum)).Where(s => s != nameof(TighteningDataEnum.TRANSITDATA_STATUS))
            .Concat(Enumerable.Range(1, 6).SelectMany(i => Enum.GetNames(typeof(TransitDataEnum)).Select(s => s + i)))
            .Append(nameof(TighteningDataEnum.TRANSITDATA_STATUS)).ToArray();

        /// <summary>
        /// 機器ごとの締付データベースに t_tightening_data と t_sensor_transition_data を作る（無ければ）
        /// </summary>
        public void InitTighteningDB(uint IN_uDeviceID, uint IN_uControllerID)
        {
            // The folder is part of the key, so a changed m_strDBFolder leads to table creation
            // again at the new location.
            string strKey = DBManager.m_strDBFolder + "|" + IN_uControllerID + "|" + IN_uDeviceID;
            // The lock covers the check, the CREATE and the add, so two threads cannot both run
            // creation for the same key.
            lock (m_setTighteningDB)
            {
                if (m_setTighteningDB.Contains(strKey)) return;
                // Skip(1) drops the first name of the column list, and DATA_ID is declared
                // separately as the autoincrement key. Only TRANSITDATA_STATUS gets a type, int
                // DEFAULT 0; the other columns are declared without one.
                string strColumns = string.Join(", ", c_strTighteningColumns.Skip(1).Select(s => "`" + s + "`" + (s == nameof(TighteningDataEnum.TRANSITDATA_STATUS) ? " int DEFAULT 0" : "")));
                // Both CREATE statements go in one command text and run in sequence. The sensor
                // table's key is (DEVICE_ID, TIGHTENING_ID, DATA_ID).
                DBManager.QueryResult result = TighteningDB(IN_uDeviceID, IN_uControllerID).DoTighteningQuery(
                    "CREATE TABLE IF NOT EXISTS `t_tightening_data` (`DATA_ID` INTEGER PRIMARY KEY AUTOINCREMENT, " + strColumns + ");" +
                    "CREATE TABLE IF NOT EXISTS `t_sensor_transition_data` (`DEVICE_ID` int, `TIGHTENING_ID` int, `DATA_TYPE` int, `TOTAL_SAMPLING_COUNT` int, `SAMPLING_PERIOD` int, " +
                    "`REQUEST_SAMPLING_COUNT` int, `ACQUIRED_SAMPLING_COUNT` int, `SPEED_DATA` blob, `ANGLE_DATA` blob, `TORQUE_DATA` blob, `REGISTER_TIME` int, `DATA_ID` int NOT NULL, " +
                    "PRIMARY KEY(`DEVICE_ID`, `TIGHTENING_ID`, `DATA_ID`));");
                // Disposed even though nothing is read, because the reader owns the connection.
                result.QueryReader.Dispose();
                // Only success is remembered, so a failed creation is tried again on the next
                // call.
                if (result.IsSucceed) m_setTighteningDB.Add(strKey);
            }
        }

        /// <summary>
        /// 未保存の締付結果を t_tightening_data に（推移データ状態 0 で）書き、読込待ちの t_sensor_transition_data 行を足して、リストを空にする
        /// </summary>
        public void SaveNewTighteningData()
        {
            List<ECToolTighteningData> listData;
            // Copied and cleared under the list's own lock. Results added by threads that lock the
            // same list either land before the copy or wait for the next call.
            lock (m_listNewTighteningData)
            {
                listData = new List<ECToolTighteningData>(m_listNewTighteningData);
                m_listNewTighteningData.Clear();
            }
            // The same column list as the table minus its first name, bound as @p0, @p1, … in
            // order. The trailing SELECT last_insert_rowid() returns the new DATA_ID from the same
            // command.
            string[] strColumns = c_strTighteningColumns.Skip(1).ToArray();
            string strSQL = "INSERT INTO `t_tightening_data` (" + string.Join(", ", strColumns.Select(s => "`" + s + "`")) + ") VALUES (" +
                string.Join(", ", strColumns.Select((s, i) => "@p" + i)) + "); SELECT last_insert_rowid();";
            foreach (ECToolTighteningData data in listData)
            {
                // Creates the device's tables on first use. After that, the cached key makes this
                // a set lookup.
                InitTighteningDB(data.m_uDeviceID, m_uApp_ControllerID);
                // The order must match c_strTighteningColumns after Skip(1): the
                // TighteningDataEnum names except TRANSITDATA_STATUS, then the TransitDataEnum
                // names for steps 1 to 6, then TRANSITDATA_STATUS. A mismatch shifts values into
                // the wrong columns.
                List<object> values = new List<object>
                {
                    data.m_uTighteningID, data.m_uDeviceID, data.m_strDeviceDescription1, data.m_strDeviceDescription2, data.m_strProcessID,
                    data.m_strVehicleIDNumber, data.m_uSequenceID, data.m_strSequenceDescription, data.m_uJobID, data.m_strJobDescription,
                    data.m_uProgressCounterNow, data.m_uProgressCounterTotal, data.m_strTimeStamp, data.m_uFinalStatusResult,
                    data.m_dFinalStatusTorque, data.m_dFinalStatusAngle, data.m_dFinalStatusAllTM, data.m_dFinalStatusErrTRQ,
                    data.m_dFinalStatusErrAGL, data.m_dFinalStatusErrAllTM, data.m_bStepCmnIntegTMupperErr, data.m_bStepCmnIntegTMlowerErr,
                    data.m_bStepCmnIntegAGLupperErr, data.m_bStepCmnIntegAGLloewrErr, data.m_dStepCmnIntegAGLtrqThreshold,
                    data.m_dStepCmnIntegAGLupper, data.m_dStepCmnIntegAGLlower, data.m_dStepCmnIntegTMupper, data.m_dStepCmnIntegTMlower
                };
                for (int i = 0; i < 6; i++)
                {
                    // Steps beyond the list get a block of nulls as long as TransitDataEnum, so
                    // every result binds the same number of parameters as there are columns.
                    ECToolTransitData t = i < data.m_listTransitData.Count ? data.m_listTransitData[i] : null;
                    // TransitDataEnum の順。保存していないステップは NULL
                    values.AddRange(t == null ? new object[Enum.GetNames(typeof(TransitDataEnum)).Length] : new object[]
                    {
                        t.m_bTransitStepCtrl, t.m_bTransitSoftStart, t.m_dTransitSoftStartTM, t.m_uTransitMotorDirection, t.m_uTransitSpeed,
                        t.m_bTransitSlowDownCtrl, t.m_dTransitSlowDownStartTRQ, t.m_uTransitCompletionCondition, t.m_dTransitTRQthreshold,
                        t.m_dTransitAGLThreshold, t.m_dTransitTMthreshold, t.m_bTransitTRQupperErr, t.m_bTransitTRQlowerErr,
                        t.m_dTransitTRQupper, t.m_dTransitTRQlower, t.m_bTransitAGLupperErr, t.m_bTransitAGLlowerErr,
                        t.m_dTransitAGLupper, t.m_dTransitAGLlower, t.m_bTransitTMupperErr, t.m_bTransitTMlowerErr,
                        t.m_dTransitTMupper, t.m_dTransitTMlower, t.m_uTransitStepSwitching, t.m_bTransitStepWait,
                        t.m_uTransitWait, t.m_dTransitWaitTM
                    });
                }
                // TRANSITDATA_STATUS starts at 0, so the new row counts as pending under
                // c_strPendingTransition.
                values.Add(0);
                // bool becomes 1 or 0, and null becomes DBNull.Value so the column is stored as
                // NULL. Each value binds to @p plus its index, e.g. values[5] to @p5.
                SqliteParameter[] parameters = values.Select((v, i) => new SqliteParameter("@p" + i, v is bool b ? (b ? 1 : 0) : v ?? DBNull.Value)).ToArray();
                using (SqliteDataReader hReader = TighteningQuery(data.m_uDeviceID, strSQL, parameters))
                {
                    // If the insert failed, the empty fallback reader has no row, so this result
                    // gets no transition row. It has already been removed from the buffer.
                    if (!hReader.Read()) continue;
                    // The new DATA_ID links the sensor row below to this tightening row.
                    data.m_uId = Convert.ToUInt32(hReader.GetInt64(0));
                }
                // @count fills both TOTAL_SAMPLING_COUNT and REQUEST_SAMPLING_COUNT.
                // ACQUIRED_SAMPLING_COUNT and REGISTER_TIME start at 0, and the three waveform
                // blobs stay NULL.
                TighteningNonQuery(data.m_uDeviceID, "INSERT INTO `t_sensor_transition_data` (`DEVICE_ID`, `TIGHTENING_ID`, `DATA_TYPE`, `TOTAL_SAMPLING_COUNT`, `SAMPLING_PERIOD`, " +
                    "`REQUEST_SAMPLING_COUNT`, `ACQUIRED_SAMPLING_COUNT`, `REGISTER_TIME`, `DATA_ID`) VALUES (@dev, @tid, @type, @count, @period, @count, 0, 0, @did);",
                    new SqliteParameter("@dev", data.m_uDeviceID), new SqliteParameter("@tid", data.m_uTighteningID),
                    new SqliteParameter("@type", data.m_uTransitDataInfo_DataType), new SqliteParameter("@count", data.m_uTransitDataInfo_SamplingCount),
                    new SqliteParameter("@period", data.m_uTransitDataInfo_SamplingPeriod), new SqliteParameter("@did", data.m_uId));
            }
        }

        /// <summary>
        /// 読込待ち（推移データ状態が End / Skip 以外）の t_sensor_transition_data 行の条件
        /// </summary>
        private const string c_strPendingTransition = " FROM `t_sensor_transition_data` s JOIN `t_tightening_data` t ON t.`DATA_ID` = s.`DATA_ID` AND t.`TIGHTENING_ID` = s.`TIGHTENING_ID` " +
            "WHERE s.`DEVICE_ID` = @dev AND t.`TRANSITDATA_STATUS` NOT IN (1, 2)";

        /// <summary>
        /// 読込待ちの推移データ数
        /// </summary>
        public int GetTransitionDataRequestCount(uint IN_uDeviceID)
        {
            // The join counts a sensor row only when its tightening row exists with the same
            // DATA_ID and TIGHTENING_ID and a status other than 1 or 2. A query error gives 0
            // through the empty reader.
            using (SqliteDataReader hReader = TighteningQuery(IN_uDeviceID, "SELECT COUNT(*)" + c_strPendingTransition + ";", new SqliteParameter("@dev", IN_uDeviceID)))
            {
                return hReader.Read() ? hReader.GetInt32(0) : 0;
            }
        }

        /// <summary>
        /// 読込待ちの推移データ（End・Skip は含めない。含めると ReceiveTransitionData のループが終わらない）
        /// </summary>
        public List<ECToolSensorTransitionData> GetSensorTransitiondata(uint IN_uDeviceID)
        {
            List<ECToolSensorTransitionData> listData = new List<ECToolSensorTransitionData>();
            // ORDER BY DATA_ID returns pending rows in insertion order. s.* keeps the sensor
            // columns' names, which the reader uses below.
            using (SqliteDataReader hReader = TighteningQuery(IN_uDeviceID, "SELECT s.*" + c_strPendingTransition + " ORDER BY s.`DATA_ID`;", new SqliteParameter("@dev", IN_uDeviceID)))
            {
                while (hReader.Read())
                {
                    // NULL blobs read as DBNull and become null through "as byte[]". The numeric
                    // columns are all written by SaveNewTighteningData, so rows created there give
                    // Convert no NULL.
                    listData.Add(new ECToolSensorTransitionData
                    {
                        DEVICE_ID = Convert.ToInt32(hReader["DEVICE_ID"]),
                        TIGHTENING_ID = Convert.ToInt32(hReader["TIGHTENING_ID"]),
                        DATA_TYPE = Convert.ToInt32(hReader["DATA_TYPE"]),
                        TOTAL_SAMPLING_COUNT = Convert.ToInt32(hReader["TOTAL_SAMPLING_COUNT"]),
                        SAMPLING_PERIOD = Convert.ToInt32(hReader["SAMPLING_PERIOD"]),
                        REQUEST_SAMPLING_COUNT = Convert.ToInt32(hReader["REQUEST_SAMPLING_COUNT"]),
                        ACQUIRED_SAMPLING_COUNT = Convert.ToInt32(hReader["ACQUIRED_SAMPLING_COUNT"]),
                        SPEED_DATA = hReader["SPEED_DATA"] as byte[],
                        ANGLE_DATA = hReader["ANGLE_DATA"] as byte[],
                        TORQUE_DATA = hReader["TORQUE_DATA"] as byte[],
                        REGISTER_TIME = Convert.ToInt32(hReader["REGISTER_TIME"]),
                        DATA_ID = Convert.ToUInt32(hReader["DATA_ID"])
                    });
                }
            }
            return listData;
        }

        /// <summary>
        /// 読み込んだ推移データ（波形と件数）を書く。読込の再開（ACQUIRED_SAMPLING_COUNT の次から）で得た波形は、
        /// 行が既に持つ波形の後ろに足す
        /// </summary>
        public void UpdateSensorTransitionData(uint IN_uDeviceID, uint IN_uTighteningID, uint IN_uDataID, ECToolSensorTransitionData IN_Data)
        {
            // One slot each for speed, angle and torque. The slots stay null when the row is
            // missing.
            object[] stored = new object[3];
            using (SqliteDataReader hReader = TighteningQuery(IN_uDeviceID, "SELECT `SPEED_DATA`, `ANGLE_DATA`, `TORQUE_DATA` FROM `t_sensor_transition_data` " +
                "WHERE `DEVICE_ID` = @dev AND `TIGHTENING_ID` = @tid AND `DATA_ID` = @did;",
                new SqliteParameter("@dev", IN_uDeviceID), new SqliteParameter("@tid", IN_uTighteningID), new SqliteParameter("@did", IN_uDataID)))
            {
                // GetValues copies the row into stored, with NULL blobs arriving as DBNull.
                if (hReader.Read()) hReader.GetValues(stored);
            }
            // No new data keeps the stored blob, or DBNull when there is none. New data goes after
            // the stored bytes, with a stored DBNull counted as empty; e.g. 200 stored bytes plus
            // 100 new gives 300.
            Func<object, byte[], object> Append = (old, add) => add == null ? old ?? DBNull.Value : (old as byte[] ?? new byte[0]).Concat(add).ToArray();
            // The counts are replaced with IN_Data's values, while only the blobs are appended.
            // When the row is missing, the UPDATE changes nothing and no row is created.
            TighteningNonQuery(IN_uDeviceID, "UPDATE `t_sensor_transition_data` SET `DATA_TYPE` = @type, `TOTAL_SAMPLING_COUNT` = @total, `SAMPLING_PERIOD` = @period, " +
                "`REQUEST_SAMPLING_COUNT` = @req, `ACQUIRED_SAMPLING_COUNT` = @acq, `SPEED_DATA` = @speed, `ANGLE_DATA` = @angle, `TORQUE_DATA` = @torque " +
                "WHERE `DEVICE_ID` = @dev AND `TIGHTENING_ID` = @tid AND `DATA_ID` = @did;",
                new SqliteParameter("@type", IN_Data.DATA_TYPE), new SqliteParameter("@total", IN_Data.TOTAL_SAMPLING_COUNT),
                new SqliteParameter("@period", IN_Data.SAMPLING_PERIOD), new SqliteParameter("@req", IN_Data.REQUEST_SAMPLING_COUNT),
                new SqliteParameter("@acq", IN_Data.ACQUIRED_SAMPLING_COUNT), new SqliteParameter("@speed", Append(stored[0], IN_Data.SPEED_DATA)),
                new SqliteParameter("@angle", Append(stored[1], IN_Data.ANGLE_DATA)), new SqliteParameter("@torque", Append(stored[2], IN_Data.TORQUE_DATA)),
                new SqliteParameter("@dev", IN_uDeviceID), new SqliteParameter("@tid", IN_uTighteningID), new SqliteParameter("@did", IN_uDataID));
        }

        public void DeleteTransitiondata(uint IN_uDeviceID, uint IN_uTighteningID, uint IN_uDataID)
        {
            // Removes only the sensor row. The tightening row and its TRANSITDATA_STATUS stay.
            TighteningNonQuery(IN_uDeviceID, "DELETE FROM `t_sensor_transition_data` WHERE `DEVICE_ID` = @dev AND `TIGHTENING_ID` = @tid AND `DATA_ID` = @did;",
                new SqliteParameter("@dev", IN_uDeviceID), new SqliteParameter("@tid", IN_uTighteningID), new SqliteParameter("@did", IN_uDataID));
        }

        /// <summary>
        /// 締付結果の推移データ状態（TransitionDataConstant）を書く
        /// </summary>
        public void UpdateTighteningStat(int IN_iDeviceID, int IN_iTighteningID, uint IN_uDataID, int IN_iStat)
        {
            // Matched by TIGHTENING_ID and DATA_ID only; the device ID just picks the file. A
            // status of 1 or 2 takes the result out of the pending set read by
            // GetSensorTransitiondata.
            TighteningNonQuery((uint)IN_iDeviceID, "UPDATE `t_tightening_data` SET `TRANSITDATA_STATUS` = @stat WHERE `TIGHTENING_ID` = @tid AND `DATA_ID` = @did;",
                new SqliteParameter("@stat", IN_iStat), new SqliteParameter("@tid", IN_iTighteningID), new SqliteParameter("@did", IN_uDataID));
        }

        /// <summary>
        /// 締付結果の推移データ状態（行が無ければ -1）
        /// </summary>
        public int GetTighteningStat(int IN_iDeviceID, int IN_iTighteningID, uint IN_uDataID)
        {
            using (SqliteDataReader hReader = TighteningQuery((uint)IN_iDeviceID, "SELECT `TRANSITDATA_STATUS` FROM `t_tightening_data` WHERE `TIGHTENING_ID` = @tid AND `DATA_ID` = @did;",
                new SqliteParameter("@tid", IN_iTighteningID), new SqliteParameter("@did", IN_uDataID)))
            {
                // A query error also gives -1, because the fallback reader has no rows.
                return hReader.Read() ? hReader.GetInt32(0) : -1;
            }
        }
        #endregion
    }
}
