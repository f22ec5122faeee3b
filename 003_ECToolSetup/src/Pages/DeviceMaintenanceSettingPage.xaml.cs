/*
 * Runs the tool maintenance settings screen. When the USB link is open and the device and app
 * controller IDs match, it reads maintenance information and settings from the connected tool over
 * the ZALVEVEL serial link and shows them. It then lets the user write the warning and prohibition
 * thresholds, update the maintenance date, or reset the tool. Every exchange uses the same
 * pattern: a worker clears a flag, queues SendProtocol_Serial on a new task, and polls that flag
 * until OnZALVEVELTransactionReceived raises it or CommonUtil.g_iTimeoutCount seconds pass. Parsed
 * values land in the ECToolSetupData instance, and PopulateData copies them to the controls on the
 * dispatcher. A reset sends a reset indication, rereads the tool's function settings, writes them
 * back, and returns to the selection page.
 */
using ECToolLibrary;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using ECToolSetup.Codes;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.System;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.ViewManagement;

// 空白ページのアイテム テンプレートについては、http://go.microsoft.com/fwlink/?LinkId=234238 を参照してください

namespace ECToolSetup.Pages
{
    /// <summary>
    /// メンテナンス設定画面
    /// </summary>
    public sealed partial class DeviceMaintenanceSettingPage : Page
    {
        // 通信・データ関連
        private ZALVEVELComm m_hZALVEVELComm;
        /// <summary>
        /// These handles come from each class's GetInstance rather than being created by the page.
        /// The setup data object is where the response handler stores parsed values and where
        /// PopulateData and the request builders read them.
        /// </summary>
        private ECToolUSBCommonFunctions m_hUSBFunctions;
        private ECToolUSBConnection m_hUSBConnection;
        private ECToolSetupData m_hSetupData;
        private MultiLanguageSupporter m_hMultiLanguage;
        private ECToolCommonCommFunctions m_hCommonCommFunctions;

        // 各種フラグ
        private bool m_bECToolResetFlg;
        /// <summary>
        /// m_bToolSettingsLoaded is raised by the response handler when a Maintenance Settings item
        /// arrives, and GetFunctionSettings polls it. m_bToolSettingsFlg decides whether the light,
        /// trigger, power save, buzzer and calibration values from a settings upload are stored at
        /// all.
        /// </summary>
        private bool m_bToolSettingsLoaded;
        private bool m_bToolSettingsFlg;
        /// <summary>
        /// m_bToolSettingWriteOK is raised by ToolSettingUpdateRequest once its wait ends, whatever
        /// the outcome, and it is what Reset polls. Each update request has a pair of flags: the
        /// CommOK flag means a result code arrived, and the ResultOK flag means that code was 0.
        /// Success needs both.
        /// </summary>
        private bool m_bToolSettingWriteOK;
        private bool m_bToolSettingUpdateResultOK;
        private bool m_bToolMaintenanceDateUpdateResultOK;
        private bool m_bToolSettingUpdateCommOK;
        private bool m_bToolMaintenanceDateUpdateCommOK;

        // 表示中のダイアログ
        private ContentDialog m_Dialog;

        // トランザクション結果
        private bool m_bToolInformationUploadRequest;
        /// <summary>
        /// Raised by the response handler when the matching upload response carries result code 0.
        /// GetMaintenanceInfo clears it before each request, so an earlier answer cannot end the
        /// new wait.
        /// </summary>
        private bool m_bToolsSettingUploadRequest;

        // 排他用
        private object m_objLock = new object();
        /// <summary>
        /// m_objLock is taken around reads and writes of the two upload request flags and around
        /// reads of m_bToolSettingsLoaded. m_objLock_Transaction is taken around the two update
        /// CommOK flags.
        /// </summary>
        private object m_objLock_Transaction = new object();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DeviceMaintenanceSettingPage()
        {
            // All handlers on this page work through these handles, so they are fetched before
            // InitializeComponent and before any event is wired.
            m_hZALVEVELComm = ZALVEVELComm.GetInstance();
            m_hUSBFunctions = ECToolUSBCommonFunctions.GetInstance();
            m_hUSBConnection = ECToolUSBConnection.GetInstance();
            m_hSetupData = ECToolSetupData.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            m_hCommonCommFunctions = ECToolCommonCommFunctions.GetInstance();

            InitializeComponent();
            // Only Loaded and Unloaded are hooked here. The communication events are subscribed in
            // OnFormLoaded, so responses are handled only between loading and unloading of the
            // page.
            Loaded += OnFormLoaded;
            Unloaded += OnFormUnloaded;
        }

        /// <summary>
        /// ハードウェアの戻るボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnBackRequested(object sender, Windows.UI.Core.BackRequestedEventArgs e)
        {
            // イベントを解除
            UnregisterEvent();

            // ユーザー設定選択画面へ
            Frame.Navigate(typeof(SettingSelectionPage));
        }

        /// <summary>
        /// 画面のロードイベント処理
        /// </summary>
        private void OnFormLoaded(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // イベントの登録
            m_hUSBConnection.USBConnected += OnUSBConnected;
            // Each subscription here has a matching removal in UnregisterEvent. An event added to
            // one list but not the other either keeps the page reacting after navigation or is
            // attached twice on a second load.
            m_hUSBConnection.USBDisconnected += OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn += OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff += OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived += OnBeaconReceived;
            m_hZALVEVELComm.ZALVEVELTransactionReceived += OnZALVEVELTransactionReceived;

            // 現在時刻取得処理
            GetCurrentTime();

            // 機能情報データの読み込み
            CallLoadData();
        }

        /// <summary>
        /// 画面のアンロードイベント処理
        /// </summary>
        private void OnFormUnloaded(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // イベントの解除
            UnregisterEvent();
        }

        /// <summary>
        /// イベントを解除する
        /// </summary>
        private void UnregisterEvent()
        {
            // This runs from both OnBackRequested and OnFormUnloaded, so a back navigation can
            // reach it twice. Each line removes one handler that OnFormLoaded added.
            m_hUSBConnection.USBConnected -= OnUSBConnected;
            m_hUSBConnection.USBDisconnected -= OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn -= OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff -= OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived -= OnBeaconReceived;
            m_hZALVEVELComm.ZALVEVELTransactionReceived -= OnZALVEVELTransactionReceived;
        }

        #region 各イベント処理 /////////////////////////////////////////////////////////////

