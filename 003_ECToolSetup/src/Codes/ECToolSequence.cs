using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using ECToolLibrary;
using Microsoft.Data.Sqlite;

using static System.Diagnostics.Debug;

namespace ECToolSetup.Codes
{
    // シーケンス内のジョブ情報
    class ECToolSequence_Job
    {
        public UInt32 m_uJobID;
        public UInt32 m_uRepeatCount;
        public bool m_bAssigned = true;

        public ECToolSequence_Job(UInt32 IN_uJobID, UInt32 IN_uRepeatCount, bool IN_bAssigned = true)
        {
            m_uJobID = IN_uJobID;
            m_uRepeatCount = IN_uRepeatCount;
            m_bAssigned = IN_bAssigned;
        }
        /// <summary>
        /// Compares only the job ID and repeat count, not m_bAssigned. The cast throws when the
        /// argument is not an ECToolSequence_Job.
        /// </summary>
        public override bool Equals(object IN_pObject)
        {
            int iCheck = 1;
            ECToolSequence_Job pOperator = (ECToolSequence_Job)IN_pObject;
            iCheck &= m_uJobID == pOperator.m_uJobID ? 1 : 0;
            iCheck &= m_uRepeatCount == pOperator.m_uRepeatCount ? 1 : 0;
            return iCheck != 0;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    // シーケンスパラメータ
    class ECToolSequenceParameter  // 1シーケンス分の情報を保持する
    {
        private bool m_bIsForWriting;
        private bool m_bIsSemiAuto;
        private UInt32 m_uSequenceID;
        private string m_strDescription;
        private string m_strDelete;
        private UInt32 m_uJobCount;
        private bool m_bIsEnabled = true;  // This will be used when "Show All" is unchecked, and thus ECTool model is selected.
                                           // If any of the jobs of this sequence is not available or disabled,
                                           // that means, this sequence is NOT available and in a disable state, i.e.,
                                           // the value of "m_bIsEnabled" is set false.
                                           //
                                           // NOTE:
                                           // ECTool_Library has the list of job information which has currently
                                           // been uploaded from Device and its view priority, i.i., an enabled state
                                           // and a disabled state for the job. The enabled state means that
                                           // the job information has been uploaded and can be view for the right-side
                                           // pane of Setup tool. If it is disabled state, you cannot view it
                                           // on the right-side pane, and this setup tool creaetor updates it to
                                           // "false". In other words, if the value is "true", this sequence can be
                                           // view for the page, and otherwise, it cannot be view in shilfting tabs.
        public UInt32 m_uCountType;
        public UInt32 m_u1stCompTimeout;
        public UInt32 m_uBatchCompTimeout;
        public bool isForWriting
        {
            get { return this.m_bIsForWriting; }
            set { this.m_bIsForWriting = value; }
        }

        public bool isSemiAuto
        {
            get { return this.m_bIsSemiAuto; }
            set { this.m_bIsSemiAuto = value; }
        }

        public UInt32 SequenceID
        {
            get { return this.m_uSequenceID; }
            set { this.m_uSequenceID = value; }
        }

        public string SequenceDescription
        {
            get { return this.m_strDescription; }
            set { this.m_strDescription = value; }
        }

        public string isLabelDelete
        {
            get { return this.m_strDelete; }
            set { this.m_strDelete = value; }
        }

        public List<ECToolSequence_Job> m_listJobs= new List<ECToolSequence_Job>();

        /// <summary>
        /// Counts only assigned jobs, stores the result in m_uJobCount and returns it; JobCount
        /// stays stale until this is called again.
        /// </summary>
        public UInt32 UpdateJobCount()
        {
            UInt32 uCount = 0;
            foreach (ECToolSequence_Job uJob in m_listJobs)
            {
                if (uJob.m_bAssigned)
                {
                    uCount += 1;
                }
            }
            m_uJobCount = uCount;
            return (uCount);
        }

        public UInt32 JobCount
        {
            get { return this.m_uJobCount; }
        }

        public bool IsEnabled
        {
            get { return this.m_bIsEnabled; }
            set { this.m_bIsEnabled = value; }
        }

        public ECToolSequenceParameter(bool IN_bIsForWriting, UInt32 IN_uSequenceID, string IN_strSequenceDescription)
        {
            m_bIsForWriting = IN_bIsForWriting;
            m_uSequenceID = IN_uSequenceID;
            m_strDescription = IN_strSequenceDescription;
        }

        /// <summary>
        /// Compares ID, description, count type, batch timeout and jobs in order. The
        /// first-completion timeout, flags and enabled state are ignored, and the two job lists
        /// must be the same length.
        /// </summary>
        public override bool Equals(object IN_pObject)
        {
            bool bCheck = true;
            ECToolSequenceParameter pOperator = (ECToolSequenceParameter)IN_pObject;
            bCheck &= m_uSequenceID == pOperator.m_uSequenceID;
            bCheck &= m_strDescription == pOperator.m_strDescription;
            bCheck &= m_uCountType == pOperator.m_uCountType;
            bCheck &= m_uBatchCompTimeout == pOperator.m_uBatchCompTimeout;
            int iCount = m_listJobs.Count;
            if (iCount == pOperator.m_listJobs.Count)
            {
                for (int iLoop = 0; iLoop < iCount; iLoop ++)
                {
                    bCheck &= m_listJobs[iLoop].Equals(pOperator.m_listJobs[iLoop]);
                }
            }
            else
            {
                bCheck = false;
            }
            return bCheck;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    class ECToolSequenceData
    {
        /// <summary>
        /// Created once per process; the constructor subscribes to ZALVEVELComm replies, so every wait
        /// loop in this class depends on that subscription.
        /// </summary>
        private static ECToolSequenceData m_hInstance = new ECToolSequenceData();
        public static ECToolSequenceData GetInstance()
        {
            return m_hInstance;
        }

        private const int m_iMaxJobs = 16;
        private ZALVEVELComm m_hZALVEVELComm = ZALVEVELComm.GetInstance();

        public bool m_bSequenceParameter_ShowAll = true;  // シーケンスパラメータ内　SHOW ALLチェックボックスONの場合TRUE

        /// Sequence Parameter の読み込み "Sequence List Read Query" ▲

        public static uint c_uSemiAutoID = 0xFDEA;  //65002

        public List<ECToolSequenceParameter>	m_App_ListSequenceParameter_All = new List<ECToolSequenceParameter>();
        public List<ECToolSequenceParameter>	m_App_ListSequenceParameter_Filtered = new List<ECToolSequenceParameter>();
        public Dictionary<UInt32, ECToolSequenceParameter>	m_Device_DicSequenceParameter = new Dictionary<uint, ECToolSequenceParameter>();
        private List<uint> m_ListSeqIDForWriting = new List<uint>();
        private object m_objLock = new object();

        public List<string> m_listJobNames_ForList;
        public Dictionary<uint, int> m_dicJobNames_ForList;
        public uint m_uOriginalSemiID;

        /// Sequence Parameter names ▲

        public bool m_bSequenceDataModified = false;

        private bool m_bSequence_data_Unregistration_Request_ResultOK = false;
        private bool m_bRegisterSequenceUploaded = false;
        private bool m_bSequenceParameterUploaded = false;
        private bool m_bSequenceUnregistrationRequest = false;
        private bool m_bSequenceParameterRegistrationRequest = false;
        private UInt32 m_uCurrentSequenceID = 0;

        public int MaxJobs
        {
            get
            {
                return m_iMaxJobs;
            }
        }

        private ECToolSequenceData()
        {
            m_hZALVEVELComm.ZALVEVELTransactionReceived += new ZALVEVELComm.ZALVEVELEventHandler(this.OnZALVEVELTransactionReceived);
        }
        ~ECToolSequenceData()
        {
            m_hZALVEVELComm.ZALVEVELTransactionReceived -= new ZALVEVELComm.ZALVEVELEventHandler(this.OnZALVEVELTransactionReceived);
        }

        public void Clear()
        {
            m_bSequenceParameter_ShowAll = true;
            m_App_ListSequenceParameter_All.Clear();
            m_App_ListSequenceParameter_Filtered.Clear();
            m_Device_DicSequenceParameter.Clear();
            m_bSequenceDataModified = false;
        }

        /// <summary>
        /// Rebuilds m_App_ListSequenceParameter_All from t_sequence_data and resets Show All. Every
        /// row gets exactly m_iMaxJobs job entries, with empty JOB_ID columns stored as unassigned
        /// placeholders, so job slot positions stay fixed.
        /// </summary>
        public void SequenceListReadQuery()  // This is used for ShowAll inits in Page_Sequence().
        {
            m_App_ListSequenceParameter_All.Clear();
            m_App_ListSequenceParameter_Filtered.Clear();
            m_bSequenceParameter_ShowAll = true;  // ★

            DBManager.QueryResult hResult = DBManager.DoQuery("SELECT * FROM t_sequence_data;");
            while (hResult.QueryReader.Read())
            {
                UInt32 SEQ_ID = UInt32.Parse(hResult.QueryReader["SEQUENCE_ID"].ToString());
                string SEQ_DESCRIPTION_ID = hResult.QueryReader["SEQUENCE_DESCRIPTION"].ToString();
                ECToolSequenceParameter pSequenceTemplate = new ECToolSequenceParameter(false, SEQ_ID, SEQ_DESCRIPTION_ID);
                pSequenceTemplate.m_uCountType = uint.Parse(hResult.QueryReader["COUNT_TYPE"].ToString());
                pSequenceTemplate.m_u1stCompTimeout = UInt32.Parse(hResult.QueryReader["1ST_COMP_TIMEOUT"].ToString());
                pSequenceTemplate.m_uBatchCompTimeout = uint.Parse(hResult.QueryReader["BATCH_COMP_TIMEOUT"].ToString());

                for (int iJobLoop = 0; iJobLoop < m_iMaxJobs; iJobLoop ++)
                {
                    // An empty job column marks an unused slot; a non-empty ID with an empty or
                    // non-numeric repeat count makes UInt32.Parse throw.
                    if (hResult.QueryReader[string.Format("JOB_ID{0}", iJobLoop + 1)].ToString() == "")
                    {
                        pSequenceTemplate.m_listJobs.Add(new ECToolSequence_Job(0, 0, false));
                    }
                    else
                    {
                    UInt32 JOB_ID = UInt32.Parse(hResult.QueryReader[string.Format("JOB_ID{0}", iJobLoop + 1)].ToString());
                    UInt32 JOB_REPEAT_COUNT = UInt32.Parse(hResult.QueryReader[string.Format("JOB_REPEAT_COUNT{0}", iJobLoop + 1)].ToString());
                        pSequenceTemplate.m_listJobs.Add(new ECToolSequence_Job(JOB_ID, JOB_REPEAT_COUNT, true));
                    }
                }
                pSequenceTemplate.UpdateJobCount();
                m_App_ListSequenceParameter_All.Add(pSequenceTemplate);

            } // while of DoQuery("SELECT * FROM t_sequence_data;")

            hResult.QueryReader.Dispose();
        }

        /// <summary>
        /// Asks the device for its registered sequence IDs, then asks for the details of each one,
        /// waiting up to CommonUtil.g_iTimeoutCount seconds for every reply. IDs are added to
        /// m_Device_DicSequenceParameter without clearing it first.
        /// </summary>
        public bool GetSequenceParameters()  // 初期化時Sequence部分のIDリストの取得と詳細情報期
        {
            m_bRegisterSequenceUploaded = false;
            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Registered Sequence ID Upload Request");
            }).Start();

            Stopwatch hStopWatch = new Stopwatch();
            hStopWatch.Start();
            bool bWaitResult = false;
            while(true)
            {
                lock (m_objLock)
                {
                    bWaitResult = m_bRegisterSequenceUploaded;
                }
                if (bWaitResult)
                {
                    // Everytehing has done.
                    break;
                }

                // 空きTimeoutは時間内に戻ってこなければ
                if (hStopWatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    // time-out has happend!
                    break;
                }

                // Polls about once per millisecond while blocking the calling thread until the
                // reply arrives or the timeout passes.
                Task.Delay(1).Wait();
            }

            bool bCheck;
            m_bSequenceParameterUploaded = false;
            // Reads the dictionary without the lock while the receive handler may still add to it
            // if the ID wait timed out.
            if (m_Device_DicSequenceParameter.Count > 0)
            {
                bCheck = true;
                foreach (KeyValuePair<uint, ECToolSequenceParameter> subData in m_Device_DicSequenceParameter)
                {

                    // The flag is reset before every request, so after the loop it only shows
                    // whether the last sequence's reply arrived; an earlier timeout is not
                    // reflected in the result.
                    m_bSequenceParameterUploaded = false;
                    // Request entry 1 carries the sequence ID to upload. The shared parameter list
                    // is changed before the send task starts, so only one request may be in flight
                    // at a time.
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Upload Request"][1].m_uValue = subData.Value.SequenceID;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Upload Request"][1].m_bUseRealValue = true;
                    new Task(() =>
                    {
                        m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sequence data Upload Request");
                    }).Start();

                    Stopwatch hStopWatch2 = new Stopwatch();
                    hStopWatch2.Start();
                    bool bWaitResult2 = false;
                    while (true)
                    {
                        lock (m_objLock)
                        {
                            bWaitResult2 = m_bSequenceParameterUploaded;
                        }
                        if (bWaitResult2)
                        {
                            // Everytehing has done.
                            break;
                        }
                        // 空きTimeoutは時間内に戻ってこなければ
                        if (hStopWatch2.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                        {
                            // time-out has happend!
                            break;
                        }

                        Task.Delay(1).Wait();
                    }
                }
            }
            else
            {
                // With no IDs from the device, only the ID reply decides the result.
                bCheck = false;  // 本体からシーケンスリストの取得がない時にだけfalseにする
            }
            if (bCheck)
            {
                return (m_bRegisterSequenceUploaded) && (m_bSequenceParameterUploaded) ? true : false;
            }
            return (m_bRegisterSequenceUploaded) ? true : false;
        }

        /// <summary>
        /// Sends an unregistration for uDeleteID, 0xFFFF by default, and waits up to
        /// CommonUtil.g_iTimeoutCount seconds. Returns true only when the reply came in time and
        /// its result code was 0.
        /// </summary>
        public bool DeleteAllSequenceParameters(UInt32 uDeleteID = 0xFFFF)  // To remove all of the resitered/uploaded sequences.
        {
            m_bSequence_data_Unregistration_Request_ResultOK = false;
            m_bSequenceUnregistrationRequest = false;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Unregistration Request"][1].m_uValue = uDeleteID;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Unregistration Request"][1].m_bUseRealValue = true;
            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sequence data Unregistration Request");
            }).Start();

