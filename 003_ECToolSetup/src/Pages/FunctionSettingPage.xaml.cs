/*
 * Reads and writes a ZALVEVEL EC tool's function settings over a serial protocol, using a
 * request-then-poll pattern. Each request method clears its flags and fills entries of
 * m_hZALVEVELComm.ParameterDictionary when the request carries values. It then starts
 * SendProtocol_Serial on a new Task and loops on the calling thread until a flag turns true or
 * CommonUtil.g_iTimeoutCount seconds pass. OnZALVEVELTransactionReceived supplies those flags: it
 * sorts each response's read results by command, group and name into m_hSetupData and the result
 * flags, then sets the arrival flags under m_objLock. GetFunctionSettings runs four uploads in a
 * fixed order and stops at the first failure. Write runs five updates and, unless simulation mode
 * is on, shows an error dialog if any of them failed.
 */
#pragma warning disable 1591

namespace ECToolSetup.Pages
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using ECToolLibrary;
    using Windows.Foundation;
    using Windows.UI.Core;
    using Windows.UI.ViewManagement;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Media;

    public sealed partial class FunctionSettingPage : Page
    {
        /// <summary>
        /// Handles one transaction, which can hold read results from several commands. Values from
        /// upload responses are written into m_hSetupData, and result codes from any response are
        /// turned into the ResultOK fields. A response whose command name matches none of the
        /// branches changes nothing, and an empty list leaves every flag untouched.
        /// </summary>
        private void OnZALVEVELTransactionReceived(object o, ZALVEVELEventArgs e)
        {
            // These locals record which kinds of response appeared in this transaction. The shared
            // arrival flags are set only after the loop, once every value in the transaction has
            // been stored.
            bool bSettings = false;
            bool bOperationMode = false;
            bool bReadInformation = false;
            bool bSensorSubscription = false;
            bool bJobExecutionProhibition = false;
            bool bSequenceCounterControl = false;

            // A single result matches at most one branch, because command name, then group name,
            // then item name are compared as exact strings. A change in the tool library's naming
            // would make the item fall through silently.
            foreach (ECTool_ReadResult hRead in e.m_listReadResult)
            {
                // Settings upload: the result code and the light, trigger, power-save, buzzer and
                // calibration values all arrive as items of this one command.
                if (hRead.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Tool Settings Upload Response")
                {
                    bSettings = true;

                    if (hRead.m_strGroupName == "Result of Request")
                    {
                        if (hRead.m_strName == "結果コード")
                        {
                            // A result code of 0 counts as success and any other value as failure,
                            // the same rule every response branch below uses.
                            if (hRead.m_uData == 0)
                            {
                                m_bToolSettingsResultOK = true;
                            }
                            else
                            {
                                m_bToolSettingsResultOK = false;
                            }
                        }
                    }
                    else if (hRead.m_strGroupName == "Light Settings")
                    {
                        if (hRead.m_strName == "照度")
                        {
                            this.m_hSetupData.m_uBrightness = hRead.m_uData;
                        }
                        else if (hRead.m_strName == "残照時間")
                        {
                            this.m_hSetupData.m_uContinueBrightnessTime = hRead.m_uData;
                        }
                    }
                    else if (hRead.m_strGroupName == "Trigger Settings")
                    {
                        if (hRead.m_strName == "トリガ操作フラグ")
                        {
                            this.m_hSetupData.m_uTriggerOperationFlag = hRead.m_uData;
                        }
                        else if (hRead.m_strName == "OK判定時リスタートディレイ時間")
                        {
                            // Delay times come from the tool in tenths, so a raw 15 is stored as
                            // 1.5. ToolSettingUpdateRequest multiplies by 10 again before sending.
                            this.m_hSetupData.m_uRestartDelayTimeOK = hRead.m_uData / 10.0;
                        }
                        else if (hRead.m_strName == "NG判定時リスタートディレイ時間")
                        {
                            this.m_hSetupData.m_uRestartDelayTimeNG = hRead.m_uData / 10.0;
                        }
                    }
                    else if (hRead.m_strGroupName == "Power save Settings")
                    {
                        if (hRead.m_strName == "無操作監視時間")
                        {
                            this.m_hSetupData.m_uNoInputTime = hRead.m_uData;
                        }
                    }
                    else if (hRead.m_strGroupName == "Buzzer Settings")
                    {
                        if (hRead.m_strName == "鳴動要因フラグ")
                        {
                            this.m_hSetupData.m_uBuzzerFlag = hRead.m_uData;
                        }
                    }
                    else if (hRead.m_strGroupName == "Torque Calibration Setting")
                    {
                        if (hRead.m_strName == "トルク値のキャリブレーション率")
                        {
                            // The calibration ratio is also stored in tenths: a raw 1000 becomes
                            // 100.0. It is written back from txtTorque, multiplied by 10, as entry
                            // 18 of the settings update.
                            this.m_hSetupData.m_uCalibrationRatio = hRead.m_uData / 10.0;
                        }
                    }
                }
                else if (hRead.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Tool Information Upload Response")
                {
                    // The information upload has no result-code branch, so GetFunctionSettings can
                    // only judge this step by whether the response arrived.
                    bReadInformation = true;

                    if (hRead.m_strGroupName == "Capability Information")
                    {
                        if (hRead.m_strName == "保持可能Job parameter数")
                        {
                            this.m_hSetupData.m_uMaxJobParameters = hRead.m_uData;
                        }
                        else if (hRead.m_strName == "保持可能Sequence data数")
                        {
                            this.m_hSetupData.m_uMaxSequenceParameters = hRead.m_uData;
                        }
                        else if (hRead.m_strName == "最大Job listエントリー数")
                        {
                            this.m_hSetupData.m_uMaxJoblistEntries = hRead.m_uData;
                        }
                        else if (hRead.m_strName == "設定可能中間ステップ数")
                        {
                            this.m_hSetupData.m_uAvailableStepCount = hRead.m_uData;
                        }
                        else if (hRead.m_strName == "保持可能履歴数")
                        {
                            this.m_hSetupData.m_uMaxHistories = hRead.m_uData;
                        }
                        else if (hRead.m_strName == "最大トルク")
                        {
                            // Torque and both reduction ratios come in hundredths: a raw 1250
                            // becomes 12.5. ToolInformationUpdateRequest relies on these stored
                            // values to scale the new limits.
                            this.m_hSetupData.m_uMaxTorque = hRead.m_uData / 100.0;
                        }
                        else if (hRead.m_strName == "センサ軸-モータ間減速比")
                        {
                            this.m_hSetupData.m_uSensorMotorReductionRatio = hRead.m_uData / 100.0;
                        }
                        else if (hRead.m_strName == "出力軸-センサ軸間減速比")
                        {
                            this.m_hSetupData.m_uOutputSensorReductionRatio = hRead.m_uData / 100.0;
                        }
                        else if (hRead.m_strName == "最大回転速")
                        {
                            this.m_hSetupData.m_uMaxSpeed = hRead.m_uData;
                        }
                        else if (hRead.m_strName == "最低回転速")
                        {
                            this.m_hSetupData.m_uMinSpeed = hRead.m_uData;
                        }
                    }
                }
                else if (hRead.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Operation mode Upload Response")
                {
                    bOperationMode = true;

                    if (hRead.m_strGroupName == "Operation mode")
                    {
                        if (hRead.m_strName == "Operation mode")
                        {
                            this.m_hSetupData.m_uOperationMode = hRead.m_uData;
                        }
                    }
                    else if (hRead.m_strGroupName == "Result Data Lock mode")
                    {
                        if (hRead.m_strName == "Result Data Lock mode")
                        {
                            this.m_hSetupData.m_uResultDataLockMode = hRead.m_uData;
                        }
                    }
                }
                else if (hRead.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sensor Subscription upload Response")
                {
                    // The subscription upload writes its result into m_bSensorSubscriptionResult,
                    // which GetFunctionSettings checks. The subscription update response below
                    // uses m_bSensorSubscriptionResultOK, a separate field.
                    bSensorSubscription = true;

                    if (hRead.m_strGroupName == "Result of Request")
                    {
                        if (hRead.m_strName == "結果コード")
                        {
                            if (hRead.m_uData == 0)
                            {
                                m_bSensorSubscriptionResult = true;
                            }
                            else
                            {
                                m_bSensorSubscriptionResult = false;
                            }
                        }
                    }
                    else if (hRead.m_strGroupName == "Sensor Subscription")
                    {
                        if (hRead.m_strName == "記録情報種別")
                        {
                            this.m_hSetupData.m_uSensorSubscription = hRead.m_uData;
                        }
                    }
                }
                else if (hRead.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Response")
                {
                    // The settings update response also sets bSettings, so it raises both
                    // m_bToolSettingsLoaded and m_bToolSettingCommOK, just as the upload response
                    // does.
                    bSettings = true;

                    // Update responses are matched by item name alone, with no group check. The
                    // result code arrives here under the combined name rather than the group and
                    // name pair used in the upload branches.
                    if (hRead.m_strName == "(Result of Request) Result code")
                    {
                        if (hRead.m_uData == 0)
                        {
                            m_bToolSettingResultOK = true;
                        }
                        else
                        {
                            m_bToolSettingResultOK = false;
                        }
                    }
                }
                else if (hRead.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Response")
                {
                    bReadInformation = true;

                    if (hRead.m_strName == "(Result of Request) Result code")
                    {
                        if (hRead.m_uData == 0)
                        {
                            m_bToolInformationUpdateResultOK = true;
                        }
                        else
                        {
                            m_bToolInformationUpdateResultOK = false;
                        }
                    }
                }
                else if (hRead.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Response")
                {
                    bOperationMode = true;

                    if (hRead.m_strName == "(Result of Request) Result code")
                    {
                        if (hRead.m_uData == 0)
                        {
                            m_bOperationModeSettingResultOK = true;
                        }
                        else
                        {
                            m_bOperationModeSettingResultOK = false;
                        }
                    }
                }
                else if (hRead.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sensor Subscription Response")
                {
                    bSensorSubscription = true;

                    if (hRead.m_strName == "(Result of Request) Result code")
                    {
                        if (hRead.m_uData == 0)
                        {
                            m_bSensorSubscriptionResultOK = true;
                        }
                        else
                        {
                            m_bSensorSubscriptionResultOK = false;
                        }
                    }
                }
                else if (hRead.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Job Execution Prohibition Response")
                {
                    bJobExecutionProhibition = true;

                    if (hRead.m_strName == "(Result of Request) Result code")
                    {
                        if (hRead.m_uData == 0)
                        {
                            m_bJobExecutionProhibitionResultOK = true;
                        }
                        else
                        {
                            m_bJobExecutionProhibitionResultOK = false;
                        }
                    }
                }
                else if (hRead.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Response")
                {
                    bSequenceCounterControl = true;

                    if (hRead.m_strName == "(Result of Request) Result code")
                    {
                        if (hRead.m_uData == 0)
                        {
                            m_bSequenceCounterControlResultOK = true;
                        }
                        else
                        {
                            m_bSequenceCounterControlResultOK = false;
                        }
                    }
                }
            }

            // Each arrival flag is set under m_objLock, after all stored values. A polling loop
            // that reads the flag under the same lock therefore sees the finished data for that
            // response.
            if (bOperationMode)
            {
                lock (m_objLock)
                {
                    m_bOperationModeLoaded = true;
                    m_bOperationModeSettingCommOK = true;
                }
            }

            // Upload and update responses share these two flags, so either kind of response ends
            // both the GetFunctionSettings wait and the ToolSettingUpdateRequest wait.
            if (bSettings)
            {
                lock (m_objLock)
                {
                    m_bToolSettingsLoaded = true;
                    m_bToolSettingCommOK = true;
                }
            }

            if (bReadInformation)
            {
                lock (m_objLock)
                {
                    m_bToolInformationLoaded = true;
                    m_bToolInformationUpdateCommOK = true;
                }
            }

            if (bSensorSubscription)
            {
                lock (m_objLock)
                {
                    m_bSensorSubscription = true;
                    m_bSensorSubscriptionCommOK = true;
                }
            }

            if (bJobExecutionProhibition)
            {
                lock (m_objLock)
                {
                    // Job execution prohibition and sequence counter control only report arrival;
                    // their result fields were already set inside the loop.
                    m_bJobExecutionProhibitionCommOK = true;
                }
            }

            if (bSequenceCounterControl)
            {
                lock (m_objLock)
                {
                    m_bSequenceCounterControlCommOK = true;
                }
            }
        }

        /// <summary>ツールからの情報取り込み</summary>
        private bool GetFunctionSettings()
        {
            #region ツール設定値読み込み
            // Both flags are cleared before sending, so any value seen afterwards comes from this
            // request's response. This also makes a timeout look like a failed result.
            m_bToolSettingsLoaded = false;
            m_bToolSettingsResultOK = false;
            // Sending runs on a separate Task, so the polling loop below can start while the
            // serial write is still in progress.
            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tool Settings Upload Request");
            }).Start();
            Stopwatch hTimeout = new Stopwatch();
            hTimeout.Start();
            bool bComplete = false;
            // Exits on arrival or when CommonUtil.g_iTimeoutCount seconds have elapsed. The flag
            // is copied under m_objLock so that it is read consistently with the handler's write.
            while (true)
            {
                lock (m_objLock)
                {
                    bComplete = m_bToolSettingsLoaded;
                }

                if (bComplete)
                {
                    break;
                }
                else if (hTimeout.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                _ = Task.Delay(1);
            }

            // A timeout leaves the result false, as it is cleared before sending; the later steps
            // check the arrival flag instead.
            if (m_bToolSettingsResultOK == false)
            {
                return false;
            }
            #endregion

            #region ツール基本情報読み込み
            // Only the arrival flag is reset for this step, because the information upload carries
            // no result code.
            m_bToolInformationLoaded = false;
            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tool Information Upload Request");
            }).Start();
            hTimeout = new Stopwatch();
            hTimeout.Start();
            bComplete = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bComplete = m_bToolInformationLoaded;
                }

                if (bComplete)
                {
                    break;
                }
                else if (hTimeout.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                _ = Task.Delay(1);
            }

            // Arrival alone decides this step. A timeout here returns false before the
            // subscription and operation mode uploads are sent.
            if (m_bToolInformationLoaded == false)
            {
                return false;
            }
            #endregion

            #region センサ送受対象情報取り込み
            // Both the arrival flag and the upload result are cleared, and both are checked after
            // the wait.
            m_bSensorSubscription = false;
            m_bSensorSubscriptionResult = false;
            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sensor Subscription upload Request");
            }).Start();
            hTimeout = new Stopwatch();
            hTimeout.Start();
            bComplete = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bComplete = m_bSensorSubscription;
                }
                if (bComplete)
                {
                    break;
                }
                else if (hTimeout.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                _ = Task.Delay(1);
            }

            // This step fails on a timeout and also on a non-zero result code from the tool.
            if (m_bSensorSubscription == false ||
                m_bSensorSubscriptionResult == false)
            {
                return false;
            }
            #endregion

            #region 動作モード情報取り込み
            // The operation mode upload is last and, like the information step, is judged only by
            // whether the response arrived.
            m_bOperationModeLoaded = false;
            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Operation mode Upload Request");
            }).Start();
            hTimeout = new Stopwatch();
            hTimeout.Start();
            bComplete = false;
            while (true)
            {
                lock (m_objLock)
                {
                    bComplete = m_bOperationModeLoaded;
                }
                if (bComplete)
                {
                    break;
                }
                else if (hTimeout.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                _ = Task.Delay(1);
            }

            if (m_bOperationModeLoaded == false)
            {
                return false;
            }
            #endregion

            // Reached only after all four uploads have arrived, and, for settings and sensor
            // subscription, after the tool returned result code 0.
            return true;
        }

        /// <summary>イベントハンドラ: 戻る</summary>
        public void OnBackRequested(object sender, BackRequestedEventArgs e)
        {
            // UnregisterEvent runs before the Frame navigates back to SettingSelectionPage.
            UnregisterEvent();
            _ = Frame.Navigate(typeof(SettingSelectionPage));
        }

        /// <summary>
        /// バックグラウンド処理: 書き込み
        /// </summary>
        private async void Write()
        {
            // In simulation mode nothing is sent and no dialog is shown.
            if (CommonUtil.g_bSimulation == false)
            {//ツールシミュレーションモードを実施している場合はスキップ
                bool bSettingUpdateDone = false;
                {//ツール設定
                    // Starts as true and is ANDed with each request's result, so a single failure
                    // makes the whole write fail.
                    bool bSettingUpdate = true;

                    #region  ジョブ実行禁止要求
                    // The compound &= on bool always evaluates its right side, so all five
                    // requests are sent even after an earlier one has failed.
                    bSettingUpdate &= JobExecutionProhibitionRequest();
                    #endregion

                    #region  シーケンスカウンタ制御要求
                    bSettingUpdate &= SequenceCounterControlRequest();
                    #endregion

                    #region  ツール設定
                    bSettingUpdate &= ToolSettingUpdateRequest();
                    #endregion

                    #region  ツール情報更新要求
                    bSettingUpdate &= ToolInformationUpdateRequest();
                    #endregion

                    #region センサ送受対象要求
                    bSettingUpdate &= SensorSubscriptionRequest();

                    if (bSettingUpdate == true)
                    {
                        bSettingUpdateDone = true;
                    }
                    #endregion
                }

                // Called with false when any of the five requests timed out or returned a non-zero
                // result code.
                SettingDialogOpen(bSettingUpdateDone);
            }
        }

        /// <summary>
        /// バックグラウンド処理: ダイアログ開く
        /// </summary>
        private async void SettingDialogOpen(bool result)
        {
            // Only a failure opens a dialog; a successful write shows nothing.
            if (result == false)
            {
                ContentDialog0K dialog1 = new ContentDialog0K();
                dialog1.Text01 = "通信エラーが発生しました。";
                _ = await dialog1.ShowAsync();
            }
        }

        /// <summary>
        /// 動作禁止
        /// </summary>
        private bool JobExecutionProhibitionRequest()
        {
            // Cleared before sending so that a response left over from an earlier call cannot end
            // the wait.
            m_bJobExecutionProhibitionCommOK = false;
            m_bJobExecutionProhibitionResultOK = false;

            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Job Execution Prohibition Request");
            }).Start();

            // sw is a Stopwatch shared by all the update requests. Restart resets it to zero for
            // each one, and Write runs them one after another on the same thread.
            bool bCommOK = false;
            sw.Restart();
            while (true)
            {
                lock (m_objLock)
                {
                    bCommOK = m_bJobExecutionProhibitionCommOK;
                }

                if (bCommOK)
                {//OKなら抜ける
                    break;
                }
                else if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                _ = Task.Delay(1);
            }

            // A timeout leaves bCommOK false. Otherwise the result code decides, so the method
            // returns true only when the response arrived and carried result code 0.
            bCommOK &= m_bJobExecutionProhibitionResultOK;

            return bCommOK;
        }

        /// <summary>
        /// シーケンスカウンタ制御
        /// </summary>
        private bool SequenceCounterControlRequest()
        {
            m_bSequenceCounterControlCommOK = false;
            m_bSequenceCounterControlResultOK = false;

            // Entries 3 and 4 of this request are set to 0 and flagged with m_bUseRealValue, so
            // they are sent as numbers rather than as text values.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Request"][3].m_uValue = 0;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Request"][3].m_bUseRealValue = true;

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Request"][4].m_uValue = 0;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Request"][4].m_bUseRealValue = true;

            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sequence Counter Control Request");
            }).Start();

            bool bCommOK = false;
            sw.Restart();
            while (true)
            {
                lock (m_objLock)
                {
                    bCommOK = m_bSequenceCounterControlCommOK;
                }

                if (bCommOK)
                {//OKなら抜ける
                    break;
                }
                else if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                _ = Task.Delay(1);
            }

            // As with the other requests, the method returns true only when the response arrived
            // in time and its result code was 0.
            bCommOK &= m_bSequenceCounterControlResultOK;

            return bCommOK;
        }

        /// <summary>
        /// ツール設定 設定
        /// </summary>
        private bool ToolSettingUpdateRequest()
        {
            m_bToolSettingCommOK = false;
            m_bToolSettingResultOK = false;

            // Both bit strings start with four zeros. For the buzzer, the NG then OK list indexes
            // are added as two binary digits each. For example, NG index 1 and OK index 2 give
            // "0000" + "01" + "10" = "00000110".
            string sTriggerBuzzer = "0000";
            string sTriggerOperation = "0000";
            string sTmp = string.Empty;

            //鳴動ビット
            //NG,OK
            sTmp = Convert.ToString(ddlNGBuzzer.SelectedIndex, 2).PadLeft(2, '0');
            sTriggerBuzzer += sTmp;
            sTmp = Convert.ToString(ddlOKBuzzer.SelectedIndex, 2).PadLeft(2, '0');
            sTriggerBuzzer += sTmp;

            //トリガー動作ビット
            sTriggerOperation += toggleBatteryMalfunctionPrevention.IsOn ? "1" : "0";
            // The trigger bits are appended in this order: battery, NG delay, OK delay,
            // trigger-off. For example, with only the last two toggles on, the string is
            // "00000011".
            sTriggerOperation += ToggleRestartDelayTimeNG.IsOn ? "1" : "0";
            sTriggerOperation += ToggleRestartDelayTimeOK.IsOn ? "1" : "0";
            sTriggerOperation += ToggleTriggerOffBreak.IsOn ? "1" : "0";

            //照度
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][2].m_bEnabled = true;
            // The brightness, afterglow and idle time text boxes are copied into m_strValue
            // exactly as typed. Entries 2, 5, 9 and 11 are only enabled and get no value here.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][3].m_strValue = txtBrightness.Text;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][3].m_bEnabled = true;
            //残照時間
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][4].m_strValue = txtContinueBrightnessTime.Text;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][4].m_bEnabled = true;
            //トリガー動作ビット
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][5].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][6].m_strValue = sTriggerOperation;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][6].m_bEnabled = true;
            //OK判定時リスタートディレイ時間
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][7].m_uValue = CommonUtil.RoundingOff_Double2Uint(Convert.ToDouble(txtRestartDelayTimeOK.Text) * 10);
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][7].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][7].m_bUseRealValue = true;
            //NG判定時リスタートディレイ時間
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][8].m_uValue = CommonUtil.RoundingOff_Double2Uint(Convert.ToDouble(txtRestartDelayTimeNG.Text) * 10);
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][8].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][8].m_bUseRealValue = true;
            //無操作監視時間
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][9].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][10].m_strValue = txtNoInputTime.Text;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][10].m_bEnabled = true;
            //鳴動ビット
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][11].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][12].m_strValue = sTriggerBuzzer;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][12].m_bEnabled = true;
            //トルクキャリブレーション率
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][13].m_bEnabled = false;
            // Entries 13 to 16 are switched off for this request, while entries 17 and 18 are
            // switched on.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][14].m_bEnabled = false;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][15].m_bEnabled = false;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][16].m_bEnabled = false;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][17].m_bEnabled = true;
            // The torque text is scaled to tenths the same way as the delays, so "100.0" becomes
            // 1000. double.Parse throws on text that is not a number.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][18].m_uValue = CommonUtil.RoundingOff_Double2Uint(double.Parse(txtTorque.Text) * 10);
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][18].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][18].m_bEnabled = true;

            //送信
            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request");
            }).Start();

            // Waits on m_bToolSettingCommOK, which the handler also sets for the settings upload
            // response.
            bool bCommOK = false;
            sw.Restart();
            while (true)
            {
                lock (m_objLock)
                {
                    bCommOK = m_bToolSettingCommOK;
                }

                if (bCommOK)
                {//OKなら抜ける
                    break;
                }
                else if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                _ = Task.Delay(1);
            }

            bCommOK &= m_bToolSettingResultOK;

            return bCommOK;
        }

        /// <summary>
        /// ツール情報更新要求
        /// </summary>
        private bool ToolInformationUpdateRequest()
        {
            // Sends the tool's stored capacities unchanged, together with new reduction ratios.
            // Torque and speed limits are rescaled from the values read by GetFunctionSettings.
            m_bToolInformationUpdateCommOK = false;
            m_bToolInformationUpdateResultOK = false;

            // The two ratios typed by the user are rounded to two decimals; later they are sent in
            // hundredths. For example, "1.234" becomes 1.23 and then 123.
            double dSensorMotorReductionRatio = Math.Round(double.Parse(txtSensor1.Text), 2);
            double dOutputSensorReductionRatio = Math.Round(double.Parse(txtSensor2.Text), 2);
            // These hold the ratios and maximum torque read from the tool, in the units produced
            // by the /100.0 in the handler.
            double dReductionOffset = m_hSetupData.m_uSensorMotorReductionRatio;
            double dOutputSensorOffset = m_hSetupData.m_uOutputSensorReductionRatio;
            double dMaxTorque = m_hSetupData.m_uMaxTorque;

            // Maximum torque scales with the change in the output ratio and is sent in hundredths.
            // For example, with old ratio 2, new ratio 4 and old maximum 5, 4 / 2 * 5 * 100 =
            // 1000.
            UInt32 u32MaxTorque = CommonUtil.RoundingOff_Double2Uint(dOutputSensorReductionRatio / dOutputSensorOffset * dMaxTorque * 100);
            // The value is unsigned, so this test only catches a result of 0, which is then sent
            // as 1.
            if (u32MaxTorque <= 0)
            {
                u32MaxTorque = 1;
            }

            double dMaxSpeed = m_hSetupData.m_uMaxSpeed;
            // Speed scales inversely with the product of both ratios. For example, old ratios 10
            // and 2 with new ratios 20 and 2 give 20 / 40 = 0.5, so a maximum speed of 3000
            // becomes 1500.
            UInt32 u32MaxSpeed = CommonUtil.RoundingOff_Double2Uint(dReductionOffset * dOutputSensorOffset / (dSensorMotorReductionRatio * dOutputSensorReductionRatio) * dMaxSpeed);
            if (u32MaxSpeed <= 0)
            {
                u32MaxSpeed = 1;
            }

            double dMinSpeed = m_hSetupData.m_uMinSpeed;
            // The minimum speed uses the same factor as the maximum speed, so both limits keep
            // their proportion. A result of 0 is raised to 1 as well.
            UInt32 u32MinSpeed = CommonUtil.RoundingOff_Double2Uint(dReductionOffset * dOutputSensorOffset / (dSensorMotorReductionRatio * dOutputSensorReductionRatio) * dMinSpeed);
            if (u32MinSpeed <= 0)
            {
                u32MinSpeed = 1;
            }

            // Entries 3 to 7 send the capacities read from the tool unchanged. Entries 8 to 12
            // carry the recalculated torque, the two ratios in hundredths, and the two speeds.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][3].m_uValue = m_hSetupData.m_uMaxJobParameters;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][4].m_uValue = m_hSetupData.m_uMaxSequenceParameters;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][5].m_uValue = m_hSetupData.m_uMaxJoblistEntries;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][6].m_uValue = m_hSetupData.m_uAvailableStepCount;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][7].m_uValue = m_hSetupData.m_uMaxHistories;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][8].m_uValue = u32MaxTorque;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][9].m_uValue = CommonUtil.RoundingOff_Double2Uint(dSensorMotorReductionRatio * 100);
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][10].m_uValue = CommonUtil.RoundingOff_Double2Uint(dOutputSensorReductionRatio * 100);
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][11].m_uValue = u32MaxSpeed;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][12].m_uValue = u32MinSpeed;
            // Every numeric entry, 3 to 12, is flagged with m_bUseRealValue, the same flag used
            // with m_uValue in the other requests.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][3].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][4].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][5].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][6].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][7].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][8].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][9].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][10].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][11].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request"][12].m_bUseRealValue = true;

            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tool Information Update Request");
            }).Start();

            bool bCommOK = false;
            sw.Restart();
            while (true)
            {
                lock (m_objLock)
                {
                    bCommOK = m_bToolInformationUpdateCommOK;
                }

                if (bCommOK)
                {//OKなら抜ける
                    break;
                }
                else if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                _ = Task.Delay(1);
            }

            // Returns true only when the response arrived in time and carried result code 0.
            bCommOK &= m_bToolInformationUpdateResultOK;

            return bCommOK;
        }

        /// <summary>
        /// センサ送受対象要求
        /// </summary>
        private bool SensorSubscriptionRequest()
        {
            // Both flags are cleared, so neither the upload result nor an earlier call can satisfy
            // this wait.
            m_bSensorSubscriptionCommOK = false;
            m_bSensorSubscriptionResultOK = false;

            // Thirteen zeros are followed by the binary form of the rotation speed, angle sensor
            // and torque sensor list indexes. No padding is added, so each index adds as many
            // digits as its binary form has.
            string sReserve = "0000000000000";
            string sRS = Convert.ToString(ddlRotationSpeed.SelectedIndex, 2);
            string sAS = Convert.ToString(ddlAngleSensor.SelectedIndex, 2);
            string sTS = Convert.ToString(ddlTorqueSensor.SelectedIndex, 2);

            // Read as base 2. For example, indexes 1, 0 and 1 give "0000000000000" + "1" + "0" +
            // "1", which is 5.
            UInt32 u32SensorSubscription = Convert.ToUInt32(sReserve + sRS + sAS + sTS, 2);


            // The whole bit pattern goes in entry 1 as a single number, flagged with
            // m_bUseRealValue.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sensor Subscription Request"][1].m_uValue = u32SensorSubscription;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Sensor Subscription Request"][1].m_bUseRealValue = true;

            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Sensor Subscription Request");
            }).Start();

            bool bCommOK = false;
            sw.Restart();
            while (true)
            {
                lock (m_objLock)
                {
                    bCommOK = m_bSensorSubscriptionCommOK;
                }

                if (bCommOK)
                {//OKなら抜ける
                    break;
                }
                else if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                _ = Task.Delay(1);
            }

            // The method succeeds only when m_bSensorSubscriptionResultOK was set from a result
            // code of 0 within the timeout.
            bCommOK &= m_bSensorSubscriptionResultOK;

            return bCommOK;
        }
    }
}