        /// <summary>
        /// BLEビーコンを受信した時のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnBeaconReceived(object sender, BeaconReceivedEventArgs e)
        {
            // m_bNeedBeaconReturn works as a one-shot. It is cleared before the first await, so a
            // second beacon arriving while the steps below run takes the else branch instead of
            // repeating the device check and the navigation.
            if (m_hUSBConnection.m_bNeedBeaconReturn)
            {
                // 一応一回だけ反応させたい。
                m_hUSBConnection.m_bNeedBeaconReturn = false;

                // ECToolシリアルデバイスの接続状態を確認する。
                await m_hUSBConnection.CallCheckUSBDevice(USB_Action1, USB_Action2, USB_Action3, null);

                // 全体設定情報の初期化
                m_hSetupData.ResetData();

                // 前のページに戻る。
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                   {
                       // Frame navigation must run on the UI thread, so it is posted through the
                       // dispatcher instead of being called from the event thread.
                       this.Frame.Navigate(typeof(SettingSelectionPage));
                   });
            }
            else
            {
                // ECToolと接続中だったら改めてシリアル通信は要求しないよ。
                m_hUSBConnection.LetResetUSBConnectStatus();
            }
        }

        /// <summary>
        /// USBが接続された時のイベント処理
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void OnUSBConnected(object o, USBConnectionEventArgs e)
        {
        }

        /// <summary>
        /// ローディングスクリーンを起動する処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoadingScreenOn(object sender, USBConnectionEventArgs e)
        {
            // ShowLoadingScreen marshals to the UI thread itself, so this handler works no matter
            // which thread raises the event.
            ShowLoadingScreen(true);
        }

        /// <summary>
        /// ローディングスクリーンを終了する処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoadingScreenOff(object sender, USBConnectionEventArgs e)
        {
            // Same as OnLoadingScreenOn, with the overlay and progress ring switched off.
            ShowLoadingScreen(false);
        }