            Stopwatch hStopWatch = new Stopwatch();
            hStopWatch.Start();
            bool bWaitResult = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bWaitResult = m_bSequenceUnregistrationRequest;
                }
                if (bWaitResult)
                {
                    // Everytehing has done.
                    break;
                }

                // 空きTimeoutは時間内に戻ってこなければ
                if (hStopWatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    // time-out has happend!
                    break;
                }

                Task.Delay(1).Wait();
            }
            return ((m_bSequenceUnregistrationRequest) && (m_bSequence_data_Unregistration_Request_ResultOK)) ? true : false;
        }

        //***  [Write  Used Sequence ID's List] to Device
        public bool WriteSequenceParameter()
        {
            bool bSuccessToWrite = true;
            ECToolSequenceParameter pAppendedSemi = null;
            for (int iLoop = 0; iLoop < m_App_ListSequenceParameter_All.Count; iLoop++)
            {
                ECToolSequenceParameter pSequenceTemplate = m_App_ListSequenceParameter_All[iLoop];
                if (pSequenceTemplate.isForWriting)
                {
                    // Only for writing...
                    pSequenceTemplate.m_u1stCompTimeout = 0;

                    /*
                    * (ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request
                    * Registration data class parameter
                    *  index/max     RegisteredParamName	Type (0:パラメータ ID, 1:可変長データ）Data Access Width[Byte](2,4,8)	Valid Bit Width	Default Value	Valid Values	ParamLevel (0:MP, 1:EC)	Value Presenting Type (0-9)	ParameterCategory	ParamValueType (STRING("String"), INT("Integer"), FLOAT("Float"), ENUM("Enum"))	range_min	range_max	unit
                    *  0/64		        Message Class	            Parameter ID	2	0	    0x0000		            EC                  ID(0)	                Registration                STRING	                    0	        65535		
                    *  1/64		        Message ID	                Parameter ID	2	0	    0x0088		            EC	                ID(0)	                Registration	            STRING                      0	        65535	
                    *  2/64		        Version	                    Parameter ID	1	0	    0x10		            EC	                ID(0)	                Registration	            STRING                      0	        255	
                    *  3/64		        Sequence ID	                Parameter ID	2	0	    0x1000		            EC	                ID(0)	                Registration	            STRING                      4096	    61440	
                    *  4/64		        Description Data Length	    Variable Length	    1	0		                    0 ～ 32[letter] (Fixed)	EC		                Registration
                    *  5/64		        Description	                Parameter ID	StringCode	0	"EMPTY"		0 ～ 32[letter]	        EC	                ID(0)	                Registration	            STRING
                    *  6/64		        Number of Parameter	        Parameter ID	1	0	    0x06		            EC	                ID(0)	                Registration	            STRING                      0	        255	
                    *  7/64		        Parameter Type 1	        Parameter ID	1	0	    0x3B		            EC	                ID(0)	                Registration	            STRING                      0	        255	count type
                    *  8/64		        Parameter Type 2	        Parameter ID	2	0	    0x3301		            EC	                ID(0)	                Registration	            STRING                      0	        65535	1st comp timeout
                    *  9/64		        Parameter Type 3	        Parameter ID	2	0	    0x3302		            EC	                ID(0)	                Registration	            STRING                      0	        65535	batch comp timeout
                    * 10/64		        Parameter Type 4	        Parameter ID	2	0	    0x1002		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 1 ID
                    * 11/64		        Parameter Type 5	        Parameter ID	1	0	    0x47		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 1 repeat count
                    * 12/64		        Parameter Type 6	        Parameter ID	2	0	    0x1002		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 2 ID
                    * 13/64		        Parameter Type 7	        Parameter ID	1	0	    0x47		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 2 repeat count
                    * 14/64		        Parameter Type 8	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 3 ID
                    * 15/64		        Parameter Type 9	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 3 repeat count
                    * 16/64		        Parameter Type 10	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 4 ID
                    * 17/64		        Parameter Type 11	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 4 repeat count
                    * 18/64		        Parameter Type 12	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 5 ID
                    * 19/64		        Parameter Type 13	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 5 repeat count
                    * 20/64		        Parameter Type 14	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 6 ID
                    * 21/64		        Parameter Type 15	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 6 repeat count
                    * 22/64		        Parameter Type 16	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 7 ID
                    * 23/64		        Parameter Type 17	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 7 repeat count
                    * 24/64		        Parameter Type 18	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 8 ID
                    * 25/64		        Parameter Type 19	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 8 repeat count
                    * 26/64		        Parameter Type 20	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 9 ID
                    * 27/64		        Parameter Type 21	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 9 repeat count
                    * 28/64		        Parameter Type 22	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 10 ID
                    * 29/64		        Parameter Type 23	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 10 repeat count
                    * 30/64		        Parameter Type 24	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 11 ID
                    * 31/64		        Parameter Type 25	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 11 repeat count
                    * 32/64		        Parameter Type 26	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 12 ID
                    * 33/64		        Parameter Type 27	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 12 repeat count
                    * 34/64		        Parameter Type 28	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 13 ID
                    * 35/64		        Parameter Type 29	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 13 repeat count
                    * 36/64		        Parameter Type 30	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 14 ID
                    * 37/64		        Parameter Type 31	        Parameter ID	1	0	    0xFF		            EC                  ID(0)	                Registration	            STRING                      0	        255	Job 14 repeat count
                    * 38/64		        Parameter Type 32	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 15 ID
                    * 39/64		        Parameter Type 33	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 15 repeat count
                    * 40/64		        Parameter Type 34	        Parameter ID	2	0	    0xFFFF		            EC	                ID(0)	                Registration	            STRING                      0	        65535	Job 16 ID
                    * 41/64		        Parameter Type 35	        Parameter ID	1	0	    0xFF		            EC	                ID(0)	                Registration	            STRING                      0	        255	Job 16 repeat count
                    */
                    // First of, remove all data types!
                    m_bSequenceParameterRegistrationRequest = false;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][3].m_uValue = pSequenceTemplate.SequenceID;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][3].m_bUseRealValue = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][5].m_strValue = pSequenceTemplate.SequenceDescription;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][7].m_uValue = pSequenceTemplate.m_uCountType;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][7].m_bUseRealValue = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][8].m_uValue = pSequenceTemplate.m_u1stCompTimeout;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][8].m_bUseRealValue = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][9].m_uValue = pSequenceTemplate.m_uBatchCompTimeout;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][9].m_bUseRealValue = true;
                    // Index 11 carries the count of assigned jobs taken from JobCount, so
                    // UpdateJobCount must have run after the job list last changed or the count
                    // will not match the job pairs that follow.
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][11].m_uValue = pSequenceTemplate.JobCount;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][11].m_bUseRealValue = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"][11].m_bEnabled = true;
                    // The registration message keeps its fixed entries at indexes 0 to 11;
                    // everything after index 11 is a job pair added by an earlier write, so it is
                    // trimmed back to 12 entries before this sequence's jobs are appended. Without
                    // this, jobs from the previous sequence would be sent again.
                    int iDeleteCount = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"].Count - 12;
                    if (iDeleteCount > 0)
                    {
                        for (int iLoop2 = 0; iLoop2 < iDeleteCount; iLoop2 ++)
                        {
                            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"].RemoveAt(m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"].Count - 1);
                        }
                    }

                    // Assumes m_listJobs holds at least m_iMaxJobs entries, which
                    // SequenceListReadQuery guarantees by padding with unassigned jobs; a shorter
                    // list from another source would throw here. Only assigned jobs add an ID and
                    // repeat-count pair, so 3 assigned jobs give 12 + 6 = 18 entries.
                    for (int iJobLoop = 0; iJobLoop < m_iMaxJobs; iJobLoop++)
                    {
                        if (pSequenceTemplate.m_listJobs[iJobLoop].m_bAssigned)
                        {
                            ECTool_Parameter pParam10 = new ECTool_Parameter(Command_Type.ZALVEVEL_Variable, "Job ID", "", 2, false);
                            pParam10.m_uValue = pSequenceTemplate.m_listJobs[iJobLoop].m_uJobID;
                            pParam10.m_bUseRealValue = true;
                            pParam10.m_bEnabled = true;
                            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"].Add(pParam10);

                            ECTool_Parameter pParam11 = new ECTool_Parameter(Command_Type.ZALVEVEL_Variable, "Repeat Count", "", 2, false);
                            pParam11.m_uValue = pSequenceTemplate.m_listJobs[iJobLoop].m_uRepeatCount;
                            pParam11.m_bUseRealValue = true;
                            pParam11.m_bEnabled = true;
                            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request"].Add(pParam11);
                        }
                    }

                    new Task(() =>
                    {
                        m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request");
                    }).Start();

                    Stopwatch hStopWatch = new Stopwatch();
                    hStopWatch.Start();

                    bool bWaitResult = false;
                    while (true)
                    {
                        lock (m_objLock)
                        {
                            bWaitResult = m_bSequenceParameterRegistrationRequest;
                        }
                        if (bWaitResult)
                        {
                            // Everytehing has done.
                            break;
                        }

                        // 空きTimeoutは時間内に戻ってこなければ
                        if (hStopWatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                        {
                            // time-out has happend!
                            break;
                        }

                        Task.Delay(1).Wait();
                    }

                    // A timeout on any one sequence stops the loop, so the sequences after it are
                    // not sent and the method returns false.
                    if (!bWaitResult)
                    {
                        if (pAppendedSemi != null)
                        {
                            pAppendedSemi.SequenceID = m_uOriginalSemiID;
                            m_App_ListSequenceParameter_All.RemoveAt(m_App_ListSequenceParameter_All.Count - 1);
                        }
                        bSuccessToWrite = false;
                        break;
                    }
                    else
                    {
                        // When the registered sequence is the one whose ID equals
                        // m_uOriginalSemiID, the same object is switched to c_uSemiAutoID and
                        // appended to the end of the list, so the loop reaches it again and
                        // registers it a second time under that ID.
                        if (m_uOriginalSemiID == pSequenceTemplate.SequenceID)
                        {
                            pSequenceTemplate.SequenceID = c_uSemiAutoID;
                            m_App_ListSequenceParameter_All.Add(pSequenceTemplate);
                            pAppendedSemi = pSequenceTemplate;
                        }
                        // This matches the appended copy on its second pass: it is the last
                        // element and carries c_uSemiAutoID. Its ID is restored to
                        // m_uOriginalSemiID and it is removed, so the list leaves this method with
                        // its starting length.
                        if ((pSequenceTemplate.SequenceID == c_uSemiAutoID) && (iLoop == m_App_ListSequenceParameter_All.Count - 1))
                        {
                            pSequenceTemplate.SequenceID = m_uOriginalSemiID;
                            m_App_ListSequenceParameter_All.RemoveAt(iLoop);
                        }
                    }
                }
            }

            return (bSuccessToWrite);
        }
        /// <summary>
        /// Raised by ZALVEVELComm for each received transaction. Each reply type only sets its matching
        /// wait flag, and the flags are set under m_objLock after the whole batch is parsed, so a
        /// waiting loop sees a reply only after every result in it has been applied.
        /// </summary>
        private void OnZALVEVELTransactionReceived(object o, ZALVEVELEventArgs e)
        {
            bool bGetRegisteredIDs = false;
            bool bGetSequenceDatas = false;
            bool bSequenceParameterRegistrationRequest = false;

            // シーケンスパラメータの読み込み処理
            foreach (ECTool_ReadResult subData in e.m_listReadResult)
            {
                if (subData.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Registered Sequence ID Upload Response")
                {
                    if (subData.m_strGroupName == "ID List" && subData.m_strName == "ID") // 取得ができたら
                    {
                        try
                        {
                            // An ID of 0 is skipped. Adding an ID that is already in the
                            // dictionary throws, and the catch drops the duplicate and keeps the
                            // first entry.
                            if (subData.m_uData != 0)  // if uploaded IDs are not 0, then add.  ▲
                            {
                                m_Device_DicSequenceParameter.Add(subData.m_uData, new ECToolSequenceParameter(true, subData.m_uData, ""));
                            }
                        }
                        catch (System.Exception)
                        {
                            // In case of over-registrations in a set sequence
                        }
                    }
                    // Set for any result of this response, even ones outside the ID group, so one
                    // reply with no IDs still ends the wait in GetSequenceParameters.
                    bGetRegisteredIDs = true; // IDのリストが取得完了したら
                }
                else if (subData.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sequence data Upload Response")
                {
                    if (subData.m_strGroupName == "Sequence handle")
                    {
                        if (subData.m_strName == "Sequence ID")
                        {
                            // Results are handled in order, so the Sequence ID must come before
                            // the fields of that sequence; the later lookups use this value and
                            // throw if it is not a key in m_Device_DicSequenceParameter.
                            m_uCurrentSequenceID = subData.m_uData;  // Sequence ID
                        }
                        else if (subData.m_strName == "Description")
                        {
                            m_Device_DicSequenceParameter[m_uCurrentSequenceID].SequenceDescription = subData.m_strData;  // Sequence ID description
                        }
                    }
                    else if (subData.m_strGroupName == "Sequence Parameters")
                    {
                        if (subData.m_strName == "カウント種別")
                        {
                            m_Device_DicSequenceParameter[m_uCurrentSequenceID].m_uCountType = subData.m_uData;
                        }
                        else if (subData.m_strName == "1st Job完了タイムアウト")
                        {
                            m_Device_DicSequenceParameter[m_uCurrentSequenceID].m_u1stCompTimeout = subData.m_uData;
                        }
                        else if (subData.m_strName == "バッチ完了タイムアウト")
                        {
                            m_Device_DicSequenceParameter[m_uCurrentSequenceID].m_uBatchCompTimeout = subData.m_uData;
                        }
                    }
                    else if (subData.m_strGroupName == "Job list")
                    {
                        if (subData.m_strName == "ID")
                        {
                            // Each job ID opens a new entry with repeat count 0; the following
                            // Repeat result fills in the last entry, so a Repeat before any ID
                            // would index -1 and throw.
                            m_Device_DicSequenceParameter[m_uCurrentSequenceID].m_listJobs.Add(new ECToolSequence_Job(subData.m_uData, 0, true));
                            m_Device_DicSequenceParameter[m_uCurrentSequenceID].UpdateJobCount();
                        }
                        else if (subData.m_strName == "Repeat")
                        {
                            m_Device_DicSequenceParameter[m_uCurrentSequenceID].m_listJobs[m_Device_DicSequenceParameter[m_uCurrentSequenceID].m_listJobs.Count - 1].m_uRepeatCount = subData.m_uData;
                        }
                    }
                    bGetSequenceDatas = true; // Jobのリストが取得完了したら
                }
                else if (subData.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sequence data Unregistration Response")
                {
                    if (subData.m_strGroupName == "Result of Request" && subData.m_strName == "結果コード")
                    {
                        // Only result code 0 counts as success; any other code still ends the wait
                        // but makes DeleteAllSequenceParameters return false.
                        if (subData.m_uData == 0x0000)
                        {
                            m_bSequence_data_Unregistration_Request_ResultOK = true;
                        }
                        else
                        {
                            m_bSequence_data_Unregistration_Request_ResultOK = false;
                        }
                        m_bSequenceUnregistrationRequest = true; // All the sequences are removed from the device
                    }
                }
                else if (subData.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Response")  // for m_bSequenceParameterRegistrationRequest
                {
                    bSequenceParameterRegistrationRequest = true;
                }
            }

            if (bGetRegisteredIDs)
            {
                lock (m_objLock)
                {
                    m_bRegisterSequenceUploaded = true;
                }
            }
            if (bGetSequenceDatas)
            {
                lock (m_objLock)
                {
                    m_bSequenceParameterUploaded = true;
                }
            }
            if (bSequenceParameterRegistrationRequest)
            {
                lock (m_objLock)
                {
                    m_bSequenceParameterRegistrationRequest = true;
                }
            }
        }

        /// <summary>
        /// Records the IDs selected for writing so ReCheckSeqIDIsForWriting can restore the
        /// selection after the list is rebuilt.
        /// </summary>
        public void SetSeqIDIsForWriting()
        {
            m_ListSeqIDForWriting.Clear();
            foreach (ECToolSequenceParameter pSequenceTemplate in m_App_ListSequenceParameter_All)
            {
                if (pSequenceTemplate.isForWriting)
                {
                    m_ListSeqIDForWriting.Add(pSequenceTemplate.SequenceID);
                }
            }
        }
        /// <summary>
        /// Only turns flags on, never off. It matches by ID, so every entry that shares an ID is
        /// marked.
        /// </summary>
        public void ReCheckSeqIDIsForWriting()
        {
            foreach (ECToolSequenceParameter pSequenceTemplate in m_App_ListSequenceParameter_All)
            {
                if (m_ListSeqIDForWriting.Contains(pSequenceTemplate.SequenceID))
                {
                    pSequenceTemplate.isForWriting = true;
                }
                if (pSequenceTemplate.SequenceID == m_uOriginalSemiID)
                {
                    pSequenceTemplate.isSemiAuto = true;  // 半自動シーケンスを使ったタブが最後だとCheckが消えていた時があった　これはその対処
                }
            }
        }

    }
}
