/*
 * Keeps one tool controller in step with the application. Requests are written into the shared
 * ZALVEVELComm parameter table and sent on a task, while the calling thread polls a flag that the
 * transaction handler raises once the matching response has been parsed. Tightening results become
 * ECToolTighteningData records queued on the device manager. Sensor transition data is fetched per
 * tightening ID in chunks, between a lock request and a release request. ContinueConnectProcess,
 * OnJobDoneReceived and the JobShift handler use m_uAppOperationMode and the progress counters to
 * choose between requesting the next job, reactivating the semi-auto sequence or only reading
 * transition data.
 */
using ECToolLibrary;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.UI.Xaml.Controls;

namespace ECToolManager.Codes
{
    /// <summary>
    /// Per-tool controller link. It sends ZALVEVEL requests over serial or TCP, waits for the matching
    /// response flags that ZALVEVELTransactionReceived sets, stores tightening results through
    /// m_hDeviceManager, and drives the auto, sequence, sequence-job and semi-auto repeat modes.
    /// </summary>
    public class ECToolDevice
    {
        /// <summary>
        /// Handler types for what this device reports upward. TransitionDataEndEventHandler carries
        /// no arguments; it is raised once at the end of a transition-data read that was started
        /// with IN_bEvent_flg set.
        /// </summary>
        public delegate void OperatingStateEventHandler(object sender, OperatingStateEventArgs e);
        public delegate void WarningStateEventHandler(object sender, WarningStateEventArgs e);
        public delegate void JobDoneEventHandler(object sender, JobDoneEventArgs e);
        public delegate void ECToolManagerTighteningDataReceivedEventHandler(object sender, ECToolTighteningDataResultEventArgs e);
        public delegate void PLCExcuteStatusEventHandler(object sender, PLCExcuteStatusEventArgs e);
        public delegate void DisconnectEventHandler(object sender, DisconnectEventArgs e);
        public delegate void JobShiftEventHandler(object sender, JobShiftEventArgs e);
        public delegate void ProcessPanelStatusEventHandler(object sender, ProcessPanelStatusEventArgs e);
        public delegate void TransitionDataEndEventHandler();
        public delegate void TransitionDataReadEventHandler(object sender, TransitionDataReadEventArgs e);

        /// <summary>
        /// RegisterEvent attaches this class's own handlers to OperatingStateReceivedEvent and
        /// JobDoneReceivedEvent, so outside subscribers run alongside the sequence logic in
        /// OnOperatingStateReceivedEvent and OnJobDoneReceived. JobDone is raised from a started
        /// task. The other events run synchronously on whichever thread raises them.
        /// </summary>
        public event OperatingStateEventHandler OperatingStateReceivedEvent;
        public event WarningStateEventHandler WarningStateReceivedEvent;
        public event JobDoneEventHandler JobDoneReceivedEvent;
        public event ECToolManagerTighteningDataReceivedEventHandler TighteningDataReceivedEvent;
        public event PLCExcuteStatusEventHandler PLCExcuteStatusEvent;
        public event DisconnectEventHandler DisconnectEvent;
        public event JobShiftEventHandler JobShiftRecievedEvent;
        public event ProcessPanelStatusEventHandler ProcessPanelStatusEvent;
        public event TransitionDataEndEventHandler TransitionDataEndEvent;
        /// <summary>
        /// Raised by ReceiveTransitionData with TransitionDataState.Read before each chunk request.
        /// Per record it is raised with None on a busy or timeout failure, with Delete when the
        /// data is dropped, and with End when the record was read to its last sample.
        /// </summary>
        public event TransitionDataReadEventHandler TransitionDataReadEvent;

        public string m_strControllerName = "";
        public string m_strDescription1 = "";
        public string m_strDescription2 = "";
        public string m_strModelName = "";
        public string m_strMacAddress = "";
        /// <summary>
        /// Counts the tightening-result requests issued by the 0xFFFF loop in
        /// ContinueConnectProcess. Nothing in this class resets it.
        /// </summary>
        public long m_lCountTest;
        /// <summary>
        /// Must be set before any tightening result arrives: the receive handler adds each new
        /// record to its m_listNewTighteningData. The job, sequence and transition-data methods
        /// also read and write the per-device DB state through it.
        /// </summary>
        public ECToolDeviceManager m_hDeviceManager;
        /// <summary>
        /// The transition-data calls in ContinueConnectProcess, OnJobDoneReceived,
        /// NextJobExecutionRequest and SendNextJobExecutionRequest take the device ID from this
        /// panel, so it must be set before those run.
        /// </summary>
        public ECToolPanel m_pPanel;
        /// <summary>
        /// Set true after each Next Job Execution request issued by the sequence logic, whatever
        /// that request returned. Set false once a Job Done notification has been handled or its
        /// result could not be fetched.
        /// </summary>
        public bool m_bJobExecute;

        /// <summary>
        /// Per-chunk outcome that ReceiveTransitionData clears before each request. The receive
        /// handler sets it true when the chunk's DataSize is zero or the counted items reach
        /// DataSize. It sets it false on result code 0xB1 or a data type above 4. False after a
        /// response means the record is deleted and skipped.
        /// </summary>
        public bool m_bSensorTransitionDataRequestResult;
        
        /// <summary>
        /// Both helpers are process-wide singletons, so the parameter table written before each
        /// send is shared by every device instance.
        /// </summary>
        private ECToolCommonCommFunctions m_hCommonCommFunctions = ECToolCommonCommFunctions.GetInstance();
        public ZALVEVELComm m_hZALVEVELComm = ZALVEVELComm.GetInstance();
        /// <summary>
        /// Stays -1 until ContinueConnectProcess stores the panel number passed to it; it is only
        /// used for RaisePanelPopulateEvent.
        /// </summary>
        private int m_iPanelNum = -1;
        /// <summary>
        /// Together with m_iTCPNum this selects how requests are sent (SendProtocol_Serial, or
        /// SendProtocol_TCP with this number). It also selects which received transactions this
        /// instance handles.
        /// </summary>
        public ZALVEVELComm_Type m_CommType;
        public int m_iTCPNum;
        public uint m_uApp_ControllerID;
        public uint m_uApp_DeviceID;
        /// <summary>
        /// The application's own run mode, persisted in t_ectool_mng by WriteECToolmngDB and loaded
        /// by ReadECToolmngDB. It is compared with ECToolManager's mode constants and with the
        /// value 1, which the job-done handler treats as sequence execution and which the semi-auto
        /// failures fall back to.
        /// </summary>
        public uint m_uAppOperationMode;
        /// <summary>
        /// Passed to DBManager in ReadTighteningData together with the device ID.
        /// </summary>
        public uint m_uControllerID;
        /// <summary>
        /// Keys the t_ectool_mng row, the stored sequence ID and job progress, and the pending
        /// transition-data list used by this device.
        /// </summary>
        public uint m_uDeviceID;
        /// <summary>
        /// When this is zero, every parsed time stamp is replaced with the dashed placeholder.
        /// </summary>
        public uint m_uWLANPlan;
        /// <summary>
        /// m_uOperatingState and m_uWarningState are copies that SaveWarningState makes from the
        /// last upload responses, not from the notifications.
        /// </summary>
        public uint m_uOperatingState;
        public uint m_uWarningState;
        /// <summary>
        /// Controller-side mode from the Operation mode Upload Response. CheckOperationMode
        /// reconciles the app mode against it, and OperationModeSet overwrites it with the value it
        /// sends.
        /// </summary>
        public uint m_uOperationMode;
        /// <summary>
        /// Result Data Lock mode from the last upload; OperationModeSet sends it back unchanged.
        /// </summary>
        public uint m_uLockMode;
        /// <summary>
        /// Receive buffer for one transition-data record. ReceiveTransitionData replaces it per
        /// record, and per chunk it sets the expected DataSize and resets m_CurrentDataSize. The
        /// receive handler appends types and values to it.
        /// </summary>
        public ECToolTransitionDataList m_tDataList = new ECToolTransitionDataList();
        /// <summary>
        /// Sequence ID used for the semi-auto repeat: it is uploaded, checked and reactivated each
        /// time the last job of the sequence finishes. It is also the default argument of
        /// SequencedataUploadRequest.
        /// </summary>
        public const uint c_uSemiAutoID = 65002;

        /// <summary>
        /// Set by ZALVEVELTransactionReceived under m_objLock_KeepAlive. Readers should take the same
        /// lock so the flag and m_dt_LastKeepAlive are seen together.
        /// </summary>
        public bool m_bKeepAliveReceived;
        /// <summary>
        /// Set with DateTime.Now, so comparisons against it should also use local time.
        /// </summary>
        public DateTime m_dt_LastKeepAlive;
        public object m_objLock_KeepAlive = new object();

        /// <summary>
        /// Cleared at the start of every TighteningDataRequest and set when a response carries
        /// tightening ID 0. The drain loops stop on it, and while it is set the remaining items of
        /// that response are not stored.
        /// </summary>
        public bool m_bTighteningData_NoData = false;
        
        /// <summary>
        /// Holds the records parsed from responses and, after ReadTighteningData, the rows loaded
        /// from the database. ReadTighteningData clears it first.
        /// </summary>
        public List<ECToolTighteningData> m_listTighteningData = new List<ECToolTighteningData>();
        /// <summary>
        /// The record the receive handler is filling. It is replaced whenever a response with a
        /// non-zero ID is stored, passed out in TighteningDataReceivedEvent, and read for its
        /// progress counters in OnJobDoneReceived.
        /// </summary>
        public ECToolTighteningData m_pCurrentTighteningData;
        public ECToolTighteningData m_pSelectedTighteningData;

        public List<double> m_listTorqueGraph_Torque = new List<double>();
        public List<uint> m_listTorqueGraph_Angle = new List<uint>();
        public List<double> m_listTorqueGraph_Speed = new List<double>();

        /// <summary>
        /// m_uOpeartingStatusCode and m_uWarningStatusCode hold the status codes of the last upload
        /// responses until SaveWarningState publishes them.
        /// </summary>
        private uint m_uOpeartingStatusCode;
        private bool m_bOperatingStateUploadCommOK;
        /// <summary>
        /// Each ...CommOK or ...Request flag below records that a response to that command arrived.
        /// It is set under m_objLock at the end of the receive handler. Each ...ResultOK flag
        /// records that the result code was accepted and is set while the items are parsed.
        /// </summary>
        private bool m_bOperatingStateUploadResultOK;
        private uint m_uWarningStatusCode;
        private bool m_bWarningStateUploadRequest;
        private bool m_bTighteningDataRequest;
        private bool m_bTighteningResultUploadResultOK;
        /// <summary>
        /// True while the last request asked for ID 0. The response is then only checked for the
        /// no-data case, and no record is created from it.
        /// </summary>
        private bool m_bTighteningDataNotSave = false;
        private bool m_bSensorSubscriptionRequest;
        private bool m_bTransitionDataLockRequest;
        private bool m_bActivatedSequenceIDUploadRequest;
        private bool m_bActivatedSequenceIDUploadRequestOK;
        private uint m_uActivatedSequenceID;
        private bool m_bSequenceProgressUpdateRequest;
        private bool m_bSequenceProgressUpdateRequestOK;
        private bool m_bSequenceProgressUploadRequest;
        private bool m_bSequenceProgressUploadRequestOK;
        private uint m_uSequenceProgressCurrentJob;
        private uint m_uSequenceProgressCurrentAllJob;
        private bool m_bTransitionDataReleaseRequest;
        /// <summary>
        /// Busy flag for TransitionData. It stays true from the start of a read until
        /// ReceiveTransitionData's finally block, so overlapping callers wait instead of starting a
        /// second read.
        /// </summary>
        private bool m_bReceivingSensorTransitionData;
        private bool m_bSensorTransitionDataRequest;
        private bool m_bSensorTransitionDataRequestResultOK;
        /// <summary>
        /// Set when a chunk response reports the code marked Busy; ReceiveTransitionData then
        /// retries the same chunk after a pause.
        /// </summary>
        private bool m_bSensorTransitionDataRequestResultBusy;
        private bool m_bOperationModeSettingRequestCommOK;
        private bool m_bOperationModeSettingRequestResultOK;
        private bool m_bOperationModeUploadRequestCommOK;
        private bool m_bOperationModeUploadRequestResultOK;
        private bool m_bOperatorIDUpdateRequestCommOK;
        private bool m_bOperatorIDUpdateRequestResultOK;
        private bool m_bTargetInformationUpdateRequestCommOK;
        private bool m_bTargetInformationUpdateRequestResultOK;
        private bool m_bSequenceDataActivationRequestCommOK;
        private bool m_bSequenceDataActivationRequestResultOK;
        private bool m_bNextJobExecutionCommOK;
        private bool m_bNextJobExecutionResultOK;
        private bool m_bEmergencyStopRequestCommOK;
        private bool m_bEMSCancelCommOK;
        private bool m_bEMSCancelResultOK;
        private bool m_bSequenceCounterControlCommOK;
        private bool m_bSequenceCounterControlResultOK;
        private bool m_bJobExecutionProhibitionCommOK;
        private bool m_bJobExecutionProhibitionResultOK;
        private bool m_bSequencedataUploadCommOK;
        private bool m_bSequencedataUploadResultOK;
        /// <summary>
        /// Last value passed to PLCExcuteStatusUpdate.
        /// </summary>
        public bool m_bPLCExcuteStatus;

        /// <summary>
        /// Subscribes to the shared ZALVEVELComm singleton. Every device instance receives every
        /// transaction, so ZALVEVELTransactionReceived must filter by comm type and TCP number. This
        /// class also handles its own JobDone and OperatingState events.
        /// </summary>
        public ECToolDevice()
        {
            RegisterEvent();
        }
        ~ECToolDevice()
        {
            UnregisterEvent();
        }

        /// <summary>
        /// Subscribes again; ECToolClientCandidate calls it when it binds this (offline) device to a reconnected link.
        /// Unsubscribing first keeps a device that still listens from handling each telegram twice.
        /// </summary>
        public void RegisterEvent()
        {
            UnregisterEvent();
            m_hZALVEVELComm.ZALVEVELConnected += new ZALVEVELComm.ZALVEVELEventHandler(ZALVEVELConnected);
            m_hZALVEVELComm.ZALVEVELDisconnected += new ZALVEVELComm.ZALVEVELEventHandler(ZALVEVELDisconnected);
            m_hZALVEVELComm.ZALVEVELTransactionReceived += new ZALVEVELComm.ZALVEVELEventHandler(ZALVEVELTransactionReceived);
            JobDoneReceivedEvent += new JobDoneEventHandler(OnJobDoneReceived);
            OperatingStateReceivedEvent += new OperatingStateEventHandler(OnOperatingStateReceivedEvent);
        }
        /// <summary>
        /// Removing a newly created delegate works because delegates compare equal when they wrap
        /// the same method on the same instance. Removing a handler that is not attached does
        /// nothing, which lets RegisterEvent call this first unconditionally.
        /// </summary>
        private void UnregisterEvent()
        {
            m_hZALVEVELComm.ZALVEVELConnected -= new ZALVEVELComm.ZALVEVELEventHandler(ZALVEVELConnected);
            m_hZALVEVELComm.ZALVEVELDisconnected -= new ZALVEVELComm.ZALVEVELEventHandler(ZALVEVELDisconnected);
            m_hZALVEVELComm.ZALVEVELTransactionReceived -= new ZALVEVELComm.ZALVEVELEventHandler(ZALVEVELTransactionReceived);
            JobDoneReceivedEvent -= new JobDoneEventHandler(OnJobDoneReceived);
            OperatingStateReceivedEvent -= new OperatingStateEventHandler(OnOperatingStateReceivedEvent);
        }
        private void ZALVEVELConnected(Object o, ZALVEVELEventArgs args)
        {
        }
        /// <summary>
        /// On the disconnect of its own link (comm type and, for TCP, connection number) unsubscribes
        /// from the shared ZALVEVELComm and from its own events. The device stays in the manager's
        /// device list (offline) until the tool reconnects, and RegisterEvent then subscribes it again.
        /// </summary>
        private void ZALVEVELDisconnected(Object o, ZALVEVELEventArgs args)
        {
            // For a serial link the comm type alone decides. The connection number is compared
            // only when m_CommType is ZALVEVELComm_Type.TCP.
            if (args.m_CommType != m_CommType || (m_CommType == ZALVEVELComm_Type.TCP && args.m_iExternalNum != m_iTCPNum)) return;
            UnregisterEvent();
        }

