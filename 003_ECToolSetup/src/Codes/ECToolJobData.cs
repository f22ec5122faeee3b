/*
 * Loads EC tool job parameters from the t_job_parameter table into a list, reads the tool's own
 * job set into a dictionary keyed by job ID, and writes and activates jobs on the tool through
 * ZALVEVELComm. Request methods reset shared flags, fill numbered slots of message templates held
 * in ZALVEVELComm.ParameterDictionary, start the send on a separate task, and then wait until the
 * event handler marks the reply as received or CommonUtil.g_iTimeoutCount seconds pass. The app
 * keeps physical values as doubles. Replies are divided by 10 or 100, and writes multiply them
 * back. GetJobParameters fills the CW job ID list and the CCW job ID, which the activation
 * requests and ReCheckActivation read later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Data.Sqlite;
using System.Threading.Tasks;
using ECToolLibrary;

namespace ECToolSetup.Codes
{
    /// <summary>
    /// Singleton that holds the app-side job list (from the DB) and the device-side job dictionary,
    /// and runs the request/response exchanges with the tool. Responses arrive through the ZALVEVEL
    /// transaction event, and each public request method polls a lock-guarded flag until the
    /// response is seen or the timeout passes.
    /// </summary>
    internal class ECToolJobData
    {
        ///<summary>The maximum number of Job Transit steps</summary>
        public const int m_iMaxTransitStep = 6;

        ///<summary>Get static Job data instance</summary>
        public static ECToolJobData GetInstance()
        {
            // The instance is built by the static field initializer, and its constructor
            // subscribes to ZALVEVEL responses.
            return m_hInstance;
        }

        ///<summary>ZALVEVEL comm</summary>
        ECToolLibrary.ZALVEVELComm m_hZALVEVELComm = ECToolLibrary.ZALVEVELComm.GetInstance();

        ///<summary>Setup data</summary>
        ECToolSetupData m_hSetupData = ECToolSetupData.GetInstance();

    
        ///<summary>Create app job table query for a page</summary>
        public void JobListReadQuery()
        {
            //Clear the list
            m_App_ListJobParameter_All.Clear();
            // Both app lists are emptied first, so a reload replaces the earlier rows instead of
            // adding to them. The filtered list is left empty, and m_bJobParameter_ShowAll is set
            // back to true.
            m_App_ListJobParameter_Filtered.Clear();
            m_bJobParameter_ShowAll = true;
            //Create Sqllite query object 
            ECToolLibrary.DBManager.QueryResult qResult
                = ECToolLibrary.DBManager.DoQuery("SELECT * FROM t_job_parameter;");

            //Job Params
            while (qResult.QueryReader.Read())
            {
                //以下ＤＢ取得値
                string strId = Convert.ToString(qResult.QueryReader["JOB_ID"]);
                // One ECToolJobParameter is built for each row. Every column below is read by name
                // and turned into text before it is parsed.
                string strDescription = Convert.ToString(qResult.QueryReader["JOB_DESCRIPTION"]);

                // JOB_ID must hold non-negative integer text, because uint.Parse throws on
                // anything else. An exception ends the whole load, and the rows already read stay
                // in m_App_ListJobParameter_All.
                uint jobID = uint.Parse(strId);
                //ジョブパラメータオブジェクト（編集ＵＩやＤＢ登録する前の状態）
                ECToolJobParameter toolJob = new ECToolJobParameter(false, false , false, jobID, strDescription);

                //積算閾値・積算角度・積算時間以下ＤＢ取得値
                string strAngle_Threshold = Convert.ToString(qResult.QueryReader["STEPCMN_INTEGRATION_AGL_TRQ_THRESHOLD"]);
                // The four *_ERR columns are read as 0/1 switches and the four limit columns as
                // plain numbers. The limits are stored as they are, because scaling to device
                // units happens only in WriteJobParameters and in the reply handler.
                string strIntergration_Angle_Lower_Err = Convert.ToString(qResult.QueryReader["STEPCMN_INTEGRATION_AGL_LOWER_ERR"]);
                string strIntergration_Angle_Upper_Err = Convert.ToString(qResult.QueryReader["STEPCMN_INTEGRATION_AGL_UPPER_ERR"]);
                string strIntegration_Angle_Lower = Convert.ToString(qResult.QueryReader["STEPCMN_INTEGRATION_AGL_LOWER"]);
                string strIntegration_Angle_Upper = Convert.ToString(qResult.QueryReader["STEPCMN_INTEGRATION_AGL_UPPER"]);
                string strIntergration_Time_Lower_Err = Convert.ToString(qResult.QueryReader["STEPCMN_INTEGRATION_TM_LOWER_ERR"]);
                string strIntergration_Time_Upper_Err = Convert.ToString(qResult.QueryReader["STEPCMN_INTEGRATION_TM_UPPER_ERR"]);
                string strIntegration_Time_Lower = Convert.ToString(qResult.QueryReader["STEPCMN_INTEGRATION_TM_LOWER"]);
                string strIntegration_Time_Upper = Convert.ToString(qResult.QueryReader["STEPCMN_INTEGRATION_TM_UPPER"]);

                //積算系エラーオブジェクト値
                toolJob.m_uStepcmn_Integration_Agl_Trq_Threshold = double.Parse(strAngle_Threshold);
                // The error switches are parsed as uint rather than assigned directly, because
                // they are turned into binary digits further down.
                uint uLower_Err = uint.Parse(strIntergration_Angle_Lower_Err);
                uint uUpper_Err = uint.Parse(strIntergration_Angle_Upper_Err);
                toolJob.m_uStepcmn_Integration_Agl_Lower = double.Parse(strIntegration_Angle_Lower);
                toolJob.m_uStepcmn_Integration_Agl_Upper = double.Parse(strIntegration_Angle_Upper);

                uint uLower_Time_Err = uint.Parse(strIntergration_Time_Lower_Err);
                uint uUpper_Time_Err = uint.Parse(strIntergration_Time_Upper_Err);
                toolJob.m_uStepcmn_Integration_Tm_Lower = double.Parse(strIntegration_Time_Lower);
                toolJob.m_uStepcmn_Integration_Tm_Upper = double.Parse(strIntegration_Time_Upper);

                //積算系エラー値２進数変換
                string strPart1 = "0000";
                // Each switch becomes its binary text: 0 gives "0" and 1 gives "1". The packing
                // below needs each column to be 0 or 1. A value of 2 would give "10" and move
                // every later bit up by one place.
                string strPart2 = Convert.ToString(uLower_Err, 2);
                string strPart3 = Convert.ToString(uUpper_Err, 2);
                string strPart4 = Convert.ToString(uLower_Time_Err, 2);
                string strPart5 = Convert.ToString(uUpper_Time_Err, 2);

                // The concatenation puts angle lower in bit 0, angle upper in bit 1, time lower in
                // bit 2 and time upper in bit 3. These are the same positions the reply handler
                // reads back from "積算エラー条件". Example: angle lower 1, angle upper 0, time lower 0
                // and time upper 1 give "0000"+"1"+"0"+"0"+"1" = 00001001 = 9.
                uint uSetFlag = Convert.ToUInt32(strPart1 + strPart5 + strPart4 + strPart3 + strPart2, 2);

                //積算系フラグ
                toolJob.m_uStepcmn_Flags = uSetFlag;

                //2進数をDBに入れてるため再度、Boolに変換して変数に挿入
                toolJob.m_uStepcmn_Integration_Agl_Lower_Err = Convert.ToBoolean(Convert.ToByte(strPart2));
                // Convert.ToByte parses the one-digit text as decimal, and Convert.ToBoolean maps
                // 0 to false and any other byte to true. The boolean fields therefore match the
                // bits packed into m_uStepcmn_Flags.
                toolJob.m_uStepcmn_Integration_Agl_Upper_Err = Convert.ToBoolean(Convert.ToByte(strPart3));

                toolJob.m_uStepcmn_Integration_Tm_Lower_Err = Convert.ToBoolean(Convert.ToByte(strPart4));
                toolJob.m_uStepcmn_Integration_Tm_Upper_Err = Convert.ToBoolean(Convert.ToByte(strPart5));


                // Transit columns are numbered from 1, so step index iTransitStep reads the suffix
                // iTransitStep + 1. With six steps, every TRANSIT_* column name is read with
                // suffixes 1 to 6.
                for (int iTransitStep = 0; iTransitStep < m_iMaxTransitStep; iTransitStep++)
                {
                    //Enableデータ
                    uint uTransitSet = uint.Parse(qResult.QueryReader[string.Format("TRANSIT_STEP_CTRL{0}", iTransitStep + 1)].ToString());

                    // TRANSIT_STEP_CTRL sets the step's m_bEnabled below. A value of 1 enables the
                    // step, 0 disables it, and any other value leaves m_bEnabled as it was.
                    JobParameter_Transit Tmp_Transit = toolJob.m_arrTransit[iTransitStep];

                    //各ジョブパラメータトランジットオブジェクトのEnableにデータを入れます
                    if (uTransitSet is 1)
                    {
                        Tmp_Transit.m_bEnabled = true;

                    }
                    else if (uTransitSet is 0)
                    {
                        Tmp_Transit.m_bEnabled = false;
                    }



                    //モーター制御各フラグ（7bit,　6bit,　5bit,　4bit,　3bit,　2bit,　1bit,　0bit）（ビットの残り2つは書き込み時に行う）
                    string strBit01 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_STEP_CTRL{0}", iTransitStep + 1)].ToString()));
                    // Each motor switch column is read as decimal text, "0" or "1". These single
                    // digits are joined into an 8-digit binary string, so the layout holds only
                    // while every column is 0 or 1.
                    string strBit2 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_SOFT_START{0}", iTransitStep + 1)].ToString()));
                    string strBit3 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_MOTOR_DIRECTION{0}", iTransitStep + 1)].ToString()));
                    string strBit4 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_SLOWDOWN_CTRL{0}", iTransitStep + 1)].ToString()));
                    string strBit5 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_STEP_SWITCHING{0}", iTransitStep + 1)].ToString()));
                    string strBit6 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_STEP_WAIT{0}", iTransitStep + 1)].ToString()));
                    // Bit layout from high to low: bit 7 is step control, bits 6 and 5 are zero,
                    // bit 4 is slowdown, bit 3 is step wait, bit 2 is soft start, bit 1 is step
                    // switching and bit 0 is motor direction. Example: control 1, slowdown 1, soft
                    // start 1 and the others 0 give "1"+"00"+"1"+"0"+"1"+"0"+"0" = 10010100 = 148.
                    // The reply handler reads bit 7 back as m_bEnabled.
                    string str8bit = strBit01 + "00" + strBit4 + strBit6 + strBit2 + strBit5 + strBit3;

                    //各ジョブパラメータのトランジットオブジェクトに登録
                    if (Tmp_Transit.m_bEnabled)
                    {
                        // OR-ing in 128 makes bit 7 agree with m_bEnabled. When TRANSIT_STEP_CTRL
                        // is 1 that bit is already set, so 148 stays 148.
                        Tmp_Transit.m_uMotorControlFlags = Convert.ToUInt32(str8bit, 2) | 128;
                    }
                    else
                    {
                        // A disabled step keeps whatever bit 7 the control column gave, which is 0
                        // when that column is 0.
                        Tmp_Transit.m_uMotorControlFlags = Convert.ToUInt32(str8bit, 2);
                    }

                    //ステップ完了（2ビット, 4bit,　3bit,　2bit,　1bit,　0bit）　ステップエラー（7bit,　6bit,　5bit,　4bit,　3bit,　2bit,　1bit,　0bit）
                    string strBit7 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_COMPLETION_CONDITION{0}", iTransitStep + 1)].ToString()), 2);
                    // The completion and wait conditions are turned into binary text because each
                    // one spans two bits. After padding to two digits, the wait condition takes
                    // bits 3-2 and the completion condition takes bits 1-0. Example: completion 2
                    // ("10") and wait 1 ("01") give "0110" = 6. A value above 3 would add a third
                    // digit and move the wait bits up.
                    string strBit8 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_WAIT_CONDITION{0}", iTransitStep + 1)].ToString()), 2);

                    //各ジョブパラメータのトランジットオブジェクトに登録
                    Tmp_Transit.m_uStepCompleteConditionsFlags = Convert.ToUInt32(strBit8.PadLeft(2,'0') + strBit7.PadLeft(2, '0'), 2);

                    //エラーフラグは片方(4bit,　3bit,　2bit,　1bit,　0bit)と(7bit,　6bit,　5bit,　4bit,　3bit,　2bit,　1bit,　0bit)が一緒になっているため両方を結合して１つに。
                    //その後、各ジョブパラメータのトランジットオブジェクトに登録
                    string strBit91 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_TORQUE_LOWER_ERR{0}", iTransitStep + 1)].ToString()));
                    // The six error switches are read as decimal 0/1 text and packed below into
                    // one byte, in the same way as the motor flags.
                    string strBit92 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_TORQUE_UPPER_ERR{0}", iTransitStep + 1)].ToString()));
                    string strBit93 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_ANGLE_LOWER_ERR{0}", iTransitStep + 1)].ToString()));
                    string strBit94 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_ANGLE_UPPER_ERR{0}", iTransitStep + 1)].ToString()));
                    string strBit95 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_TIME_LOWER_ERR{0}", iTransitStep + 1)].ToString()));
                    string strBit96 = Convert.ToString(Convert.ToUInt32(qResult.QueryReader[string.Format("TRANSIT_TIME_UPPER_ERR{0}", iTransitStep + 1)].ToString()));


                    // From bit 0 upward the bits are torque lower, torque upper, angle lower,
                    // angle upper, time lower and time upper, and bits 7-6 stay zero. Example:
                    // torque upper 1 and time lower 1, with the others 0, give
                    // "00"+"0"+"1"+"0"+"0"+"1"+"0" = 00010010 = 18. This byte is sent as
                    // "ステップエラー条件" and is stored unchanged when it is read back.
                    string strComb = "00" + strBit96 + strBit95 + strBit94 + strBit93 + strBit92 + strBit91;
                    Tmp_Transit.m_uStepErrorConditionsFlags = Convert.ToUInt32(strComb, 2);



                    //ここからDBを変数に変換
                    Tmp_Transit.m_uTransit_Speed = uint.Parse(qResult.QueryReader[string.Format("TRANSIT_SPEED{0}", iTransitStep + 1)].ToString());
                    // The remaining step values are stored in the units the app uses, and
                    // WriteJobParameters multiplies them by 10 or 100 before sending.
                    // TRANSIT_SPEED is the only integer here and is sent without scaling.
                    Tmp_Transit.m_uTransit_Soft_Start_Time = double.Parse(qResult.QueryReader[string.Format("TRANSIT_SOFT_START_TIME{0}", iTransitStep + 1)].ToString());
                    Tmp_Transit.m_uTransit_Slowdown_Start_Trq = double.Parse(qResult.QueryReader[string.Format("TRANSIT_SLOWDOWN_START_TRQ{0}", iTransitStep + 1)].ToString());
                    Tmp_Transit.m_uTransit_Torque_Threshold = double.Parse(qResult.QueryReader[string.Format("TRANSIT_TORQUE_THRESHOLD{0}", iTransitStep + 1)].ToString());
                    Tmp_Transit.m_uTransit_Angle_Threshold = double.Parse(qResult.QueryReader[string.Format("TRANSIT_ANGLE_THRESHOLD{0}", iTransitStep + 1)].ToString());
                    Tmp_Transit.m_uTransit_Time_Threshold = double.Parse(qResult.QueryReader[string.Format("TRANSIT_TIME_THRESHOLD{0}", iTransitStep + 1)].ToString());
                    Tmp_Transit.m_uTransit_Wait_Time = double.Parse(qResult.QueryReader[string.Format("TRANSIT_WAIT_TIME{0}", iTransitStep + 1)].ToString());
                    Tmp_Transit.m_uTransit_Torque_Lower_Err_Val = double.Parse(qResult.QueryReader[string.Format("TRANSIT_TORQUE_LOWER_ERR_VAL{0}", iTransitStep + 1)].ToString());
                    Tmp_Transit.m_uTransit_Torque_Upper_Err_Val = double.Parse(qResult.QueryReader[string.Format("TRANSIT_TORQUE_UPPER_ERR_VAL{0}", iTransitStep + 1)].ToString());
                    Tmp_Transit.m_uTransit_Angle_Lower_Err_Val = double.Parse(qResult.QueryReader[string.Format("TRANSIT_ANGLE_LOWER_ERR_VAL{0}", iTransitStep + 1)].ToString());
                    Tmp_Transit.m_uTransit_Angle_Upper_Err_Val = double.Parse(qResult.QueryReader[string.Format("TRANSIT_ANGLE_UPPER_ERR_VAL{0}", iTransitStep + 1)].ToString());
                    Tmp_Transit.m_uTransit_Time_Lower_Err_Val = double.Parse(qResult.QueryReader[string.Format("TRANSIT_TIME_LOWER_ERR_VAL{0}", iTransitStep + 1)].ToString());
                    Tmp_Transit.m_uTransit_Time_Upper_Err_Val = double.Parse(qResult.QueryReader[string.Format("TRANSIT_TIME_UPPER_ERR_VAL{0}", iTransitStep + 1)].ToString());
                }


                // A job is added only after all six of its steps have parsed. A parse failure in
                // any column throws out of the method before this row is added.
                m_App_ListJobParameter_All.Add(toolJob);


            }

            // The reader is disposed only after the loop has read every row.
            qResult.QueryReader.Dispose();
        }
        #region 機器通信

        #region Private receive handlers

        ///<summary>Respond to a received ZALVEVEL transaction</summary>
        private void OnZALVEVELTransactionReceived(object o, ZALVEVELEventArgs e)
        {
            //pick useful protocol parts
            bool bFoundRegisrationUploadRequest = false;
            // Runs for every reply the comm raises. One pass over e.m_listReadResult can hold
            // entries of several commands, and each entry is matched by command name, then group,
            // then field name. A local flag per command notes that the command was seen. Data and
            // result flags are stored during the pass, and the shared received flags are raised
            // only after the loop. A waiting method that sees its flag therefore finds all of that
            // reply's values already stored.
            bool bFoundJobParameterUploadRequest = false;
            bool bFoundCWActivatedJobIDRequest = false;
            bool bFoundCCWActivatedJobIDRequest = false;
            bool bFoundToolInformationRequest = false;

            bool bFoundJobParameterRegistrationRequest = false;
            bool bFoundJobParameterUnregistrationRequest = false;
            bool bFoundCWJobParameterActivationRequest = false;
            bool bFoundCCWJobParameterActivationRequest = false;

            // Entries are handled in arrival order, and the job parameter reply depends on it. Its
            // "Job ID" entry must come before that job's other fields, and each transit step must
            // end with "時間上限値".
            foreach (ECTool_ReadResult rr in e.m_listReadResult)
            {
                if (rr.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Registered Job ID Upload Response")
                {
                    bFoundRegisrationUploadRequest = true;

                    if (rr.m_strGroupName == "Result of Request")
                    {
                        if (rr.m_strName == "結果コード")
                        {
                            // A "結果コード" of 0 is stored as true in the command's result flag and
                            // any nonzero code as false. The request method checks this flag after
                            // its wait.
                            if (0 == rr.m_uData)
                            {
                                //OK				
                                m_bRegisteredJobIDUploadRequestResultOK = true;
                            }
                            else
                            {
                                //NG
                                m_bRegisteredJobIDUploadRequestResultOK = false;
                            }
                        }
                    }
                    else if (rr.m_strGroupName == "ID List")
                    {
                        if (rr.m_strName == "ID")
                        {
                            // Dictionary.Add throws ArgumentException for a duplicate ID, and the
                            // empty catch drops it. The first entry for an ID is kept, and the
                            // rest of the reply is still processed.
                            try
                            {
                                // Job ID 0 is skipped, so it never gets a dictionary entry.
                                if (0 != rr.m_uData)//ignore jobid=0
                                {
                                    // New entries have an empty description. The per-job upload
                                    // later fills in the description and every parameter of this
                                    // same entry.
                                    m_Device_DicJobParameter.Add(rr.m_uData,
                                        new ECToolJobParameter(true, true, true, rr.m_uData, string.Empty));
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                else if (rr.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Job parameter Upload Response")
                {
                    bFoundJobParameterUploadRequest = true;

                    if (rr.m_strGroupName == "Result of Request")
                    {
                        if (rr.m_strName == "結果コード")
                        {
                            if (0 == rr.m_uData)
                            {
                                //OK				
                                m_bJobparameterUploadRequestResultOK = true;
                            }
                            else
                            {
                                //NG
                                m_bJobparameterUploadRequestResultOK = false;
                            }
                        }
                    }
                    else if (rr.m_strGroupName == "Job handle")
                    {
                        // "Job ID" moves the handler's cursor. Later fields of this reply are
                        // written into m_Device_DicJobParameter[m_uCurrentJobID].
                        if (rr.m_strName == "Job ID")
                        {
                            //initialize current jobid and index 
                            m_uCurrentJobID = rr.m_uData; //current jobid
                            // Resetting the step index here makes each job's transit fields start
                            // again at m_arrTransit[0].
                            m_uCurrentTransitStep = 0;
                        }
                        else if (rr.m_strName == "Description")
                        {
                            //set description for current jobid
                            m_Device_DicJobParameter[m_uCurrentJobID].JobDescription = rr.m_strData;
                        }
                    }
                    else if (rr.m_strGroupName == "Step Common Settings")
                    {
                        if (rr.m_strName == "積算エラー条件")
                        {
                            // m_uCurrentJobID must already be a key, added by the registered-ID
                            // reply, because the Dictionary indexer throws KeyNotFoundException
                            // for an unknown ID.
                            m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Flags = rr.m_uData;
                            // Rendering the byte as eight binary digits makes Substring(7,1) bit 0
                            // and Substring(4,1) bit 3. Example: 9 gives "00001001", which sets
                            // the angle lower and time upper errors and clears the other two.
                            string strFlag = Convert.ToString(rr.m_uData, 2).PadLeft(8, '0');

                            if(strFlag.Substring(7 ,1) == "1")
                            {
                                m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Agl_Lower_Err　= true;
                            }
                            else
                            {
                                m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Agl_Lower_Err　= false;
                            }

                            if (strFlag.Substring(6, 1) == "1")
                            {
                                m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Agl_Upper_Err　 = true;
                            }
                            else
                            {
                                m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Agl_Upper_Err　 = false;
                            }

                            if (strFlag.Substring(5, 1) == "1")
                            {
                                m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Tm_Lower_Err　  = true;
                            }
                            else
                            {
                                m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Tm_Lower_Err　  = false;
                            }

                            if (strFlag.Substring(4, 1) == "1")
                            {
                                m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Tm_Upper_Err　  = true;
                            }
                            else
                            {
                                m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Tm_Upper_Err　  = false;
                            }




                        }
                        else if (rr.m_strName == "積算角度測定開始トルク閾値")
                        {
                            // Device values are integers, and dividing by 100 gives the app's
                            // two-decimal units. Example: a raw 1250 becomes 12.5.
                            // WriteJobParameters multiplies by 100 on the way back.
                            m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Agl_Trq_Threshold　= (double)rr.m_uData / 100 ;
                        }
                        else if (rr.m_strName == "積算角度下限値")
                        {
                            // Angle limits have one decimal place, so a raw 3605 becomes 360.5.
                            m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Agl_Lower　　　　　 = (double)rr.m_uData / 10;
                        }
                        else if (rr.m_strName == "積算角度上限値")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Agl_Upper　　　　　 = (double)rr.m_uData / 10;
                        }
                        else if (rr.m_strName == "積算時間下限値")
                        {
                            // Integration times use /100, the same scale as the torque threshold
                            // above.
                            m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Tm_Lower　　　　　  = (double)rr.m_uData / 100;
                        }
                        else if (rr.m_strName == "積算時間上限値")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID].m_uStepcmn_Integration_Tm_Upper　　　　　  = (double)rr.m_uData / 100;
                        }
                    }
                    else if (rr.m_strGroupName == "Transit Step Parameters")
                    {
                        // Transit fields go to m_arrTransit[m_uCurrentTransitStep]. The index
                        // moves on only after "時間上限値", so every field of a step must arrive before
                        // that one. A reply can describe at most as many steps as m_arrTransit
                        // holds.
                        if (rr.m_strName == "モーター制御フラグ")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uMotorControlFlags = rr.m_uData;
                            // Padding to eight digits makes Substring(0,1) bit 7, the bit that
                            // enables the step. The other bits are kept only in
                            // m_uMotorControlFlags. Example: 148 is "10010100", so the step is
                            // enabled.
                            string strFlag = Convert.ToString(m_Device_DicJobParameter[m_uCurrentJobID]
                            .m_arrTransit[m_uCurrentTransitStep]
                            .m_uMotorControlFlags, 2).PadLeft(8,'0');
                            if(strFlag.Substring(0, 1) == "1" )
                            {
                                m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_bEnabled = true;
                            }
                            else
                            {
                                m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_bEnabled = false;
                            }
                        }
                        else if (rr.m_strName == "ステップ完了条件")
                        {
                            // The completion and error condition bytes are kept as raw bit fields,
                            // with the same packing that JobListReadQuery builds from the DB.
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uStepCompleteConditionsFlags = rr.m_uData;
                        }
                        else if (rr.m_strName == "ステップエラー条件")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uStepErrorConditionsFlags = rr.m_uData;
                        }
                        else if (rr.m_strName == "回転速度")
                        {
                            // Speed is stored unscaled, to match WriteJobParameters, which sends
                            // m_uTransit_Speed as it is.
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Speed = rr.m_uData;
                        }
                        else if (rr.m_strName == "ソフトスタート時間")
                        {
                            // Soft start time, slowdown torque, the torque and time thresholds and
                            // their limits use /100. Angle values and the wait time use /10.
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Soft_Start_Time = (double)rr.m_uData / 100;
                        }
                        else if (rr.m_strName == "Slow Down開始トルク")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Slowdown_Start_Trq = (double)rr.m_uData / 100;
                        }
                        else if (rr.m_strName == "トルク閾値")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Torque_Threshold = (double)rr.m_uData / 100;
                        }
                        else if (rr.m_strName == "回転角閾値")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Angle_Threshold = (double)rr.m_uData / 10;
                        }
                        else if (rr.m_strName == "時間閾値")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Time_Threshold = (double)rr.m_uData / 100;
                        }
                        else if (rr.m_strName == "Wait時間")
                        {
                            // The wait time is divided by 10, not by 100 like the other time
                            // fields, and the writer multiplies it by 10 to match.
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Wait_Time = (double)rr.m_uData / 10;
                        }
                        else if (rr.m_strName == "トルク下限値")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Torque_Lower_Err_Val = (double)rr.m_uData / 100;
                        }
                        else if (rr.m_strName == "トルク上限値")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Torque_Upper_Err_Val = (double)rr.m_uData / 100;
                        }
                        else if (rr.m_strName == "回転角下限値")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Angle_Lower_Err_Val = (double)rr.m_uData / 10;
                        }
                        else if (rr.m_strName == "回転角上限値")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Angle_Upper_Err_Val = (double)rr.m_uData / 10;
                        }
                        else if (rr.m_strName == "時間下限値")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Time_Lower_Err_Val = (double)rr.m_uData / 100;
                        }
                        else if (rr.m_strName == "時間上限値")
                        {
                            m_Device_DicJobParameter[m_uCurrentJobID]
                                .m_arrTransit[m_uCurrentTransitStep]
                                .m_uTransit_Time_Upper_Err_Val = (double)rr.m_uData / 100;

                            // This is the last field of a step, so the index moves to the next
                            // step here. The next "Job ID" entry sets it back to 0.
                            m_uCurrentTransitStep++;
                        }
                    }
                }
                else if (rr.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Activated CW Job ID Upload Response")
                {
                    bFoundCWActivatedJobIDRequest = true;

                    if (rr.m_strGroupName == "Result of Request")
                    {
                        if (rr.m_strName == "結果コード")
                        {
                            // A nonzero code stores false, and GetJobParameters returns false when
                            // this flag is false after its wait.
                            m_bCWActivatedJobIDUploadRequestResultOK = (0 == rr.m_uData) ? true : false;
                        }
                    }
                    else if (rr.m_strGroupName == "Job handle")
                    {
                        if (rr.m_strName == "Job ID")
                        {
                            // CW job IDs are added in arrival order. An ID's position in
                            // m_listCWJobID becomes its entry in CWJobParameterActivationRequest.
                            m_listCWJobID.Add(rr.m_uData);
                        }
                    }
                }
                else if (rr.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Activated CCW Job ID Upload Response")
                {
                    //カウンタ回転
                    bFoundCCWActivatedJobIDRequest = true;

                    if (rr.m_strGroupName == "Result of Request")
                    {
                        if (rr.m_strName == "結果コード")
                        {
                            m_bCCWActivatedJobIDUploadRequestResultOK = (0 == rr.m_uData) ? true : false;
                        }
                    }
                    else if (rr.m_strGroupName == "Job handle")
                    {
                        if (rr.m_strName == "Job ID")
                        {
                            //カウンタ回転
                            m_uActivatedJobID_Counter = rr.m_uData;
                            // Only one CCW job ID is kept. Each "Job ID" entry overwrites the
                            // previous one and sets m_bActivatedJobIdSet_Counter, which
                            // ReCheckActivation checks before marking a job for counter rotation.
                            m_bActivatedJobIdSet_Counter = true;
                        }
                    }
                }
                else if (rr.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Tool Information Upload Response")
                {
                    bFoundToolInformationRequest = true;

                    if (rr.m_strGroupName == "Result of Request")
                    {
                        if (rr.m_strName == "結果コード")
                        {
                            if (0 == rr.m_uData)
                            {
                                //OK
                                m_bToolInformationUploadRequestResultOK = true;
                            }
                            else
                            {
                                //NG
                                m_bToolInformationUploadRequestResultOK = false;
                            }
                        }
                    }
                    else if (rr.m_strGroupName == "Capability Information")
                    {
                        if (rr.m_strName == "保持可能Job parameter数")
                        {
                            // Capability values go straight into the shared ECToolSetupData
                            // instance, so code reading m_hSetupData sees each one as soon as its
                            // entry is handled, before the received flag is raised.
                            m_hSetupData.m_uMaxJobParameters = rr.m_uData;
                        }
                        else if (rr.m_strName == "保持可能Sequence data数")
                        {
                            m_hSetupData.m_uMaxSequenceParameters = rr.m_uData;
                        }
                        else if (rr.m_strName == "最大Job listエントリー数")
                        {
                            m_hSetupData.m_uMaxJoblistEntries = rr.m_uData;
                        }
                        else if (rr.m_strName == "設定可能中間ステップ数")
                        {
                            m_hSetupData.m_uAvailableStepCount = rr.m_uData;
                        }
                        else if (rr.m_strName == "保持可能履歴数")
                        {
                            m_hSetupData.m_uMaxHistories = rr.m_uData;
                        }
                        else if (rr.m_strName == "最大トルク")
                        {
                            // Maximum torque and the two reduction ratios are divided by 100.
                            // Speeds and counts are stored unscaled.
                            m_hSetupData.m_uMaxTorque = (double)rr.m_uData / 100;
                        }
                        else if (rr.m_strName == "センサ軸-モータ間減速比")
                        {
                            m_hSetupData.m_uSensorMotorReductionRatio = (double)rr.m_uData / 100;
                        }
                        else if (rr.m_strName == "出力軸-センサ軸間減速比")
                        {
                            m_hSetupData.m_uOutputSensorReductionRatio = (double)rr.m_uData / 100;
                        }
                        else if (rr.m_strName == "最大回転速")
                        {
                            m_hSetupData.m_uMaxSpeed = rr.m_uData;
                        }
                        else if (rr.m_strName == "最低回転速")
                        {
                            m_hSetupData.m_uMinSpeed = rr.m_uData;
                        }
                    }
                }
                else if (rr.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Response")
                {
                    // Registration and unregistration replies carry only a result code that this
                    // handler stores.
                    bFoundJobParameterRegistrationRequest = true;

                    if (rr.m_strGroupName == "Result of Request")
                    {
                        if (rr.m_strName == "結果コード")
                        {
                            if (0 == rr.m_uData)
                            {
                                //OK
                                m_bJob_parameter_Registration_Request_ResultOK = true;
                            }
                            else
                            {
                                //NG
                                m_bJob_parameter_Registration_Request_ResultOK = false;
                            }
                        }
                    }
                }
                else if (rr.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Job parameter Unregistration Response")
                {
                    bFoundJobParameterUnregistrationRequest = true;

                    if (rr.m_strGroupName == "Result of Request")
                    {
                        if (rr.m_strName == "結果コード")
                        {
                            if (0 == rr.m_uData)
                            {
                                //OK
                                m_bJob_parameter_Unregistration_Request_ResultOK = true;
                            }
                            else
                            {
                                //NG
                                m_bJob_parameter_Unregistration_Request_ResultOK = false;
                            }
                        }
                    }
                }
                else if (rr.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Response")
                {
                    bFoundCWJobParameterActivationRequest = true;

                    // Activation replies are matched on the field name alone, not on a group name
                    // as in the other replies.
                    if (rr.m_strName == "(Result of Request) Result code")
                    {
                        // A result code of 0 gives true. The activation request method ANDs this
                        // flag with its received flag.
                        m_bCWJobParameterActivationResultOK = (0 == rr.m_uData) ? true : false;
                    }
                }
                else if (rr.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Response")
                {
                    bFoundCCWJobParameterActivationRequest = true;

                    if (rr.m_strName == "(Result of Request) Result code")
                    {
                        m_bCCWJobParameterActivationResultOK = (0 == rr.m_uData) ? true : false;
                    }
                }
            }

            // Each received flag is set inside m_objLock, the same lock the waiting loops take,
            // and only after the whole reply has been processed.
            if (bFoundRegisrationUploadRequest)
            {
                lock (m_objLock)
                {
                    m_bRegisterJobUploaded = true;
                }
            }
            if (bFoundJobParameterUploadRequest)
            {
                lock (m_objLock)
                {
                    m_bJobParameterUploaded = true;
                }
            }
            if (bFoundCWJobParameterActivationRequest)
            {
                lock (m_objLock)
                {
                    m_bCWJobParameterActivationCommOK = true;
                }
            }
            if (bFoundCCWJobParameterActivationRequest)
            {
                lock (m_objLock)
                {
                    m_bCCWJobParameterActivationCommOK = true;
                }
            }
            if (bFoundToolInformationRequest)
            {
                lock (m_objLock)
                {
                    m_bToolInformationUploadRequest = true;
                }
            }
            if (bFoundCWActivatedJobIDRequest)
            {
                lock (m_objLock)
                {
                    m_bCWActivatedJobIDUploaded = true;
                }
            }
            if (bFoundCCWActivatedJobIDRequest)
            {
                lock (m_objLock)
                {
                    m_bCCWActivatedJobIDUploaded = true;
                }
            }
            if (bFoundJobParameterRegistrationRequest)
            {
                lock (m_objLock)
                {
                    m_bJobParameterRegistrationRequest = true;
                }
            }
            if (bFoundJobParameterUnregistrationRequest)
            {
                lock (m_objLock)
                {
                    m_bJobParameterUnregistrationRequest = true;
                }
            }
        }

        #endregion

        ///<summary>Initiate job transaction with device to get job ID on the device</summary>
        public bool GetJobParameters()
        {
            //reset data-received flag
            m_bRegisterJobUploaded = false;
            // Reads the tool's job set in four stages, each a request followed by a wait:
            // registered job IDs, the parameters of each job, activated CW job IDs and the
            // activated CCW job ID. A stage that times out or gets an NG code ends the method with
            // false, and the later stages are not sent. The flags are cleared before any send
            // starts, so a quick reply cannot be wiped afterwards.
            m_bJobParameterUploaded = false;
            m_bCWActivatedJobIDUploaded = false;
            m_bCCWActivatedJobIDUploaded = false;

            //reset transaction result flag
            m_bRegisteredJobIDUploadRequestResultOK = false;
            m_bJobparameterUploadRequestResultOK = false;

            //clear half-baked dictionary before read begins
            m_Device_DicJobParameter.Clear();

            //comm with device
            Task.Factory.StartNew(
                () =>
                {
                    // The send runs on a separate task so that this thread can wait. The reply
                    // reaches OnZALVEVELTransactionReceived, which adds the IDs to the dictionary
                    // that was just cleared.
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Registered Job ID Upload Request");
                });


            //wait until flag detected or timeout occured
            Stopwatch sw = new Stopwatch();
            sw.Start();

            bool bRegisterJobUploaded = false;
            // Reads the received flag under m_objLock. The loop ends once the handler has set the
            // flag or the timeout has passed, and the flags are checked after the loop in either
            // case.
            while (true)
            {
                lock (m_objLock)
                { 
                    bRegisterJobUploaded = m_bRegisterJobUploaded;
                }

                if (bRegisterJobUploaded)
                    break;

                if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                    break;
                Task.Delay(1);
            }

            //results NG --> report error and return
            if (!m_bRegisterJobUploaded || m_bRegisteredJobIDUploadRequestResultOK == false)
                return false;

            //request job parameter
            if (m_Device_DicJobParameter.Count > 0)
            {
                // Each registered ID is requested on its own. Slot 1 of the "Job parameter Upload
                // Request" template takes the ID, and the handler writes the reply into this same
                // dictionary entry. When no IDs were registered, this whole stage is skipped.
                foreach (KeyValuePair<uint, ECToolJobParameter> item in m_Device_DicJobParameter)
                {
                    //reset data-received flag
                    m_bJobParameterUploaded = false;

                    //reset transaction result flag
                    m_bJobparameterUploadRequestResultOK = false;

                    //update job id value in baked message template ("Job parameter Upload Request")			
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Upload Request"][1].m_uValue = item.Value.JobID;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Upload Request"][1].m_bUseRealValue = true;

                    //comm with device
                    Task.Factory.StartNew(
                        () =>
                        {
                            // The task reads the template when it runs. The next ID is written
                            // only after this job's wait ends, so the send uses this job's ID.
                            m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Job parameter Upload Request");
                        });


                    //wait until flag detected or timeout occured
                    sw.Restart();

                    // The stopwatch is restarted for each job, so every job gets the full
                    // CommonUtil.g_iTimeoutCount seconds.
                    bool bJobParameterUploaded = false;
                    while (true)
                    {
                        lock (m_objLock)
                        {
                            bJobParameterUploaded = m_bJobParameterUploaded;
                        }

                        if (bJobParameterUploaded)
                            break;

                        if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                            break;

                        Task.Delay(1);
                    }

                    // A job not answered, or answered NG, ends the upload here, so the check below sees its flags.
                    if (!m_bJobParameterUploaded || m_bJobparameterUploadRequestResultOK == false)
                        break;
                }

                //results NG --> handle error and return
                if (!m_bJobParameterUploaded || m_bJobparameterUploadRequestResultOK == false)
                    return false;

            }

            //CW回転
            m_listCWJobID.Clear();
            //comm with device
            Task.Factory.StartNew(
                () =>
                {
                    // m_listCWJobID is cleared just before this request, so it holds only the IDs
                    // from this reply.
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Activated CW Job ID Upload Request");
                });


            //wait until flag detected or timeout occured
            sw.Restart();
            {
                // Same wait as the earlier stages, measured from the restart just above.
                bool bCWActivatedJobIDUploaded = false;
                while (true)
                {
                    lock (m_objLock)
                    {
                        bCWActivatedJobIDUploaded = m_bCWActivatedJobIDUploaded;
                    }

                    if (bCWActivatedJobIDUploaded)
                        break;

                    if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                        break;
                    Task.Delay(1);
                }

                //results NG --> handle error and return
                if (!m_bCWActivatedJobIDUploaded || m_bCWActivatedJobIDUploadRequestResultOK == false)
                    return false;
            }
            //CCW回転
            //comm with device
            Task.Factory.StartNew(
                () =>
                {
                    // The CCW reply sets m_uActivatedJobID_Counter and
                    // m_bActivatedJobIdSet_Counter when it carries a "Job ID".
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Activated CCW Job ID Upload Request");
                });


            //wait until flag detected or timeout occured
            sw.Restart();
            {
                bool bCCWActivatedJobIDUploaded = false;
                while (true)
                {
                    lock (m_objLock)
                    {
                        bCCWActivatedJobIDUploaded = m_bCCWActivatedJobIDUploaded;
                    }

                    if (bCCWActivatedJobIDUploaded)
                        break;

                    if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                        break;
                    Task.Delay(1);
                }

                //results NG --> handle error and return
                if (!m_bCCWActivatedJobIDUploaded || m_bCCWActivatedJobIDUploadRequestResultOK == false)
                    return false;
                // Reached only after all four stages got an OK reply in time.
                return true;
            }
        }

        ///<summary>
        ///Initiate job transaction with device to get device ability information
        ///          
        ///Trigger events and populates global members when a transaction completes
        ///</summary>
        public bool GetDeviceAbilityInfo()
        {
            //0. reset data-received flag
            m_bToolInformationUploadRequest = false;

            //reset transaction result flag
            m_bToolInformationUploadRequestResultOK = false;

            //1. comm with device
            Task.Factory.StartNew(
                () =>
                {
                    // Capability values reach ECToolSetupData through the handler. This method
                    // only reports whether the reply came back in time with code 0. The flags are
                    // reset before the send starts, so an early reply cannot be cleared.
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tool Information Upload Request");
                });


            //2. wait until flag detected or timeout occured
            Stopwatch sw = new Stopwatch();
            sw.Start();

            bool bToolInformationUploadRequest = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bToolInformationUploadRequest = m_bToolInformationUploadRequest;
                }

                if (bToolInformationUploadRequest)
                    break;

                if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                    break;

                Task.Delay(1);
            }

            //3. check results 
            if (!m_bToolInformationUploadRequest || m_bToolInformationUploadRequestResultOK == false)
                return false;

            // The received flag is true at this point, so the method returns true.
            return m_bToolInformationUploadRequest;
        }

        ///<summary>          
        ///Initiate job transaction with device to delete all job parameters from device
        ///Triger events and populates global members when a transaction completes
        ///</summary>
        public bool DeleteAllJobParameters()
        {
            //reset data-received flag
            m_bJob_parameter_Unregistration_Request_ResultOK = false;
            // Sends one Unregistration Request with 65535 in slot 1 of its template, then waits
            // for the reply. It returns true only when the reply arrived in time with result code
            // 0.
            m_bJobParameterUnregistrationRequest = false;

            //update job id value in baked message template ("Job parameter Unregistration Request")			
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Unregistration Request"][1].m_uValue = 65535;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Unregistration Request"][1].m_bUseRealValue = true;

            //comm with device
            Task.Factory.StartNew(
                () =>
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Job parameter Unregistration Request");
                });


            //wait until flag detected or timeout occured
            Stopwatch sw = new Stopwatch();
            sw.Start();

            bool bJobParameterUnregistrationRequest = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bJobParameterUnregistrationRequest = m_bJobParameterUnregistrationRequest;
                }

                if (bJobParameterUnregistrationRequest)
                    break;

                if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                    break;

                Task.Delay(1);
            }


            // Applying & to two bools evaluates both and gives true only when both are true, so a
            // timeout or an NG code gives false.
            return m_bJob_parameter_Unregistration_Request_ResultOK & m_bJobParameterUnregistrationRequest;
        }

        ///<summary>          
        ///Initiate job transaction with device to write job parameters 
        ///
        ///Trigger events and populates global members when a transaction completes
        ///</summary>
        public bool WriteJobParameters()
        {
            // Sends one Registration Request for each job marked isForWriting, in list order, and
            // waits for each reply before filling the template for the next job. The first job
            // that times out or gets an NG code ends the method with false, and later jobs are not
            // sent. If no job is marked, nothing is sent and true is returned.
            foreach (ECToolJobParameter workingJob in m_App_ListJobParameter_All)
            {
                //only write "job parameters" that has the "for writing" flag
                if (workingJob.isForWriting == false)
                    continue;

                //reset data-received flag
                m_bJob_parameter_Registration_Request_ResultOK = false;
                m_bJobParameterRegistrationRequest = false;

                //update job id value in baked message template ("Job parameter Registration Request")			
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][3].m_uValue = workingJob.JobID;
                // Template slot layout: 3 is the job ID, 5 the description, 7 the step common
                // flags, 8 to 12 the step common threshold and limits, and after that one 17-slot
                // block for each transit step.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][3].m_bUseRealValue = true;

                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][5].m_strValue = workingJob.JobDescription;
                // The step common flag byte is sent exactly as JobListReadQuery or the handler
                // built it.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][7].m_uValue = workingJob.m_uStepcmn_Flags;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][7].m_bUseRealValue = true;
                // Values go back to device integers by reversing the handler's scaling: ×100 where
                // it divides by 100 and ×10 where it divides by 10. Example: a threshold of 12.34
                // becomes 1234 before it passes through CommonUtil.RoundingOff_Double2Uint.
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][8].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_uStepcmn_Integration_Agl_Trq_Threshold * 100);
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][8].m_bUseRealValue = true;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][9].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_uStepcmn_Integration_Agl_Lower * 10);
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][9].m_bUseRealValue = true;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][10].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_uStepcmn_Integration_Agl_Upper * 10);
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][10].m_bUseRealValue = true;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][11].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_uStepcmn_Integration_Tm_Lower * 100);
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][11].m_bUseRealValue = true;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][12].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_uStepcmn_Integration_Tm_Upper * 100);
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][12].m_bUseRealValue = true;

                //applying to all 6 job transit
                for (int iTransitIndex = 0; iTransitIndex < m_iMaxTransitStep; iTransitIndex++)
                {
                    // Step i starts at slot 13 + 17 × i. Offset 0 marks the step and offsets 1 to
                    // 16 hold its fields. Example: step 2 starts at slot 47 and its speed (offset
                    // 4) is slot 51, and the last step, 5, covers slots 98 to 114. A disabled step
                    // only clears m_bEnabled on its 17 slots, and their values stay as they were
                    // last written in the shared template.
                    if (workingJob.m_arrTransit[iTransitIndex].m_bEnabled == true)
                    {
                        // An enabled step turns on all 17 of its slots and rewrites every value,
                        // so no value is left from an earlier job's write.
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 0].m_bEnabled = true;

                        // The flag bytes and the speed are sent unscaled.
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 1].m_uValue = workingJob.m_arrTransit[iTransitIndex].m_uMotorControlFlags;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 1].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 1].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 2].m_uValue = workingJob.m_arrTransit[iTransitIndex].m_uStepCompleteConditionsFlags;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 2].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 2].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 3].m_uValue = workingJob.m_arrTransit[iTransitIndex].m_uStepErrorConditionsFlags;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 3].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 3].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 4].m_uValue = workingJob.m_arrTransit[iTransitIndex].m_uTransit_Speed;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 4].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 4].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 5].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Soft_Start_Time * 100);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 5].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 5].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 6].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Slowdown_Start_Trq * 100);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 6].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 6].m_bEnabled = true;


                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 7].m_uValue 　= CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Torque_Threshold * 100);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 7].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 7].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 8].m_uValue 　= CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Angle_Threshold * 10);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 8].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 8].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 9].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Time_Threshold * 100);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 9].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 9].m_bEnabled = true;
                        // The wait time uses ×10, to match the handler's /10 for "Wait時間".
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 10].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Wait_Time * 10);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 10].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 10].m_bEnabled = true;

                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 11].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Torque_Lower_Err_Val * 100);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 11].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 11].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 12].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Torque_Upper_Err_Val * 100);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 12].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 12].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 13].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Angle_Lower_Err_Val * 10);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 13].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 13].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 14].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Angle_Upper_Err_Val * 10);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 14].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 14].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 15].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Time_Lower_Err_Val * 100);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 15].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 15].m_bEnabled = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 16].m_uValue = CommonUtil.RoundingOff_Double2Uint(workingJob.m_arrTransit[iTransitIndex].m_uTransit_Time_Upper_Err_Val * 100);
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 16].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 16].m_bEnabled = true;
                    }
                    else
                    {
                        //全部無効
                        //トランジット
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex].m_bEnabled = false;

                        //モーター制御フラグ
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 1].m_bEnabled = false;

                        //ステップ完了条件
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 2].m_bEnabled = false;

                        //ステップエラー条件
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 3].m_bEnabled = false;

                        //回転速度
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 4].m_bEnabled = false;

                        //ソフトスタート時間
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 5].m_bEnabled = false;

                        //Slow Down開始トルク
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 6].m_bEnabled = false;

                        //トルク閾値
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 7].m_bEnabled = false;

                        //回転角閾値
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 8].m_bEnabled = false;

                        //時間閾値
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 9].m_bEnabled = false;

                        //IOステップWait時間
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 10].m_bEnabled = false;

                        //トルク下限値
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 11].m_bEnabled = false;

                        //トルク上限値
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 12].m_bEnabled = false;

                        //回転角閾値下限値
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 13].m_bEnabled = false;

                        //回転角閾値上限値
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 14].m_bEnabled = false;

                        //時間下限値
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 15].m_bEnabled = false;

                        //時間上限値
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request"][13 + 17 * iTransitIndex + 16].m_bEnabled = false;

                    }
                }

                //comm with device
                Task.Factory.StartNew(
                    () =>
                    {
                        // The shared template is not touched again until this job's wait ends, so
                        // the send uses this job's values.
                        m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request");
                    });


                //wait until flag detected or timeout occured
                Stopwatch sw = new Stopwatch();
                sw.Start();

                bool bJobParameterRegistrationRequest = false;
                while (true)
                {
                    lock (m_objLock)
                    {
                        bJobParameterRegistrationRequest = m_bJobParameterRegistrationRequest;
                    }

                    if (bJobParameterRegistrationRequest)
                        break;

                    if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                        break;

                    Task.Delay(1);
                }

                // A timeout or NG code for this job returns false at once, and the remaining jobs
                // are not sent.
                if (bJobParameterRegistrationRequest == false || m_bJob_parameter_Registration_Request_ResultOK == false)
                {
                    return false;
                }
            }
            // Reached when every marked job got an OK reply, or when no job was marked.
            return true;
        }

        /// <summary>
        /// Builds the CW activation request from m_listCWJobID, which GetJobParameters fills, and
        /// from the app job list. It sends the request and returns true only if the reply arrived
        /// in time with result code 0. The request has eight entries, and entry i is built from
        /// m_listCWJobID[i] and the description of the app job with that ID.
        /// </summary>
        public bool CWJobParameterActivationRequest()
        {
            //reset flags
            m_bCWJobParameterActivationCommOK = false;
            // Both flags are reset before the template is built, so a reply that arrives after the
            // send starts cannot be cleared.
            m_bCWJobParameterActivationResultOK = false;

            //CW回転
            string[] strJobDesc = new string[8];
            // A CW job ID's position in m_listCWJobID picks its entry. IDs with no app job keep a
            // null description, and their entry is disabled. Example: the list [5, 9, 12] with app
            // jobs 5 and 12 fills entries 0 and 2 and disables entry 1. An ID at position 8 or
            // later falls outside the eight-element array and throws IndexOutOfRangeException.
            foreach (ECToolJobParameter tmpJob in m_App_ListJobParameter_All)
            {
                if (m_listCWJobID.Contains(tmpJob.JobID))
                {
                    int iIndex = m_listCWJobID.IndexOf(tmpJob.JobID);
                    strJobDesc[iIndex] = tmpJob.JobDescription;
                }
            }

            for (int i = 0; i < 8; i++)
            {
                // Entry i uses slots i×4+2 to i×4+5, so entry 0 covers slots 2 to 5 and entry 7
                // covers 30 to 33. Of each four slots, +1 carries the job ID and +3 the
                // description.
                int iPubIndex = i * 4 + 2;
                if (strJobDesc[i] == null)
                {
                    // An entry without a description has all four slots disabled. Values from an
                    // earlier request stay in the template but are not enabled.
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request"][iPubIndex + 0].m_bEnabled = false;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request"][iPubIndex + 1].m_bEnabled = false;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request"][iPubIndex + 2].m_bEnabled = false;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request"][iPubIndex + 3].m_bEnabled = false;
                }
                else
                {
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request"][iPubIndex + 0].m_bEnabled = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request"][iPubIndex + 1].m_bEnabled = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request"][iPubIndex + 2].m_bEnabled = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request"][iPubIndex + 3].m_bEnabled = true;

                    // The ID comes from m_listCWJobID at the entry's index, which is the ID of the
                    // app job whose description was placed there.
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request"][iPubIndex + 1].m_uValue = m_listCWJobID[i];
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request"][iPubIndex + 1].m_bUseRealValue = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request"][iPubIndex + 3].m_strValue = strJobDesc[i];
                }
            }

            //comm with device
            Task.Factory.StartNew(
                () =>
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) CW Job parameter Activation Request");
                });


            //wait until flag detected or timeout occured
            Stopwatch sw = new Stopwatch();
            // Same wait pattern as the other requests, on the CW activation received flag.
            sw.Start();

            bool bCWJobParameterActivationCommOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bCWJobParameterActivationCommOK = m_bCWJobParameterActivationCommOK;
                }

                if (bCWJobParameterActivationCommOK)
                    break;

                if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                    break;
                Task.Delay(1);
            }
            // The reply's result flag is ANDed in, so both a received NG reply and a timeout give
            // false.
            bCWJobParameterActivationCommOK &= m_bCWJobParameterActivationResultOK;
            return bCWJobParameterActivationCommOK;
        }

        /// <summary>
        /// Builds the CCW activation request from m_uActivatedJobID_Counter. Only entry 0 can be
        /// filled, using the app job whose ID matches. Entries 1 to 7 are always disabled, and if
        /// no app job matches, all eight entries are disabled.
        /// </summary>
        public bool CCWJobParameterActivationRequest()
        {
            //reset flags
            m_bCCWJobParameterActivationCommOK = false;
            // The flags are reset before the template is built, so a reply that arrives after the
            // send starts cannot be cleared.
            m_bCCWJobParameterActivationResultOK = false;

            string[] strJobDesc = new string[8];
            // uJobId stays 0 unless a matching app job is found. When none is found, every entry
            // is disabled anyway.
            uint uJobId = 0;
            //CCW回転
            foreach (ECToolJobParameter tmpJob in m_App_ListJobParameter_All)
            {
                if (tmpJob.JobID == m_uActivatedJobID_Counter)
                {
                    uJobId = tmpJob.JobID;
                    int iIndex = 0;
                    // The matching job always goes to entry 0, and the loop stops at the first
                    // match.
                    strJobDesc[iIndex] = tmpJob.JobDescription;
                    break;
                }
            }

            for (int i = 0; i < 8; i++)
            {
                // Same slot layout as the CW request: entry i covers slots i×4+2 to i×4+5, with
                // the job ID at +1 and the description at +3.
                int iPubIndex = i * 4 + 2;

                if (strJobDesc[i] == null)
                {
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request"][iPubIndex + 0].m_bEnabled = false;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request"][iPubIndex + 1].m_bEnabled = false;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request"][iPubIndex + 2].m_bEnabled = false;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request"][iPubIndex + 3].m_bEnabled = false;
                }
                else
                {
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request"][iPubIndex + 0].m_bEnabled = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request"][iPubIndex + 1].m_bEnabled = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request"][iPubIndex + 2].m_bEnabled = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request"][iPubIndex + 3].m_bEnabled = true;

                    // Only entry 0 reaches this branch, so this ID is the matched CCW job's ID.
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request"][iPubIndex + 1].m_uValue = uJobId;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request"][iPubIndex + 1].m_bUseRealValue = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request"][iPubIndex + 3].m_strValue = strJobDesc[i];
                }
            }

            //comm with device
            Task.Factory.StartNew(
                () =>
                {
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) CCW Job parameter Activation Request");
                });


            //wait until flag detected or timeout occured
            Stopwatch sw = new Stopwatch();
            sw.Start();

            bool bCCWJobParameterActivationCommOK = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bCCWJobParameterActivationCommOK = m_bCCWJobParameterActivationCommOK;
                }

                if (bCCWJobParameterActivationCommOK)
                    break;

                if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                    break;
                Task.Delay(1);
            }

            //results NG --> handle error and return
            bCCWJobParameterActivationCommOK &= m_bCCWJobParameterActivationResultOK;
            // True only when the reply arrived in time with result code 0.
            return bCCWJobParameterActivationCommOK;
        }

        /// <summary>
        /// Copies the IDs of the jobs now marked isForWriting into m_setJobIDForWriting, replacing
        /// the previous set. ReCheckActivation and ReCheckActivationForNewJob use this copy to mark
        /// the same IDs again. That matters after JobListReadQuery rebuilds the list, because it
        /// creates new job objects.
        /// </summary>
        public void GetJobIDsForWriting()
        {
            // Clearing first means IDs that are no longer marked drop out of the set.
            m_setJobIDForWriting.Clear();

            foreach (ECToolJobParameter tmpJob in m_App_ListJobParameter_All)
            {
                if (tmpJob.isForWriting)
                {
                    m_setJobIDForWriting.Add(tmpJob.JobID);
                }
            }
        }

        /// <summary>
        /// Applies device state to the app list again. Jobs in the writing set get isForWriting,
        /// and no job has it cleared here. IsCWEnabled is true for every job while fewer than eight
        /// CW IDs are active; once eight are active, it is true only for those eight. The job
        /// matching the CCW ID gets isActivateCounterRotation when a CCW reply has set one.
        /// </summary>
        public void ReCheckActivation()
        {
            foreach (ECToolJobParameter tmpJob in m_App_ListJobParameter_All)
            {
                //for writing
                if (m_setJobIDForWriting.Contains(tmpJob.JobID))
                {
                    // This only sets true, so a job that is already marked but not in the set
                    // stays marked.
                    tmpJob.isForWriting = true;
                }

                //for activation (CW)
                bool flgEnable = (m_listCWJobID.Count < 8) ||
                                 (m_listCWJobID.Contains(tmpJob.JobID));
                // Example: with 8 CW IDs active and job 20 not among them, job 20 gets IsCWEnabled
                // false. With 7 active, every job gets true.
                tmpJob.IsCWEnabled = flgEnable;

                // The handler sets m_bActivatedJobIdSet_Counter when a CCW reply carries a Job ID.
                // Until then no job is marked for counter rotation here.
                if (m_bActivatedJobIdSet_Counter)
                {
                    if (tmpJob.JobID == m_uActivatedJobID_Counter)
                        tmpJob.isActivateCounterRotation = true;
                }
            }
        }

        /// <summary>
        /// Works like ReCheckActivation, except that IN_uNewJobID is kept out of the writing and
        /// counter-rotation marks. Its IsCWEnabled is still computed in the same way as every other
        /// job's.
        /// </summary>
        public void ReCheckActivationForNewJob(uint IN_uNewJobID)
        {
            foreach (ECToolJobParameter tmpJob in m_App_ListJobParameter_All)
            {
                //for writing
                if (m_setJobIDForWriting.Contains(tmpJob.JobID))
                {
                    // IN_uNewJobID is left unmarked even when it is in the writing set.
                    if (IN_uNewJobID != tmpJob.JobID)
                        tmpJob.isForWriting = true;
                }

                //for activation (CW)
                bool flgEnable = (m_listCWJobID.Count < 8) ||
                                 (m_listCWJobID.Contains(tmpJob.JobID));
                tmpJob.IsCWEnabled = flgEnable;

                if (m_bActivatedJobIdSet_Counter)
                {
                    if (tmpJob.JobID == m_uActivatedJobID_Counter)
                    {
                        // The counter-rotation mark is likewise not applied to IN_uNewJobID.
                        if (IN_uNewJobID != tmpJob.JobID)
                            tmpJob.isActivateCounterRotation = true;
                    }  
                }
            }
        }
        #endregion

        /// <summary>
        /// Created by the static initializer. The instance field initializers for m_hZALVEVELComm
        /// and m_hSetupData run before the constructor body, so the subscription there uses an
        /// initialized comm object.
        /// </summary>
        private static ECToolJobData m_hInstance = new ECToolJobData();

        #region Private members
        //job parameter("with" device) creation
        uint m_uCurrentJobID = 0;
        /// <summary>
        /// Handler cursor for the job parameter upload: the job ID and transit step that the next
        /// field is written to. The values carry over from one event to the next.
        /// </summary>
        uint m_uCurrentTransitStep = 0;
        /// <summary>
        /// The *ResultOK flags hold the result code of the latest reply of their command, with 0
        /// stored as true. The request methods reset them before sending and read them after the
        /// wait.
        /// </summary>
        private bool m_bRegisteredJobIDUploadRequestResultOK = false;
        private bool m_bJobparameterUploadRequestResultOK = false;
        private bool m_bCWActivatedJobIDUploadRequestResultOK = false;
        private bool m_bCCWActivatedJobIDUploadRequestResultOK = false;
        private bool m_bToolInformationUploadRequestResultOK = false;
        /// <summary>
        /// The received flags are set by the handler under m_objLock when a reply of their command
        /// is seen, and the request methods read them while they wait.
        /// </summary>
        private bool m_bRegisterJobUploaded = false;
        private bool m_bJobParameterUploaded = false;
        private bool m_bCWActivatedJobIDUploaded = false;
        private bool m_bCCWActivatedJobIDUploaded = false;
        private bool m_bJob_parameter_Unregistration_Request_ResultOK = false;
        private bool m_bJob_parameter_Registration_Request_ResultOK = false;
        private bool m_bToolInformationUploadRequest = false;
        private bool m_bJobParameterUnregistrationRequest = false;
        private bool m_bJobParameterRegistrationRequest = false;
        /// <summary>
        /// For activation, CommOK is the received flag and ResultOK is the result code flag.
        /// </summary>
        private bool m_bCWJobParameterActivationCommOK = false;
        private bool m_bCWJobParameterActivationResultOK = false;
        private bool m_bCCWJobParameterActivationCommOK = false;
        private bool m_bCCWJobParameterActivationResultOK = false;
        #endregion

        #region Public members
        //application job parameters
        public bool m_bJobParameter_ShowAll = true; //Ｔｒｕｅ=》ＤＢ　　Ｆａｌｓｅ　＝＞　ＵＩ
        /// <summary>
        /// The full list loaded from the DB. WriteJobParameters, both activation requests,
        /// GetJobIDsForWriting and ReCheckActivation all walk it.
        /// </summary>
        public List<ECToolJobParameter> m_App_ListJobParameter_All = new List<ECToolJobParameter>();
        /// <summary>
        /// JobListReadQuery only clears this list.
        /// </summary>
        public List<ECToolJobParameter> m_App_ListJobParameter_Filtered = new List<ECToolJobParameter>();

        ///<summary>Store all job data retrieved from the comm</summary>
        public Dictionary<uint, ECToolJobParameter> m_Device_DicJobParameter = new Dictionary<uint, ECToolJobParameter>();

        ///<summary>Device jobid list</summary>
        public List<uint> m_listCWJobID = new List<uint>();

        ///<summary>device job activation with jobid from app</summary>
        public HashSet<uint> m_setJobIDForWriting = new HashSet<uint>();

        /// <summary>
        /// Set together with m_uActivatedJobID_Counter by the CCW activated-ID reply.
        /// m_uActivatedJobID_Counter is also the ID that CCWJobParameterActivationRequest looks up
        /// in the app list.
        /// </summary>
        public bool m_bActivatedJobIdSet_Counter = false;
        public uint m_uActivatedJobID_Counter = 0;
        public bool m_bSelectedJobIDSet = false;
        public uint m_uSelectedJobID = 0;

        public bool m_bJobParameterDataModified = false;
        public bool m_bFromJobParamEditPage = false;

        //lock object
        private Object m_objLock = new object();

        #endregion

        #region Construct and Destruct
        ///<summary>Constructor</summary>
        private ECToolJobData()
        {
            // Every ZALVEVELTransactionReceived event reaches the handler, which ignores entries
            // whose command names it does not match.
            m_hZALVEVELComm.ZALVEVELTransactionReceived += OnZALVEVELTransactionReceived;
        }

        ///<summary>Destructor</summary>
        ~ECToolJobData()
        {
            // Removes the handler from the comm's event when the finalizer runs.
            m_hZALVEVELComm.ZALVEVELTransactionReceived -= OnZALVEVELTransactionReceived;
        }
        #endregion

    }
}
