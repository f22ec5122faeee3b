using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ECToolLibrary;
using Microsoft.Data.Sqlite;
using ECToolManager.Codes;
using Xunit;

namespace ECTool.Tests
{
    /// <summary>
    /// The manager's plain .NET jobs: refusing a tool of another controller, storing tightening results and their curves,
    /// assembling a curve, the app mode kept with the tool's row, the PLC settings kept and restored, the trend chart range.
    /// </summary>
    [Collection("DB")]
    public class ManagerTests
    {
        private const uint c_uController = 5;
        private const uint c_uDevice = 12;

        /// <summary>
        /// A fresh DB folder holding one saved tightening result (ID 34) with one step and a pending curve.
        /// </summary>
        private static ECToolTighteningData SaveOneResult(ECToolDeviceManager hManager)
        {
            DBManager.m_strDBFolder = TestDb.NewFolder();
            hManager.m_uApp_ControllerID = c_uController;
            hManager.InitTighteningDB(c_uDevice, c_uController);
            ECToolTighteningData data = new ECToolTighteningData
            {
                m_uTighteningID = 34, m_uDeviceID = c_uDevice, m_strJobDescription = "job", m_dFinalStatusTorque = 12.5,
                m_bStepCmnIntegTMlowerErr = true, m_strTimeStamp = "2024/01/02 03:04:05",
                m_uTransitDataInfo_SamplingCount = 250, m_uTransitDataInfo_SamplingPeriod = 2, m_uTransitDataInfo_DataType = 5
            };
            data.m_listTransitData.Add(new ECToolTransitData { m_bTransitStepCtrl = true, m_uTransitMotorDirection = 1, m_dTransitTRQupper = 9.5 });
            hManager.m_listNewTighteningData.Add(data);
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
            Assert.Equal((34, 250, 2, saved.m_uId), (pending.TIGHTENING_ID, pending.TOTAL_SAMPLING_COUNT, pending.SAMPLING_PERIOD, pending.DATA_ID));

            // The device reads the history back by column position (on a TCP number no other test's telegram carries).
            ECToolDevice hDevice = new ECToolDevice { m_uDeviceID = c_uDevice, m_uControllerID = c_uController, m_CommType = ZALVEVELComm_Type.TCP, m_iTCPNum = -1 };
            hDevice.ReadTighteningData();
            ECToolTighteningData read = Assert.Single(hDevice.m_listTighteningData);
            Assert.Equal((34u, "job", 12.5, true, 0), (read.m_uTighteningID, read.m_strJobDescription, read.m_dFinalStatusTorque, read.m_bStepCmnIntegTMlowerErr, read.m_iTransitDataStatus));
            ECToolTransitData step = Assert.Single(read.m_listTransitData);
            Assert.Equal((true, 1u, 9.5), (step.m_bTransitStepCtrl, step.m_uTransitMotorDirection, step.m_dTransitTRQupper));
        }

        [Fact]
        public void DeviceManager_EndedOrSkippedCurvesAreNoLongerPending()
        {
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
            ECToolTighteningData saved = SaveOneResult(hManager);

            hManager.UpdateTighteningStat((int)c_uDevice, 34, saved.m_uId, (int)TransitionDataConstant.Read_Transition_Error);
            Assert.Equal(1, hManager.GetTransitionDataRequestCount(c_uDevice));
            hManager.UpdateTighteningStat((int)c_uDevice, 34, saved.m_uId, (int)TransitionDataConstant.End);

            Assert.Equal((int)TransitionDataConstant.End, hManager.GetTighteningStat((int)c_uDevice, 34, saved.m_uId));
            Assert.Equal(0, hManager.GetTransitionDataRequestCount(c_uDevice));
            Assert.Empty(hManager.GetSensorTransitiondata(c_uDevice));
        }

