// Left out of the build (ECToolSetup.csproj: <Compile Remove="src\Pages\LeftOut\**" />).
// FunctionSettingPage members that need parts of another product which exist nowhere in this repository,
// kept here unchanged from their fragments. See README "Left out of the build".
namespace ECToolSetup.Pages
{
    public sealed partial class FunctionSettingPage : Page
    {
        // PopulateData: needs ToolSetupData/DeepCopy and the controls SliderTolerance, toggleTransparent, txtOutputBoost, ddlTorqueFullScale, ddlTorqueResolution, which exist nowhere (the built PopulateData is FunctionSettingPageController.cs's).
        /// <summary>
        /// バックグラウンド処理: 初期表示時
        /// </summary>
        private async void PopulateData()
        {
            {//初回はセンサ送受信対象を変更する
                // Contains no await, so despite being async void it runs to completion
                // synchronously on the caller's thread. The three sensor dropdowns are disabled
                // before the simulation check, so they stay disabled in simulation mode too.
                ddlRotationSpeed.IsEnabled = false;
                ddlAngleSensor.IsEnabled = false;
                ddlTorqueSensor.IsEnabled = false;
            }

            // In simulation mode nothing is read and the other controls keep their current values.
            if (CommonUtil.g_bSimulation == false)
            {//ツールシミュレーションモードを実施している場合はスキップ
                // Starts true and is ANDed with each read's result, so any failed read leads to
                // SettingDialogOpen(false) instead of filling the controls.
                bool bInformationSettingGet = true;
                bInformationSettingGet &= GetFunctionSettings();

                if (bInformationSettingGet)
                {
                    ToolSetupData hShowData = m_hSetupData.DeepCopy();

                    {//設定値
                        txtBrightness.Text = hShowData.m_uBrightness.ToString();
                        txtContinueBrightnessTime.Text = hShowData.m_uContinueBrightnessTime.ToString();
                        // The low three bits of the trigger flag drive three toggles: bit 0 the
                        // trigger-off break, bit 1 the OK restart delay, bit 2 the NG restart
                        // delay; a flag of 0x05 turns on the first and third.
                        if ((hShowData.m_uTriggerOperationFlag & 0x01) == 0x01)
                        {
                            ToggleTriggerOffBreak.IsOn = true;
                        }
                        else
                        {
                            ToggleTriggerOffBreak.IsOn = false;
                        }
                        if ((hShowData.m_uTriggerOperationFlag & 0x02) == 0x02)
                        {
                            ToggleRestartDelayTimeOK.IsOn = true;
                        }
                        else
                        {
                            ToggleRestartDelayTimeOK.IsOn = false;
                        }
                        if ((hShowData.m_uTriggerOperationFlag & 0x04) == 0x04)
                        {
                            ToggleRestartDelayTimeNG.IsOn = true;
                        }
                        else
                        {
                            ToggleRestartDelayTimeNG.IsOn = false;
                        }
                        txtRestartDelayTimeOK.Text = hShowData.m_uRestartDelayTimeOK.ToString();
                        txtRestartDelayTimeNG.Text = hShowData.m_uRestartDelayTimeNG.ToString();
                        txtNoInputTime.Text = hShowData.m_uNoInputTime.ToString();
                        // The top nibble of the operation mode must equal 1 for the transparent
                        // toggle and the next nibble must equal 1 for the battery toggle; 0x1100
                        // turns both on, 0x2100 only the battery one.
                        if ((hShowData.m_uOperationMode & 0xF000) == 0x1000)
                        {
                            toggleTransparent.IsOn = true;
                        }
                        else
                        {
                            toggleTransparent.IsOn = false;
                        }
                        if ((hShowData.m_uOperationMode & 0x0F00) == 0x0100)
                        {
                            toggleBatteryMalfunctionPrevention.IsOn = true;
                        }
                        else
                        {
                            toggleBatteryMalfunctionPrevention.IsOn = false;
                        }
                        // Bits 2 and 3 of the buzzer flag give the NG pattern and bits 0 and 1 the
                        // OK pattern, each used directly as a dropdown index; the binary string
                        // round trip leaves the value unchanged, so 0x0B gives NG index 2 and OK
                        // index 3.
                        string sTmp = string.Empty;
                        //　上位2BitとしてNG鳴動パターン
                        sTmp = Convert.ToString((hShowData.m_uBuzzerFlag >> 2) & 0x03, 2).PadLeft(2, '0');
                        ddlNGBuzzer.SelectedIndex = Convert.ToInt32(sTmp, 2);
                        //　下位2BitとしてOK鳴動パターン
                        sTmp = Convert.ToString(hShowData.m_uBuzzerFlag & 0x03, 2).PadLeft(2, '0');
                        ddlOKBuzzer.SelectedIndex = Convert.ToInt32(sTmp, 2);
                        // Rounded to one decimal place with Math.Round's default midpoint-to-even
                        // rule.
                        txtTorque.Text = Convert.ToString(Math.Round(hShowData.m_uCalibrationRatio, 1));
                    }

                    {//ツール情報
                        //  sensor1==センサ軸からセンサ見た方までと
                        //  sensor2==センサからツール軸までの減速で、
                        //  トルク算出用の減速で出すものであるが、
                        //  このEC TOOLはトルク算出は簡素的に行うため減速比は出力軸から見た減速比のみで行う
                        switch (hShowData.m_uOutputSensorReductionRatio)
                        {
                            // Four raw values are shown as one tenth of themselves with two
                            // decimals (25 gives "2.50", 14 gives "1.40"); any other value goes to
                            // the default branch and is shown as is, rounded to two places and not
                            // divided.
                            case 25:
                                {
                                    txtOutputBoost.Text = "2.50";
                                    break;
                                }
                            case 100:
                                {
                                    txtOutputBoost.Text = "10.00";
                                    break;
                                }
                            case 20:
                                {
                                    txtOutputBoost.Text = "2.00";
                                    break;
                                }
                            case 14:
                                {
                                    txtOutputBoost.Text = "1.40";
                                    break;
                                }
                            default:
                                {
                                    txtOutputBoost.Text = Convert.ToString(Math.Round(hShowData.m_uOutputSensorReductionRatio, 2));
                                    break;
                                }
                        }
                        // Maps the maximum torque linearly onto 30 to 180: a value equal to
                        // g_fTorqueMin gives 30, a value of 1 gives 180, and the midpoint between
                        // them gives 105. Values outside that range give results outside 30 to
                        // 180.
                        SliderTolerance.Value = (hShowData.m_uMaxTorque - CommonUtil.g_fTorqueMin) / (1 - CommonUtil.g_fTorqueMin) * (180 - 30) + 30;
                    }

                    {// センサ送受情報
                        //　SelectedIndexで選択状態を変更。
                        //  初期状態は○の状態。
                        if ((hShowData.m_uSensorSubscription & 0x0400) == 0x0000)
                        {
                            // Bits 10, 9 and 8 of the subscription select index 0 when clear and
                            // index 1 when set, for rotation speed, angle and torque in that
                            // order; 0x0500 gives 1, 0 and 1.
                            ddlRotationSpeed.SelectedIndex = 0;
                        }
                        else
                        {
                            ddlRotationSpeed.SelectedIndex = 1;
                        }
                        if ((hShowData.m_uSensorSubscription & 0x0200) == 0x0000)
                        {
                            ddlAngleSensor.SelectedIndex = 0;
                        }
                        else
                        {
                            ddlAngleSensor.SelectedIndex = 1;
                        }
                        if ((hShowData.m_uSensorSubscription & 0x0100) == 0x0000)
                        {
                            ddlTorqueSensor.SelectedIndex = 0;
                        }
                        else
                        {
                            ddlTorqueSensor.SelectedIndex = 1;
                        }

                        //フルスケール
                        UInt32 uFullScale = 0;
                        // Bits 4 to 7 give the full-scale index; values 0 to 8 pass through and 9
                        // to 15 become 0, so a subscription of 0x0735 gives 3.
                        switch ((hShowData.m_uSensorSubscription & 0x00F0) / 0x10)
                        {
                            case 0:
                                uFullScale = 0;
                                break;
                            case 1:
                                uFullScale = 1;
                                break;
                            case 2:
                                uFullScale = 2;
                                break;
                            case 3:
                                uFullScale = 3;
                                break;
                            case 4:
                                uFullScale = 4;
                                break;
                            case 5:
                                uFullScale = 5;
                                break;
                            case 6:
                                uFullScale = 6;
                                break;
                            case 7:
                                uFullScale = 7;
                                break;
                            case 8:
                                uFullScale = 8;
                                break;
                            default:
                                uFullScale = 0;
                                break;
                        }
                        // An index past the end of the dropdown's items falls back to the first
                        // item.
                        if (uFullScale <= (ddlTorqueFullScale.Items.Count - 1))
                        {
                            ddlTorqueFullScale.SelectedIndex = (int)uFullScale;
                        }
                        else
                        {
                            ddlTorqueFullScale.SelectedIndex = 0;
                        }

                        //センサ分解能
                        UInt32 uResolution = 0;
                        // Only the low four bits are used, and only 0 to 3 are kept: 0x0735 has a
                        // low nibble of 5 and so selects index 0.
                        switch ((hShowData.m_uSensorSubscription & 0x0F) / 0x01)
                        {
                            case 0:
                                uResolution = 0;
                                break;
                            case 1:
                                uResolution = 1;
                                break;
                            case 2:
                                uResolution = 2;
                                break;
                            case 3:
                                uResolution = 3;
                                break;
                            default:
                                uResolution = 0;
                                break;
                        }
                        if (uResolution <= (ddlTorqueResolution.Items.Count - 1))
                        {
                            ddlTorqueResolution.SelectedIndex = (int)uResolution;
                        }
                        else
                        {
                            ddlTorqueResolution.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    // A failed read calls SettingDialogOpen(false), leaving the value controls as
                    // they were.
                    SettingDialogOpen(false);
                }
            }
        }

        // GetFunctionSettings: needs m_hSetupData.ReadFunctionSetting, m_hSettingMemoryMap and m_hSummaryMemoryMap, which exist nowhere (the built one is FunctionSettingPage.xaml.cs's).
        #region 機能設定の取得
        /// <summary>
        /// 機能設定を読み出す
        /// </summary>
        /// <returns></returns>
        private bool GetFunctionSettings()
        {
            // 機能設定の読み出し--
            double dVerticalScrollOffset;
            double dHorizontalScrollOffset;
            // Scroll offsets are saved before the read and restored after a successful one, so the
            // user's position survives the controls being refilled; on failure the method returns
            // without restoring.
            dVerticalScrollOffset = this.scrollViewer.VerticalOffset;
            dHorizontalScrollOffset = this.scrollViewer.HorizontalOffset;
            // The three maps are passed by ref, so the read may replace those fields with new
            // instances.
            if (! m_hSetupData.ReadFunctionSetting(ref m_hZALVEVELComm, ref m_hSettingMemoryMap, ref m_hSummaryMemoryMap) )
            {
                return false;
            }
            // The null zoom factor leaves the current zoom unchanged.
            this.scrollViewer.ChangeView(dHorizontalScrollOffset, dVerticalScrollOffset, null);
            return true;
        }
        #endregion

        // CallWrite: needs SettingChengePage_Function, NotifyWindow, ChengeModelData, m_uCycleCount/m_uPassCount/m_uFailCount and the control NotifyLabel, which exist nowhere (the built CallWrite is in FunctionSettingPage.cs).
        /// <summary>
        /// Writing starts only after the tool accepts the operation mode request; if it does not,
        /// the user is told how to change the mode and nothing is written.
        /// </summary>
        private async void CallWrite()
        {
            // 設定値変更画面を呼び出す
            SettingChengePage_Function settingChenge = new SettingChengePage_Function(m_hSetupData, m_hZALVEVELComm);

            // Operation mode状態通知[03](問合せ)を送信する
            bool requestResult = OperationmodeSettingRequest();

            // A failed request shows the notice and returns before any model value is changed or
            // written, and CallLoadData is not called.
            if (requestResult == false)
            {
                NotifyWindow dlg_NotifyWindow = new NotifyWindow("NG", "OperationModeの状態が取得できなかった為、\n設定値を変更することができませんでした。\nSPIにてOperationModeの状態を\n強制的または調整モードに変更するか、\nOK画面の場合はスタートスイッチを\n再度ON-OFF操作してください。");
                ContentDialogResult result = await dlg_NotifyWindow.ShowAsync();
                return;
            }

            // 画面に表示している設定の値をECToolSetupDataのメンバ変数に反映する(View)
            ChengeModelData();

            // 設定値変更確認画面の設定ボタンを押下した場合は、ECToolへ設定を書き込む(Model)
            if (m_hSetupData.m_uOperationMode == 0)
            {
                // 強制状態の場合は、サイクル番号をインクリメントさせて
                // メンバ変数に格納する
                m_hSetupData.m_uCycleCount += 1;
                // Together with the increment above, this runs only when the operation mode is 0:
                // a cycle count of 4 becomes 5 with the pass and fail counts cleared; other modes
                // keep all three counts.
                m_hSetupData.m_uPassCount = 0;
                m_hSetupData.m_uFailCount = 0;
            }
            string strSendResult;
            strSendResult = await settingChenge.ShowAsync();
            // Only the exact string "OK" counts as success; any other result, including null,
            // writes "Write NG". Both outcomes end by reloading the values.
            if (strSendResult == "OK")
            {
                NotifyLabel.Text = "Write OK";
            }
            else
            {
                // 設定結果を書き込む(View)
                NotifyLabel.Text = "Write NG";
            }

            // 読込処理を呼び出し、値を最新化する
            CallLoadData();
        }

        // btnExport_Click, btnImport_Click: need SettingExportPage, SettingImportGrid, NotifyWindow, ECToolLibrary.CommandInfo, ZALVEVELComm.GenerateChecksum/ExportCommandLog and ECToolSetupData.Import_*, which exist nowhere (the page exports/imports with OnExport/OnImport).
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            SettingExportPage settingExport = new SettingExportPage(m_hSetupData, m_hZALVEVELComm);
            ContentDialogResult result = await settingExport.ShowAsync();

            // Cancelling the export dialog skips both the calibration-power command and the
            // import.
            if (result == ContentDialogResult.Primary)
            {
                // The import below runs even when this box is unchecked; only the
                // calibration-power command depends on it.
                if (settingExport.m_bExportCheck_CalibSensorPowerPrimary == true) 
                {
                    // Parameters 6 and 7 of the Calib_Sensor power request take the on and off
                    // delays and are flagged to use those real values; the dictionary key must
                    // match this long string exactly.
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Calib_Sensor power Setting Request"][6].m_uValue = settingExport.m_uPowerONDelayTimePrimary;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Calib_Sensor power Setting Request"][6].m_bUseRealValue = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Calib_Sensor power Setting Request"][7].m_uValue = settingExport.m_uPowerOFFDelayTimePrimary;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Calib_Sensor power Setting Request"][7].m_bUseRealValue = true;

                    ECToolLibrary.CommandInfo eci = new ECToolLibrary.CommandInfo("Calib_Sensor power Setting Request", "Calib_Sensor power Setting Response");
                    // The checksum is generated after both parameters are set, and the command log
                    // is written after that, with the response code from the same CommandInfo.
                    m_hZALVEVELComm.GenerateChecksum(eci.CmdCode);
                    m_hZALVEVELComm.ExportCommandLog(m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Calib_Sensor power Setting Request"], eci.RespCode);
                }

                // EXPORTフォルダのCSVファイルを取込み、ECToolに値を設定、DBに保存を行う
                m_hSetupData.Import_ZALVEVEL_ECTool_API_DB_DataSet(true, settingExport.m_bExportCheck_CalibNormalMode, settingExport.m_bExportCheck_JudgeBuzzerVol,
                    settingExport.m_bExportCheck_OKNGBuzzerSetting, settingExport.m_bExportCheck_NoinputTime, settingExport.m_bExportCheck_RestartDelayTime,
                    settingExport.m_bExportCheck_ResumeBrightnessAdjTime, settingExport.m_bExportCheck_BuzzerFlag, settingExport.m_bExportCheck_SensorMotorReductionRatio,
                    settingExport.m_bExportCheck_OutputSensorReductionRatio, settingExport.m_bExportCheck_CalibrationSubscription);

                // 設定完了通知ダイアログを表示する
                NotifyWindow dlg_NotifyWindow = new NotifyWindow("OK", "設定の取込みが完了しました。");
                ContentDialogResult resultNotify = await dlg_NotifyWindow.ShowAsync();
            }
        }

