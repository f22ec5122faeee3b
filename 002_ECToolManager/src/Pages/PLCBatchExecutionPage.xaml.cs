/*
 * Runs a batch of PLC sequence steps against connected panel devices. Loading fills a drop-down
 * with PLC data keyed "vehicle/process". Execute checks that each step's device is a connected
 * panel in an allowed mode, gathers those devices into m_listDeviceToPLC and starts the first
 * step. The Job allow and Sequence allow buttons then step through m_pPLCData.m_listSequence using
 * m_iCurretnNo. Stop and the emergency buttons act on the gathered devices. SetPLCEnabled flips
 * the buttons and the lock-guarded m_bPLCActivated flag, so the step buttons only work after
 * Execute has assigned m_pPLCData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using ECToolLibrary;
using ECToolManager.Codes;
using Windows.UI.Popups;
using Windows.ApplicationModel.Core;
using Windows.Devices.Input;
using Windows.UI.Xaml.Media;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.ViewManagement;


namespace ECToolManager.Pages
{
    /// <summary>
    /// PLC一括実行ページ。
    /// </summary>
    public sealed partial class PLCBatchExecutionPage : Page
    {
        /// <summary>
        /// Shared device manager; supplies the PLC data list, the panel list and the controller ID
        /// and name.
        /// </summary>
        private ECToolManager.Codes.ECToolDeviceManager m_hDeviceManager = null;
        private ECToolLibrary.MultiLanguageSupporter m_hMultiLanguage = null;

        //PLC送信超可能判定
        private object m_objLock = null;
        /// <summary>
        /// True while a batch is running (the Execute side of SetPLCEnabled); read under m_objLock
        /// by the step and emergency handlers.
        /// </summary>
        private bool m_bPLCActivated = false;
        /// <summary>
        /// Index into m_pPLCData.m_listSequence of the current step; 0 at Execute and Stop,
        /// incremented by Sequence allow.
        /// </summary>
        private int m_iCurretnNo = 0;
        /// <summary>
        /// Maps each drop-down text "vehicle/process" to its PLC data entry, so the selected item
        /// can be looked up directly.
        /// </summary>
        private Dictionary<string, ECToolManager.Codes.ECToolPLCData> m_dicPLCData = null;
        private ECToolManager.Codes.ECToolManagerCommonData m_hCommonData;
        /// <summary>
        /// The PLC data entry chosen in Execute; the step buttons read its sequence list.
        /// </summary>
        private ECToolPLCData m_pPLCData = null;
        /// <summary>
        /// Distinct devices that Execute matched to sequence steps; stop and emergency requests go
        /// to each of them, and Stop empties it.
        /// </summary>
        private List<ECToolDevice> m_listDeviceToPLC = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PLCBatchExecutionPage()
        {
            // Builds the XAML controls before any field setup; the singletons and collections must
            // exist before OnFormLoaded runs.
            this.InitializeComponent();
            m_hDeviceManager = ECToolDeviceManager.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            m_objLock = new object();
            m_dicPLCData = new Dictionary<string, ECToolPLCData>();
            m_hCommonData = ECToolManagerCommonData.GetInstance();
            m_listDeviceToPLC = new List<ECToolDevice>();
            // Data loading waits for Loaded so the controls filled by PopulateData are in the
            // visual tree.
            Loaded += OnFormLoaded;
        }


        #region 初期化処理
        
        /// <summary>
        /// 読込完了ハンドラ
        /// </summary>
        /// <param name="sender">発生したイベント</param>
        /// <param name="e">状態</param>
        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            // Fills the drop-down and controller labels, then puts the buttons into the idle state
            // (Execute and Batch setting on, run controls off).
            InitProcess();
            SetPLCEnabled(true);

            //ユーザー維持ビュー表示変更
            ApplicationView appView = ApplicationView.GetForCurrentView();

        }

        /// <summary>
        /// コントロールの可使用状態の設定処理
        /// </summary>
        /// <param name="IN_bStartEnabled">使用可能のフラグ　true:可能</param>
        private async void SetPLCEnabled(bool IN_bStartEnabled = true)
        {
            // Button states are set through the dispatcher, so this method can be called from
            // non-UI continuations too.
            await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                // The two groups are mutually exclusive: idle (true) enables starting and setup;
                // running (false) enables Stop, the step buttons and the emergency buttons.
                btnExecute.IsEnabled = IN_bStartEnabled;
                btnBatchSetting.IsEnabled = IN_bStartEnabled;
                btnStop.IsEnabled = !IN_bStartEnabled;
                btnJobEnable.IsEnabled = !IN_bStartEnabled;
                btnSequenceEnable.IsEnabled = !IN_bStartEnabled;
                btnEmergencyStop.IsEnabled = !IN_bStartEnabled;
                btnEmergencyStopCancel.IsEnabled = !IN_bStartEnabled;
            });

            //変更をブロック
            lock (m_objLock)
            {
                // Written only after the dispatcher call finishes, so a handler reading the flag
                // right after the call may still see the old value.
                m_bPLCActivated = !IN_bStartEnabled;
            }
        }

        /// <summary>
        /// 画面初期化
        /// </summary>
        public void InitProcess()
        {
            // Called before PopulateData, which reads m_hDeviceManager.m_listPLCData.
            m_hDeviceManager.GetPLCData();

            // PopulateData is async void, so InitProcess returns before the drop-down is filled.
            PopulateData();
        }

        /// <summary>
        /// デバイスデータを作る
        /// </summary>
        private async void PopulateData()
        {
            await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                // Both the dictionary and the drop-down are rebuilt from scratch, keeping their
                // keys in step.
                m_dicPLCData.Clear();
                ddlDeviceID.Items.Clear();
                foreach (var data in m_hDeviceManager.m_listPLCData)
                {
                    // Entries with an empty vehicle ID are not offered.
                    if (data.m_strVehicleID != "")
                    {
                        // Key example: vehicle "A1" and process "P3" give "A1/P3". Dictionary.Add
                        // throws on a duplicate key, so each vehicle/process pair must be unique
                        // in the list.
                        string keyString = data.m_strVehicleID + "/" + data.m_strProcessID;
                        m_dicPLCData.Add(keyString, data);
                        ddlDeviceID.Items.Add(keyString);
                    }
                }

                // A zero controller ID shows as blank; otherwise it is padded to five digits, e.g.
                // 42 becomes "00042".
                if (m_hDeviceManager.m_uApp_ControllerID != 0)
                { lblControllerID.Text = m_hDeviceManager.m_uApp_ControllerID.ToString("D5"); }
                else
                { lblControllerID.Text = ""; }
                lblControllerName.Text = m_hDeviceManager.m_strApp_ControllerName;
            });
        }

        /// <summary>
        /// 01 Batch setting
        /// </summary>
        /// <param name="sender">NA</param>
        /// <param name="e">NA</param>
        private async void btnBatchSetting_Click(object sender, RoutedEventArgs e)
        {
            // Execute stays disabled while the settings window is open; the Consolidated handler
            // below turns it back on.
            btnExecute.IsEnabled = false;
            Windows.ApplicationModel.Core.CoreApplicationView newView = CoreApplication.CreateNewView();
            ApplicationView newAppView = null;

            //IsMainを事前保存
            m_hCommonData.m_imainViewId = ApplicationView.GetForCurrentView().Id;

            // Define a function to run in the new view.
            await newView.Dispatcher.RunAsync(
                    CoreDispatcherPriority.Normal,
                    () =>
                    {
                        // Assigned inside the new view's dispatcher because GetForCurrentView
                        // returns the view of the calling thread; the await makes sure it is set
                        // before its Id is read below.
                        newAppView = ApplicationView.GetForCurrentView();
                        // Define a function to run when the view is consolidated.
                        ApplicationView appView = ApplicationView.GetForCurrentView();
                        // Runs when the settings window closes; it hops back to this page's
                        // dispatcher because the button belongs to the main view.
                        appView.Consolidated += async (s, a) =>
                            {
                                // Define the function to run in the main view.
                                await this.Dispatcher.RunAsync(
                                    CoreDispatcherPriority.Normal,
                                    () =>
                                    {
                                        btnExecute.IsEnabled = true;
                                    });
                            };
                        // The settings page gets a reference to this page through
                        // m_pExecutionPage.
                        Window.Current.Content = new PLCBatchSettingPage();
                        ((PLCBatchSettingPage)Window.Current.Content).m_pExecutionPage = this;
                        // The new view must be activated before TryShowAsStandaloneAsync can show
                        // it.
                        Window.Current.Activate();
                    });
            //新しいビューを単独で表示する
            bool viewShown = await ApplicationViewSwitcher.TryShowAsStandaloneAsync(
        newAppView.Id, ViewSizePreference.Default,
        this.m_hCommonData.m_imainViewId, ViewSizePreference.Default);

        }

        /// <summary>
        /// 02 Job start
        /// </summary>
        /// <param name="sender">NA</param>
        /// <param name="e">NA</param>
        private void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            // Selection and operator ID are locked while running; every early return in Execute
            // and Stop unlocks them again.
            ddlDeviceID.IsEnabled = false;
            txtOperatorID.IsEnabled = false;
            //ボタンのEnabledをセットする
            SetPLCEnabled(false);
            //プログラミング開始
            Execute();
        }

        /// <summary>
        /// ジョブ実行開始
        /// </summary>
        private async void Execute()
        {
            // Filled from the text box on the UI thread below.
            string strOperatorID = "";
            string strErrorDevice = "";
            // Each run starts at the first sequence step.
            m_iCurretnNo = 0;
            //入力チェック　選択が未完了とオペレイターIDが空白時
            if (ddlDeviceID.SelectedItem == null || string.IsNullOrEmpty(txtOperatorID.Text))
            {
                // No device selected or no operator ID: after the dialog the page goes back to the
                // idle state.
                await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[67]Batch実行失敗通知ダイアログ", DialogType.OK));
                SetPLCEnabled();
                ddlDeviceID.IsEnabled = true;
                txtOperatorID.IsEnabled = true;

                return;
            }

            // Reads the selection and the operator ID on the UI thread; the lookup uses the same
            // "vehicle/process" text as the dictionary key.
            await this.Dispatcher.RunAsync(
                Windows.UI.Core.CoreDispatcherPriority.Normal,
                () =>
                {
                    m_pPLCData = m_dicPLCData[ddlDeviceID.SelectedItem.ToString()];
                    strOperatorID = txtOperatorID.Text;
                });

            // Rebuilt on every run so devices from an earlier run are not reused.
            m_listDeviceToPLC.Clear();
            //PLCに接続されるパネルを設定する　　Cmd_8_7
            foreach (ECToolPLC_Sequence pChild in m_pPLCData.m_listSequence)
            {
                // Per step: any panel with a device found, matching device ID found, that device
                // connected, and device in a rejected mode.
                bool bPanelFindFlg = false;
                bool bTargetFindFlg = false;
                bool bConnectFlg = false;
                bool bControlModeNomatchFlg = false;
                // Ends up holding the five-digit ID of the step's device for the error dialogs, or
                // empty when the device matched and is usable.
                strErrorDevice = "";
                foreach (ECToolPanel pPanelData in m_hDeviceManager.m_listPanelData)
                {
                    UInt32 uDeviceID = 0;
                    //パネルデバイス装置ID取得
                    if (UInt32.TryParse(pChild.m_strDeviceID, out uDeviceID))
                    {
                        strErrorDevice = uDeviceID.ToString("D5");
                        if (pPanelData.m_pDevice != null)
                        {
                            // Set for any panel that has a device, not only the matching one.
                            bPanelFindFlg = true;
                            //パネルデバイスの装置一致する
                            if (pPanelData.m_pDevice.m_uDeviceID == uDeviceID)
                            {
                                bTargetFindFlg = true;
                                strErrorDevice = "";
                                //デバイス通信状態  true:通信中, false:未通信
                                if (pPanelData.m_bConnected)
                                {
                                    bConnectFlg = true;
                                    strErrorDevice = "";
                                    //制御モード取得
                                    UInt32 uOperationMode = pPanelData.m_pDevice.m_uAppOperationMode;

                                    //制御モード 0x0000 と 0x0003 は不正
                                    if(uOperationMode == Codes.ECToolManager.c_uOperatinModeValueAuto || uOperationMode == Codes.ECToolManager.c_uOperatinModeValueSemiAuto)
                                    {
                                        // Auto and semi-auto modes reject the step; the break
                                        // leaves the panel loop without adding the device, and
                                        // dialog [56] follows.
                                        bControlModeNomatchFlg = true;
                                        strErrorDevice = uDeviceID.ToString("D5");
                                        break;
                                    }
                                    // Several steps can name the same device, so it is added only
                                    // once.
                                    if(!m_listDeviceToPLC.Contains(pPanelData.m_pDevice))
                                    { m_listDeviceToPLC.Add(pPanelData.m_pDevice); }
                                    //Deviceに対して、Job/Sequence 開始登録する EcToolDevice 
                                    pChild.m_ECToolDevice = pPanelData.m_pDevice;
                                    //パネルデバイスの制御モード　記録する
                                    pChild.m_ECToolDevice.m_bJobExecute = false;
                                }
                                else
                                {
                                    //デバイスが未接続
                                    strErrorDevice = uDeviceID.ToString("D5");
                                }
                                // Stops searching panels once the matching device is found,
                                // connected or not.
                                break;
                            }
                            else
                            { strErrorDevice = uDeviceID.ToString("D5"); }
                        }
                    }
                }
                //接続パネルが、DBなし判定
                if (!bPanelFindFlg)
                {
                    //接続デバイスが無い
                    if (m_listDeviceToPLC.Count() <= 0)
                    {
                        // The step's device ID did not parse or no panel has a device; the run is
                        // aborted only if no device has been gathered from earlier steps,
                        // otherwise this step is passed over.
                        await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[68]EC Tool未接続通知ダイアログ", DialogType.OK));
                        SetPLCEnabled();
                        ddlDeviceID.IsEnabled = true;
                        txtOperatorID.IsEnabled = true;

                        return;
                    }
                }//装置一致判定
                else if (!bTargetFindFlg)
                {
                    // Panels exist but none has the step's device ID.
                    await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeMsgDialog("[55]EC Tool未接続通知ダイアログ", DialogType.OK, strErrorDevice));
                    SetPLCEnabled();
                    ddlDeviceID.IsEnabled = true;
                    txtOperatorID.IsEnabled = true;

                    return;
                }//通信接続判定
                else if (!bConnectFlg)
                {
                    // Device found but not communicating.
                    await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeMsgDialog("[55]EC Tool未接続通知ダイアログ", DialogType.OK, strErrorDevice));
                    SetPLCEnabled();
                    ddlDeviceID.IsEnabled = true;
                    txtOperatorID.IsEnabled = true;

                    return;
                }//制御モード判定
                else if (bControlModeNomatchFlg)
                {
                    // Device is in auto or semi-auto mode.
                    await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeMsgDialog("[56]制御モード不正通知ダイアログ", DialogType.OK, strErrorDevice));
                    SetPLCEnabled();
                    ddlDeviceID.IsEnabled = true;
                    txtOperatorID.IsEnabled = true;

                    return;
                }
            }
            //DeviceStatus_Monitor_No.0 SequenceID
            foreach (var pDevice in m_listDeviceToPLC)
            {
                //PLC実行状態更新要求　true
                pDevice.PLCExcuteStatusUpdate(true);
                //PLCオペレータID更新要求
                pDevice.OperatorIDUpdateRequest(strOperatorID);
                //PLC車種・工程ID　更新要求
                pDevice.TargetInformationUpdateRequest(m_pPLCData.m_strVehicleID, m_pPLCData.m_strProcessID);

                // Always the first step here, since m_iCurretnNo was reset to 0.
                ECToolPLC_Sequence pSequence = m_pPLCData.m_listSequence[m_iCurretnNo];
                UInt32 uDevice = 0;
                // Devices are visited in the order they were gathered. Each one visited gets the
                // running status, the operator ID and the vehicle/process IDs. Only the device
                // named by the first step also gets its sequence activated, and the break after it
                // ends the loop.
                if (UInt32.TryParse(pSequence.m_strDeviceID, out uDevice))
                {
                    if (pDevice.m_uDeviceID == uDevice)
                    {
                        UInt32 uSequenceID = 0;
                        if (UInt32.TryParse(pSequence.m_strSequenceID, out uSequenceID))
                        {
                            //シーケンナンバ更新要求
                            if (!pDevice.SequenceDataActivationRequest(uSequenceID, true))
                            {
                                // Activation failed: that device is marked not running and not
                                // sending.
                                await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeMsgDialog("[100]システムエラー発生ダイアログ", DialogType.OK, "SequenceDataActivationRequest"));
                                //PLC実行状態更新要求　false
                                pDevice.PLCExcuteStatusUpdate(false);
                                // m_bJobExecute false keeps Job allow able to send a job start to
                                // this device later.
                                pDevice.m_bJobExecute = false;
                            }
                            else
                            {
                                //Job Start要求
                                if (pDevice.m_uAppOperationMode == Codes.ECToolManager.c_uOperatinModeValueSequenceJob)
                                {
                                    // A job start is requested only in sequence-job mode; in other
                                    // modes activating the sequence is the only request sent.
                                    if (!await pDevice.NextJobExecutionRequest(true))
                                    {
                                        await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeMsgDialog("[100]システムエラー発生ダイアログ", DialogType.OK, "NextJobExecutionRequest"));
                                        //PLC実行状態更新要求　false
                                        pDevice.PLCExcuteStatusUpdate(false);
                                        pDevice.m_bJobExecute = false;
                                    }
                                    else
                                    {
                                        //台グルーブに実行要求の設定
                                        pDevice.m_bJobExecute = true;
                                    }

                                }
                            }
                            // Stops after the device of the first step, whether or not a job start
                            // was sent.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 06 Stop
        /// </summary>
        /// <param name="sender">NA</param>
        /// <param name="e">NA</param>
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // Back to idle; m_bPLCActivated becomes false, so the step and emergency buttons stop
            // acting.
            SetPLCEnabled();
            ddlDeviceID.IsEnabled = true;
            txtOperatorID.IsEnabled = true;

            //PLC通信順番初期化(0:開始未了)
            m_iCurretnNo = 0;

            // Each gathered device gets a job prohibition, a sequence counter request and a
            // not-running status, then is marked not sending.
            foreach (var panelData in m_listDeviceToPLC)
            {
                if (panelData != null)
                {
                    //JobExecutionProhibitionRequest
                    panelData.JobExecutionProhibitionRequest();
                    panelData.SequenceCounterControlRequest();
                    //PLC実行状態更新要求 0:閉める
                    panelData.PLCExcuteStatusUpdate(false);
                    //接続パネルに送信可能FLAG=False
                    panelData.m_bJobExecute = false;
                }
            }
            // The next Execute gathers devices again.
            m_listDeviceToPLC.Clear();
        }

        /// <summary>
        /// 03 Job allow
        /// </summary>
        /// <param name="sender">NA</param>
        /// <param name="e">NA</param>
        private async void btnJobEnable_Click(object sender, RoutedEventArgs e)
        {
            // Copied under the lock so the check below uses one consistent value.
            bool bPLCActivated = false;
            lock (m_objLock)
            {
                bPLCActivated = m_bPLCActivated;
            }
            // Does nothing once the index is past the last step, e.g. index 3 on a 3-step list.
            if (bPLCActivated && m_pPLCData.m_listSequence.Count() > m_iCurretnNo)
            {
                // Re-sends a job start for the current step; it does not move the index.
                ECToolPLC_Sequence pChild = m_pPLCData.m_listSequence[m_iCurretnNo];
                if (pChild != null)
                { 
                    //ツール情報
                    ECToolDevice pPanelData = pChild.m_ECToolDevice;
                    //Job allow
                    //Control OKのデバイスをFALSE(MultiEventによる重複表示を防ぐ)
                    if(pPanelData != null)
                    {
                        //Job Start要求
                        if (pPanelData.m_uOperationMode == 1 &&
                            !pPanelData.m_bJobExecute)
                        {
                            // Proceeds when no tightening data exists yet or the progress counter
                            // is still below its total, e.g. 2 of 5.
                            if (pPanelData.m_pCurrentTighteningData == null ||
                                pPanelData.m_pCurrentTighteningData.m_uProgressCounterNow < pPanelData.m_pCurrentTighteningData.m_uProgressCounterTotal)
                            {
                                // The result is ignored; the device is marked as sending either
                                // way.
                                if (!await pPanelData.NextJobExecutionRequest(true))
                                {
                                    //エラー想定しない
                                }
                                //Device送信許可
                                pPanelData.m_bJobExecute = true;
                            }
                        }
                    }

                    // Clears only the local reference; the step keeps its device.
                    pPanelData = null;
                }
            }
        }

        /// <summary>
        /// 04 Sequence allow
        /// </summary>
        /// <param name="sender">NA</param>
        /// <param name="e">NA</param>
        private async void btnSequenceEnable_Click(object sender, RoutedEventArgs e)
        {
            //次
            bool bPLCActivated = false;
            // Same lock-guarded snapshot as in Job allow.
            lock (m_objLock)
            {
                bPLCActivated = m_bPLCActivated;
            }
            // Incremented before any check, so the index moves even when nothing is sent, except
            // on the activation failure below.
            m_iCurretnNo = m_iCurretnNo + 1;

            //PLC実行場時情報のチェック
            if (bPLCActivated && m_pPLCData.m_listSequence.Count() > m_iCurretnNo)
            {
                // Example: 3 steps, index 0 → 1 here and step 1 is used; from index 2 it becomes 3
                // and the Count check fails.
                ECToolPLC_Sequence pChild = m_pPLCData.m_listSequence[m_iCurretnNo];
                if (pChild != null)
                {
                    //ツール情報
                    ECToolDevice pPanelData = pChild.m_ECToolDevice;
                    if (pPanelData != null)
                    {
                        // Needs tightening data, an app operation mode of 1 or 2, and a progress
                        // counter not above its total (equal is allowed here, unlike Job allow).
                        if (pPanelData.m_pCurrentTighteningData != null &&
                            pPanelData.m_uAppOperationMode <= 0x0002 &&
                            pPanelData.m_uAppOperationMode >= 0x0001 &&
                            pPanelData.m_pCurrentTighteningData.m_uProgressCounterNow <= pPanelData.m_pCurrentTighteningData.m_uProgressCounterTotal)
                        {
                            //パネル情報　PLC実行中状態Update三金台状態更新
                            pPanelData.PLCExcuteStatusUpdate(true);

                            //シーケンナンバ更新要求
                            if (!pPanelData.SequenceDataActivationRequest(UInt32.Parse(pChild.m_strSequenceID), true))
                            {
                                // Activation refused: the index goes back so the same step can be
                                // tried again on the next press.
                                m_iCurretnNo = m_iCurretnNo - 1;
                                return;
                            }

                            //Job Start要求
                            if (pPanelData.m_uAppOperationMode == Codes.ECToolManager.c_uOperatinModeValueSequenceJob)
                            {
                                // Result ignored, as in Job allow; the device is marked as sending
                                // afterwards.
                                if (!await pPanelData.NextJobExecutionRequest(true))
                                {
                                    //エラー想定しない
                                }
                                //Device送信許可
                                pPanelData.m_bJobExecute = true;
                            }
                        }

                        // Only the local variable is cleared.
                        pPanelData = null;
                    }
                }
            }
        }

        /// <summary>
        /// ボタンEMSボタンの設定
        /// </summary>
        /// <param name="sender">発生したイベント</param>
        /// <param name="e">状態</param>
        private void btnEmergencyStop_Click(object sender, RoutedEventArgs e)
        {
            // Emergency stop is only sent while a batch is running.
            bool bPLCActivated = false;
            lock (m_objLock)
            {
                bPLCActivated = m_bPLCActivated;
            }
            //PLC送信時のみ
            if (bPLCActivated)
            {
                // Each gathered device is handled on its own; one failing request does not stop
                // the others.
                foreach (var item in m_listDeviceToPLC)
                {
                    //緊急停止リクエストを送信する
                    if (item != null)
                    {
                        // The status reset happens only when the request returns true; otherwise
                        // the device's flags stay as they were.
                        if (item.EmergencyStopRequest())
                        {
                            //応答ありの場合、PLC実行状態更新の設定
                            item.PLCExcuteStatusUpdate(false);
                            //Device送信許可FLAG初期化
                            item.m_bJobExecute = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ボタンEMS解除ボタンの設定
        /// </summary>
        /// <param name="sender">発生したイベント</param>
        /// <param name="e">状態</param>
        private void btnEmergencyStopCancel_Click(object sender, RoutedEventArgs e)
        {
            // Same running check as emergency stop.
            bool bPLCActivated = false;
            lock (m_objLock)
            {
                bPLCActivated = m_bPLCActivated;
            }
            //PLC送信時のみ
            if (bPLCActivated)
            {
                // Each gathered device gets its own cancel request.
                foreach (var item in m_listDeviceToPLC)
                {
                    //緊急停止解除リクエストを送信する
                    if (item != null)
                    {
                        // On success the device is marked not running and not sending, so a job
                        // must be allowed again before it sends.
                        if (item.EMSCancelRequest())
                        {
                            //応答ありの場合、PLC実行状態更新の設定
                            item.PLCExcuteStatusUpdate(false);
                            //Device送信許可FLAG初期化
                            item.m_bJobExecute = false;
                        }
                    }
                }
            }
        }


        #endregion

        #region 共通処理エリア

        /// <summary>
        /// キー入力ハンドラ
        /// </summary>
        /// <param name="sender">発生したイベント</param>
        /// <param name="e">キーの状態</param>
        private void OnKeyUp(object sender, Windows.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Caps the operator ID at 32 UTF-8 bytes and colours the box by whether it is empty.
        /// </summary>
        private void txtOperatorID_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Counted in UTF-8 bytes, not characters: 11 three-byte characters make 33 bytes.
            int count = System.Text.Encoding.UTF8.GetByteCount(txtOperatorID.Text);
            if (count > 32)
            {
                // Removes one character; setting Text raises TextChanged again, so trimming
                // repeats until 32 bytes or fewer, e.g. 33 ASCII characters become 32 and 11
                // three-byte characters become 10 (30 bytes).
                txtOperatorID.Text = txtOperatorID.Text.Substring(0, txtOperatorID.Text.Length - 1);
                // Puts the caret at the end after trimming.
                txtOperatorID.Select(txtOperatorID.Text.Length, 0);
            }
            // The count is taken before trimming; the event raised by the trim sets the colour
            // again from the new text.
            if (count == 0)
            {
                // White when empty, yellow when something has been entered.
                txtOperatorID.Background = new SolidColorBrush(Colors.White);
            }
            else
            {
                txtOperatorID.Background = new SolidColorBrush(Colors.Yellow);
            }
        }

        /// <summary>
        /// フォーカス取得時
        /// </summary>
        /// <param name="sender">発生したイベント</param>
        /// <param name="e">状態</param>
        private async void Page_GotFocus(object sender, RoutedEventArgs e)
        {
            // Runs each time the page gets focus, so the window size is requested again after the
            // user resizes it.
            await this.Dispatcher.RunAsync(
                    Windows.UI.Core.CoreDispatcherPriority.Normal,
                    () =>
                    {
                        //ウィンドウサイズ更新
                        ApplicationView appView = ApplicationView.GetForCurrentView();
                        // Only a request; the platform may refuse the 580 x 1000 size.
                        appView.TryResizeView(new Size(580, 1000));
                    });
        }
        /// <summary>
        /// Lets the shared helper set the scroll bar from the new page size.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // scrollViewer is the page's scroll container from XAML.
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }
        #endregion

    }
}