        /// <summary>
        /// Guards only the response-arrived flags: the receive handler sets them under it and the
        /// polling loops read them under it. Result fields and the ...ResultOK flags are written
        /// without it, before the arrived flag is raised.
        /// </summary>
        private object m_objLock = new object();


        /// <summary>
        /// Runs for every ZALVEVEL transaction on the shared link. It only handles frames for this
        /// device's comm type and, for TCP, this device's connection number. Each parsed item sets
        /// the result fields; the Comm flags that the waiting request methods poll are raised only
        /// after the whole list is processed, so a waiter never sees a half-parsed response.
        /// </summary>
        private void ZALVEVELTransactionReceived(Object o, ZALVEVELEventArgs args)
        {
            if (args.m_CommType == m_CommType)
            {
                if (args.m_CommType == ZALVEVELComm_Type.SERIAL || (args.m_CommType == ZALVEVELComm_Type.TCPIP && args.m_iExternalNum == m_iTCPNum))
                {
                    // One local flag per response type. They record which commands appeared in
                    // this transaction so that the matching shared flags can be raised after the
                    // loop.
                    bool bOperatingStateUploadResponse = false;
                    bool bWarningStateUploadResponse = false;
                    bool bTighteningResultUploadResponse = false;
                    bool bSensorTransitionDataUploadResponse = false;
                    bool bSensorSubscriptionResponse = false;
                    bool bTransitionDataLockResponse = false;
                    bool bTransitionDataReleaseResponse = false;
                    bool bActivatedSequenceIDUploadResponse = false;
                    bool bSequenceProgressUpdateResponse = false;
                    bool bSequenceProgressUploadResponse = false;
                    bool bSensorTransitionDataRequestResponse = false;
                    bool bOperationModeSettingResponse = false;
                    bool bOperationModeUploadResponse = false;
                    bool bOperatorIDUpdateResponse = false;
                    bool bTargetInformationUpdateResponse = false;
                    bool bSequenceDataActivationResponse = false;
                    bool bNextJobExecutionRequestResponse = false;
                    bool bEmergencyStopRequestResponse = false;
                    bool bEMSCancelResponse = false;
                    bool bSequenceCounterControlResponse = false;
                    bool bJobExecutionProhibitionResponse = false;
                    bool bSequencedataUploadResponse = false;

                    //keepalive通信は受信すればなんでも構わない
                    if (args.m_listReadResult.Count > 0 && args.m_listReadResult[0].m_strCommandName != "(ZALVEVEL システム仕様) Beacon")
                    {
                        // Only the first item's command is checked. A frame that starts with a
                        // Beacon does not count as keep-alive even if later items belong to other
                        // commands, and an empty list does not count either.
                        lock (m_objLock_KeepAlive)
                        {
                            m_bKeepAliveReceived = true;
                            m_dt_LastKeepAlive = DateTime.Now;
                        }
                    }

                    // Each item is one parsed field of a response, tagged with command, group and
                    // field name. A transaction can hold items of several commands. Order matters
                    // wherever an item depends on an earlier one: the tightening ID, the first
                    // transit-step field, the seconds of the time stamp and the progress total.
                    foreach (ECTool_ReadResult iter in args.m_listReadResult)
                    {
                        if(iter.m_strCommandName == "(ZALVEVEL システム仕様) Keep Alive") 
                        {
                           //何もしない
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Operating State Upload Response")
                        {
                            // A result code of 0 is the only accepted value; any other value
                            // clears the ResultOK flag, which OperatingStateUploadRequest combines
                            // with the arrival flag.
                            if (iter.m_strGroupName == "Result of Request" && iter.m_strName == "結果コード")
                            {
                                if (iter.m_uData == 0)
                                {
                                    m_bOperatingStateUploadResultOK = true;
                                }
                                else
                                {
                                    m_bOperatingStateUploadResultOK = false;
                                }
                            }
                            if (iter.m_strGroupName == "Operating State" && iter.m_strName == "Status code")
                            {
                                m_uOpeartingStatusCode = iter.m_uData;
                            }
                            // The arrival flag is set for every item of this command. A response
                            // without a result-code item still counts as arrived, but ResultOK
                            // keeps the false that the request set before sending.
                            bOperatingStateUploadResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Warning State Upload Response")
                        {
                            if (iter.m_strGroupName == "Warning State" && iter.m_strName == "Status code")
                            {
                                m_uWarningStatusCode = iter.m_uData;
                            }
                            bWarningStateUploadResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Response")
                        {
                            // As with most responses, only 0 is accepted; TighteningDataRequest
                            // resets this flag to false before sending.
                            if (iter.m_strGroupName == "Result of Request" && iter.m_strName == "結果コード")
                            {
                                if (iter.m_uData == 0)
                                {
                                    m_bTighteningResultUploadResultOK = true;
                                }
                                else
                                {
                                    m_bTighteningResultUploadResultOK = false;
                                }
                            }
                            // The tightening ID item decides what happens to the rest of the
                            // response. ID 0 sets the no-data flag. Any other ID starts a new
                            // record unless the request asked for ID 0. The code relies on this
                            // item arriving before the data items.
                            if (iter.m_strGroupName == "Tightening ID" && iter.m_strName == "ID値")
                            {
                                if (iter.m_uData == 0)
                                {
                                    m_bTighteningData_NoData = true;
                                }
                                else
                                {
                                    // When m_bTighteningDataNotSave is set (a request for ID 0) no
                                    // record is created, and the check in the else branch below
                                    // skips the later items.
                                    if (!m_bTighteningDataNotSave)
                                    {
                                        // The same instance goes into this device's list and into
                                        // the manager's new-data list, so the fields filled in by
                                        // later items show up in both.
                                        m_pCurrentTighteningData = new ECToolTighteningData();
                                        m_listTighteningData.Add(m_pCurrentTighteningData);
                                        m_hDeviceManager.m_listNewTighteningData.Add(m_pCurrentTighteningData);
                                        m_pCurrentTighteningData.m_uTighteningID = iter.m_uData;
                                    }
                                }
                            }
                            else
                            {
                                // Data items are stored only into the record created for this
                                // response. m_bTighteningData_NoData was cleared by the request,
                                // so it only blocks items that follow a zero ID in the same
                                // response.
                                if(!m_bTighteningData_NoData && !m_bTighteningDataNotSave)
                                { 
                                    if (iter.m_strGroupName == "Device handle")
                                    {
                                        if (iter.m_strName == "ID")
                                        {
                                            m_pCurrentTighteningData.m_uDeviceID = iter.m_uData;
                                        }
                                        else if (iter.m_strName == "Description 1")
                                        {
                                            m_pCurrentTighteningData.m_strDeviceDescription1 = iter.m_strData;
                                        }
                                        else if (iter.m_strName == "Description 2")
                                        {
                                            m_pCurrentTighteningData.m_strDeviceDescription2 = iter.m_strData;
                                        }
                                    }
                                    else if (iter.m_strGroupName == "Target Information")
                                    {
                                        if (iter.m_strName == "Vehicle ID Number")
                                        {
                                            // IndexOf returns -1 when there is no NUL and 0 when
                                            // the string starts with one; both fall to the else
                                            // branch and keep the whole string. Example: "AB"
                                            // followed by two NUL characters gives index 2 and
                                            // stores "AB".
                                            if (iter.m_strData.IndexOf("\0") > 0)
                                            {
                                                m_pCurrentTighteningData.m_strVehicleIDNumber = iter.m_strData.Substring(0, iter.m_strData.IndexOf("\0"));    //0x00の箇所でカットする
                                            }
                                            else
                                            {
                                                m_pCurrentTighteningData.m_strVehicleIDNumber = iter.m_strData;
                                            }
                                        }
                                        else if (iter.m_strName == "Process ID")
                                        {
                                            // Process ID is cut at the first NUL in the same way
                                            // as the vehicle ID, including keeping the whole
                                            // string when it starts with NUL.
                                            if (iter.m_strData.IndexOf("\0") > 0)
                                            {
                                                m_pCurrentTighteningData.m_strProcessID = iter.m_strData.Substring(0, iter.m_strData.IndexOf("\0"));
                                            }
                                            else
                                            {
                                                m_pCurrentTighteningData.m_strProcessID = iter.m_strData;
                                            }
                                        }
                                    }
                                    else if (iter.m_strGroupName == "Sequence handle")
                                    {
                                        if (iter.m_strName == "Sequence ID")
                                        {
                                            m_pCurrentTighteningData.m_uSequenceID = iter.m_uData;
                                        }
                                        else if (iter.m_strName == "Description")
                                        {
                                            m_pCurrentTighteningData.m_strSequenceDescription = iter.m_strData;
                                        }
                                    }
                                    else if (iter.m_strGroupName == "Job handle")
                                    {
                                        if (iter.m_strName == "Job ID")
                                        {
                                            m_pCurrentTighteningData.m_uJobID = iter.m_uData;
                                        }
                                        else if (iter.m_strName == "Description")
                                        {
                                            m_pCurrentTighteningData.m_strJobDescription = iter.m_strData;
                                        }
                                    }
                                    else if (iter.m_strGroupName == "Progress Counter")
                                    {
                                        if (iter.m_strName == "現在の値")
                                        {
                                            m_pCurrentTighteningData.m_uProgressCounterNow = iter.m_uData;
                                        }
                                        else if (iter.m_strName == "総数")
                                        {
                                            m_pCurrentTighteningData.m_uProgressCounterTotal = iter.m_uData;
                                        }
                                    }
                                    else if (iter.m_strGroupName == "Time Stamp")
                                    {
                                        // The time-stamp fields are expected year first and
                                        // seconds last. The formatted string is built when the
                                        // seconds item arrives, from whatever the other fields
                                        // hold at that moment.
                                        if(iter.m_strName == "西暦")
                                        {
                                            m_pCurrentTighteningData.m_uYear = iter.m_uData;
                                        }
                                        else if (iter.m_strName == "月")
                                        {
                                            m_pCurrentTighteningData.m_uMonth = iter.m_uData;
                                        }
                                        else if (iter.m_strName == "日")
                                        {
                                            m_pCurrentTighteningData.m_uDay = iter.m_uData;
                                        }
                                        else if (iter.m_strName == "時")
                                        {
                                            m_pCurrentTighteningData.m_uHour = iter.m_uData;
                                        }
                                        else if (iter.m_strName == "分")
                                        {
                                            m_pCurrentTighteningData.m_uMinute = iter.m_uData;
                                        }
                                        else if (iter.m_strName == "秒")
                                        {
                                            m_pCurrentTighteningData.m_uSecond = iter.m_uData;
                                            // Pads the year to four digits and the other parts to
                                            // two, giving yyyy/MM/dd HH:mm:ss, which
                                            // DateTime.TryParse reads back below.
                                            m_pCurrentTighteningData.m_strTimeStamp = String.Format("{0:D4}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", m_pCurrentTighteningData.m_uYear, m_pCurrentTighteningData.m_uMonth, m_pCurrentTighteningData.m_uDay, m_pCurrentTighteningData.m_uHour, m_pCurrentTighteningData.m_uMinute, m_pCurrentTighteningData.m_uSecond);

                                            // The stamp is replaced by the dashed placeholder when
                                            // it does not parse (for example month 0 or 13), when
                                            // it is earlier than the fixed minimum date, or when
                                            // m_uWLANPlan is zero.
                                            DateTime dtMin = DateTime.Parse("2018/04/01 00:00:00");
                                            DateTime dtTimeStamp = new ();
                                            if (!DateTime.TryParse(m_pCurrentTighteningData.m_strTimeStamp,out dtTimeStamp) || dtTimeStamp < dtMin || m_uWLANPlan == 0)
                                            {
                                                m_pCurrentTighteningData.m_strTimeStamp = "----/--/-- --:--:--";
                                            }
                                        }
                                    }
                                    else if(iter.m_strGroupName=="Final Status")
                                    {
                                        // Raw values are fixed-point integers: torque and times
                                        // are divided by 100, angles by 10. Example: a torque item
                                        // of 1234 stores 12.34, and an angle item of 905 stores
                                        // 90.5.
                                        switch (iter.m_strName)
                                        {
                                            case "結果コード":
                                                m_pCurrentTighteningData.m_uFinalStatusResult = iter.m_uData;
                                                break;
                                            case "最終トルク値":
                                                m_pCurrentTighteningData.m_dFinalStatusTorque = iter.m_uData / 100.0;
                                                break;
                                            case "最終角度値":
                                                m_pCurrentTighteningData.m_dFinalStatusAngle = iter.m_uData / 10.0;
                                                break;
                                            case "全経過時間":
                                                m_pCurrentTighteningData.m_dFinalStatusAllTM = iter.m_uData / 100.0;
                                                break;
                                            case "エラー時のトルク値":
                                                m_pCurrentTighteningData.m_dFinalStatusErrTRQ = iter.m_uData / 100.0;
                                                break;
                                            case "エラー時の回転角度":
                                                m_pCurrentTighteningData.m_dFinalStatusErrAGL = iter.m_uData / 10.0;
                                                break;
                                            case "エラー時の経過時間":
                                                m_pCurrentTighteningData.m_dFinalStatusErrAllTM = iter.m_uData / 100.0;
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else if(iter.m_strGroupName=="Step Common Settings")
                                    {
                                        switch(iter.m_strName)
                                        {
                                            case "積算エラー条件":
                                                // The value is written as binary padded to eight
                                                // digits, most significant bit first, so indexes 4
                                                // to 7 are bits 3 to 0. Time upper is bit 3, time
                                                // lower bit 2, angle upper bit 1 and angle lower bit
                                                // 0. Example: 9 gives 00001001, so time upper and
                                                // angle lower are set. The positions assume the
                                                // value fits in eight bits.
                                                string strBit = Convert.ToString(iter.m_uData, 2).PadLeft(8, '0');
                                                m_pCurrentTighteningData.m_bStepCmnIntegTMupperErr = Convert.ToBoolean(Convert.ToByte(strBit.Substring(4, 1)));
                                                m_pCurrentTighteningData.m_bStepCmnIntegTMlowerErr = Convert.ToBoolean(Convert.ToByte(strBit.Substring(5, 1)));
                                                m_pCurrentTighteningData.m_bStepCmnIntegAGLupperErr = Convert.ToBoolean(Convert.ToByte(strBit.Substring(6, 1)));
                                                m_pCurrentTighteningData.m_bStepCmnIntegAGLloewrErr = Convert.ToBoolean(Convert.ToByte(strBit.Substring(7, 1)));
                                                break;
                                            case "積算角度測定開始トルク閾値":
                                                // Step common thresholds use the same scaling as the
                                                // final status: torque and times are divided by 100,
                                                // angles by 10.
                                                m_pCurrentTighteningData.m_dStepCmnIntegAGLtrqThreshold = iter.m_uData / 100.0;
                                                break;
                                            case "積算角度下限値":
                                                m_pCurrentTighteningData.m_dStepCmnIntegAGLlower = iter.m_uData / 10.0;
                                                break;
                                            case "積算角度上限値":
                                                m_pCurrentTighteningData.m_dStepCmnIntegAGLupper = iter.m_uData / 10.0;
                                                break;
                                            case "積算時間下限値":
                                                m_pCurrentTighteningData.m_dStepCmnIntegTMlower = iter.m_uData / 100.0;
                                                break;
                                            case "積算時間上限値":
                                                m_pCurrentTighteningData.m_dStepCmnIntegTMupper = iter.m_uData / 100.0;
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else if(iter.m_strGroupName=="Transit Step Parameters")
                                    {
                                        // Count - 1 is taken before any add, so it indexes the
                                        // step currently being filled. The motor control flag item
                                        // opens a new step at iTransitCount + 1, and every other
                                        // item writes to the last step. Each step's fields
                                        // therefore depend on its motor control flag item arriving
                                        // first.
                                        int iTransitCount = m_pCurrentTighteningData.m_listTransitData.Count - 1;
                                        switch (iter.m_strName)
                                        {
                                            case "モーター制御フラグ":
                                                ECToolTransitData temp = new ECToolTransitData();
                                                m_pCurrentTighteningData.m_listTransitData.Add(temp);
                                                // Eight-digit binary, most significant bit first.
                                                // Index 0 is bit 7 (step control), 3 is bit 4 (slow
                                                // down), 4 is bit 3 (step wait) and 5 is bit 2 (soft
                                                // start). Bits 1 and 0 are stored as the 0/1
                                                // switching and direction values. Example: 0x81
                                                // gives 10000001, which sets step control and
                                                // direction 1.
                                                string strBit = Convert.ToString(iter.m_uData, 2).PadLeft(8, '0');
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount+1].m_bTransitStepCtrl = Convert.ToBoolean(Convert.ToByte(strBit.Substring(0, 1)));
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount+1].m_bTransitSlowDownCtrl = Convert.ToBoolean(Convert.ToByte(strBit.Substring(3, 1)));
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount+1].m_bTransitStepWait = Convert.ToBoolean(Convert.ToByte(strBit.Substring(4, 1)));
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount+1].m_bTransitSoftStart = Convert.ToBoolean(Convert.ToByte(strBit.Substring(5, 1)));
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount+1].m_uTransitStepSwitching = Convert.ToUInt32(strBit.Substring(6, 1));
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount+1].m_uTransitMotorDirection = Convert.ToUInt32(strBit.Substring(7, 1));
                                                break;
                                            case "ステップ完了条件":
                                                // Two-bit fields: bits 3 and 2 are the wait
                                                // condition and bits 1 and 0 the completion
                                                // condition, each parsed in base 2. Example: 14
                                                // gives 00001110, so wait is 3 and completion is 2.
                                                strBit = Convert.ToString(iter.m_uData, 2).PadLeft(8, '0');
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_uTransitWait = Convert.ToUInt32(strBit.Substring(4, 2), 2);
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_uTransitCompletionCondition = Convert.ToUInt32(strBit.Substring(6, 2), 2);
                                                break;
                                            case "ステップエラー条件":
                                                // Bits 5 to 0 map in order to the time upper, time
                                                // lower, angle upper, angle lower, torque upper and
                                                // torque lower error flags. Bits 7 and 6 are not
                                                // stored.
                                                strBit = Convert.ToString(iter.m_uData, 2).PadLeft(8, '0');

                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_bTransitTMupperErr = Convert.ToBoolean(Convert.ToByte(strBit.Substring(2, 1)));
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_bTransitTMlowerErr = Convert.ToBoolean(Convert.ToByte(strBit.Substring(3, 1)));
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_bTransitAGLupperErr = Convert.ToBoolean(Convert.ToByte(strBit.Substring(4, 1)));
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_bTransitAGLlowerErr = Convert.ToBoolean(Convert.ToByte(strBit.Substring(5, 1)));
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_bTransitTRQupperErr = Convert.ToBoolean(Convert.ToByte(strBit.Substring(6, 1)));
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_bTransitTRQlowerErr = Convert.ToBoolean(Convert.ToByte(strBit.Substring(7, 1)));
                                                break;
                                            case "回転速度":
                                                // Speed is stored unscaled. The other step values
                                                // use 1/100 for torque and times (soft start,
                                                // thresholds, limits) and 1/10 for angles and the
                                                // wait time.
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_uTransitSpeed = iter.m_uData;
                                                break;
                                            case "ソフトスタート時間":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitSoftStartTM = iter.m_uData / 100.0;
                                                break;
                                            case "Slow Down開始トルク":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitSlowDownStartTRQ = iter.m_uData / 100.0;
                                                break;
                                            case "トルク閾値":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitTRQthreshold = iter.m_uData / 100.0;
                                                break;
                                            case "回転角閾値":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitAGLThreshold = iter.m_uData / 10.0;
                                                break;
                                            case "時間閾値":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitTMthreshold = iter.m_uData / 100.0;
                                                break;
                                            case "Wait時間":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitWaitTM = iter.m_uData / 10.0;
                                                break;
                                            case "トルク下限値":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitTRQlower = iter.m_uData / 100.0;
                                                break;
                                            case "トルク上限値":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitTRQupper = iter.m_uData / 100.0;
                                                break;
                                            case "回転角下限値":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitAGLlower = iter.m_uData / 10.0;
                                                break;
                                            case "回転角上限値":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitAGLupper = iter.m_uData / 10.0;
                                                break;
                                            case "時間下限値":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitTMlower = iter.m_uData / 100.0;
                                                break;
                                            case "時間上限値":
                                                m_pCurrentTighteningData.m_listTransitData[iTransitCount].m_dTransitTMupper = iter.m_uData / 100.0;
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    else if (iter.m_strGroupName == "Transition Data Information")
                                    {
                                        if (iter.m_strName == "サンプリング周期")
                                        {
                                            m_pCurrentTighteningData.m_uTransitDataInfo_SamplingPeriod = iter.m_uData;
                                        }
                                        else if (iter.m_strName == "サンプル数")
                                        {
                                            m_pCurrentTighteningData.m_uTransitDataInfo_SamplingCount = iter.m_uData;
                                        }
                                        else if (iter.m_strName == "記録情報種別")
                                        {
                                            m_pCurrentTighteningData.m_uTransitDataInfo_DataType = iter.m_uData;
                                        }
                                    }
                                }
                                // Set for any item other than the tightening ID, even when the
                                // items are not stored. A response carrying only the ID item
                                // therefore does not mark the request as answered.
                                bTighteningResultUploadResponse = true;
                            }
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sensor Subscription Response")
                        {
                            // Sensor subscription, lock and release responses are only recorded as
                            // arrived. No result code is read, so their request methods report
                            // arrival only.
                            bSensorSubscriptionResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Transition Data Lock Response")
                        {
                            bTransitionDataLockResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Transition Data Release Response")
                        {
                            bTransitionDataReleaseResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Activated Sequence ID Upload Response")
                        {
                            if (iter.m_strGroupName == "Result of Request")
                            {
                                if (iter.m_strName == "結果コード")
                                {
                                    if (iter.m_uData == 0)
                                    {
                                        m_bActivatedSequenceIDUploadRequestOK = true;
                                    }
                                    else
                                    {
                                        m_bActivatedSequenceIDUploadRequestOK = false;
                                    }
                                }
                            }
                            else if (iter.m_strGroupName == "Sequence ID")
                            {
                                if (iter.m_strName == "Sequence ID")
                                {
                                    // ResumeSequence reads this value and treats 0 as no active
                                    // sequence.
                                    m_uActivatedSequenceID = iter.m_uData;
                                }
                            }
                            bActivatedSequenceIDUploadResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sequence Progress Update Response")
                        {
                            if (iter.m_strName == "(Result of Request) Result code")
                            {
                                // A progress update accepts both 0 and 1 as success, unlike the
                                // other responses, which accept only 0.
                                if (iter.m_uData == 0 || iter.m_uData == 1)
                                {
                                    m_bSequenceProgressUpdateRequestOK = true;
                                }
                                else
                                {
                                    m_bSequenceProgressUpdateRequestOK = false;
                                }
                            }
                            bSequenceProgressUpdateResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sequence Progress Upload Response")
                        {
                            if (iter.m_strGroupName == "Result of Request")
                            {
                                if (iter.m_strName == "結果コード")
                                {
                                    if (iter.m_uData == 0)
                                    {
                                        m_bSequenceProgressUploadRequestOK = true;
                                    }
                                    else
                                    {
                                        m_bSequenceProgressUploadRequestOK = false;
                                    }
                                }
                            }
                            else if (iter.m_strGroupName == "Progress Counter")
                            {
                                if (iter.m_strName == "現在の値")
                                {
                                    m_uSequenceProgressCurrentJob = iter.m_uData;
                                }
                                else if (iter.m_strName == "総数")
                                {
                                    // The event is raised when the total arrives and uses the
                                    // current-job value already parsed, so it relies on 現在の値
                                    // preceding 総数. It fires on the receiving thread before the
                                    // arrival flag is set.
                                    m_uSequenceProgressCurrentAllJob = iter.m_uData;
                                    if (JobShiftRecievedEvent != null)
                                    {
                                        JobShiftRecievedEvent(this, new JobShiftEventArgs(m_uSequenceProgressCurrentJob, m_uSequenceProgressCurrentAllJob));
                                    }
                                }
                            }
                            bSequenceProgressUploadResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sensor Transition Data Upload Response")
                        {
                            if (iter.m_strGroupName == "Result of Request")
                            {
                                if (iter.m_strName == "結果コード")
                                {
                                    if (iter.m_uData == 0)
                                    {
                                        // ResultOK means a usable answer came back: success, the
                                        // 0xB1 code, or busy; any other code leaves it false. 0xB1
                                        // also forces the chunk result to false, so
                                        // ReceiveTransitionData treats the record as unreadable,
                                        // unless a later item in the same response completes the
                                        // count and sets the result true again.
                                        m_bSensorTransitionDataRequestResultOK = true;

                                    }
                                    else if (iter.m_uData == 0xB1)
                                    {
                                        m_bSensorTransitionDataRequestResultOK = true;
                                        m_bSensorTransitionDataRequestResult = false;
                                    }
                                    else if (iter.m_uData == 0x84) //Busy
                                    {
                                        m_bSensorTransitionDataRequestResultOK = true;
                                        m_bSensorTransitionDataRequestResultBusy = true;
                                        

                                    }
                                    else
                                    {
                                        m_bSensorTransitionDataRequestResultOK = false;
                                    }
                                }
                            }
                            else if (iter.m_strGroupName == "Transition Data List")
                            {
                                if (iter.m_strName == "DataSize")
                                {
                                    // The controller's DataSize replaces the size
                                    // ReceiveTransitionData expected, and a DataSize of zero marks
                                    // the chunk as complete at once.
                                    m_tDataList.DataSize = iter.m_uData;
                                    if (iter.m_uData <= 0)
                                    {
                                        m_bSensorTransitionDataRequestResult = true;
                                    }
                                }
                                else if (iter.m_strName == "記録情報種別1")
                                {
                                    // Types 1 to 3 go to Type[0] to Type[2]. Each type item adds 1
                                    // to the item count, and a type above 4 marks the chunk as
                                    // unusable.
                                    m_tDataList.Type[0] = iter.m_uData;
                                    m_tDataList.m_CurrentDataSize++;
                                    if (iter.m_uData > 4)
                                    {
                                        m_bSensorTransitionDataRequestResult = false;
                                    }
                                }
                                else if (iter.m_strName == "記録情報種別2")
                                {
                                    m_tDataList.Type[1] = iter.m_uData;
                                    m_tDataList.m_CurrentDataSize++;
                                    if (iter.m_uData > 4)
                                    {
                                        m_bSensorTransitionDataRequestResult = false;
                                    }
                                }
                                else if (iter.m_strName == "記録情報種別3")
                                {
                                    m_tDataList.Type[2] = iter.m_uData;
                                    m_tDataList.m_CurrentDataSize++;
                                    if (iter.m_uData > 4)
                                    {
                                        m_bSensorTransitionDataRequestResult = false;
                                    }
                                }
                                else if (iter.m_strName == "Value")
                                {
                                    // Each value counts as 2 toward DataSize. Example: with
                                    // DataSize 480, two type items and 239 values give 2 + 478 =
                                    // 480, which completes the chunk.
                                    m_tDataList.SetDataValue(iter.m_uData);
                                    m_tDataList.m_CurrentDataSize += 2;
                                }

                                // Checked after every item of the group, so the chunk completes as
                                // soon as the count reaches DataSize. That includes right after a
                                // DataSize item of 0, with nothing counted yet.
                                if (m_tDataList.m_CurrentDataSize >= m_tDataList.DataSize)
                                {
                                    m_bSensorTransitionDataRequestResult = true;
                                    m_bSensorTransitionDataRequestResultOK = true;
                                }
                            }
                            bSensorTransitionDataUploadResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Operating State Notification")
                        {
                            // Notifications are raised directly as events and touch no arrival
                            // flag. OnOperatingStateReceivedEvent is one of the subscribers.
                            if (iter.m_strName == "Operation State")
                            {
                                if (OperatingStateReceivedEvent != null)
                                {
                                    OperatingStateReceivedEvent(this, new OperatingStateEventArgs(iter.m_uData));
                                }
                            }
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Warning State Notification")
                        {
                            if (iter.m_strName == "Warning State")
                            {
                                if (WarningStateReceivedEvent != null)
                                {
                                    WarningStateReceivedEvent(this, new WarningStateEventArgs(iter.m_uData));
                                }
                            }
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Job Done Notification")
                        {
                            if (iter.m_strName == "Tightening ID")
                            {
                                // OnJobDoneReceived blocks in TighteningDataRequest before its
                                // first await, polling a flag that a later call of this handler
                                // raises. Running it on a started task lets this handler return
                                // instead of sitting through that poll. The foreach variable is
                                // captured per iteration, so the task sees its own item.
                                Task task = new Task(() =>
                                {
                                    if (JobDoneReceivedEvent != null)
                                    {
                                        JobDoneReceivedEvent(this, new JobDoneEventArgs(iter.m_uData));
                                    }
                                });
                                task.Start();
                            }
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Response")
                        {
                            if (iter.m_strName == "(Result of Request) Result code")
                            {
                                if (iter.m_uData == 0)
                                {
                                    m_bOperationModeSettingRequestResultOK = true;
                                }
                                else
                                {
                                    m_bOperationModeSettingRequestResultOK = false;
                                }
                            }
                            bOperationModeSettingResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Operation mode Upload Response")
                        {
                            if (iter.m_strGroupName == "Result of Request")
                            {
                                if (iter.m_strName == "結果コード")
                                {
                                    if (iter.m_uData == 0)
                                    {
                                        m_bOperationModeUploadRequestResultOK = true;
                                    }
                                    else
                                    {
                                        m_bOperationModeUploadRequestResultOK = false;
                                    }
                                }
                            }
                            else if (iter.m_strGroupName == "Operation mode")
                            {
                                if (iter.m_strName == "Operation mode")
                                {
                                    m_uOperationMode = iter.m_uData;
                                }
                            }
                            else if (iter.m_strName == "Result Data Lock mode")
                            {
                                if (iter.m_strName == "Result Data Lock mode")
                                {
                                    m_uLockMode = iter.m_uData;
                                }
                            }
                            bOperationModeUploadResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Operator ID Update Response")
                        {
                            if (iter.m_strName == "(Result of Request) Result code")
                            {
                                if (iter.m_uData == 0)
                                {
                                    m_bOperatorIDUpdateRequestResultOK = true;
                                }
                                else
                                {
                                    m_bOperatorIDUpdateRequestResultOK = false;
                                }
                            }
                            bOperatorIDUpdateResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Target Information Update Response")
                        {
                            if (iter.m_strName == "(Result of Request) Result code")
                            {
                                if (iter.m_uData == 0)
                                {
                                    m_bTargetInformationUpdateRequestResultOK = true;
                                }
                                else
                                {
                                    m_bTargetInformationUpdateRequestResultOK = false;
                                }
                            }
                            bTargetInformationUpdateResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sequence data Activation Response")
                        {
                            if (iter.m_strName == "(Result of Request) Result code")
                            {
                                if (iter.m_uData == 0)
                                {
                                    m_bSequenceDataActivationRequestResultOK = true;
                                }
                                else
                                {
                                    m_bSequenceDataActivationRequestResultOK = false;
                                }
                            }
                            bSequenceDataActivationResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Next Job Execution Response")
                        {
                            if (iter.m_strGroupName == "Result of Request")
                            {
                                if (iter.m_strName == "結果コード")
                                {
                                    if (iter.m_uData == 0)
                                    {
                                        m_bNextJobExecutionResultOK = true;
                                    }
                                    else
                                    {
                                        m_bNextJobExecutionResultOK = false;
                                    }
                                }
                            }
                            bNextJobExecutionRequestResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL システム仕様) Emergency Stop Response")
                        {
                            // The emergency stop arrival flag is set directly inside the loop
                            // rather than through a local flag, and no result code is read.
                            m_bEmergencyStopRequestCommOK = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL システム仕様) EMS Cancel Response")
                        {
                            // Only a 0 result sets the flag. Nothing here clears it, so it relies
                            // on EMSCancelRequest resetting it before each send.
                            if (iter.m_strName == "(Result of Request) Result code")
                            {
                                if (iter.m_uData == 0)
                                {
                                    m_bEMSCancelResultOK = true;
                                }
                            }
                            bEMSCancelResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Response")
                        {
                            if (iter.m_strName == "(Result of Request) Result code")
                            {
                                if (iter.m_uData == 0)
                                {
                                    m_bSequenceCounterControlResultOK = true;
                                }
                                else
                                {
                                    m_bSequenceCounterControlResultOK = false;
                                }
                            }
                            bSequenceCounterControlResponse = true;
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Job Execution Prohibition Response")
                        {
                            // The arrival flag is noted before the item is inspected, but like the
                            // others it is only published after the loop.
                            bJobExecutionProhibitionResponse = true;
                            if (iter.m_strName == "(Result of Request) Result code")
                            {
                                if (iter.m_uData == 0)
                                {
                                    m_bJobExecutionProhibitionResultOK = true;
                                }
                                else
                                {
                                    m_bJobExecutionProhibitionResultOK = false;
                                }
                            }
                        }
                        else if (iter.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sequence data Upload Response")
                        {
                            bSequencedataUploadResponse = true;
                            // The result code item is read but ignored. Success depends on the
                            // sequence ID matching c_uSemiAutoID and on a job-list entry count
                            // above zero, and whichever of those two items comes last sets the
                            // final value.
                            if (iter.m_strGroupName == "Result of Request")
                            {
                                if (iter.m_strName == "結果コード")
                                {
                                }
                            }
                            else if (iter.m_strGroupName == "Sequence handle")
                            {
                                if (iter.m_strName == "Sequence ID")
                                {
                                    if (iter.m_uData == c_uSemiAutoID)
                                    {
                                        m_bSequencedataUploadResultOK = true;
                                    }
                                    else
                                    {
                                        m_bSequencedataUploadResultOK = false;
                                    }
                                }
                            }
                            else if (iter.m_strGroupName == "Job list")
                            {
                                if (iter.m_strName == "エントリー数")
                                {
                                    m_bSequencedataUploadResultOK = (iter.m_uData > 0) ? true : false;
                                }
                            }
                        }

                    }

                    // Emergency Stop is the one response whose arrival flag is set inside the loop
                    // instead of here. Some flags are named ...Request rather than ...CommOK, but
                    // they play the same role for their polling loops.
                    if (bOperatingStateUploadResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bOperatingStateUploadCommOK = true;
                        }
                        

                    }
                    if (bWarningStateUploadResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bWarningStateUploadRequest = true;
                        }

                    }
                    if (bTighteningResultUploadResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bTighteningDataRequest = true;
                        }

                    }
                    if (bSensorSubscriptionResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bSensorSubscriptionRequest = true;
                        }

                    }
                    if (bTransitionDataLockResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bTransitionDataLockRequest = true;
                        }

                    }
                    if (bTransitionDataReleaseResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bTransitionDataReleaseRequest = true;
                        }

                    }
                    if (bSensorTransitionDataUploadResponse)
                    {
                        lock (m_objLock)
                        {
                            // ReceiveTransitionData polls this flag without taking m_objLock, and
                            // clears it itself when it sees it set.
                            m_bSensorTransitionDataRequest = true;
                        }

                    }
                    if (bOperationModeUploadResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bOperationModeUploadRequestCommOK = true;
                        }

                    }
                    if (bOperatorIDUpdateResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bOperatorIDUpdateRequestCommOK = true;
                        }

                    }
                    if (bActivatedSequenceIDUploadResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bActivatedSequenceIDUploadRequest = true;
                        }

                    }
                    if (bSequenceProgressUpdateResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bSequenceProgressUpdateRequest = true;
                        }

                    }
                    if (bSequenceProgressUploadResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bSequenceProgressUploadRequest = true;
                        }

                    }
                    if (bSequenceDataActivationResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bSequenceDataActivationRequestCommOK = true;
                        }

                    }
                    if (bNextJobExecutionRequestResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bNextJobExecutionCommOK = true;
                        }

                    }
                    if (bEMSCancelResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bEMSCancelCommOK = true;
                        }

                    }
                    if (bSequenceCounterControlResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bSequenceCounterControlCommOK = true;
                        }

                    }
                    if (bJobExecutionProhibitionResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bJobExecutionProhibitionCommOK = true;
                        }

                    }
                    if (bSequencedataUploadResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bSequencedataUploadCommOK = true;
                        }

                    }
                    if (bOperationModeSettingResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bOperationModeSettingRequestCommOK = true;
                        }

                    }
                    if (bTargetInformationUpdateResponse)
                    {
                        lock (m_objLock)
                        {
                            m_bTargetInformationUpdateRequestCommOK = true;
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Job Done受信時イベント
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private async void OnJobDoneReceived(object o, JobDoneEventArgs e)
        {
            //現在処理中のJob Hand SequenceをInitする
            m_hDeviceManager.InitEcToolManage_RequestSequenceID(m_uDeviceID);
            // Both the stored sequence ID and the stored job-shift progress are cleared for each
            // finished job. A restart cannot resume from them until the JobShift handler, or an
            // activation with DB update, writes them again.
            m_hDeviceManager.InitEcToolManage_JobShiftProgress(m_uDeviceID);
            // Fetches the result by the notified tightening ID, saves it and raises
            // TighteningDataReceivedEvent. m_pCurrentTighteningData then holds this job's record,
            // and its progress counters drive the decisions below.
            if (ReceiveTighteningData_ResultFlow(e.m_uTighteningID))
            {
                m_bJobExecute = false;
                // With fewer than 10 pending transition-data requests the next step is chosen at
                // once and any read runs in the background. Otherwise the backlog is read and
                // awaited first, and only then is the next job considered.
                if (m_hDeviceManager.GetTransitionDataRequestCount(m_pPanel.m_uDeviceID) < 10)
                {
                    if (m_uAppOperationMode == 1)  //シーケンス実行モードならトランジットデータ受信
                    {
                        // Mode 1 issues no next job. The controller is left to run its sequence
                        // and only the transition data is read, on the thread pool and not
                        // awaited.
                        Task<bool> task5 = Task.Run(() => TransitionData(m_pPanel.m_uDeviceID, true, false));
                    }
                    else if (m_uAppOperationMode == ECToolManager.c_uOperatinModeValueSequenceJob)  //シーケンスJob実行モード
                    {
                        // The counters come from the record just fetched. Example: now 2 and total
                        // 3 requests the next job; now 3 and total 3 only reads transition data.
                        if (m_pCurrentTighteningData.m_uProgressCounterNow < m_pCurrentTighteningData.m_uProgressCounterTotal)
                        {
                            await NextJobExecutionRequest(false);
                            m_bJobExecute = true;
                        }
                        else
                        {
                            Task<bool> task5 = Task.Run(() => TransitionData(m_pPanel.m_uDeviceID, true, false));
                        } 
                    }
                    else if (m_uAppOperationMode == ECToolManager.c_uOperatinModeValueSemiAuto)  //シーケンス半自動実行
                    {
                        bool bOK = true;
                        if (m_pCurrentTighteningData.m_uProgressCounterNow < m_pCurrentTighteningData.m_uProgressCounterTotal)
                        {
                            await NextJobExecutionRequest();
                            m_bJobExecute = true;
                        }
                        else
                        {
                            // At the last job the semi-auto sequence is activated again without
                            // touching the DB (bDBupdate false) and its first job is requested,
                            // which makes the semi-auto sequence repeat.
                            bOK = SequenceDataActivationRequest(c_uSemiAutoID,false);
                            if(bOK)
                            {
                                await NextJobExecutionRequest();
                                m_bJobExecute = true;
                            }                            
                        }
                        if (bOK != true)
                        {
                            // On failure the app falls back to mode 1, the panel is told through
                            // the manager, and the new mode is persisted through the panel's
                            // device.
                            m_uAppOperationMode = 1;
                            m_hDeviceManager.RaisePanelSemiAutoFailureEvent();
                            m_pPanel.m_pDevice.WriteECToolmngDB();
                        }
                    }
                }
                else
                {
                    //最後のトランジットデータを読み取り。読み取り完了後にシーケンス巻き戻しをすることにする
                    await Task.Run(() => TransitionData(m_pPanel.m_uDeviceID, true, true));

                    // After the backlog read, mode 1 does nothing further. The sequence-job mode
                    // requests the next job only while the fetched record's counter is below its
                    // total, and at the end it starts no extra read because one has just finished.
                    if (m_uAppOperationMode == ECToolManager.c_uOperatinModeValueSequenceJob)  //シーケンスJob実行モード
                    {

                        if (m_pCurrentTighteningData.m_uProgressCounterNow < m_pCurrentTighteningData.m_uProgressCounterTotal)
                        {
                            await NextJobExecutionRequest(false);
                            m_bJobExecute = true;
                        }
                    }
                    else if (m_uAppOperationMode == ECToolManager.c_uOperatinModeValueSemiAuto)  //シーケンス半自動実行
                    {
                        bool bOK = true;
                        // Unlike the branch above, this test uses the progress values from the
                        // last Sequence Progress Upload or Update, not the fetched record's
                        // counters. Example: total 5 and current 5 fails the test, so the
                        // semi-auto sequence is reactivated and restarted.
                        if(m_uSequenceProgressCurrentAllJob > m_uSequenceProgressCurrentJob)
                        {
                            await NextJobExecutionRequest();
                            m_bJobExecute = true;
                        }
                        else
                        {
                            bOK = SequenceDataActivationRequest(c_uSemiAutoID, false);
                            if (bOK)
                            {
                                await NextJobExecutionRequest();
                                m_bJobExecute = true;
                            }
                        }
                        if (bOK != true)
                        {
                            m_uAppOperationMode = 1;
                            m_hDeviceManager.RaisePanelSemiAutoFailureEvent();
                            m_pPanel.m_pDevice.WriteECToolmngDB();
                        }
                        
                    }
                }
            }
            else
            {
                // If the tightening result could not be fetched, no next job is requested and the
                // mode is left as it is.
                m_bJobExecute = false;
            }
        }
        /// <summary>
        /// 通信開始してから最初に行う制御
        /// 通信成功したかどうかわからないけどbool型で返したほうが良さそう
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ContinueConnectProcess(int IN_iPanelNum)
        {
            //PanelNumのセットをPLC制御の本当に最初に1回だけやる予定でしたが、他のところでしかやっていなかったのでこちらに…    
            m_iPanelNum = IN_iPanelNum;

            //運転モードを確認して確定
            OperationModeUploadRequest();
            // The upload result is not checked. CheckOperationMode works from m_uOperationMode as
            // last received, which keeps its previous value if no response came.
            CheckOperationMode();

            // The two state uploads fill the status codes that SaveWarningState then copies into
            // m_uOperatingState and m_uWarningState; their return values are ignored.
            OperatingStateUploadRequest();
            WarningStateUploadRequest();
            SaveWarningState();
            
            // In auto mode the panel is repopulated and shown as busy (overlap kind 0, ring on)
            // while stored results are drained. The last lines of this method reset it to kind 2
            // with the ring off.
            if (m_uAppOperationMode == ECToolManager.c_uOperatinModeValueAuto)  //オートのときだけ 半自動、パネル情報クリア
            {
                m_hDeviceManager.RaisePanelPopulateEvent(m_iPanelNum);
                if (m_pPanel != null)
                {
                    m_pPanel.m_iOverlapKind = 0;
                    m_pPanel.m_bProcessRing = true;
                    if (ProcessPanelStatusEvent != null)
                    {
                        ProcessPanelStatusEvent(this, new ProcessPanelStatusEventArgs());
                    }
                }
            }
            // Requesting ID 0 stores nothing; it only tells whether the controller has any result.
            // A zero ID in the response sets m_bTighteningData_NoData, which skips the loop.
            TighteningDataRequest();
            if (!m_bTighteningData_NoData)
            {
                bool bDataRead;
                do
                {
                    // Each call with 0xFFFF as the ID stores whatever record the response carries.
                    // The loop ends when a request fails or a response brings ID 0.
                    bDataRead = TighteningDataRequest(0xFFFF);
                    m_lCountTest++;
                } while (bDataRead && !m_bTighteningData_NoData);
            }
            m_hDeviceManager.SaveNewTighteningData();
            // With 10 or more pending transition-data requests the backlog is read now, awaited
            // and without the end event. Fewer are read in the background further down, and only
            // if no sequence was resumed.
            int iOpen = m_hDeviceManager.GetTransitionDataRequestCount(m_pPanel.m_uDeviceID);
            if (iOpen >= 10)
            {
                await TransitionData(m_pPanel.m_uDeviceID, false, true);
            }
            // ResumeSequence returns true only when it issued a next job, so the semi-auto restart
            // is tried only when nothing was resumed.
            if (!await ResumeSequence())  //シーケンス中断ここから
            {
                bool bOK = false;
                if (m_uAppOperationMode == ECToolManager.c_uOperatinModeValueSemiAuto)  //半自動シーケンス稼働かをチェック
                {
                    bOK = await RequestSemiAutoSequence();
                }
                // A background read starts only when neither a resume nor a semi-auto restart
                // succeeded. The next-job path already starts its own background read in
                // SendNextJobExecutionRequest.
                if (!bOK && iOpen < 10)
                {
                    Task<bool> task5 = Task.Run(() => TransitionData(m_pPanel.m_uDeviceID, false, false));
                }
            }

            // A controller in any mode above 0 makes the panel repopulate again after the sequence
            // steps.
            if (m_uOperationMode > 0)
            {
                m_hDeviceManager.RaisePanelPopulateEvent(m_iPanelNum);
            }
            if (m_pPanel != null)
            {
                m_pPanel.m_iOverlapKind = 2;
                m_pPanel.m_bProcessRing = false;
                if (ProcessPanelStatusEvent != null)
                {
                    ProcessPanelStatusEvent(this, new ProcessPanelStatusEventArgs());
                }
            }
            // Always returns true. Request failures along the way show only in the fields and the
            // DB state.
            return true;
        }

        /// <summary>
        /// ECToolManで必要なOperationmodeの確定条件
        /// </summary>
        private void CheckOperationMode()
        {
            //コントローラの運転モードの取得。
            ReadECToolmngDB();
            //    00:標準 01:シーケンス半自動 10:JOBモード 11:パワーフォーカスバルス締め制御モード
            switch (m_uOperationMode)
            {
                // Controller in mode 0: the app mode is forced to auto and is written back only if
                // it differs.
                case 0: //コントローラがオートモード時
                    if (m_uAppOperationMode != ECToolManager.c_uOperatinModeValueAuto)
                    {
                        m_uAppOperationMode = ECToolManager.c_uOperatinModeValueAuto;
                        WriteECToolmngDB();
                    }
                    break;
                case 1: //コントローラがシーケンス実行モード時 (Specに存在しない)
                    // Controller in mode 1: an app still in auto is moved to 1, while an app
                    // already in a sequence mode keeps it. Controller modes other than 0 and 1
                    // leave the app mode unchanged.
                    if (m_uAppOperationMode == ECToolManager.c_uOperatinModeValueAuto)
                    {
                        m_uAppOperationMode = 1;
                        WriteECToolmngDB();
                    }
                    break;
            }
        }
        /// <summary>
        /// シーケンス中断ここから
        /// </summary>
        /// <returns></returns>
        public async Task<bool> OperationModeSet()
        {
            bool bAllSendOK = true;
            // Prohibiting job execution comes first; if that request fails, nothing else is sent
            // and the mode stays as it is.
            if (JobExecutionProhibitionRequest() == false)
            {
                //今の運転モードが何であれNGなら終わる
                return false;
            }
            //見かけの通信は通るが、異常に時間がかかるとトランジットデータがない場合がある
            bool bOK = TighteningDataRequest();
            // The app mode is captured before the drain and the transition reads, and restored
            // just before the mode setting is sent.
            uint uBackUpAppMode = m_uAppOperationMode;
            // The drain runs only if the ID-0 probe succeeded and found data. It shows the panel
            // as busy (kind 0, ring on) while it runs.
            if (bOK && !m_bTighteningData_NoData)
            {
                if (m_pPanel != null)
                {
                    m_pPanel.m_iOverlapKind = 0;
                    m_pPanel.m_bProcessRing = true;
                    if (ProcessPanelStatusEvent != null)
                    {
                        ProcessPanelStatusEvent(this, new ProcessPanelStatusEventArgs());
                    }
                }
                //締付結果ID重複を防ぐため、シーケンスを中断する前に最後の締付結果を吸い上げておく
                bool bDataRead;
                do
                {
                    bDataRead = TighteningDataRequest(0xFFFF);
                } while (bDataRead && !m_bTighteningData_NoData);
                m_hDeviceManager.SaveNewTighteningData();
            }

            // iOpen is read once, so exactly one of the two branches runs: an awaited read for a
            // backlog of 10 or more, or a background read otherwise.
            int iOpen = m_hDeviceManager.GetTransitionDataRequestCount(m_uDeviceID);
            if (iOpen >= 10)
            {
                await TransitionData(m_uDeviceID, false, true);
            }
            if (iOpen < 10)
            {
                Task<bool> task5 = Task.Run(() => TransitionData(m_uDeviceID, false, false));
            }
            // SequenceCounterControlRequest sends both counter parameters as 0.
            bOK = SequenceCounterControlRequest();
            // Any non-zero app mode puts the controller in mode 1, and an app mode of 0 puts it in
            // mode 0. Example: an app mode of 2 sends 1.
            if (0 < uBackUpAppMode)
            {
                m_uOperationMode = 1;   //シーケンスモードに設定
            }
            else
            {
                m_uOperationMode = 0;   //オートモードを設定
            }
            m_uAppOperationMode = uBackUpAppMode;
            
            // The non-short-circuit & sends the mode setting even when the counter control failed,
            // and the result is true only if both succeeded. The lock mode is the one last
            // uploaded.
            bAllSendOK = bOK & OperationModeSettingRequest(m_uOperationMode, m_uLockMode);
            return bAllSendOK;
        }
        /// <summary>
        /// シーケンス中断から再開
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ResumeSequence()
        {
            bool bReturn = false;
            if (m_uAppOperationMode != ECToolManager.c_uOperatinModeValueAuto) //オートモード以外ならば
            {
                //前回まで実行していたシーケンスIDがDBに残っているか？
                uint uSequenceID = 0;
                // An ID is stored only between an activation with DB update and the next Job Done,
                // which clears it. If one is found it is activated again with DB update, which
                // also clears the stored job progress, and its next job is requested.
                bool bOK = m_hDeviceManager.GetEcToolManage_RequestSequenceID(m_uDeviceID, ref uSequenceID);
                if (bOK)
                {
                    //前回まで実行していたSequenceIDを指定してシーケンスジョブを再開だ！
                    if (SequenceDataActivationRequest(uSequenceID, true))
                    {
                        await NextJobExecutionRequest(false);
                        m_bJobExecute = true;
                        bReturn = true;
                    }
                }
                else
                {
                    //闇雲にシーケンスを再開しても意味がないので、
                    //今ECToolがどこまで実行中か調べて、DB格納しているシーケンスIDと整合。
                    //現在実行中のシーケンスIDを吸い上げて、D/L完了したらDBのシーケンスIDを上書き
                    bOK = ActivatedSequenceIDUploadRequest();
                    ///////////////////////////////シーケンス実行何かしら有り
                    if (bOK && m_uActivatedSequenceID != 0)
                    {
                        //前回終了時点のJOB位置情報に飛んでターゲット．継続Jobの最初から実行する
                        uint uCurrentJob = 0;
                        uint uAllJob = 0;
                        // Job progress saved by the JobShift handler is pushed back to the
                        // controller and copied into the local fields. If none is stored, the
                        // controller's own progress is uploaded instead, and the receive handler
                        // fills the fields.
                        bOK = m_hDeviceManager.GetEcToolManage_JobShiftProgress(m_uDeviceID, ref uCurrentJob, ref uAllJob);
                        if (bOK)
                        {
                            bOK = SequenceProgressUpdateRequest(uCurrentJob, uAllJob);
                            m_uSequenceProgressCurrentAllJob = uAllJob;
                            m_uSequenceProgressCurrentJob = uCurrentJob;
                        }
                        else
                        {
                            //なんか問題が起きてた場合、ECToolManageで記録しているJOB情報が取れない場合
                            //今 ECToolどこまで完了してるの？吸い上げる(あまりこのケースに合致するシーンてない)
                            bOK = SequenceProgressUploadRequest();
                        }
                        ///////////////////////////作業位置情報がDBからとれてたら
                        if (bOK && m_uSequenceProgressCurrentAllJob > m_uSequenceProgressCurrentJob)
                        {
                            // Example: total 4 and current 2 requests the next job; total 4 and
                            // current 4 resumes nothing and returns false.
                            await NextJobExecutionRequest(false);
                            m_bJobExecute = true;
                            bReturn = true;
                        }
                    }
                    else
                    {
                        //無視できない不具合が否めないので、ECToolManage_JobShiftProgressのDBデータクリア
                        m_hDeviceManager.InitEcToolManage_JobShiftProgress(m_uDeviceID);
                    }
                }
            }
            else
            {
                // In auto mode both stored values are cleared, so no later connect can resume from
                // them.
                m_hDeviceManager.InitEcToolManage_JobShiftProgress(m_uDeviceID);
                m_hDeviceManager.InitEcToolManage_RequestSequenceID(m_uDeviceID);
            }
            return bReturn;
        }

        /// <summary>
        /// 半自動シーケンス実行モード
        /// </summary>
        /// <returns></returns>
        public async Task<bool> RequestSemiAutoSequence()
        {
            bool bReturn = true;
            if (m_uAppOperationMode == ECToolManager.c_uOperatinModeValueSemiAuto)  //半自動
            {
                //UX想定では、www～ブレーキパーツ締付結果をボタンで半自動シーケンス(ブレーキパーツ締付を再度実行)できるのでするためにはトランジットデータを吸い上げる必要がある(通常半自動では吸い上げられないので……ECToolに読みにこない仕様で良いように思う)
                bool bOK = false;
                // The semi-auto sequence must exist on the controller with at least one job before
                // it is activated with DB update and its first job requested. Each step runs only
                // if the one before it succeeded.
                bOK = SequencedataUploadRequest();
                if(bOK) bOK = SequenceDataActivationRequest(c_uSemiAutoID, true);
                if(bOK)
                {
                    bOK = await NextJobExecutionRequest(true);
                    m_bJobExecute = true;
                }
                if (!bOK)
                {
                    // A failed start drops the app to auto in memory only; the mode is not written
                    // to the DB here.
                    m_uAppOperationMode = ECToolManager.c_uOperatinModeValueAuto;
                }
                bReturn = bOK;
            }
            // The panel is reset to kind 2 with the ring off in every mode, which closes the busy
            // display that ContinueConnectProcess may have opened.
            if (m_pPanel != null)
            {
                m_pPanel.m_iOverlapKind = 2;
                m_pPanel.m_bProcessRing = false;
                if (ProcessPanelStatusEvent != null)
                {
                    ProcessPanelStatusEvent(this, new ProcessPanelStatusEventArgs());
                }
            }
            // Returns true when the app is not in semi-auto, because nothing was attempted.
            return bReturn;
        }

        /// <summary>
        /// Operating State 受信時イベント
        /// </summary>
        private async void OnOperatingStateReceivedEvent(object sender, OperatingStateEventArgs e)
        {
            // Only the JobShift state is acted on. The progress upload runs on the thread pool, so
            // this async void handler, raised on the receiving thread, returns at the await. The
            // uploaded progress is then persisted so ResumeSequence can use it after a reconnect.
            if (e.m_OperatingState == OperatingStateEnum.JobShift実行中)
            {
                if (await SequenceProgressUploadRequestAsync())
                {
                    m_hDeviceManager.UpdateEcToolManage_JobShiftProgress(m_uDeviceID, m_uSequenceProgressCurrentJob, m_uSequenceProgressCurrentAllJob);

                    if (m_uAppOperationMode == ECToolManager.c_uOperatinModeValueSequenceJob)  //シーケンスJob実行モード
                    {
                        // Example: total 3 and current 1 requests the next job. At total 3 and
                        // current 3 the job mode leaves the finished sequence as it is.
                        if(m_uSequenceProgressCurrentAllJob > m_uSequenceProgressCurrentJob)
                        {
                            await NextJobExecutionRequest(true);
                            m_bJobExecute = true;
                        }
                    }
                    else if(m_uAppOperationMode == ECToolManager.c_uOperatinModeValueSemiAuto)  //シーケンス半自動実行
                    {
                        bool bOK = true;
                        if (m_uSequenceProgressCurrentAllJob > m_uSequenceProgressCurrentJob)
                        {
                            await NextJobExecutionRequest(true);
                            m_bJobExecute = true;
                        }
                        else
                        {
                            //最後のJOBだ
                            //リピートしたいので、締付データを送ってから、SequenceDataをActivationして、次Jobを実行する
                            bOK = SequenceDataActivationRequest(c_uSemiAutoID, false);
                            if(bOK)
                            {
                                await NextJobExecutionRequest(true);
                                m_bJobExecute = true;
                            }
                        }
                        if (bOK != true)
                        {
                            // Unlike OnJobDoneReceived, this fallback writes the mode through this
                            // device before raising the failure event.
                            m_uAppOperationMode = 1;
                            WriteECToolmngDB();
                            m_hDeviceManager.RaisePanelSemiAutoFailureEvent();
                        }
                    }
                }
            }
        }

        #region 諸々のパケット送信
        /// <summary>
        /// EC tool Operation State 吸い上げ依頼パケット送信
        /// </summary>
        private bool OperatingStateUploadRequest()
        {
            // Every request method follows one pattern: clear its flags, send on a task, poll the
            // flag that ZALVEVELTransactionReceived sets until it is set or g_iTimeoutCount seconds
            // pass, then combine it with the result code. The caller's thread is blocked while it
            // waits.
            m_bOperatingStateUploadCommOK = false;
            m_bOperatingStateUploadResultOK = false;

            // The send runs on a started task while this thread polls. The task itself is never
            // awaited, so a send that throws only shows up as a timeout.
            Task task = new Task(() =>
            {
                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Operating State Upload Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Operating State Upload Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bOperatingStateUploadCommOK;
                }
                if (bOK == true)
                {
                    break;
                }
                if(hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
        
                // Task.Delay(1).Wait() blocks this thread for about a millisecond between checks
                // instead of spinning.
                Task.Delay(1).Wait();
            }

            // ResultOK is read without the lock after the arrival flag. On a timeout it still
            // holds the false set at the start, so the method returns false.
            bOK &= m_bOperatingStateUploadResultOK;


            return bOK;
        }

        /// <summary>
        /// EC tool Warning State 吸い上げ依頼パケット送信
        /// </summary>
        private bool WarningStateUploadRequest()
        {
            // No result code is checked for this command; true only means that a response arrived
            // in time.
            m_bWarningStateUploadRequest = false;

            Task task = new Task(() =>
            {
                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Warning State Upload Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Warning State Upload Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;

            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bWarningStateUploadRequest;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }
            return bOK;
        }

        /// <summary>
        /// EC tool Tightening Result 吸い上げ依頼パケット送信
        /// </summary>
        public bool TighteningDataRequest( uint IN_uTighteningID = 0)
        {
            // All three flags are reset before sending so the parse of this response starts clean.
            // m_bTighteningDataNotSave must be set before the send because the receive handler
            // reads it while parsing.
            m_bTighteningDataRequest = false;
            m_bTighteningResultUploadResultOK = false;
            m_bTighteningData_NoData = false;
            if(IN_uTighteningID == 0)
            {
                m_bTighteningDataNotSave = true;
            }
            else
            {
                m_bTighteningDataNotSave = false;
            }

            Task task = new Task(() =>
            {
                // Slot 1 of the shared parameter table carries the ID. For 0 it is sent as the
                // text 0000 with m_bUseRealValue cleared; otherwise it is sent as the numeric ID
                // with m_bUseRealValue set. The slot keeps the last value written by any device
                // using the singleton.
                if(IN_uTighteningID == 0)
                {
                    //最新結果のデータを取る
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Request"][1].m_strValue = "0000";
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Request"][1].m_bUseRealValue = false;
                }
                else
                {
                    //UTID指定で締付結果吸い上げだ！
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Request"][1].m_uValue = IN_uTighteningID;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Request"][1].m_bUseRealValue = true;
                }

                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bTighteningDataRequest;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            // Returns true only for an answered request with result code 0.
            // m_bTighteningData_NoData is reported separately, and callers test it themselves.
            bOK &= m_bTighteningResultUploadResultOK;
            return bOK;
        }
        /// <summary>
        /// EC tool Tightening Result 吸い上げ依頼パケット送信フロー
        /// </summary>
        private bool ReceiveTighteningData_ResultFlow(uint IN_uTighteningID)
        {
            // On success the manager saves the queued records, and TighteningDataReceivedEvent
            // receives m_pCurrentTighteningData. That is the record this response filled, or the
            // previous one if the response stored nothing.
            if (TighteningDataRequest(IN_uTighteningID))
            {
                m_hDeviceManager.SaveNewTighteningData();

                //締付結果受領イベント
                if (TighteningDataReceivedEvent != null)
                {
                    TighteningDataReceivedEvent(this, new ECToolTighteningDataResultEventArgs(m_pCurrentTighteningData));
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// 通信断する
        /// </summary>
        public void Disconnect()
        {
            //あまり用途は思いつかないんだけど……
            if (m_pPanel.m_pDevice.m_CommType == ZALVEVELComm_Type.SERIAL)
            {
                // For a serial link the disconnect handler is run directly, with args built from
                // the panel's port; it unsubscribes only if those args pass its comm-type check.
                // TCP links skip this step, and DisconnectEvent is raised in both cases.
                ZALVEVELDisconnected(this, new ZALVEVELEventArgs(m_pPanel.m_strPort));
            }

            //通信断されたので、通信断時のイベントを流す
            if (DisconnectEvent != null)
            {
                DisconnectEvent(this, new DisconnectEventArgs());
            }
        }

        /// <summary>
        /// Sensor Subscription
        /// </summary>
        private bool SensorSubscriptionRequest()
        {
            m_bSensorSubscriptionRequest = false;

            Task task = new Task(() =>
            {
                //001:角度 010:トルク 100:時間 011:角度+トルク 101:角度+時間 110:トルク+時間 111:角度+トルク+時間
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sensor Subscription Request"][1].m_strValue = "0000000000000111";
                // The bit string is sent as text with m_bUseRealValue cleared, in the same way
                // TighteningDataRequest sends ID 0.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sensor Subscription Request"][1].m_bUseRealValue = false;

                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sensor Subscription Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Sensor Subscription Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bSensorSubscriptionRequest;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            return bOK;
        }

        /// <summary>
        /// Transition Data Lock
        /// </summary>
        public bool TransitionDataLockRequest(uint IN_uTighteningID)
        {
            // Only arrival is reported. ReceiveTransitionData treats a false return as a request
            // error and stops reading.
            m_bTransitionDataLockRequest = false;

            Task task = new Task(() =>
            {
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Transition Data Lock Request"][1].m_uValue = IN_uTighteningID;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Transition Data Lock Request"][1].m_bUseRealValue = true;

                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Transition Data Lock Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Transition Data Lock Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bTransitionDataLockRequest;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            return bOK;
        }

        /// <summary>
        /// Activated Sequence ID Upload
        /// </summary>
        public bool ActivatedSequenceIDUploadRequest()
        {
            m_bActivatedSequenceIDUploadRequest = false;
            m_bActivatedSequenceIDUploadRequestOK = false;

            Task task = new Task(() =>
            {
                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Activated Sequence ID Upload Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Activated Sequence ID Upload Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bActivatedSequenceIDUploadRequest;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
            }

            // m_uActivatedSequenceID is set from the response even when the result code is not 0,
            // so callers should rely on it only when this returns true.
            bOK &= m_bActivatedSequenceIDUploadRequestOK;

            return bOK;
        }

        /// <summary>
        /// Sequence Progress Update
        /// </summary>
        public  bool SequenceProgressUpdateRequest(uint IN_uCurrentJob, uint IN_uAllJob)
        {
            m_bSequenceProgressUpdateRequest = false;
            m_bSequenceProgressUpdateRequestOK = false;

            Task task = new Task(() =>
            {
                // Slots 3 and 4 carry the current job and the job total.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Progress Update Request"][3].m_uValue = IN_uCurrentJob;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Progress Update Request"][3].m_bUseRealValue = true;

                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Progress Update Request"][4].m_uValue = IN_uAllJob;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Progress Update Request"][4].m_bUseRealValue = true;

                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sequence Progress Update Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Sequence Progress Update Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bSequenceProgressUpdateRequest;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            bOK &= m_bSequenceProgressUpdateRequestOK;

            return bOK;
        }

        /// <summary>
        /// Sequence Progress Uploadをデリゲートしたもの。完全に見た目通り
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SequenceProgressUploadRequestAsync()
        {
            // Wrapping the blocking poll in Task.Run lets the JobShift handler await it instead of
            // blocking the thread that raised the notification.
            return await Task.Run(() => SequenceProgressUploadRequest());
        }
        /// <summary>
        /// Sequence Progress Upload
        /// </summary>
        public  bool SequenceProgressUploadRequest()
        {
            m_bSequenceProgressUploadRequest = false;
            m_bSequenceProgressUploadRequestOK = false;

            Task task = new Task(() =>
            {
                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sequence Progress Upload Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Sequence Progress Upload Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bSequenceProgressUploadRequest;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            // On success the receive handler has already copied the counters into
            // m_uSequenceProgressCurrentJob and m_uSequenceProgressCurrentAllJob and raised
            // JobShiftRecievedEvent.
            bOK &= m_bSequenceProgressUploadRequestOK;

            return bOK;
        }

        /// <summary>
        /// Transition Data Release
        /// </summary>
        public  bool TransitionDataReleaseRequest(uint IN_uTighteningID)
        {
            m_bTransitionDataReleaseRequest = false;

            Task task = new Task(() =>
            {
                // ReceiveTransitionData calls this after each locked record unless a request error
                // ended the read; its return value is not checked.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Transition Data Release Request"][1].m_uValue = IN_uTighteningID;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Transition Data Release Request"][1].m_bUseRealValue = true;

                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Transition Data Release Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Transition Data Release Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bTransitionDataReleaseRequest;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            return bOK;
        }

        /// <summary>
        /// Transition Data中断解除
        /// </summary>
        public async Task<bool> TransitionData(uint IN_uDeviceID, bool IN_bEvent_flg, bool IN_bOverlapEvent_flg)
        {
            bool bResult = true;
            // Only the first caller reads. A caller that arrives while a read runs polls every 10
            // ms until the read ends, then returns true without reading anything itself.
            if (!m_bReceivingSensorTransitionData)
            {
                m_bReceivingSensorTransitionData = true;
                // ReceiveTransitionData runs synchronously inside this async method, so the caller
                // stays blocked unless it wrapped the call in Task.Run, as most callers do.
                bResult = ReceiveTransitionData(IN_uDeviceID, IN_bEvent_flg, IN_bOverlapEvent_flg);
            }
            else
            {
                while (m_bReceivingSensorTransitionData)
                {
                    await Task.Delay(10);
                }
            }
            return bResult;
        }
        /// <summary>
        /// Reads this device's pending sensor transition data record by record until the manager
        /// has none left, a busy limit is hit, or a request fails. Each record is locked, fetched
        /// in chunks of sample ranges, saved through the manager and released. Per-record status
        /// goes to the DB through UpdateTighteningStat and out through TransitionDataReadEvent.
        /// </summary>
        public bool ReceiveTransitionData(uint IN_uDeviceID, bool IN_bEvent_flg, bool IN_bOverlapEvent_flg)
        {
            bool bResult = true;

            try
            {
                string strCmdName = "(ZALVEVEL EC tool メッセージ仕様) Sensor Transition Data Upload Request";
                int iRequestLoopCount = 0;
                // uDataCount is the number of samples per request, uToID the first sample asked
                // for, uResultCount the samples in the current request, and iSetDataCount the
                // items counted per sample. bStop ends the outer loop after the busy limit, and
                // RequestError ends it after a failed lock or a timeout.
                uint uDataCount = 40;
                uint uToID = 0;
                uint uResultCount = 0;
                int iSetDataCount = 0;
                bool bLastData = false;
                bool bStop = false;
                bool bSkipError = false;
                bool RequestError = false;

                // With the overlap flag the panel shows kind 1 with the ring on for the whole
                // read; the finally block resets it.
                if (IN_bOverlapEvent_flg)
                {
                    if (m_pPanel != null)
                    {
                        m_pPanel.m_iOverlapKind = 1;
                        m_pPanel.m_bProcessRing = true;
                        if (ProcessPanelStatusEvent != null)
                        {
                            ProcessPanelStatusEvent(this, new ProcessPanelStatusEventArgs());
                        }
                    }
                }
                do
                {
                    // The pending list is fetched again after each pass, so records added during a
                    // read are picked up. An empty list ends the outer loop normally.
                    List<ECToolSensorTransitionData> listTransitionData = m_hDeviceManager.GetSensorTransitiondata(m_uDeviceID);
                    if (listTransitionData.Count == 0)
                    {
                        break;
                    }

                    foreach (ECToolSensorTransitionData data in listTransitionData)
                    {
                        if (TransitionDataLockRequest((uint)data.TIGHTENING_ID))
                        {
                            // A fresh buffer per record, primed with the record's sampling info
                            // and with the number of samples that earlier reads already got.
                            m_tDataList = new ECToolTransitionDataList();
                            m_tDataList.SamplingCount = data.TOTAL_SAMPLING_COUNT;
                            m_tDataList.SamplingPeriod = data.SAMPLING_PERIOD;
                            m_tDataList.m_CurrentSamplingCount = data.ACQUIRED_SAMPLING_COUNT;
                            uToID = 0;
                            uResultCount = 0;
                            string strBit = Convert.ToString(data.DATA_TYPE, 2).PadLeft(8, '0');
                            // Counts the set bits among the lowest three of DATA_TYPE, the number
                            // of recorded channels; more channels mean fewer samples per request.
                            // Example: DATA_TYPE 3 gives 00000011, so uDT is 2, with 60 samples
                            // per chunk and 8 counted items per sample.
                            uint uDT = Convert.ToUInt32(strBit.Substring(7, 1)) + Convert.ToUInt32(strBit.Substring(6, 1)) + Convert.ToUInt32(strBit.Substring(5, 1));
                            uDataCount = 40;
                            // If uDT is 0 the chunk stays at 40 samples, and iSetDataCount keeps
                            // the value from the previous record (0 for the first), which then
                            // sets the expected DataSize.
                            if (uDT == 1)
                            {
                                uDataCount = 120;
                                iSetDataCount = 4;
                            }
                            else if (uDT == 2)
                            {
                                uDataCount = 60;
                                iSetDataCount = 8;
                            }
                            else if (uDT == 3)
                            {
                                uDataCount = 40;
                                iSetDataCount = 12;
                            }

                            // Sample numbers start at 1. A record never read starts at 1, and a
                            // partly read one resumes at the sample after ACQUIRED_SAMPLING_COUNT.
                            // Example: 60 acquired resumes at 61.
                            if (m_tDataList.m_CurrentSamplingCount == 0)
                            {
                                uToID = 1;
                                m_tDataList.m_CurrentSamplingCount = (int)uToID;
                            }
                            else
                            {
                                m_tDataList.m_CurrentSamplingCount++;
                                uToID = (uint)m_tDataList.m_CurrentSamplingCount;
                            }
                            bLastData = false;
                            bool bAborted = false;
                            // Built fresh per record and filled from m_tDataList only when values
                            // were collected.
                            ECToolSensorTransitionData setdata = new ECToolSensorTransitionData();
                            // RetryCounter counts busy retries for this record only.
                            // iRequestLoopCount counts every request in the whole call and is not
                            // reset per record.
                            uint RetryCounter = 0;
                            while (true)
                            {
                                // All per-chunk result flags are cleared before each send, retries
                                // included.
                                m_bSensorTransitionDataRequest = false;
                                m_bSensorTransitionDataRequestResult = false;
                                m_bSensorTransitionDataRequestResultOK = false;
                                m_bSensorTransitionDataRequestResultBusy = false;
                                bSkipError = false;
                                iRequestLoopCount++;
                                // Example with TOTAL_SAMPLING_COUNT 100 and 60 per chunk: from 1,
                                // 1 + 59 < 100, so samples 1 to 60 are asked. From 61, 61 + 59 >=
                                // 100, so 100 - 61 + 1 = 40 are asked and this is the last chunk.
                                // DataSize is iSetDataCount times the sample count.
                                if (uToID + uDataCount - 1 >= data.TOTAL_SAMPLING_COUNT)
                                {
                                    uResultCount = (uint)data.TOTAL_SAMPLING_COUNT - uToID + 1;
                                    m_tDataList.DataSize = (uint)(iSetDataCount * uResultCount);
                                    bLastData = true;
                                }
                                else
                                {
                                    uResultCount = uDataCount;
                                    m_tDataList.DataSize = (uint)(iSetDataCount * uResultCount);
                                }

                                // Slots 3, 5 and 6 of the shared parameter table carry the
                                // tightening ID, the first sample number and the sample count.
                                // They are written on this thread rather than inside a task.
                                m_hZALVEVELComm.ParameterDictionary[strCmdName][3].m_uValue = (uint)data.TIGHTENING_ID;
                                m_hZALVEVELComm.ParameterDictionary[strCmdName][3].m_bUseRealValue = true;
                                m_hZALVEVELComm.ParameterDictionary[strCmdName][5].m_uValue = uToID;
                                m_hZALVEVELComm.ParameterDictionary[strCmdName][5].m_bUseRealValue = true;
                                m_hZALVEVELComm.ParameterDictionary[strCmdName][6].m_uValue = uResultCount;
                                m_hZALVEVELComm.ParameterDictionary[strCmdName][6].m_bUseRealValue = true;

                                if (TransitionDataReadEvent != null)
                                {
                                    TransitionDataReadEvent(this, new TransitionDataReadEventArgs(IN_uDeviceID, (uint)data.TIGHTENING_ID, data.DATA_ID, TransitionDataState.Read));
                                }
                                // The item counter is reset before the send so that the receive
                                // handler counts only this chunk's items.
                                m_tDataList.m_CurrentDataSize = 0;
                                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                                {
                                    m_hZALVEVELComm.SendProtocol_Serial(strCmdName);
                                }
                                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                                {
                                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, strCmdName);
                                }
                                Stopwatch hStopwatch = new Stopwatch();
                                hStopwatch.Start();
                                // Waits, with no delay and no lock, for the handler's arrival
                                // flag. On a timeout the chunk is marked as skipped by bSkipError.
                                do
                                {
                                    if (m_bSensorTransitionDataRequest)
                                    {
                                        m_bSensorTransitionDataRequest = false;
                                        bStop = false;
                                        break;
                                    }
                                    if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                                    {
                                        bSkipError = true;
                                        break;
                                    }
                                } while (true);

                                // Six retries with 500 ms pauses are allowed. The seventh busy
                                // answer marks the record as a read error, aborts it and stops the
                                // outer loop after this pass.
                                if (m_bSensorTransitionDataRequestResultBusy)
                                {
                                    if (RetryCounter > 5)
                                    {
                                        if (TransitionDataReadEvent != null)
                                        {
                                            TransitionDataReadEvent(this, new TransitionDataReadEventArgs(IN_uDeviceID, (uint)data.TIGHTENING_ID, data.DATA_ID, TransitionDataState.None));
                                        }
                                        m_hDeviceManager.UpdateTighteningStat((int)IN_uDeviceID, data.TIGHTENING_ID, data.DATA_ID, (int)TransitionDataConstant.Read_Transition_Error);
                                        bStop = true;
                                        bAborted = true;
                                        break;
                                    }
                                    else
                                    {
                                        Task.Delay(500).Wait();
                                        RetryCounter++;
                                        continue;
                                    }
                                }
                                else if (bSkipError)
                                {
                                    // After a timeout, a record already marked skip or end stops
                                    // the whole read as a request error. Otherwise it is marked as
                                    // a read error, and the same chunk is asked again while at
                                    // most five requests have been made in this call; after that
                                    // the read stops.
                                    int iRes = m_hDeviceManager.GetTighteningStat((int)IN_uDeviceID, data.TIGHTENING_ID, data.DATA_ID);
                                    if (iRes == (int)TransitionDataConstant.Read_Transition_Skip || iRes == (int)TransitionDataConstant.End)
                                    {
                                        RequestError = true;
                                        bAborted = true;
                                        break;
                                    }
                                    else
                                    {
                                        if (TransitionDataReadEvent != null)
                                        {
                                            TransitionDataReadEvent(this, new TransitionDataReadEventArgs(IN_uDeviceID, (uint)data.TIGHTENING_ID, data.DATA_ID, TransitionDataState.None));
                                        }
                                        m_hDeviceManager.UpdateTighteningStat((int)IN_uDeviceID, data.TIGHTENING_ID, data.DATA_ID, (int)TransitionDataConstant.Read_Transition_Error);
                                        if (iRequestLoopCount <= 5)
                                        {
                                            continue;
                                        }
                                        RequestError = true;
                                        bAborted = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A complete chunk moves the start forward by the samples
                                    // asked and records the last sample held. Example: start 1
                                    // with 60 samples moves to 61 and stores 60 as acquired.
                                    if (m_bSensorTransitionDataRequestResult)
                                    {
                                        //ここを通ったら、全データが吸い上げられている(最後のデータまで吸い上げられた)
                                        uToID += uResultCount;
                                        m_tDataList.m_CurrentSamplingCount = (int)uToID - 1;
                                        data.ACQUIRED_SAMPLING_COUNT = (int)uToID - 1;
                                    }
                                    else if (!m_bSensorTransitionDataRequestResult)
                                    {
                                        //ここを通ったら、データが壊れているので、以降の吸い上げは行わないようにしている
                                        m_hDeviceManager.DeleteTransitiondata(IN_uDeviceID, (uint)data.TIGHTENING_ID, data.DATA_ID);
                                        m_hDeviceManager.UpdateTighteningStat((int)IN_uDeviceID, data.TIGHTENING_ID, data.DATA_ID, (int)TransitionDataConstant.Read_Transition_Skip);
                                        if (TransitionDataReadEvent != null)
                                        {
                                            TransitionDataReadEvent(this, new TransitionDataReadEventArgs(IN_uDeviceID, (uint)data.TIGHTENING_ID, data.DATA_ID, TransitionDataState.Delete));
                                        }
                                        bAborted = true;
                                        break;
                                    }
                                    // Until the last chunk the loop continues with the next range.
                                    if (bLastData)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (!bAborted)
                            {
                                // A record read to the end is deleted and marked skip when no
                                // values came back at all; otherwise it is marked as ended.
                                if (m_tDataList.DataCount == 0)
                                {
                                    m_hDeviceManager.DeleteTransitiondata(IN_uDeviceID, (uint)data.TIGHTENING_ID, data.DATA_ID);
                                    m_hDeviceManager.UpdateTighteningStat((int)IN_uDeviceID, data.TIGHTENING_ID, data.DATA_ID, (int)TransitionDataConstant.Read_Transition_Skip);

                                    if (TransitionDataReadEvent != null)
                                    {
                                        TransitionDataReadEvent(this, new TransitionDataReadEventArgs(IN_uDeviceID, (uint)data.TIGHTENING_ID, data.DATA_ID, TransitionDataState.Delete));
                                    }
                                }
                                else
                                {
                                    m_hDeviceManager.UpdateTighteningStat((int)IN_uDeviceID, data.TIGHTENING_ID, data.DATA_ID, (int)TransitionDataConstant.End);
                                    if (TransitionDataReadEvent != null)
                                    {
                                        TransitionDataReadEvent(this, new TransitionDataReadEventArgs(IN_uDeviceID, (uint)data.TIGHTENING_ID, data.DATA_ID, TransitionDataState.End));
                                    }
                                }
                            }
                            // A request error stops before the value save and the release request
                            // below, and the outer loop then ends too.
                            if (RequestError)
                            {
                                break;
                            }

                            // Saves whatever values the buffer holds, including those of a record
                            // aborted by busy retries.
                            if ((m_tDataList.Value[0]).Count() + (m_tDataList.Value[1]).Count() + (m_tDataList.Value[2]).Count()> 0)
                            {
                                setdata.SetSensorTransitionData((int)IN_uDeviceID, data.TIGHTENING_ID, data.DATA_ID, m_tDataList);
                                m_hDeviceManager.UpdateSensorTransitionData( IN_uDeviceID, (uint)data.TIGHTENING_ID, data.DATA_ID, setdata);
                            }
                            TransitionDataReleaseRequest((uint)data.TIGHTENING_ID);
                        }
                        else
                        {
                            // A failed lock ends the read as a request error.
                            RequestError = true;
                            break;
                        }
                    }
                }
                while (!bStop && !RequestError);

                // The end event fires only for reads started with IN_bEvent_flg, and not when an
                // exception ended the read.
                if (IN_bEvent_flg && TransitionDataEndEvent != null)
                {
                    TransitionDataEndEvent();
                }
                if (IN_bOverlapEvent_flg && m_pPanel != null)
                {
                    m_pPanel.m_iOverlapKind = 2;
                    m_pPanel.m_bProcessRing = false;
                    if (ProcessPanelStatusEvent != null)
                    {
                        ProcessPanelStatusEvent(this, new ProcessPanelStatusEventArgs());
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are caught and not rethrown, so callers only see the true in bResult;
                // the finally block still clears the busy flag and resets the panel.
                string strMsg = e.Message;
            }
            finally
            {
                // Clearing the flag here releases callers waiting in TransitionData on every exit
                // path. The panel is reset whether or not the overlap flag was set.
                m_bReceivingSensorTransitionData = false;
                if (m_pPanel != null)
                {
                    m_pPanel.m_iOverlapKind = 2;
                    m_pPanel.m_bProcessRing = false;
                    if (ProcessPanelStatusEvent != null)
                    {
                        ProcessPanelStatusEvent(this, new ProcessPanelStatusEventArgs());
                    }
                }
            }
            // bResult is never changed, so the method returns true.
            return bResult;
        }
        
        /// <summary>
        /// 運転状態Uploadで受信したOperatingState,WarningStateを保存
        /// </summary>
        private bool SaveWarningState()
        {
            // Copies the codes from the last upload responses. If those requests timed out, the
            // codes from the earlier responses stay.
            m_uOperatingState = m_uOpeartingStatusCode;
            m_uWarningState = m_uWarningStatusCode;
            return true;
        }
        #region MANAGERコントローラ運転モード制御コマンド
        /// <summary>
        /// Operation mode Setting
        /// </summary>
        public  bool OperationModeSettingRequest(uint IN_uOperationMode, uint IN_uResultDataLockMode)
        {
            m_bOperationModeSettingRequestCommOK = false;
            m_bOperationModeSettingRequestResultOK = false;

            Task task = new Task(() =>
            {
                // Slot 3 carries the operation mode and slot 5 the result data lock mode.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Request"][3].m_uValue = IN_uOperationMode;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Request"][3].m_bUseRealValue = true;

                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Request"][5].m_uValue = IN_uResultDataLockMode;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Request"][5].m_bUseRealValue = true;

                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bOperationModeSettingRequestCommOK;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            bOK = m_bOperationModeSettingRequestCommOK & m_bOperationModeSettingRequestResultOK;

            return bOK;
        }

        /// <summary>
        /// Operation mode Upload
        /// </summary>
        public bool OperationModeUploadRequest()
        {
            m_bOperationModeUploadRequestCommOK = false;
            m_bOperationModeUploadRequestResultOK = false;

            Task task = new Task(() =>
            {
                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Operation mode Upload Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Operation mode Upload Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bOperationModeUploadRequestCommOK;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            // m_uOperationMode and m_uLockMode are updated from the response even when its result
            // code is not 0; the return value tells whether they can be relied on.
            bOK = m_bOperationModeUploadRequestCommOK & m_bOperationModeUploadRequestResultOK;

            return bOK;
        }

        /// <summary>
        /// Operator ID Update
        /// </summary>
        public bool OperatorIDUpdateRequest(string IN_strOperatorID)
        {
            m_bOperatorIDUpdateRequestCommOK = false;
            m_bOperatorIDUpdateRequestResultOK = false;

            Task task = new Task(() =>
            {
                // Slot 4 takes the operator ID as text, and m_bUseRealValue is not touched for it.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Operator ID Update Request"][4].m_strValue  = IN_strOperatorID;

                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Operator ID Update Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Operator ID Update Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bOperatorIDUpdateRequestCommOK;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            bOK = m_bOperatorIDUpdateRequestCommOK & m_bOperatorIDUpdateRequestResultOK;

            return bOK;
        }

        /// <summary>
        /// Target Information Update
        /// </summary>
        public bool TargetInformationUpdateRequest(string IN_strVehicleIDNumber, string IN_strProcessID)
        {
            m_bTargetInformationUpdateRequestCommOK = false;
            m_bTargetInformationUpdateRequestResultOK = false;

            Task task = new Task(() =>
            {
                // Slots 5 and 6 take the vehicle ID number and the process ID as text.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Target Information Update Request"][5].m_strValue = IN_strVehicleIDNumber;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Target Information Update Request"][6].m_strValue = IN_strProcessID;

                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Target Information Update Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Target Information Update Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bTargetInformationUpdateRequestCommOK;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            bOK = m_bTargetInformationUpdateRequestCommOK & m_bTargetInformationUpdateRequestResultOK;

            return bOK;
        }

        /// <summary>
        /// Sequence data Activation
        /// </summary>
        public  bool SequenceDataActivationRequest(uint IN_uSequenceID,bool bDBupdate = true)
        {
            m_bSequenceDataActivationRequestCommOK = false;
            m_bSequenceDataActivationRequestResultOK = false;

            // With bDBupdate the requested ID is stored and job progress cleared before sending,
            // so the DB holds them even when the activation then fails. ResumeSequence reads the
            // stored ID after a reconnect.
            if (bDBupdate)
            {
                m_hDeviceManager.UpdateEcToolManage_RequestSequenceID(m_uDeviceID, IN_uSequenceID);
                m_hDeviceManager.InitEcToolManage_JobShiftProgress(m_uDeviceID);
            }

            Task task = new Task(() =>
            {
                // Slot 1 carries the sequence ID.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Activation Request"][1].m_uValue = IN_uSequenceID;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Activation Request"][1].m_bUseRealValue = true;

                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sequence data Activation Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Sequence data Activation Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bSequenceDataActivationRequestCommOK;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            bOK = m_bSequenceDataActivationRequestCommOK & m_bSequenceDataActivationRequestResultOK;

            return bOK;
        }
        /// <summary>
        /// 次JOB実行(溜まっているトランジットデータがあれば先に取得する)
        /// </summary>
        /// <returns></returns>
        public async Task<bool> NextJobExecutionRequest(bool bCheckTransData = true)
        {
            //トランジットデータを再度取得しようとしている場合は取得実行
            if (m_hDeviceManager.GetTransitionDataRequestCount(m_pPanel.m_uDeviceID) >= 10)
            {
                // With 10 or more pending transition-data requests the backlog is read and
                // awaited, with the end event and the panel busy display, before the next job is
                // sent.
                await Task.Run(() => TransitionData(m_pPanel.m_uDeviceID, true, true));
            }

            // The send blocks this method while it polls for the response.
            return SendNextJobExecutionRequest();
        }
        /// <summary>
        /// Next Job Execution
        /// </summary>
        public bool SendNextJobExecutionRequest()
        { 
            m_bNextJobExecutionCommOK = false;
            m_bNextJobExecutionResultOK = false;

            Task task = new Task(() =>
            {
                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Next Job Execution Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Next Job Execution Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bNextJobExecutionCommOK;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            // Returns true only for an answered request with result code 0. The background
            // transition-data read started next runs whatever the result; if a read is already
            // going, TransitionData only waits for it.
            bOK = m_bNextJobExecutionCommOK & m_bNextJobExecutionResultOK;
            
            //JobShift実行中を受けてトラジットデータを再度取得しようとしている場合はトランジットデータの取得を実行
            Task<bool> task2 = Task.Run(() => TransitionData(m_pPanel.m_uDeviceID, true, false));

            return bOK;
        }
        #endregion

        #region 制御コマンド
        /// <summary>
        /// 緊急停止
        /// </summary>
        public bool EmergencyStopRequest()
        {
            m_bEmergencyStopRequestCommOK = false;

            Task task = new Task(() =>
            {
                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) Emergency Stop Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL システム仕様) Emergency Stop Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bEmergencyStopRequestCommOK;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            // Only arrival counts; the response's result code is not read.
            bOK = m_bEmergencyStopRequestCommOK;

            return bOK;
        }

        /// <summary>
        /// EMSキャンセル
        /// </summary>
        public bool EMSCancelRequest()
        {
            m_bEMSCancelCommOK = false;
            m_bEMSCancelResultOK = false;

            Task task = new Task(() =>
            {
                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) EMS Cancel Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL システム仕様) EMS Cancel Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bEMSCancelCommOK;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            // Returns true only when a response arrived with result code 0.
            bOK = m_bEMSCancelCommOK & m_bEMSCancelResultOK;

            return bOK;
        }

        /// <summary>
        /// Sequence Counter Control
        /// </summary>
        public bool SequenceCounterControlRequest()
        {
            m_bSequenceCounterControlCommOK = false;
            m_bSequenceCounterControlResultOK = false;

            Task task = new Task(() =>
            {
                // Slots 3 and 4 are both set to 0. OperationModeSet sends this request before
                // changing the controller's mode.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Request"][3].m_uValue = 0;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Request"][3].m_bUseRealValue = true;

                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Request"][4].m_uValue = 0;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Request"][4].m_bUseRealValue = true;

                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Request");
                }
            });
            task.Start();

            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            bool bOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bSequenceCounterControlCommOK;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            bOK = m_bSequenceCounterControlCommOK & m_bSequenceCounterControlResultOK;

            return bOK;
        }
        
        /// <summary>
        /// Job執行禁止
        /// </summary>
        public bool JobExecutionProhibitionRequest()
        {
            m_bJobExecutionProhibitionCommOK = false;
            m_bJobExecutionProhibitionResultOK = false;

            Task task = new Task(() =>
            {
                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Job Execution Prohibition Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Job Execution Prohibition Request");
                }
            });
            task.Start();

            bool bOK = false;
            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();

            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bJobExecutionProhibitionCommOK;
                }
                if (bOK == true)
                {
                    break;
                }
                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }

            // OperationModeSet stops when this returns false.
            bOK &= m_bJobExecutionProhibitionResultOK;
            return bOK;
        }

        /// <summary>
        /// Sequence data Upload 執行ファイルのアップロード
        /// </summary>
        public bool SequencedataUploadRequest(uint uSequenceID = c_uSemiAutoID)
        {
            m_bSequencedataUploadCommOK = false;
            m_bSequencedataUploadResultOK = false;
            Task task = new Task(() =>
            {
                // Slot 1 carries the sequence ID. The receive handler compares the returned ID
                // with c_uSemiAutoID, not with this argument.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Upload Request"][1].m_uValue = uSequenceID;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Upload Request"][1].m_bUseRealValue = true;

                if (m_CommType == ZALVEVELComm_Type.SERIAL)
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sequence data Upload Request");
                }
                else if (m_CommType == ZALVEVELComm_Type.TCPIP)
                {
                    m_hZALVEVELComm.SendProtocol_TCP(m_iTCPNum, "(ZALVEVEL EC tool メッセージ仕様) Sequence data Upload Request");
                }
            });
            task.Start();
            bool bOK = false;
            Stopwatch hStopwatch = new Stopwatch();
            hStopwatch.Start();
            while (true)
            {
                lock (m_objLock)
                {
                    bOK = m_bSequencedataUploadCommOK;
                }
                if (bOK == true)
                {
                    break;
                }

                if (hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                Task.Delay(1).Wait();
            }
            bOK &= m_bSequencedataUploadResultOK;
            return bOK;
        }
        #endregion
        #endregion

        #region DB関係
        /// <summary>
        /// ECtoolmngを読み込む
        /// </summary>
        public bool ReadECToolmngDB()
        {
            // Column 4 of the matching row is read as the app mode. iCount advances per row, so a
            // device_id matching several rows would read columns 4, 5 and onward. With no matching
            // row the mode keeps its value, and the method always returns true.
            int iCount = 4;
            ECToolLibrary.DBManager.QueryResult tableQueryResult;
            // The device ID is formatted into the SQL text.
            string query = string.Format("select * from `t_ectool_mng` where device_id={0}", m_uDeviceID);
            tableQueryResult = ECToolLibrary.DBManager.DoQuery(query);

            while (tableQueryResult.QueryReader.Read())
            {
                m_uAppOperationMode = (uint)tableQueryResult.QueryReader.GetInt32(iCount++);
            }

            return true;
        }

        /// <summary>
        /// ECtoolmngに書き込む
        /// </summary>
        public bool WriteECToolmngDB()
        {
            string strQuery;
            bool bResult = false;
            // Upsert keyed by device ID. The app mode is written to the OPERATING_STATE column and
            // the other columns of the row are kept; the values are formatted into the SQL text.
            strQuery = string.Format("insert into `t_ectool_mng` (`DEVICE_ID`,`OPERATING_STATE`) values ('{0}','{1}') on conflict(`DEVICE_ID`) do update set `OPERATING_STATE` = excluded.`OPERATING_STATE`;",
                m_uDeviceID,
                m_uAppOperationMode);
            bResult = ECToolLibrary.DBManager.DoNonQuery(strQuery);

            return bResult;
        }

        /// <summary>
        /// 対象の device_id を持つデータを読み込む (締付りデータ読み込み root)
        /// </summary>
        public bool ReadTighteningData()
        {
            ECToolLibrary.DBManager.QueryResult tableQueryResult;

            // A DBManager instance tagged with this device's and controller's IDs runs the
            // tightening query, with rows ordered by data_id.
            DBManager dbManager = new DBManager();
            dbManager.m_strDeviceID = m_uDeviceID.ToString();
            dbManager.m_strControllerID = m_uControllerID.ToString();

            string query = string.Format("select * from `t_tightening_data` where device_id={0} order by data_id asc", m_uDeviceID);

            tableQueryResult = dbManager.DoTighteningQuery(query);

            m_listTighteningData.Clear();

            //締付記録Enumの数
            int iEnumCount = Enum.GetNames(typeof(TighteningDataEnum)).Length;
            // The last column of each row holds the transit data status.
            int iResult = tableQueryResult.QueryReader.FieldCount - 1;
            while (tableQueryResult.QueryReader.Read())
            {
                // Columns are read by the ordinal of each TighteningDataEnum member, so the enum
                // order must match the table's column order.
                ECToolTighteningData data = new ECToolTighteningData
                {
                    //締付記録Enum順
                    m_uId = Convert.ToUInt32(tableQueryResult.QueryReader[(int)TighteningDataEnum.DATA_ID]),
                    m_uTighteningID = Convert.ToUInt32(tableQueryResult.QueryReader[(int)TighteningDataEnum.TIGHTENING_ID]),
                    m_uDeviceID = Convert.ToUInt32(tableQueryResult.QueryReader[(int)TighteningDataEnum.DEVICE_ID]),
                    m_strDeviceDescription1 = Convert.ToString(tableQueryResult.QueryReader[(int)TighteningDataEnum.DEVICE_DESCRIPTION1]),
                    m_strDeviceDescription2 = Convert.ToString(tableQueryResult.QueryReader[(int)TighteningDataEnum.DEVICE_DESCRIPTION2]),
                    m_strProcessID = Convert.ToString(tableQueryResult.QueryReader[(int)TighteningDataEnum.PROCESS_ID]),
                    m_strVehicleIDNumber = Convert.ToString(tableQueryResult.QueryReader[(int)TighteningDataEnum.VEHICLE_ID_NUMBER]),
                    m_uSequenceID = Convert.ToUInt32(tableQueryResult.QueryReader[(int)TighteningDataEnum.SEQUENCE_ID]),
                    m_strSequenceDescription = Convert.ToString(tableQueryResult.QueryReader[(int)TighteningDataEnum.SEQUENCE_DESCRIPTION]),
                    m_uJobID = Convert.ToUInt32(tableQueryResult.QueryReader[(int)TighteningDataEnum.JOB_ID]),
                    m_strJobDescription = Convert.ToString(tableQueryResult.QueryReader[(int)TighteningDataEnum.JOB_DESCRIPTION]),
                    m_uProgressCounterNow = Convert.ToUInt32(tableQueryResult.QueryReader[(int)TighteningDataEnum.PROGRESS_COUNTER_NOW]),
                    m_uProgressCounterTotal = Convert.ToUInt32(tableQueryResult.QueryReader[(int)TighteningDataEnum.PROGRESS_COUNTER_TOTAL]),
                    m_strTimeStamp = Convert.ToString(tableQueryResult.QueryReader[(int)TighteningDataEnum.TIME_STAMP]),
                    m_uFinalStatusResult = Convert.ToUInt32(tableQueryResult.QueryReader[(int)TighteningDataEnum.FINAL_STATUS_RESULT]),
                    m_dFinalStatusTorque = Convert.ToDouble(tableQueryResult.QueryReader[(int)TighteningDataEnum.FINAL_STATUS_TORQUE]),
                    m_dFinalStatusAngle = Convert.ToDouble(tableQueryResult.QueryReader[(int)TighteningDataEnum.FINAL_STATUS_ANGLE]),
                    m_dFinalStatusAllTM = Convert.ToDouble(tableQueryResult.QueryReader[(int)TighteningDataEnum.FINAL_STATUS_ALLTIME]),
                    m_dFinalStatusErrTRQ = Convert.ToDouble(tableQueryResult.QueryReader[(int)TighteningDataEnum.FINAL_STATUS_ERROR_TORQUE]),
                    m_dFinalStatusErrAGL = Convert.ToDouble(tableQueryResult.QueryReader[(int)TighteningDataEnum.FINAL_STATUS_ERROR_ANGLE]),
                    m_dFinalStatusErrAllTM = Convert.ToDouble(tableQueryResult.QueryReader[(int)TighteningDataEnum.FINAL_STATUS_ERROR_ALLTIME]),
                    m_bStepCmnIntegTMupperErr = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[(int)TighteningDataEnum.STEPCMN_INTEGRATION_TM_UPPER_ERR])),
                    m_bStepCmnIntegTMlowerErr = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[(int)TighteningDataEnum.STEPCMN_INTEGRATION_TM_LOWER_ERR])),
                    m_bStepCmnIntegAGLupperErr = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[(int)TighteningDataEnum.STEPCMN_INTEGRATION_AGL_UPPER_ERR])),
                    m_bStepCmnIntegAGLloewrErr = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[(int)TighteningDataEnum.STEPCMN_INTEGRATION_AGL_LOWER_ERR])),
                    m_dStepCmnIntegAGLtrqThreshold = Convert.ToDouble(tableQueryResult.QueryReader[(int)TighteningDataEnum.STEPCMN_INTEGRATION_AGL_TRQ_THRESHOLD]),
                    m_dStepCmnIntegAGLupper = Convert.ToDouble(tableQueryResult.QueryReader[(int)TighteningDataEnum.STEPCMN_INTEGRATION_AGL_UPPER]),
                    m_dStepCmnIntegAGLlower = Convert.ToDouble(tableQueryResult.QueryReader[(int)TighteningDataEnum.STEPCMN_INTEGRATION_AGL_LOWER]),
                    m_dStepCmnIntegTMupper = Convert.ToDouble(tableQueryResult.QueryReader[(int)TighteningDataEnum.STEPCMN_INTEGRATION_TM_UPPER]),
                    m_dStepCmnIntegTMlower = Convert.ToDouble(tableQueryResult.QueryReader[(int)TighteningDataEnum.STEPCMN_INTEGRATION_TM_LOWER]),
                    m_iTransitDataStatus = Convert.ToInt32(tableQueryResult.QueryReader[iResult])
                };

                //トランジットRound6回分を読み込むループ
                for (int i = 0; i < 6; i++)
                {
                    //i回目が保存されているか？を判定するお記録enum番号
                    int iCheckEnum = iEnumCount - 1 + (i * Enum.GetNames(typeof(TransitDataEnum)).Length);
                    //i回目が保存されているか？
                    if (tableQueryResult.QueryReader[iCheckEnum + 3].ToString() != "")
                    {
                        //こうして記録EnumをいれていくとTransitDataEnumの順番と一致した処理にできるので、DBを変えても耐性ができるはず
                        ECToolTransitData transitdata = new ECToolTransitData
                        {
                            m_bTransitStepCtrl = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_STEP_CTRL])),
                            m_bTransitSlowDownCtrl = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_SLOWDOWN_CTRL])),
                            m_bTransitStepWait = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_STEP_WAIT])),
                            m_bTransitSoftStart = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_SOFT_START])),
                            m_uTransitStepSwitching = Convert.ToUInt32(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_STEP_SWITCHING]),
                            m_uTransitMotorDirection = Convert.ToUInt32(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_MOTOR_DIRECTION]),
                            m_uTransitWait = Convert.ToUInt32(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_WAIT_CONDITION]),
                            m_uTransitCompletionCondition = Convert.ToUInt32(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_COMPLETION_CONDITION]),
                            m_bTransitTMupperErr = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_TIME_UPPER_ERR])),
                            m_bTransitTMlowerErr = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_TIME_LOWER_ERR])),
                            m_bTransitAGLupperErr = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_ANGLE_UPPER_ERR])),
                            m_bTransitAGLlowerErr = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_ANGLE_LOWER_ERR])),
                            m_bTransitTRQupperErr = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_TORQUE_UPPER_ERR])),
                            m_bTransitTRQlowerErr = Convert.ToBoolean(Convert.ToByte(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_TORQUE_LOWER_ERR])),
                            m_uTransitSpeed = Convert.ToUInt32(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_SPEED]),
                            m_dTransitSoftStartTM = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_SOFT_START_TIME]),
                            m_dTransitSlowDownStartTRQ = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_SLOWDOWN_START_TRQ]),
                            m_dTransitTRQthreshold = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_TORQUE_THRESHOLD]),
                            m_dTransitAGLThreshold = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_ANGLE_THRESHOLD]),
                            m_dTransitTMthreshold = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_TIME_THRESHOLD]),
                            m_dTransitWaitTM = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_WAIT_TIME]),
                            m_dTransitTRQupper = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_TORQUE_UPPER_ERR_VAL]),
                            m_dTransitTRQlower = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_TORQUE_LOWER_ERR_VAL]),
                            m_dTransitAGLupper = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_ANGLE_UPPER_ERR_VAL]),
                            m_dTransitAGLlower = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_ANGLE_LOWER_ERR_VAL]),
                            m_dTransitTMupper = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_TIME_UPPER_ERR_VAL]),
                            m_dTransitTMlower = Convert.ToDouble(tableQueryResult.QueryReader[iCheckEnum + (int)TransitDataEnum.TRANSIT_TIME_LOWER_ERR_VAL])
                        };
                        // Up to six transit steps are read. Step i starts at column
                        // (TighteningDataEnum name count) - 1 + i × (TransitDataEnum name count),
                        // and it is added only when the column three places later is not empty.
                        // Example: with 30 and 26 names, step 1 starts at column 55 and is tested
                        // at column 58.
                        data.m_listTransitData.Add(transitdata);
                    }
                }
                m_listTighteningData.Add(data);
            }

            return true;
        }
        #endregion

        /// <summary>
        /// PLC制御でのステータス変更を通知する
        /// </summary>
        public void PLCExcuteStatusUpdate(bool IN_bPLCExcuteStatus)
        {
            // The value is stored before the event is raised, so subscribers that read
            // m_bPLCExcuteStatus see the new state.
            m_bPLCExcuteStatus = IN_bPLCExcuteStatus;
            if (PLCExcuteStatusEvent != null)
            {
                PLCExcuteStatusEvent(this, new PLCExcuteStatusEventArgs(IN_bPLCExcuteStatus));
            }
        }

    }
}
