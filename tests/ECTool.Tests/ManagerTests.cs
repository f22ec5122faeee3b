/*
 * Drives the ECToolDeviceManager instance from GetInstance, which every test here shares; the "DB"
 * collection keeps xUnit from running these tests in parallel with each other. Each test first
 * points DBManager.m_strDBFolder at a new folder and calls InitDB or InitTighteningDB. Storage
 * tests save one result through SaveOneResult and read it back through the manager and an
 * ECToolDevice. LAN tests start the TCP server as the app does, connect SimulatedTool instances
 * that answer the manager's requests from the shipped tables, and poll the panel list until each
 * tool is bound. Static settings that a test changes are put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ECToolLibrary;
using Microsoft.Data.Sqlite;
using ECToolManager.Codes;
using Xunit;

namespace ECTool.Tests
{
    /// <summary>
    /// The manager's plain .NET jobs: binding a LAN tool (eight one after another, a ninth refused), keeping it offline and hearing it again, refusing a tool of another
    /// controller, storing tightening results and their curves (a resumed read appended, a read ended when the lock is unanswered),
    /// assembling a curve, the app mode kept with the tool's row, the PLC settings kept and restored, the trend chart range.
    /// </summary>
    [Collection("DB")]
    public class ManagerTests
    {
        /// <summary>
        /// Controller 5 and device 12 are used by most tests; the SQL in the LAN test filters on
        /// CONTROLLER_ID = 5 to match.
        /// </summary>
        private const uint c_uController = 5;
        private const uint c_uDevice = 12;

        /// <summary>
        /// A fresh DB folder holding one saved tightening result (ID 34) with one step and a pending curve.
        /// </summary>
        private static ECToolTighteningData SaveOneResult(ECToolDeviceManager hManager)
        {
            // The order matters: fresh folder, then the app's controller ID, then the tightening
            // tables for this device and controller.
            DBManager.m_strDBFolder = TestDb.NewFolder();
            hManager.m_uApp_ControllerID = c_uController;
            hManager.InitTighteningDB(c_uDevice, c_uController);
            // The sampling count 250, period 2 and data type 5 become the totals of the pending
            // curve request that the save creates.
            ECToolTighteningData data = new ECToolTighteningData
            {
                m_uTighteningID = 34, m_uDeviceID = c_uDevice, m_strJobDescription = "job", m_dFinalStatusTorque = 12.5,
                m_bStepCmnIntegTMlowerErr = true, m_strTimeStamp = "2024/01/02 03:04:05",
                m_uTransitDataInfo_SamplingCount = 250, m_uTransitDataInfo_SamplingPeriod = 2, m_uTransitDataInfo_DataType = 5
            };
            // One step is added so the read-back can check step columns as well as result columns.
            data.m_listTransitData.Add(new ECToolTransitData { m_bTransitStepCtrl = true, m_uTransitMotorDirection = 1, m_dTransitTRQupper = 9.5 });
            hManager.m_listNewTighteningData.Add(data);
            // Saving drains m_listNewTighteningData and stores both the result and a pending curve
            // request.
            hManager.SaveNewTighteningData();
            return data;
        }

        [Fact]
        public void DeviceManager_SavesTighteningResultAndPendingCurve()
        {
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
            ECToolTighteningData saved = SaveOneResult(hManager);

            Assert.Empty(hManager.m_listNewTighteningData);
            Assert.Equal(1, hManager.GetTransitionDataRequestCount(c_uDevice));
            ECToolSensorTransitionData pending = Assert.Single(hManager.GetSensorTransitiondata(c_uDevice));
            // The saved object's m_uId is what the pending curve carries as DATA_ID, linking the
            // curve to its result row.
            Assert.Equal((34, 250, 2, saved.m_uId), (pending.TIGHTENING_ID, pending.TOTAL_SAMPLING_COUNT, pending.SAMPLING_PERIOD, pending.DATA_ID));

            // The device reads the history back by column position (on a TCP number no other test's telegram carries).
            ECToolDevice hDevice = new ECToolDevice { m_uDeviceID = c_uDevice, m_uControllerID = c_uController, m_CommType = ZALVEVELComm_Type.TCP, m_iTCPNum = -1 };
            hDevice.ReadTighteningData();
            ECToolTighteningData read = Assert.Single(hDevice.m_listTighteningData);
            // A freshly saved result has a transit data status of 0.
            Assert.Equal((34u, "job", 12.5, true, 0), (read.m_uTighteningID, read.m_strJobDescription, read.m_dFinalStatusTorque, read.m_bStepCmnIntegTMlowerErr, read.m_iTransitDataStatus));
            ECToolTransitData step = Assert.Single(read.m_listTransitData);
            Assert.Equal((true, 1u, 9.5), (step.m_bTransitStepCtrl, step.m_uTransitMotorDirection, step.m_dTransitTRQupper));
        }

        [Fact]
        public void DeviceManager_EndedOrSkippedCurvesAreNoLongerPending()
        {
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
            ECToolTighteningData saved = SaveOneResult(hManager);

            // A read error leaves the curve pending, so the request count stays at 1; only End
            // removes it.
            hManager.UpdateTighteningStat((int)c_uDevice, 34, saved.m_uId, (int)TransitionDataConstant.Read_Transition_Error);
            Assert.Equal(1, hManager.GetTransitionDataRequestCount(c_uDevice));
            hManager.UpdateTighteningStat((int)c_uDevice, 34, saved.m_uId, (int)TransitionDataConstant.End);

            // GetTighteningStat returns the status just written for this tightening ID and data
            // ID.
            Assert.Equal((int)TransitionDataConstant.End, hManager.GetTighteningStat((int)c_uDevice, 34, saved.m_uId));
            Assert.Equal(0, hManager.GetTransitionDataRequestCount(c_uDevice));
            Assert.Empty(hManager.GetSensorTransitiondata(c_uDevice));
        }

        [Fact]
        public void DeviceManager_ResumedCurveReadKeepsTheSamplesReadBefore()
        {
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
            SaveOneResult(hManager);
            // Stored as ECToolDevice.ReceiveTransitionData stores them: an interrupted read, then one resumed after ACQUIRED_SAMPLING_COUNT.
            foreach (short[] chunk in new[] { new short[] { 100, 250 }, new short[] { 300 } })
            {
                // The pending row is read again on each pass, so the second chunk starts from the
                // count the first one stored.
                ECToolSensorTransitionData pending = Assert.Single(hManager.GetSensorTransitiondata(c_uDevice));
                // Trace: first pass 0 acquired + 2 samples = 2; second pass 2 + 1 = 3, against a
                // total of 250.
                ECToolTransitionDataList list = new ECToolTransitionDataList { SamplingCount = pending.TOTAL_SAMPLING_COUNT, m_CurrentSamplingCount = pending.ACQUIRED_SAMPLING_COUNT + chunk.Length };
                list.Type[0] = (uint)TransitionDataType.TORQUE;
                foreach (short value in chunk) list.SetDataValue((uint)value);
                ECToolSensorTransitionData setdata = new ECToolSensorTransitionData();
                setdata.SetSensorTransitionData((int)c_uDevice, pending.TIGHTENING_ID, pending.DATA_ID, list);
                // The update appends the chunk's samples to those already stored instead of
                // replacing them.
                hManager.UpdateSensorTransitionData(c_uDevice, (uint)pending.TIGHTENING_ID, pending.DATA_ID, setdata);
            }

            ECToolSensorTransitionData stored = Assert.Single(hManager.GetSensorTransitiondata(c_uDevice));
            Assert.Equal(3, stored.ACQUIRED_SAMPLING_COUNT);
            // TORQUE_DATA holds 2 bytes per sample, read back here with BitConverter on this
            // machine's byte order.
            Assert.Equal(new short[] { 100, 250, 300 }, Enumerable.Range(0, 3).Select(i => BitConverter.ToInt16(stored.TORQUE_DATA, i * 2)));
        }

        [Fact]
        public void Device_CurveReadEndsWhenTheLockIsNotAnswered()
        {
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
            SaveOneResult(hManager);
            // Joined as ECToolClientCandidate binds it, on a TCP number where no tool answers the Transition Data Lock Request.
            ECToolDevice hDevice = new ECToolDevice { m_uDeviceID = c_uDevice, m_uControllerID = c_uController, m_CommType = ZALVEVELComm_Type.TCP, m_iTCPNum = -1, m_hDeviceManager = hManager };
            // With a timeout count of 1 the unanswered lock request gives up quickly; the static
            // is shared, so finally puts it back to 10.
            CommonUtil.g_iTimeoutCount = 1;
            try
            {
                // The test only asserts that the read returns within 10 seconds instead of waiting
                // for an answer that never comes.
                Assert.True(Task.Run(() => hDevice.ReceiveTransitionData(c_uDevice, false, false)).Wait(10000));
            }
            finally
            {
                CommonUtil.g_iTimeoutCount = 10;
            }
        }

        [Fact]
        public void TransitionDataList_AssemblesCurveFromInterleavedBlocks()
        {
            ECToolTransitionDataList list = new ECToolTransitionDataList();
            // Two upload blocks of torque/speed pairs, as the Sensor Transition Data responses deliver them.
            foreach (uint[] block in new[] { new uint[] { 100, 7, 250, 8 }, new uint[] { 300, 9 } })
            {
                // The types are set again before each block, and values are taken in slot order,
                // so 100, 7, 250, 8 split into torque 100, 250 and speed 7, 8.
                list.Type[0] = (uint)TransitionDataType.TORQUE;
                list.Type[1] = (uint)TransitionDataType.SPEED;
                foreach (uint value in block) list.SetDataValue(value);
            }

            // The combined type reported for torque plus speed is 5, the same data type
            // SaveOneResult stores.
            Assert.Equal(5u, list.GetDataType());
            Assert.Equal(new short[] { 100, 250, 300 }, list.GetTypeValue(TransitionDataType.TORQUE));
            Assert.Equal(new short[] { 7, 8, 9 }, list.GetTypeValue(TransitionDataType.SPEED));
            // A type not set in any slot yields null, and the stored record keeps ANGLE_DATA null
            // as well.
            Assert.Null(list.GetTypeValue(TransitionDataType.ANGLE));

            ECToolSensorTransitionData stored = new ECToolSensorTransitionData();
            stored.SetSensorTransitionData((int)c_uDevice, 34, 1, list);
            // The stored curve holds each sample as 2 bytes: 100, 250, 300.
            Assert.Equal(new ushort[] { 100, 250, 300 }, Enumerable.Range(0, 3).Select(i => BitConverter.ToUInt16(stored.TORQUE_DATA, i * 2)));
            Assert.Null(stored.ANGLE_DATA);
        }

        [Fact]
        public void ClientCandidate_RefusesToolOfAnotherController()
        {
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
            // InitDB runs before the app's controller ID is set to 5, so the beacon for controller
            // 7 does not match.
            DBManager.m_strDBFolder = TestDb.NewFolder();
            hManager.InitDB();
            hManager.m_uApp_ControllerID = c_uController;
            using var refused = new ManualResetEventSlim();
            ECToolDeviceManager.ECToolManagerCIDMissmatchEventHandler handler = (s, e) => refused.Set();
            hManager.CIDMissmatchEvent += handler;
            using TcpClient tool = TestDb.ConnectTool(out int externalNum);
            // What the device manager does for each tool the TCP server accepts.
            ECToolClientCandidate candidate = new ECToolClientCandidate(ZALVEVELComm_Type.TCP, externalNum);
            try
            {
                // Beacon from a tool of controller 7.
                tool.GetStream().Write(TestDb.Hex("4D4C00000303 0004 0401 0007"));
                // The mismatch event fires, and m_uControllerID records the tool's controller 7
                // while m_uApp_ControllerID stays 5.
                Assert.True(refused.Wait(5000));
                Assert.Equal(7u, hManager.m_uControllerID);
            }
            finally
            {
                // UnregisterEvent stops the candidate from handling further events of the shared
                // comm object after the test.
                candidate.UnregisterEvent();
                hManager.CIDMissmatchEvent -= handler;
            }
        }

        /// <summary>
        /// This response's name appearing in m_queueAnswered shows the manager has asked the tool
        /// for a tightening result.
        /// </summary>
        private const string c_strTighteningResponse = "(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Response";
        /// <summary>
        /// The handle group for device 12, reused when the reconnected tool returns a result.
        /// </summary>
        private static readonly (string, object[]) s_DeviceHandle = DeviceHandle(c_uDevice);

        /// <summary>
        /// Group 0403 carries the device ID and two strings; the LAN test sees the strings as the
        /// device's Description1 and Description2.
        /// </summary>
        private static (string, object[]) DeviceHandle(uint IN_uDevice) => ("0403", new object[] { IN_uDevice, 6u, "line 1", 6u, "line 2" });

        /// <summary>
        /// A LAN tool of the app's controller that connects and sends its Beacon; it has no tightening result yet.
        /// </summary>
        private static SimulatedTool ConnectLanTool(uint IN_uDevice = c_uDevice)
        {
            (string, object[]) hDeviceHandle = DeviceHandle(IN_uDevice);
            // Connects to TestDb.ServerPort, the port StartAsApp opens.
            SimulatedTool tool = new SimulatedTool(TestDb.ServerPort);
            tool.m_dicResponseGroups["(ZALVEVEL システム仕様) System Configuration Upload Response"] =
                new[] { ("0401", new object[] { c_uController }), ("0402", new object[] { 4u, "line" }), hDeviceHandle };
            tool.m_dicResponseGroups["(ZALVEVEL システム仕様) Product Information Upload Response"] =
                new[] { ("0103", new object[] { 5u, "EC-10", "JP01" }), ("0105", new object[] { "00:11:22:33:44:55", 1u }) };
            // Result 0 in the Result of Request-style first group tells the device that no
            // tightening result is waiting, which WaitBound checks.
            tool.m_dicResponseGroups[c_strTighteningResponse] = new[] { ("0101", new object[] { 0u }) };
            // The Beacon is sent last, so every response table is in place before the manager
            // starts sending requests.
            tool.Send("(ZALVEVEL システム仕様) Beacon", 0, ("0401", new object[] { c_uController }), hDeviceHandle);
            return tool;
        }

        /// <summary>
        /// Waits until the tool's panel is connected and its device has read, on this link, that no tightening result is waiting.
        /// </summary>
        private static ECToolPanel WaitBound(ECToolDeviceManager hManager, SimulatedTool tool, uint IN_uDevice = c_uDevice)
        {
            ECToolPanel panel = null;
            // Polls for up to 30 seconds; the panel is looked up again on each pass because it may
            // not exist yet.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                panel = hManager.m_listPanelData.FirstOrDefault(p => p.m_uDeviceID == IN_uDevice);
                // Binding counts as complete only when the panel is connected, the tightening
                // request was answered, and the device has seen that no result is waiting.
                return panel != null && panel.m_bConnected && tool.m_queueAnswered.Contains(c_strTighteningResponse) && panel.m_pDevice.m_bTighteningData_NoData;
            }, 30000));
            return panel;
        }

        /// <summary>
        /// As App.OnLaunched: a fresh DB, the TCP server whose links get candidates, then the controller's registered slots.
        /// </summary>
        private static ECToolDeviceManager StartAsApp()
        {
            // The order follows app launch: fresh DB, controller ID, TCP server, then the panels
            // registered for that controller.
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
            DBManager.m_strDBFolder = TestDb.NewFolder();
            hManager.InitDB();
            hManager.m_uApp_ControllerID = c_uController;
            hManager.Open_TCP(TestDb.ServerPort, ECToolDeviceManager.c_iTCPClients);
            hManager.GetPanelData(c_uController);
            return hManager;
        }

        [Fact]
        public void LanTool_IsBoundStaysListedOfflineAndIsHeardAgainAfterReconnecting()
        {
            ECToolDeviceManager hManager = StartAsApp();

            SimulatedTool tool = ConnectLanTool();
            ECToolPanel panel = WaitBound(hManager, tool);
            ECToolDevice hDevice = panel.m_pDevice;
            Assert.Equal(("line 1", "line 2", "EC-10", 0), (hDevice.m_strDescription1, hDevice.m_strDescription2, hDevice.m_strModelName, panel.m_iPosition));
            // The panel's position is 0 in memory, while the stored POSITION is 1.
            using (SqliteDataReader reader = DBManager.DoQuery("SELECT `DEVICE_ID`, `POSITION` FROM `t_panel_setting` WHERE `CONTROLLER_ID` = 5;").QueryReader)
            {
                Assert.True(reader.Read());
                Assert.Equal((12L, 1L), (reader.GetInt64(0), reader.GetInt64(1)));
            }

            // The link drops: the tool stays listed, offline, so ECToolManagementPage can unregister it.
            using var dropped = new ManualResetEventSlim();
            // The old TCP number is kept to filter the disconnect event and to check later that
            // the reconnect uses a different one.
            int iOldNum = hDevice.m_iTCPNum;
            ZALVEVELComm.ZALVEVELEventHandler handler = (s, e) => { if (e.m_iExternalNum == iOldNum) dropped.Set(); };
            ZALVEVELComm.GetInstance().ZALVEVELDisconnected += handler;
            // Disposing the simulated tool closes its socket, which makes the server raise
            // Disconnected.
            tool.Dispose();
            Assert.True(dropped.Wait(5000));
            ZALVEVELComm.GetInstance().ZALVEVELDisconnected -= handler;
            // After the drop the device is still in m_listDevice and its panel is only marked as
            // not connected.
            Assert.Contains(hDevice, hManager.m_listDevice);
            Assert.False(panel.m_bConnected);

            // It reconnects: bound to its slot again, and its Job Done Notification has its result saved.
            using SimulatedTool again = ConnectLanTool();
            panel = WaitBound(hManager, again);
            Assert.NotEqual(iOldNum, panel.m_pDevice.m_iTCPNum);
            // The response now carries result 7 and the device handle, so the manager has a result
            // to save.
            again.m_dicResponseGroups[c_strTighteningResponse] = new[] { ("0101", new object[] { 7u }), ("0203", s_DeviceHandle.Item2) };
            again.Send("(ZALVEVEL EC tool メッセージ仕様) Job Done Notification", 7);
            // Polls until the status lookup for result 7 with data ID 1 returns a non-negative
            // value, which follows from saving the notified result.
            Assert.True(SpinWait.SpinUntil(() => hManager.GetTighteningStat((int)c_uDevice, 7, 1) >= 0, 30000));
        }

        [Fact]
        public void EightLanTools_AreEachBoundOneAfterAnotherAndANinthIsRefused()
        {
            ECToolDeviceManager hManager = StartAsApp();
            List<SimulatedTool> listTool = new List<SimulatedTool>();
            using var over = new ManualResetEventSlim();
            ECToolDeviceManager.ECToolManagerPanelOverEventHandler handler = (s, e) => over.Set();
            hManager.PanelOverEvent += handler;
            try
            {
                // Each tool sends its Beacon only after the one before is bound.
                for (uint uDevice = 21; uDevice <= 28; uDevice++)
                {
                    // Each tool must be bound before the next one connects, so slots are filled
                    // one at a time.
                    listTool.Add(ConnectLanTool(uDevice));
                    WaitBound(hManager, listTool[^1], uDevice);
                }
                Assert.Equal(8, hManager.m_listPanelData.Count(p => p.m_bConnected));

                // The ninth tool is not waited on for binding; only the overflow event is
                // expected.
                listTool.Add(ConnectLanTool(29));
                Assert.True(over.Wait(10000));
                // The panel list stays at eight, and no panel is created for device 29.
                Assert.Equal(8, hManager.m_listPanelData.Count);
                Assert.DoesNotContain(hManager.m_listPanelData, p => p.m_uDeviceID == 29);
            }
            finally
            {
                hManager.PanelOverEvent -= handler;
                // Disposing every tool in finally closes their sockets even if an assertion fails.
                listTool.ForEach(t => t.Dispose());
            }
        }

        [Fact]
        public void Device_AppModeWriteKeepsTheToolsRow()
        {
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
            DBManager.m_strDBFolder = TestDb.NewFolder();
            hManager.InitDB();
            // The row is created with its descriptions and MAC, then given request sequence ID 9,
            // before the device writes its app mode.
            hManager.SetEcToolManageTable(c_uDevice, "line 1", "line 2", "00:11:22:33:44:55");
            hManager.UpdateEcToolManage_RequestSequenceID(c_uDevice, 9);

            ECToolDevice hDevice = new ECToolDevice { m_uDeviceID = c_uDevice, m_CommType = ZALVEVELComm_Type.TCP, m_iTCPNum = -1, m_uAppOperationMode = 3 };
            // The mode is written, cleared in memory, then read back from the row.
            Assert.True(hDevice.WriteECToolmngDB());
            hDevice.m_uAppOperationMode = 0;
            hDevice.ReadECToolmngDB();

            uint uSequenceID = 0;
            Assert.True(hManager.GetEcToolManage_RequestSequenceID(c_uDevice, ref uSequenceID));
            using SqliteDataReader reader = DBManager.DoQuery("SELECT `DEVICE_DESCRIPTION1`, `MAC_ADDRESS` FROM `t_ectool_mng`;").QueryReader;
            Assert.True(reader.Read());
            // The read restores mode 3 while the sequence ID, description and MAC written earlier
            // remain unchanged.
            Assert.Equal((3u, 9u, "line 1", "00:11:22:33:44:55"), (hDevice.m_uAppOperationMode, uSequenceID, reader.GetString(0), reader.GetString(1)));
        }

        [Fact]
        public void DeviceManager_KeepsAndRestoresPLCSettings()
        {
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
            DBManager.m_strDBFolder = TestDb.NewFolder();
            hManager.InitDB();
            // Only PLC entry 1, sequence slot 2, is filled; the in-memory change after saving must
            // be overwritten by GetPLCData.
            hManager.m_listPLCData[1].m_strVehicleID = "VIN01";
            hManager.m_listPLCData[1].m_listSequence[2].DeviceID = "12";
            hManager.m_listPLCData[1].m_listSequence[2].SequenceID = "300";
            hManager.SavePLCData();
            hManager.m_listPLCData[1].m_strVehicleID = "changed";

            hManager.GetPLCData();

            ECToolPLCData data = hManager.m_listPLCData[1];
            // Slot 2's PLCNum comes back as "3" without the test setting it, and entry 0 comes
            // back with empty strings.
            Assert.Equal(("VIN01", "3", "12", "300"), (data.m_strVehicleID, data.m_listSequence[2].PLCNum, data.m_listSequence[2].DeviceID, data.m_listSequence[2].SequenceID));
            Assert.Equal(("", ""), (hManager.m_listPLCData[0].m_strVehicleID, hManager.m_listPLCData[0].m_listSequence[2].DeviceID));
        }

        [Fact]
        public void TorqueStatusChart_TopIsAtLeastTwenty()
        {
            TorqueStatusChartManager hChart = new TorqueStatusChartManager();

            // Trace: a maximum of 12 is raised to 20, while 25.5 is above 20 and is kept; the
            // minimum 3 is returned unchanged both times.
            Assert.Equal(new[] { 3.0, 20.0 }, hChart.ChangeMinMax(0, 3, 12));
            Assert.Equal(new[] { 3.0, 25.5 }, hChart.ChangeMinMax(0, 3, 25.5));
        }
    }
}