        [Fact]
        public void TransitionDataList_AssemblesCurveFromInterleavedBlocks()
        {
            ECToolTransitionDataList list = new ECToolTransitionDataList();
            // Two upload blocks of torque/speed pairs, as the Sensor Transition Data responses deliver them.
            foreach (uint[] block in new[] { new uint[] { 100, 7, 250, 8 }, new uint[] { 300, 9 } })
            {
                list.Type[0] = (uint)TransitionDataType.TORQUE;
                list.Type[1] = (uint)TransitionDataType.SPEED;
                foreach (uint value in block) list.SetDataValue(value);
            }

            Assert.Equal(5u, list.GetDataType());
            Assert.Equal(new short[] { 100, 250, 300 }, list.GetTypeValue(TransitionDataType.TORQUE));
            Assert.Equal(new short[] { 7, 8, 9 }, list.GetTypeValue(TransitionDataType.SPEED));
            Assert.Null(list.GetTypeValue(TransitionDataType.ANGLE));

            ECToolSensorTransitionData stored = new ECToolSensorTransitionData();
            stored.SetSensorTransitionData((int)c_uDevice, 34, 1, list);
            Assert.Equal(new ushort[] { 100, 250, 300 }, Enumerable.Range(0, 3).Select(i => BitConverter.ToUInt16(stored.TORQUE_DATA, i * 2)));
            Assert.Null(stored.ANGLE_DATA);
        }

        [Fact]
        public void ClientCandidate_RefusesToolOfAnotherController()
        {
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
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
                Assert.True(refused.Wait(5000));
                Assert.Equal(7u, hManager.m_uControllerID);
            }
            finally
            {
                candidate.UnregisterEvent();
                hManager.CIDMissmatchEvent -= handler;
            }
        }

        [Fact]
        public void Device_AppModeWriteKeepsTheToolsRow()
        {
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
            DBManager.m_strDBFolder = TestDb.NewFolder();
            hManager.InitDB();
            hManager.SetEcToolManageTable(c_uDevice, "line 1", "line 2", "00:11:22:33:44:55");
            hManager.UpdateEcToolManage_RequestSequenceID(c_uDevice, 9);

            ECToolDevice hDevice = new ECToolDevice { m_uDeviceID = c_uDevice, m_CommType = ZALVEVELComm_Type.TCP, m_iTCPNum = -1, m_uAppOperationMode = 3 };
            Assert.True(hDevice.WriteECToolmngDB());
            hDevice.m_uAppOperationMode = 0;
            hDevice.ReadECToolmngDB();

            uint uSequenceID = 0;
            Assert.True(hManager.GetEcToolManage_RequestSequenceID(c_uDevice, ref uSequenceID));
            using SqliteDataReader reader = DBManager.DoQuery("SELECT `DEVICE_DESCRIPTION1`, `MAC_ADDRESS` FROM `t_ectool_mng`;").QueryReader;
            Assert.True(reader.Read());
            Assert.Equal((3u, 9u, "line 1", "00:11:22:33:44:55"), (hDevice.m_uAppOperationMode, uSequenceID, reader.GetString(0), reader.GetString(1)));
        }

        [Fact]
        public void DeviceManager_KeepsAndRestoresPLCSettings()
        {
            ECToolDeviceManager hManager = ECToolDeviceManager.GetInstance();
            DBManager.m_strDBFolder = TestDb.NewFolder();
            hManager.InitDB();
            hManager.m_listPLCData[1].m_strVehicleID = "VIN01";
            hManager.m_listPLCData[1].m_listSequence[2].DeviceID = "12";
            hManager.m_listPLCData[1].m_listSequence[2].SequenceID = "300";
            hManager.SavePLCData();
            hManager.m_listPLCData[1].m_strVehicleID = "changed";

            hManager.GetPLCData();

            ECToolPLCData data = hManager.m_listPLCData[1];
            Assert.Equal(("VIN01", "3", "12", "300"), (data.m_strVehicleID, data.m_listSequence[2].PLCNum, data.m_listSequence[2].DeviceID, data.m_listSequence[2].SequenceID));
            Assert.Equal(("", ""), (hManager.m_listPLCData[0].m_strVehicleID, hManager.m_listPLCData[0].m_listSequence[2].DeviceID));
        }

        [Fact]
        public void TorqueStatusChart_TopIsAtLeastTwenty()
        {
            TorqueStatusChartManager hChart = new TorqueStatusChartManager();

            Assert.Equal(new[] { 3.0, 20.0 }, hChart.ChangeMinMax(0, 3, 12));
            Assert.Equal(new[] { 3.0, 25.5 }, hChart.ChangeMinMax(0, 3, 25.5));
        }
    }
}