        /// <summary>
        /// USBが切断された時のイベント処理
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private async void OnUSBDisconnected(object o, USBConnectionEventArgs e)
        {
            // ダイアログが開いているなら、Close
            if (m_Dialog != null)
            {
                // Hiding the dialog makes the pending ShowAsync return None. In USB_Action1 that
                // means neither navigation branch runs and m_Dialog is set back to null there. The
                // field is not cleared in this handler.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    m_Dialog.Hide();
                });
            }

            // 全体設定情報の初期化
            m_hSetupData.ResetData();

            // After ResetData, PopulateData shows whatever values the reset left, so the labels
            // stop showing the disconnected tool's data. EnableControls(false) then disables the
            // inputs and buttons. The reset button stays usable only if m_bECToolResetFlg is still
            // set at that moment.
            PopulateData();

            EnableControls(false);
        }

        /// <summary>
        /// MLPトランザクションの受信イベント処理
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void OnZALVEVELTransactionReceived(object o, ZALVEVELEventArgs e)
        {
            // These locals collect the outcome across all items of one event. If several result
            // code items for the same command appear, the last one decides. The shared flags below
            // are only ever raised from these locals, never cleared here.
            bool bTransaction0010 = false;
            bool bTransaction0030 = false;

            // Each item is matched first by command name, then by group name, then by item name.
            // An item that matches none of these strings is ignored, so changing any of them on
            // either side stops that value from being stored, with no error.
            foreach (ECTool_ReadResult result in e.m_listReadResult)
            {
                if (result.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Tool Information Upload Response")
                {
                    // Tool Information Upload Response
                    if (result.m_strGroupName == "Result of Request")
                    {
                        // Result of Request
                        if (result.m_strName == "結果コード")
                        {
                            // 結果コード
                            if (result.m_uData == 0)
                            {
                                // OK
                                bTransaction0010 = true;
                            }
                            else
                            {
                                // NG
                                bTransaction0010 = false;
                            }
                        }
                    }
                    else if (result.m_strGroupName == "Maintenance Information")
                    {
                        // Maintenance Information
                        if (result.m_strName == "Last Maintenance Date")
                        {
                            // Last Maintenance Date
                            m_hSetupData.m_szLastMaintenanceDate = result.m_szData;
                        }
                        else if (result.m_strName == "Tightening Count")
                        {
                            // Last Tightening Count
                            m_hSetupData.m_uLastTighteningCount = result.m_uData;
                        }
                        else if (result.m_strName == "Accumulation Tightening Count")
                        {
                            // Accumulation Tightening Count
                            m_hSetupData.m_uAccumulationTighteningCount = result.m_uData;
                        }
                    }
                }
                else if (result.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Tool Settings Upload Response")
                {
                    // Tool Settings Upload Response
                    if (result.m_strGroupName == "Result of Request")
                    {
                        // Result of Request
                        if (result.m_strName == "結果コード")
                        {
                            // 結果コード
                            if (result.m_uData == 0)
                            {
                                // OK
                                bTransaction0030 = true;
                            }
                            else
                            {
                                // NG
                                bTransaction0030 = false;
                            }
                        }
                    }
                    else if (result.m_strGroupName == "Light Settings")
                    {
                        // Light Settings
                        if (result.m_strName == "照度")
                        {
                            // 照度
                            if (m_bToolSettingsFlg)
                            {
                                // Light, trigger, power save, buzzer and calibration values are
                                // stored only while m_bToolSettingsFlg is set by
                                // GetFunctionSettings. In the usual LoadData path the flag is
                                // false, so only the Maintenance Settings group below updates the
                                // setup data.
                                m_hSetupData.m_uBrightness = result.m_uData;
                            }
                        }
                        else if (result.m_strName == "残照時間")
                        {
                            // 残照時間
                            if (m_bToolSettingsFlg)
                            {
                                m_hSetupData.m_uContinueBrightnessTime = result.m_uData;
                            }
                        }
                    }
                    else if (result.m_strGroupName == "Trigger Settings")
                    {
                        // Trigger Settings
                        if (result.m_strName == "トリガ操作フラグ")
                        {
                            // トリガ操作フラグ
                            if (m_bToolSettingsFlg)
                            {
                                // The restart delays and the calibration ratio arrive in tenths
                                // and are divided by 10.0. A raw 15 becomes 1.5 here, and
                                // ToolSettingUpdateRequest multiplies it by 10 to send 15 again.
                                m_hSetupData.m_uTriggerOperationFlag = result.m_uData;
                            }
                        }
                        else if (result.m_strName == "OK判定時リスタートディレイ時間")
                        {
                            // リスタートディレイ時間　OK
                            if (m_bToolSettingsFlg)
                            {
                                // 10で割って小数に修正
                                m_hSetupData.m_uRestartDelayTimeOK = result.m_uData / 10.0;
                            }
                        }
                        else if (result.m_strName == "NG判定時リスタートディレイ時間")
                        {
                            // リスタートディレイ時間　NG
                            if (m_bToolSettingsFlg)
                            {
                                // 10で割って小数に修正
                                m_hSetupData.m_uRestartDelayTimeNG = result.m_uData / 10.0;
                            }
                        }
                    }
                    else if (result.m_strGroupName == "Power save Settings")
                    {
                        // Power save Settings
                        if (result.m_strName == "無操作監視時間")
                        {
                            // 無操作監視時間
                            if (m_bToolSettingsFlg)
                            {
                                // Stored as received here, but ToolSettingUpdateRequest overwrites
                                // this value with 1 before sending the settings back.
                                m_hSetupData.m_uNoInputTime = result.m_uData;
                            }
                        }
                    }
                    else if (result.m_strGroupName == "Buzzer Settings")
                    {
                        // Buzzer Settings
                        if (result.m_strName == "鳴動要因フラグ")
                        {
                            // 鳴動要因フラグ
                            if (m_bToolSettingsFlg)
                            {
                                // The buzzer flags are kept as a plain number;
                                // ToolSettingUpdateRequest turns them back into a binary string.
                                m_hSetupData.m_uBuzzerFlag = result.m_uData;
                            }
                        }
                    }
                    else if (result.m_strGroupName == "Torque Calibration Setting")
                    {
                        // Torque Calibration Setting
                        if (result.m_strName == "トルク値のキャリブレーション率")
                        {
                            // トルク値のキャリブレーション率
                            if (m_bToolSettingsFlg)
                            {
                                // ちゃんと小数点に戻す処理
                                m_hSetupData.m_uCalibrationRatio = result.m_uData / 10.0;
                            }
                        }
                    }
                    else if (result.m_strGroupName == "Maintenance Settings")
                    {
                        // Maintenance Settings
                        if (result.m_strName == "Warning Threshold")
                        {
                            // Warning Threshold
                            m_hSetupData.m_uWarningThreshold = result.m_uData;
                        }
                        else if (result.m_strName == "Prohibition Threshold")
                        {
                            // Prohibition Threshold
                            m_hSetupData.m_uProhibitionThreshold = result.m_uData;
                        }
                        else if (result.m_strName == "Threshold On/Off")
                        {
                            // Threshold On/Off
                            m_hSetupData.m_uThresholdFlags = result.m_uData;
                        }

                        // Any item of the Maintenance Settings group raises this flag, whatever
                        // its name and whatever m_bToolSettingsFlg is. That ends the wait in
                        // GetFunctionSettings. The item's own value is stored before the flag is
                        // set.
                        m_bToolSettingsLoaded = true;
                    }
                }
                else if (result.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Response")
                {
                    // Update responses are matched on the item name alone, with no group check.
                    // ResultOK is written before CommOK is raised under the lock, so a waiter that
                    // sees CommOK true also sees the matching result.
                    if (result.m_strName == "(Result of Request) Result code")
                    {
                        if (result.m_uData == 0)
                        {
                            m_bToolSettingUpdateResultOK = true;
                        }
                        else
                        {
                            m_bToolSettingUpdateResultOK = false;
                        }

                        lock (m_objLock_Transaction)
                        {
                            m_bToolSettingUpdateCommOK = true;
                        }
                    }
                }
                else if (result.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Response")
                {
                    // Works the same way as the settings update response, but feeds the flags that
                    // Update waits on.
                    if (result.m_strName == "(Result of Request) Result code")
                    {
                        if (result.m_uData == 0)
                        {
                            m_bToolMaintenanceDateUpdateResultOK = true;
                        }
                        else
                        {
                            m_bToolMaintenanceDateUpdateResultOK = false;
                        }

                        lock (m_objLock_Transaction)
                        {
                            m_bToolMaintenanceDateUpdateCommOK = true;
                        }
                    }
                }
            }

            // 0010のトランザクションで結果の値を変更
            if (bTransaction0010)
            {
                // Only a result code of 0 raises the shared flag. On any other code nothing
                // changes here, so GetMaintenanceInfo keeps polling until its timeout and then
                // reports failure.
                lock (m_objLock)
                {
                    m_bToolInformationUploadRequest = true;
                }
            }

            // 0030のトランザクションで結果の値を変更
            if (bTransaction0030)
            {
                lock (m_objLock)
                {
                    m_bToolsSettingUploadRequest = true;
                }
            }
        }

        /// <summary>
        /// USB機器の選択処理
        /// </summary>
        private async void USB_Action1()
        {
            // ControllerID情報確認ダイアログを表示
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                // The dialog is kept in m_Dialog so OnUSBDisconnected can hide it. Primary goes to
                // AppSettingPage and Secondary back to SettingSelectionPage. Any other result,
                // such as None after Hide, leaves the page in place.
                m_Dialog = DialogMaker.MakeDialog("[4]ControllerID情報確認ダイアログ", DialogType.OK_CANCEL);
                ContentDialogResult result = await m_Dialog.ShowAsync();
                if (result == ContentDialogResult.Primary)
                {
                    // アプリ設定画面へ
                    Frame.Navigate(typeof(AppSettingPage));
                }
                else if (result == ContentDialogResult.Secondary)
                {
                    // 設定選択画面へ
                    Frame.Navigate(typeof(SettingSelectionPage));
                }
                m_Dialog = null;
            });
        }

        /// <summary>
        /// USB機器の選択処理
        /// </summary>
        private void USB_Action2()
        {
            // PopulateData posts its work to the dispatcher, so this callback may be run from any
            // thread.
            m_hUSBFunctions.LoadSettings_NotCorrespond();
            PopulateData();
        }

        /// <summary>
        /// USB機器の選択処理
        /// </summary>
        private void USB_Action3()
        {
            // Same as USB_Action2 but loads the settings through LoadSettings_Correspond before
            // redrawing.
            m_hUSBFunctions.LoadSettings_Correspond();
            PopulateData();
        }

        #endregion

        #region 共通処理 /////////////////////////////////////////////////////////////

        /// <summary>
        /// Task周りで使用するための呼び出し先
        /// </summary>
        private async void CallLoadData()
        {
            // Task.Run moves LoadData off the UI thread because its polling loops block the thread
            // they run on. Because this method is async void, the caller continues before loading
            // finishes.
            await Task.Run(LoadData);
        }

        /// <summary>
        /// 情報値をECToolから読み込む
        /// </summary>
        private void LoadData()
        {
            // ローディングスクリーン起動
            ShowLoadingScreen(true);

            // b stays false when the link is not open, when the connect process is not OK, or when
            // the device and app controller IDs differ. In each of those cases the controls end up
            // disabled.
            bool b = false;

            if (m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.USB)
                    && m_hUSBConnection.IsUSBConnectProcessOK()
                    && m_hSetupData.m_uDevice_ControllerID == m_hSetupData.m_uApp_ControllerID)
            {
                // 情報を読み込む
                b = GetMaintenanceInfo();

                // The screen is refreshed only when both upload responses succeeded. Otherwise the
                // controls keep what they showed before and are then disabled.
                if (b)
                {
                    // 項目に入れていく
                    PopulateData();
                }
            }

            // ECToolResetはここでEnabledにしていい
            m_bECToolResetFlg = true;

            // m_bECToolResetFlg was set just before this call, so EnableControls turns the reset
            // button on even when b is false. A tool that fails to answer can therefore still be
            // reset. EnableControls clears the flag again.
            EnableControls(b);

            // ローディングスクリーン終了
            ShowLoadingScreen(false);
        }

        /// <summary>
        /// 各コントローラの有効・無効を一斉に設定する処理
        /// </summary>
        /// <param name="IN_bEnabled"></param>
        private async void EnableControls(bool IN_bEnabled)
        {
            // Everything here touches controls, so it runs on the UI thread. The call returns to
            // its caller before the controls change.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
               {
                   toggleWarning.IsEnabled = IN_bEnabled;
                   toggleTighteningLock.IsEnabled = IN_bEnabled;

                   // When a toggle is enabled and on, the TextChanged handler is run directly with
                   // null arguments. CheckInputRange skips a null sender, so this only refreshes
                   // the Write button and the yellow or white background. Otherwise the matching
                   // text box is disabled.
                   if (toggleWarning.IsEnabled && toggleWarning.IsOn)
                   {
                       txtWarningThreshold_TextChanged(null, null);
                   }
                   else
                   {
                       txtWarningThreshold.IsEnabled = false;
                   }

                   if (toggleTighteningLock.IsEnabled && toggleTighteningLock.IsOn)
                   {
                       txtProhibitionThreshold_TextChanged(null, null);
                   }
                   else
                   {
                       txtProhibitionThreshold.IsEnabled = false;
                   }

                   // These assignments come after the TextChanged calls, so btnWrite ends up equal
                   // to IN_bEnabled whatever updateWritebtnIsEnabled decided just before.
                   // m_bECToolResetFlg then forces the reset button on for this one call and is
                   // cleared.
                   btnWrite.IsEnabled = IN_bEnabled;
                   btnUpdateInfo.IsEnabled = IN_bEnabled;
                   btnGetCurrentTime.IsEnabled = IN_bEnabled;
                   btnECToolReset.IsEnabled = IN_bEnabled;

                   if (m_bECToolResetFlg)
                   {
                       // ECToolReset
                       btnECToolReset.IsEnabled = true;
                       m_bECToolResetFlg = false;
                   }
               });
        }

        /// <summary>
        /// メンテナンス情報の取得処理
        /// </summary>
        /// <returns></returns>
        private bool GetMaintenanceInfo()
        {
            // Runs on the worker thread from LoadData. It sends two requests in turn and returns
            // true only if both got result code 0 within their timeouts. The flag is cleared
            // before sending so only a response to this request counts.
            m_bToolInformationUploadRequest = false;
            // 情報を送信要求
            new Task(() =>
            {
                // The send runs on its own task so the polling below starts at once.
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tool Information Upload Request");
            }).Start();

            // 応答を確認
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            bool b = false;

            while (true)
            {
                lock (m_objLock)
                {
                    b = m_bToolInformationUploadRequest;
                }

                // タイムアウトチェック
                if (b)
                {
                    break;
                }

                // Each request has its own stopwatch, so the two waits together can last up to
                // twice g_iTimeoutCount seconds. A timeout leaves the flag false, and the second
                // request is still sent.
                if (stopWatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                Task.Delay(1);
            }

            // Cleared before the second send for the same reason as the first flag, so a settings
            // response from an earlier call cannot end this wait.
            m_bToolsSettingUploadRequest = false;
            // 情報を送信要求
            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tool Settings Upload Request");
            }).Start();

            // 応答を確認
            Stopwatch stopWatch2 = new Stopwatch();
            stopWatch2.Start();

            b = false;

            while (true)
            {
                lock (m_objLock)
                {
                    b = m_bToolsSettingUploadRequest;
                }

                // タイムアウトチェック
                if (b)
                {
                    break;
                }

                if (stopWatch2.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                Task.Delay(1);
            }

            // Both fields are read after the loops. For example, information OK and settings timed
            // out gives true && false, which is false, so LoadData leaves b false and disables the
            // controls.
            return (m_bToolInformationUploadRequest && m_bToolsSettingUploadRequest);
        }

        /// <summary>
        /// ローディングスクリーン表示処理
        /// </summary>
        private async void ShowLoadingScreen(bool IN_bVisible)
        {
            // The overlay and the progress ring are switched together on the UI thread. Callers on
            // any thread can use this, and it returns before the change is applied.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
               {
                   if (IN_bVisible)
                   {
                       rectSemiTransparency.Visibility = Visibility.Visible;
                       progressring.IsActive = true;
                   }
                   else if (!IN_bVisible)
                   {
                       rectSemiTransparency.Visibility = Visibility.Collapsed;
                       progressring.IsActive = false;
                   }
               });
        }

        /// <summary>
        /// 読み込んだ情報値を画面の各項目に反映する処理
        /// </summary>
        private async void PopulateData()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // The counts are shown exactly as stored. After ResetData they show whatever
                // values the reset left.
                lblAccumulationTighteningCount.Text = m_hSetupData.m_uAccumulationTighteningCount.ToString();
                lblLastTighteningCount.Text = m_hSetupData.m_uLastTighteningCount.ToString();

                // 最終メンテナンス日
                if (m_hSetupData.m_szLastMaintenanceDate != null)
                {
                    // m_szLastMaintenanceDate must hold at least four elements: the year as high
                    // then low, then the month and the day. Each element is formatted as two hex
                    // digits and the joined string is parsed back as hex, which gives
                    // high*256+low. For example, elements 0x01 and 0x02 give "0102", which is 258
                    // and is shown as "0258". A month element 0x0C is shown as "12".
                    string strYear = m_hSetupData.m_szLastMaintenanceDate[0].ToString("X2") + m_hSetupData.m_szLastMaintenanceDate[1].ToString("X2");
                    string strMonth = m_hSetupData.m_szLastMaintenanceDate[2].ToString("X2");
                    string strDay = m_hSetupData.m_szLastMaintenanceDate[3].ToString("X2");

                    string strYearText = int.Parse(strYear, NumberStyles.HexNumber).ToString("D4");
                    string strMonthText = int.Parse(strMonth, NumberStyles.HexNumber).ToString("D2");
                    string strDayText = int.Parse(strDay, NumberStyles.HexNumber).ToString("D2");

                    lblLastMaintenanceDate.Text = string.Format("{0}/{1}/{2}", strYearText, strMonthText, strDayText);
                }
                else
                {
                    // With no stored date the label is blank, for example after ResetData or
                    // before any successful upload.
                    lblLastMaintenanceDate.Text = "";
                }

                lblWarningThreshold.Text = m_hSetupData.m_uWarningThreshold.ToString();
                lblProhibitionThreshold.Text = m_hSetupData.m_uProhibitionThreshold.ToString();

                // The boxes are cleared before being filled, so the final assignment always
                // differs from the current text, even when the stored value has not changed.
                txtWarningThreshold.Text = "";
                txtProhibitionThreshold.Text = "";
                txtWarningThreshold.Text = m_hSetupData.m_uWarningThreshold.ToString();
                txtProhibitionThreshold.Text = m_hSetupData.m_uProhibitionThreshold.ToString();

                // 閾値のOn/Offフラグ
                string strThresholdFlags = Convert.ToString(m_hSetupData.m_uThresholdFlags, 2).PadLeft(8, '0');

                // The flags are written in binary and padded to eight characters, so 3 becomes
                // "00000011". Character 6 (bit 1) drives the tightening lock toggle and character
                // 7 (bit 0) drives the warning toggle. This mapping holds only for values up to
                // 255, because a longer string shifts the positions. Write builds the same layout
                // when sending.
                if (Convert.ToUInt32(strThresholdFlags.Substring(6, 1), 2) == 1)
                {
                    toggleTighteningLock.IsOn = true;
                }
                else
                {
                    toggleTighteningLock.IsOn = false;
                }

                uint uWarningFlag = Convert.ToUInt32(strThresholdFlags.Substring(7, 1), 2);
                if (uWarningFlag == 1)
                {
                    toggleWarning.IsOn = true;
                }
                else if (uWarningFlag == 0)
                {
                    toggleWarning.IsOn = false;
                }

                // Called directly so the text boxes' enabled state and the Write button follow the
                // toggle states just set.
                toggleTighteningLock_Toggled(null, null);
                toggleWarning_Toggled(null, null);
            });
        }

        #endregion

        #region コントローラーの各イベント処理 /////////////////////////////////////////////////////////////

        /// <summary>
        /// Writeボタンクリック処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            // 追加要望、書き込みしてるビルドで、Warning閾値などを空白にした後に移動し、再度遷移してくると、
            // 値が0のまま保持されるのが良くないとのこと。
            if (txtWarningThreshold.Text.Equals(""))
            {
                // Empty boxes are replaced by "1" before writing, so no empty threshold is sent.
                // For a toggle that is on, this also meets the minimum of 1 that
                // updateWritebtnIsEnabled requires.
                txtWarningThreshold.Text = "1";
            }

            // Prohibition threshold
            if (txtProhibitionThreshold.Text.Equals(""))
            {
                txtProhibitionThreshold.Text = "1";
            }

            // CallWrite returns at once, and Write posts its whole body back to the dispatcher.
            CallWrite();
        }

        /// <summary>
        /// Taskで立ち上げるためのメソッド
        /// </summary>
        private async void CallWrite()
        {
            // Task.Run starts Write on the pool, but Write immediately hops back to the UI thread.
            // Its wait loop therefore runs there, using awaited delays so input is not blocked.
            await Task.Run(Write);
        }

        /// <summary>
        /// 情報値をECToolに送信
        /// </summary>
        private async void Write()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                // ローディングスクリーン起動
                ShowLoadingScreen(true);

                // Both flags are cleared before the send task starts, so a response to an earlier
                // update cannot be taken for this one.
                m_bToolSettingUpdateResultOK = false;
                m_bToolSettingUpdateCommOK = false;
                // 送信処理
                new Task(async () =>
                {
                    // The send task posts back to the dispatcher because it reads text boxes and
                    // toggles, which belong to the UI thread. The entries are filled and sent
                    // inside that one callback.
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        // 文字数制限をかけた状態で送信
                        var pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][2];
                        // Entries 2 to 12 are disabled and 13 to 16 enabled, the reverse of
                        // ToolSettingUpdateRequest, which enables 2 to 12, 17 and 18 and disables
                        // 13 to 16. Both methods write the same ParameterDictionary entries, so
                        // each must set every enable flag it relies on before sending.
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][3];
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][4];
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][5];
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][6];
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][7];
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][8];
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][9];
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][10];
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][11];
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][12];
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][13];
                        pi.m_bEnabled = true;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][14];
                        // The threshold texts are sent as strings unchanged. CheckInputRange has
                        // kept them to text that uint.TryParse accepts, no larger than 4294967294
                        // and without a leading zero, and btnWrite_Click has replaced empty ones
                        // with "1".
                        pi.m_strValue = txtWarningThreshold.Text;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][15];
                        pi.m_strValue = txtProhibitionThreshold.Text;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][16];
                        // The flag string is six zero bits, then the tightening lock bit, then the
                        // warning bit. For example, lock on and warning off gives "00000010", the
                        // same positions that PopulateData reads.
                        string strMaintenanceFlgs = "000000";
                        if (toggleTighteningLock.IsOn)
                        {
                            strMaintenanceFlgs += "1";
                        }
                        else
                        {
                            strMaintenanceFlgs += "0";
                        }
                        if (toggleWarning.IsOn)
                        {
                            strMaintenanceFlgs += "1";
                        }
                        else
                        {
                            strMaintenanceFlgs += "0";
                        }
                        pi.m_strValue = strMaintenanceFlgs;

                        // Entries 14 to 16 are enabled again after their values are set, and 17
                        // and 18 are then disabled so the calibration value is not part of this
                        // request.
                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][14];
                        pi.m_bEnabled = true;
                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][15];
                        pi.m_bEnabled = true;
                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][16];
                        pi.m_bEnabled = true;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][17];
                        pi.m_bEnabled = false;

                        pi = m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][18];
                        pi.m_bEnabled = false;

                        // Unlike the other sends on this page, this one runs inside the dispatcher
                        // callback, on the UI thread.
                        m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request");
                    });
                }).Start();

                // The loop awaits Task.Delay(1), so the UI thread stays responsive while it waits
                // for the response handler to raise m_bToolSettingUpdateCommOK.
                bool b = false;

                // 応答を確認
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                while (true)
                {
                    lock (m_objLock_Transaction)
                    {
                        b = m_bToolSettingUpdateCommOK;
                    }

                    // タイムアウトチェック
                    if (b)
                    {
                        break;
                    }

                    if (stopWatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                    {
                        break;
                    }

                    await Task.Delay(1);
                }

                // Success needs both a response and result code 0; a timeout or a non-zero code
                // leads to the failure dialog. Either dialog's OK button calls CallLoadData, so
                // the screen then shows what the tool now holds.
                ShowLoadingScreen(false);

                if (m_bToolSettingUpdateCommOK && m_bToolSettingUpdateResultOK)
                {
                    // 通信成功したよの通知ダイアログ
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                    {
                        if (await ECToolLibrary.DialogMaker.MakeDialog("[17]メンテナンス設定書込み完了通知ダイアログ", DialogType.OK).ShowAsync() == ContentDialogResult.Primary)
                        {
                            CallLoadData();
                        }
                    });
                }
                else
                {
                    // 通信失敗したよの通知ダイアログ
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                    {
                        if (await ECToolLibrary.DialogMaker.MakeDialog("[18]メンテナンス設定書込み失敗通知ダイアログ", DialogType.OK).ShowAsync() == ContentDialogResult.Primary)
                        {
                            CallLoadData();
                        }
                    });
                }
            });
        }

        /// <summary>
        /// 情報値のアップデートクリックイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdateInfo_Click(object sender, RoutedEventArgs e)
        {
            // 現在時刻取得
            GetCurrentTime();

            // アップデート
            CallUpdate();
        }

        /// <summary>
        /// Taskで立ち上げるためのメソッド
        /// </summary>
        private async void CallUpdate()
        {
            // Same pattern as CallWrite: Update runs on the pool and immediately posts its body to
            // the dispatcher.
            await Task.Run(Update);
        }

        /// <summary>
        /// ECToolにメンテナンス日時情報を送信し、
        /// 1030のトランザクションを要求する処理
        /// </summary>
        private async void Update()
        {
            // The confirmation comes first. Any result other than Primary returns without showing
            // the overlay or sending anything.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                // 確認ダイアログ
                if (await DialogMaker.MakeDialog("[19]初期化確認ダイアログ", DialogType.OK_CANCEL).ShowAsync() == ContentDialogResult.Primary)
                {
                    // ローディング表示
                    ShowLoadingScreen(true);

                    // Cleared before the send so only the response to this request ends the wait
                    // below.
                    m_bToolMaintenanceDateUpdateResultOK = false;
                    m_bToolMaintenanceDateUpdateCommOK = false;
                    // 送信情報の準備
                    new Task(() =>
                    {
                        // メンテナンス日時情報をパラメータに取り付ける
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][3].m_uValue = (uint)m_hSetupData.m_dtMaintenanceDate.Year;
                        // Entries 3 to 8 receive the year, month, day, hour, minute and second of
                        // m_dtMaintenanceDate as numbers, each with m_bUseRealValue set. The time
                        // comes from GetCurrentTime, which btnUpdateInfo_Click calls just before.
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][3].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][4].m_uValue = (uint)m_hSetupData.m_dtMaintenanceDate.Month;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][4].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][5].m_uValue = (uint)m_hSetupData.m_dtMaintenanceDate.Day;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][5].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][6].m_uValue = (uint)m_hSetupData.m_dtMaintenanceDate.Hour;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][6].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][7].m_uValue = (uint)m_hSetupData.m_dtMaintenanceDate.Minute;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][7].m_bUseRealValue = true;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][8].m_uValue = (uint)m_hSetupData.m_dtMaintenanceDate.Second;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request"][8].m_bUseRealValue = true;


                        // Sent from the task's own thread; the wait below polls on the UI thread
                        // with awaited delays.
                        m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Maintenance Date Update Request");
                    }).Start();

                    bool b = false;

                    // 応答を確認
                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();

                    while (true)
                    {
                        lock (m_objLock_Transaction)
                        {
                            b = m_bToolMaintenanceDateUpdateCommOK;
                        }

                        // タイムアウトチェック
                        if (b)
                        {
                            break;
                        }

                        if (stopWatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                        {
                            break;
                        }

                        await Task.Delay(1);
                    }

                    ShowLoadingScreen(false);

                    // Success needs a response with result code 0. On failure only a dialog is
                    // shown and nothing is reloaded; on success, OK triggers CallLoadData so the
                    // new date comes back from the tool.
                    if (m_bToolMaintenanceDateUpdateCommOK && m_bToolMaintenanceDateUpdateResultOK)
                    {
                        // 通信成功したよの通知ダイアログ
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                        {
                            if (await DialogMaker.MakeDialog("[20]メンテナンス情報更新完了ダイアログ", DialogType.OK).ShowAsync() == ContentDialogResult.Primary)
                            {
                                CallLoadData();
                            }
                        });
                    }
                    else
                    {
                        // 通信失敗したよの通知ダイアログ
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                        {
                            await DialogMaker.MakeDialog("[21]メンテナンス情報更新失敗ダイアログ", DialogType.OK).ShowAsync();
                        });
                    }
                }
            });
        }

        /// <summary>
        /// 現在時刻を取得してメンテナンス日時に設定する処理
        /// </summary>
        private async void GetCurrentTime()
        {
            // Local time from DateTime.Now. The label shows only the date, but Update sends the
            // time down to the second. It runs on page load and before each update.
            m_hSetupData.m_dtMaintenanceDate = DateTime.Now;
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // The label update is posted to the dispatcher because this method is also called
                // from contexts that are not on the UI thread.
                lblMaintenanceDate.Text = m_hSetupData.m_dtMaintenanceDate.ToString("yyyy/MM/dd");
            });
        }

        /// <summary>
        /// Get Current Timeボタンクリックイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnGetCurrentTime_Click(object sender, RoutedEventArgs e)
        {
            // Windowsの日付の処理設定ページを開く
            await Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:dateandtime"));
        }

        /// <summary>
        /// ECToolResetのクリック処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnECToolReset_Click(object sender, RoutedEventArgs e)
        {
            // CallReset returns at once; Reset posts its body to the dispatcher.
            CallReset();
        }

        /// <summary>
        /// Taskで立ち上げるためのメソッド
        /// </summary>
        private async void CallReset()
        {
            // Like CallWrite, this starts Reset on the pool only for it to post its work back to
            // the UI thread.
            await Task.Run(Reset);
        }

        /// <summary>
        /// ECToolをリセットする処理
        /// </summary>
        private async void Reset()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                // The overlay is shown before the confirmation dialog and stays up behind it. The
                // else branch hides it again when the user cancels.
                ShowLoadingScreen(true);

                // 確認ダイアログ
                m_Dialog = DialogMaker.MakeDialog("[59]EC Tool初期化確認", DialogType.OK_CANCEL);
                ContentDialogResult result = await DialogMaker.ShowAwaitPreviousDialog(m_Dialog);
                if (result == ContentDialogResult.Primary)
                {
                    // SystemResetRequest
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Reset Indication"][1].m_strValue = "0000";
                    // Entry 1 of the reset indication is given the text "0000" with
                    // m_bUseRealValue false before sending.
                    m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Reset Indication"][1].m_bUseRealValue = false;
                    m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) Reset Indication");

                    // A 100 ms pause separates the reset indication from the settings reread that
                    // follows.
                    await Task.Delay(100);

                    // Cleared before CallLoadFunctionData, so only the write that follows can
                    // raise it. CallLoadFunctionData returns immediately and runs on the pool, and
                    // the loop below waits for ToolSettingUpdateRequest to raise the flag.
                    m_bToolSettingWriteOK = false;
                    CallLoadFunctionData();

                    // 応答を確認
                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();

                    // The loop ends on the flag or on timeout. In both cases the page goes on to
                    // reset the data and navigate; a failed write is reported by
                    // LoadFunctionData's error dialog, not here.
                    bool bToolSettingUpdateCommOK = false;
                    while (true)
                    {
                        lock (m_objLock)
                        {
                            bToolSettingUpdateCommOK = m_bToolSettingWriteOK;
                        }

                        // タイムアウトチェック
                        if (bToolSettingUpdateCommOK)
                        {
                            break;
                        }

                        if (stopWatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                        {
                            break;
                        }

                        await Task.Delay(1);
                    }

                    ShowLoadingScreen(false);
                    m_hSetupData.ResetData();
                    // Navigation goes through the window's root frame rather than this page's
                    // Frame property.
                    Frame rootFrame = Window.Current.Content as Frame;
                    rootFrame.Navigate(typeof(SettingSelectionPage));
                }
                else
                {
                    ShowLoadingScreen(false);
                }
            });
        }

        #endregion


        #region 機能情報系 /////////////////////////////////////////////////////////////

        /// <summary>
        /// Taskで立ち上げるためのメソッド
        /// </summary>
        private async void CallLoadFunctionData()
        {
            // Because this is async void, Reset's call returns at once and LoadFunctionData runs
            // on the pool while Reset polls.
            await Task.Run(LoadFunctionData);
        }

        /// <summary>
        /// 情報値を機能情報から読み込む
        /// </summary>
        private async void LoadFunctionData()
        {
            // The && chain short-circuits, so GetFunctionSettings runs only when the link is open
            // and the connect process is OK. If either check fails, nothing is sent,
            // m_bToolSettingWriteOK stays false, and Reset waits for its full timeout.
            if (m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.USB)
                    && m_hUSBConnection.IsUSBConnectProcessOK()
                    && !GetFunctionSettings())
            {
                // システムエラー発生ダイアログ
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                {
                    await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[99]システムエラー発生ダイアログ", DialogType.OK));
                });
            }
        }

        /// <summary>
        /// 機能情報読み込み処理
        /// </summary>
        /// <returns></returns>
        private bool GetFunctionSettings()
        {
            // 現在の機能情報の値をデバイス情報から取得
            m_bToolSettingsLoaded = false;
            // This lets OnZALVEVELTransactionReceived store the function settings from the next upload.
            // It is cleared again only after they have been loaded.
            m_bToolSettingsFlg = true;
            // m_bToolSettingsFlg was just set, so the response handler stores the light, trigger,
            // power save, buzzer and calibration values from this upload.
            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tool Settings Upload Request");
            }).Start();

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            bool b = false;

            while (true)
            {
                // The loop ends once a Maintenance Settings item has raised m_bToolSettingsLoaded,
                // or on timeout.
                lock (m_objLock)
                {
                    b = m_bToolSettingsLoaded;
                }

                // タイムアウトチェック
                if (b)
                {
                    break;
                }

                if (stopWatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                Task.Delay(1);
            }

            // On timeout this returns false with m_bToolSettingsFlg still set and without calling
            // ToolSettingUpdateRequest, so m_bToolSettingWriteOK is not raised.
            if (!m_bToolSettingsLoaded)
            {
                return false;
            }

            m_bToolSettingsFlg = false;

            // The values just stored are sent straight back to the tool, and the result of that
            // write becomes the return value.
            return ToolSettingUpdateRequest();
        }

        /// <summary>
        /// ECToolに機能情報を送信し、
        /// Tool Settings Update Request/Responseのトランザクションを要求する処理
        /// </summary>
        private bool ToolSettingUpdateRequest()
        {
            // Cleared before the send so only the response to this request can end the wait.
            m_bToolSettingUpdateCommOK = false;
            m_bToolSettingUpdateResultOK = false;

            ////////////////////////////////////////
            // 音量の初期化処理
            // 数値変換して、バイナリを割り出す。
            string strBuzzerFlagBinaryString = Convert.ToString(m_hSetupData.m_uBuzzerFlag, 2);

            // Tool Settings Update Requestのパラメータは、buzzerは上位四桁が"0000"。
            string strBuzzerFlagString = "0000";

            // あまりのビット数を埋める。
            strBuzzerFlagString += strBuzzerFlagBinaryString;
            ////////////////////////////////////////

            // 数値変換して、バイナリを割り出す。
            string strTriggerOperationFlagBinaryString = Convert.ToString(m_hSetupData.m_uTriggerOperationFlag, 2);

            // bufferは最大４バイトだから1100->0000 1100にする。
            string strTriggerOperationFlagString = "0000";
            // Both flag strings are "0000" followed by the unpadded binary form. A trigger value
            // of 12 gives "1100" and so "00001100"; a buzzer value of 5 gives "101" and so
            // "0000101". The length therefore depends on the value.
            strTriggerOperationFlagString += strTriggerOperationFlagBinaryString;

            ////////////////////////////////////////
            // 無操作監視時間は一律1分固定になったと。
            m_hSetupData.m_uNoInputTime = 1;

            /*
                Tool Settings Update Requestの1.00Cの場合、
                送信時処理で、受注NoのEnable、Enabled=falseの処理で、送信する仕様なので、
                諸々、値をプラグインマネージャで書き込んでおこう。
            */
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][2].m_bEnabled = true;
            // The no-input time was set to 1 just above and is sent as entry 10. Entries filled
            // through m_strValue are sent as text, while 7, 8 and 18 get numeric m_uValue with
            // m_bUseRealValue set.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][3].m_strValue = m_hSetupData.m_uBrightness.ToString();
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][3].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][4].m_strValue = m_hSetupData.m_uContinueBrightnessTime.ToString();
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][4].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][5].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][6].m_strValue = strTriggerOperationFlagString;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][6].m_bEnabled = true;
            // The delays are scaled back to tenths: 1.5 × 10 = 15, converted to uint by
            // CommonUtil.RoundingOff_Double2Uint, the inverse of the /10.0 in the response
            // handler.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][7].m_uValue = CommonUtil.RoundingOff_Double2Uint(m_hSetupData.m_uRestartDelayTimeOK * 10);
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][7].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][7].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][8].m_uValue = CommonUtil.RoundingOff_Double2Uint(m_hSetupData.m_uRestartDelayTimeNG * 10);
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][8].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][8].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][9].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][10].m_strValue = m_hSetupData.m_uNoInputTime.ToString();
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][10].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][11].m_bEnabled = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][12].m_strValue = strBuzzerFlagString;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][12].m_bEnabled = true;
            // Entries 13 to 16, the threshold fields that Write enables, are disabled here, so
            // this request carries the function settings without the thresholds.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][13].m_bEnabled = false;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][14].m_bEnabled = false;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][15].m_bEnabled = false;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][16].m_bEnabled = false;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][17].m_bEnabled = true;
            // ToolへはInt型で通信するように修正
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][18].m_uValue = CommonUtil.RoundingOff_Double2Uint(m_hSetupData.m_uCalibrationRatio * 10);
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][18].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request"][18].m_bEnabled = true;

            // The send runs on its own task, and this thread polls m_bToolSettingUpdateCommOK
            // below.
            new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tool Settings Update Request");
            }).Start();

            bool b = false;

            // 応答を確認
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            while (true)
            {
                lock (m_objLock_Transaction)
                {
                    b = m_bToolSettingUpdateCommOK;
                }

                // タイムアウトチェック
                if (b)
                {
                    break;
                }

                if (stopWatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }

                Task.Delay(1);
            }

            // Raised after the wait whatever the outcome, which releases the loop in Reset. The
            // real result travels in the return value.
            m_bToolSettingWriteOK = true;

            // The result is true only when a response arrived and its result code was 0.
            b &= m_bToolSettingUpdateResultOK;

            return b;
        }

        #endregion


        #region Generated Methods /////////////////////////////////////////////////////////////

        /// <summary>
        /// 警告閾値チェック後処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtWarningThreshold_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 入力文字数を判断
            CheckInputRange(sender);

            // Writeボタン押せる状態かチェック
            updateWritebtnIsEnabled();

            // The background marks unsaved edits: yellow when the text differs from the stored
            // threshold, white when it matches. With the toggle off, the background is left as it
            // is.
            if (toggleWarning.IsOn)
            {
                if (txtWarningThreshold.Text == m_hSetupData.m_uWarningThreshold.ToString())
                {
                    txtWarningThreshold.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    txtWarningThreshold.Background = new SolidColorBrush(Colors.Yellow);
                }
            }
        }

        /// <summary>
        /// 締付禁止閾値チェック後処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtProhibitionThreshold_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 入力文字数を判断
            CheckInputRange(sender);

            // Writeボタン押せる状態かチェック
            updateWritebtnIsEnabled();

            // Same marking as the warning box, compared against the stored prohibition threshold.
            if (toggleTighteningLock.IsOn)
            {
                if (txtProhibitionThreshold.Text == m_hSetupData.m_uProhibitionThreshold.ToString())
                {
                    txtProhibitionThreshold.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    txtProhibitionThreshold.Background = new SolidColorBrush(Colors.Yellow);
                }
            }
        }

        /// <summary>
        /// 警告のトグル切替
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toggleWarning_Toggled(object sender, RoutedEventArgs e)
        {
            // スイッチの制御
            if (toggleWarning.IsOn)
            {
                // スイッチオンで値の制御
                txtWarningThreshold.IsEnabled = true;
            }
            else
            {
                // スイッチオフで値の制御
                txtWarningThreshold.IsEnabled = false;
            }

            // Turning a threshold on with an empty or zero box disables Write through the
            // minimum-of-1 check.
            updateWritebtnIsEnabled();
        }

        /// <summary>
        /// 締付禁止のトグル切替
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toggleTighteningLock_Toggled(object sender, RoutedEventArgs e)
        {
            // スイッチの制御
            if (toggleTighteningLock.IsOn)
            {
                // スイッチオンで値の制御
                txtProhibitionThreshold.IsEnabled = true;
            }
            else
            {
                // スイッチオフで値の制御
                txtProhibitionThreshold.IsEnabled = false;
            }

            // Same check as the warning toggle, re-run after the prohibition box's enabled state
            // changes.
            updateWritebtnIsEnabled();
        }

        #endregion

        #region 共通処理 /////////////////////////////////////////////////////////////

        /// <summary>
        /// 入力中の数値がuintの範囲内か？をチェックして、
        /// そうでないならば入力を防ぐ処理
        /// </summary>
        /// <param name="sender"></param>
        private void CheckInputRange(object sender)
        {
            // Direct calls from EnableControls pass null, so only real TextChanged events are
            // checked.
            if (sender == null)
            {
                return;
            }

            // 引数をTextBoxにキャストして…
            TextBox tb = (TextBox)sender;

            // 中身が空白かチェック
            if (tb.Text.Equals(""))
            {
                // An empty box is allowed here, and updateWritebtnIsEnabled treats it as 0. A
                // non-empty value is rejected when uint.TryParse fails, when it exceeds
                // 4294967294, or when it starts with '0' and has more characters. A rejection
                // removes only the last character: "05" becomes "0" and "4294967295" becomes
                // "429496729", and the caret moves to the end.
                return;
            }

            // 文字列をuintに変換した値を格納する
            uint uIntputNum;

            // 入力された値をuint型の最大値と比較する
            // TryParseでは変換できなかった場合、0を返すので勘違いしないように!
            if ((uint.TryParse(tb.Text, out uIntputNum) == false)
                || (uIntputNum > 4294967294)
                || (tb.Text[0].Equals('0') && (tb.Text.Length > 1)))
            {
                // 新しい値を入れる
                tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);

                // カーソル位置を末尾に
                tb.Select(tb.Text.Length, 0);
            }
        }

        /// <summary>
        /// 警告・締付禁止値の入力チェック
        /// </summary>
        private void updateWritebtnIsEnabled()
        {
            // Write is enabled only when the app controller ID is non-zero and each threshold
            // whose toggle is on parses to at least 1. TryParse leaves 0 on failure, so an empty
            // box counts as 0. For example, warning on with "" disables Write, while warning off
            // with "" keeps it enabled.
            uint uResult = 0;
            bool bEnabled = true;

            try
            {
                if (m_hSetupData.m_uApp_ControllerID == 0)
                {
                    bEnabled = false;
                }

                // 警告値がスイッチオンか？
                uint.TryParse(txtWarningThreshold.Text, out uResult);
                if (toggleWarning.IsOn && uResult < 1)
                {
                    bEnabled = false;
                }

                // 締付禁止値がスイッチオンか？
                uint.TryParse(txtProhibitionThreshold.Text, out uResult);
                if (toggleTighteningLock.IsOn && uResult < 1)
                {
                    bEnabled = false;
                }
            }
            catch (Exception)
            {

            }

            // This is also called from the TextChanged and Toggled handlers, so the latest of
            // those calls decides the button state unless EnableControls overrides it.
            btnWrite.IsEnabled = bEnabled;
        }

        /// <summary>
        /// ページのサイズに変更があったときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The new page size and the scroll viewer are passed to
            // CommonUtil_UI.CheckPageScrollBarVisibility on each resize.
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, this.scrollViewer);
        }

        #endregion
    }
}