        /// <summary>
        /// Same flow as the export handler, but the calibration-power command also needs both
        /// delays to differ from uint.MaxValue, and the import receives the grid's values as well
        /// as its check flags.
        /// </summary>
        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            SettingImportGrid settingImportGrid = new SettingImportGrid(m_hSetupData, m_hZALVEVELComm);
            ContentDialogResult result = await settingImportGrid.ShowAsync();

            if (result == ContentDialogResult.Primary)
            {
                // A delay equal to uint.MaxValue skips the command even with the box checked.
                if ((settingImportGrid.m_bImportCheck_CalibSensorPower == true) &&
                    (settingImportGrid.m_uPowerONDelayTime != uint.MaxValue) &&
                    (settingImportGrid.m_uPowerOFFDelayTime != uint.MaxValue))
                {
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Calib_Sensor power Setting Request"][6].m_uValue = settingImportGrid.m_uPowerONDelayTime;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Calib_Sensor power Setting Request"][6].m_bUseRealValue = true;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Calib_Sensor power Setting Request"][7].m_uValue = settingImportGrid.m_uPowerOFFDelayTime;
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Calib_Sensor power Setting Request"][7].m_bUseRealValue = true;

                    ECToolLibrary.CommandInfo eci = new ECToolLibrary.CommandInfo("Calib_Sensor power Setting Request", "Calib_Sensor power Setting Response");
                    m_hZALVEVELComm.GenerateChecksum(eci.CmdCode);
                    m_hZALVEVELComm.ExportCommandLog(m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Calib_Sensor power Setting Request"], eci.RespCode);
                }

                // EXPORTフォルダのCSVファイルを取込み、ECToolに値を設定、DBに保存を行う
                m_hSetupData.Import_Custum_ZALVEVEL_ECTool_API_DB_DataSet(true, settingImportGrid.m_bImportCheck_CalibNormalMode, settingImportGrid.m_bImportCheck_JudgeBuzzerVol,
                    settingImportGrid.m_bImportCheck_OKNGBuzzer, settingImportGrid.m_bImportCheck_NoInputTime, settingImportGrid.m_bImportCheck_RestartDelayTime,
                    settingImportGrid.m_bImportCheck_ResumeBrightnessAdjTime, settingImportGrid.m_bImportCheck_BuzzerFlag,
                    settingImportGrid.m_bImportCheck_SensorMotorReductionRatio, settingImportGrid.m_bImportCheck_OutputSensorReductionRatio,
                    settingImportGrid.m_bImportCheck_CalibrationSubscription,
                    settingImportGrid.m_uCalibrationRatio, settingImportGrid.m_uNoInputTime, settingImportGrid.m_uRestartDelayTimeOK, settingImportGrid.m_uRestartDelayTimeNG,
                    settingImportGrid.m_uResumeBrightnessAdjTime, settingImportGrid.m_uBuzzerFlag,
                    settingImportGrid.m_uSensorMotorReductionRatio, settingImportGrid.m_uOutputSensorReductionRatio,
                    0xFF, 1);

                // 設定完了通知ダイアログを表示する
                NotifyWindow dlg_NotifyWindow = new NotifyWindow("OK", "設定の取込みが完了しました。");
                ContentDialogResult resultNotify = await dlg_NotifyWindow.ShowAsync();
            }
        }

        // RunInBackground: needs na(), which exists nowhere.
		private async void RunInBackground()
		{
			// na() runs on a thread-pool thread; being async void, this method gives callers no
			// task to await and no way to see when it ends.
			await Task.Run(delegate
			{
				na();
			});
		}

        // CallLoadData: reads "{m_sPath + m_sIP}_controller.db"; m_sPath and m_sIP exist nowhere (the built CallLoadData reads the tool, in FunctionSettingPage.cs).
		/// <summary>
		/// Fills the controls from the controller database, one table at a time. If a table has no
		/// rows, its controls keep their current values. If it has several rows, the last row wins.
		/// </summary>
		private async void CallLoadData()
		{
			// The whole read runs inside Task.Run; any exception, including one from opening the
			// database, is caught below and ends the load silently, leaving the controls already
			// set in place.
			await Task.Run(() =>
			{
				//SQL文を実行■
				try
				{
					// The database file name is m_sPath and m_sIP joined, followed by
					// "_controller.db"; the using block closes the connection on every exit.
					using (SqliteConnection hConnection = new SqliteConnection($"Data Source={m_sPath + m_sIP}_controller.db"))
					{
						hConnection.Open();

						// One command object is reused for every table, its text replaced before
						// each query.
						SqliteCommand hCommand = hConnection.CreateCommand();

						SqliteDataReader reader;

						//Screen_setting_table
						hCommand.CommandText = "select * from Screen_setting_table;";

						reader = hCommand.ExecuteReader();

						while (reader.Read())
						{
							// Columns are read by position from select *, so the column order in
							// each table must match these indexes; column 0 is never read.
							txtBrightness.Text				= reader.GetString(1);
							txtContinueBrightnessTime.Text	= reader.GetString(2);
						}

						//Machine_behavior_settings_table
						hCommand.CommandText = "select * from Machine_behavior_settings_table;";

						reader = hCommand.ExecuteReader();

						while (reader.Read())
						{
							// A column counts as on only when its text is exactly "1"; any other
							// text turns the toggle off.
							if (reader.GetString(1) == "1")
								ToggleTriggerOffBreak.IsOn = true;
							else
								ToggleTriggerOffBreak.IsOn = false;

							if (reader.GetString(2) == "1")
								ToggleRestartDelayTimeOK.IsOn = true;
							else
								ToggleRestartDelayTimeOK.IsOn = false;

							txtRestartDelayTimeOK.Text		= reader.GetString(3);

							if (reader.GetString(4) == "1")
								ToggleRestartDelayTimeNG.IsOn = true;
							else
								ToggleRestartDelayTimeNG.IsOn = false;

							txtRestartDelayTimeNG.Text		= reader.GetString(5);

							if (reader.GetString(6) == "1")
								toggleBatteryMalfunctionPrevention.IsOn = true;
							else
								toggleBatteryMalfunctionPrevention.IsOn = false;

							txtNoInputTime.Text = reader.GetString(7);
						}

						//Buzzer_settings
						hCommand.CommandText = "select * from Buzzer_settings_table;";

						reader = hCommand.ExecuteReader();

						while (reader.Read())
						{
							// Dropdowns are matched by converting each item's Tag and the column
							// text to Int16; with no match the selection stays as it was, and a
							// null Tag compares as 0. NG uses column 2 and OK column 1.
							for (int i = 0; i < ddlNGBuzzer.Items.Count; i++)
							{
								// Column text that is not a number, or is out of Int16 range,
								// throws and ends the whole load through the catch.
								if (Convert.ToInt16(((ComboBoxItem)ddlNGBuzzer.Items[i]).Tag) == Convert.ToInt16(reader.GetString(2)))
								{
									ddlNGBuzzer.SelectedIndex = i;
								}
							}
							for (int i = 0; i < ddlOKBuzzer.Items.Count; i++)
							{
								if (Convert.ToInt16(((ComboBoxItem)ddlOKBuzzer.Items[i]).Tag) == Convert.ToInt16(reader.GetString(1)))
								{
									ddlOKBuzzer.SelectedIndex = i;
								}
							}
						}

						//AD_val_cut_value_table
						hCommand.CommandText = "select * from AD_val_cut_value_table;";

						reader = hCommand.ExecuteReader();

						while (reader.Read())
						{
							// Sensor1, Sensor2 and Torque take columns 1 to 3 of the cut-value
							// table as raw text, without checks.
							txtSensor1.Text = reader.GetString(1);
							txtSensor2.Text = reader.GetString(2);
							txtTorque.Text	= reader.GetString(3);
						}

						//Sensor_settings_table
						hCommand.CommandText = "select * from Sensor_settings_table;";

						reader = hCommand.ExecuteReader();

						while (reader.Read())
						{
							// The sensor table supplies, in columns 1 to 4, the Tag values for
							// rotation speed, angle, torque and operation mode, and in column 5
							// the lock toggle.
							for (int i = 0; i < ddlRotationSpeed.Items.Count; i++)
							{
								if (Convert.ToInt16(((ComboBoxItem)ddlRotationSpeed.Items[i]).Tag) == Convert.ToInt16(reader.GetString(1)))
								{
									ddlRotationSpeed.SelectedIndex = i;
								}
							}
							for (int i = 0; i < ddlAngleSensor.Items.Count; i++)
							{
								if (Convert.ToInt16(((ComboBoxItem)ddlAngleSensor.Items[i]).Tag) == Convert.ToInt16(reader.GetString(2)))
								{
									ddlAngleSensor.SelectedIndex = i;
								}
							}
							for (int i = 0; i < ddlTorqueSensor.Items.Count; i++)
							{
								if (Convert.ToInt16(((ComboBoxItem)ddlTorqueSensor.Items[i]).Tag) == Convert.ToInt16(reader.GetString(3)))
								{
									ddlTorqueSensor.SelectedIndex = i;
								}
							}
							for (int i = 0; i < ddlOperationMode.Items.Count; i++)
							{
								if (Convert.ToInt16(((ComboBoxItem)ddlOperationMode.Items[i]).Tag) == Convert.ToInt16(reader.GetString(4)))
								{
									ddlOperationMode.SelectedIndex = i;
								}
							}

							if (reader.GetString(5) == "1")
								toggleLockMode.IsOn = true;
							else
								toggleLockMode.IsOn = false;
						}
					}
				}
				catch (Exception)
				{
					// Returning here only ends the background lambda; the caller is not told that
					// loading stopped.
					return;
				}
			});
		}

        // chkReadyComfirm_Checked, chkErrClassify_Unchecked: settings this page neither reads from nor writes to the tool; their check boxes are in no view.
        #region チェックボックスイベント
        /// <summary>
        /// レディ確認なし => [チェック無し]固定
        /// </summary>
        private void chkReadyComfirm_Checked(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked back to false raises Unchecked, not Checked, so this handler does
            // not re-enter; the box cannot stay checked.
            this.chkReadyComfirm.IsChecked = false;
        }
        /// <summary>
        /// エラー分類 => [チェック有り]固定
        /// </summary>
        private void chkErrClassify_Unchecked(object sender, RoutedEventArgs e)
        {
            // The mirror case: unchecking is undone at once, putting the box back to checked.
            this.chkErrClassify.IsChecked = true;
        }
        #endregion

        // btnOpenDataRegister_Click: DataRegisterPage exists nowhere.
        #region その他
        /// <summary>
        /// [データ入力]画面へ遷移
        /// </summary>
        private void btnOpenDataRegister_Click(object sender, RoutedEventArgs e)
        {
            // Navigates in this page's Frame without a parameter.
            this.Frame.Navigate(typeof(DataRegisterPage));
        }
        #endregion

        // btnWrite_Click (FunctionSettingPageWriteController.cs): needs GetRandomDataControl, WriteFunctionSettings and m_hSetupData.m_uRandomDataControl, which exist nowhere (the built btnWrite_Click is FunctionSettingPage.2.xaml.cs's).
        #region ボタンイベント
        /// <summary>
        /// [ 機能設定書込み ]ボタン 押下
        /// </summary>
        async private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
                // GetRandomDataControl is inside the try as well, so its failure also reaches the
                // catch, where the loading screen is hidden even though it was never shown.
                try
                {
                    //「SummaryMemoryMap」と「SettingMemoryMap」へ値を設定
                    m_hSetupData.m_uRandomDataControl = GetRandomDataControl();

                    ShowLoadingScreen(true);
                    //// ※通信処理 ここから ※
                    //// 機能設定情報を書き込む
                    await WriteFunctionSettings();
                    // Reached only when the write completed without an exception.
                    ShowLoadingScreen(false);
                    //// ※通信処理 ここまで ※
                }
                catch
                {
                ShowLoadingScreen(false);
                // Any exception from either step shows the write-failure dialog, with null passed
                // as its argument.
                ShowWriteFailedDlg(null);
                }
        }
        #endregion
    }
}
