/*
 * Holds the page's shared state and its wiring to the connection singletons. Settings,
 * communication, USB handling and language support are reached through process-wide instances. The
 * constructor subscribes to their events, and the page's Unloaded event removes the same
 * subscriptions. Loading reads the tool and copies the result onto the screen only on success.
 * Writing first sends the operation-mode request, stops with a failure dialog if it fails, and
 * otherwise writes the settings and then reads them back.
 */
using ECToolLibrary;
using ECToolSetup.Codes;
using System;
using System.Diagnostics;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;

namespace ECToolSetup.Pages
{
    public sealed partial class FunctionSettingPage
    {
        #region メンバ変数
        /// <summary>
        /// Each handle comes from GetInstance rather than being created by this page. The values
        /// read from and written to the tool therefore live in the shared m_hSetupData object.
        /// </summary>
        private ECToolSetupData m_hSetupData = ECToolSetupData.GetInstance();
        private ZALVEVELComm m_hZALVEVELComm = ZALVEVELComm.GetInstance();
        private ECToolUSBConnection m_hUSBConnection = ECToolUSBConnection.GetInstance();
        private ECToolUSBCommonFunctions m_hUSBFunctions = ECToolUSBCommonFunctions.GetInstance();
        private MultiLanguageSupporter m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
        private ContentDialog m_Dialog;

        // 受信ハンドラと待ち合わせループの排他用
        private object m_objLock = new object();
        private Stopwatch sw = new Stopwatch();

        // 読み出し（Upload）の受信フラグと結果
        private bool m_bToolSettingsLoaded, m_bToolSettingsResultOK, m_bToolInformationLoaded, m_bOperationModeLoaded;
        private bool m_bSensorSubscription, m_bSensorSubscriptionResult;
        // 書き込み（Update/Setting）の受信フラグと結果
        private bool m_bToolSettingCommOK, m_bToolSettingResultOK, m_bToolInformationUpdateCommOK, m_bToolInformationUpdateResultOK;
        private bool m_bSensorSubscriptionCommOK, m_bSensorSubscriptionResultOK, m_bOperationModeSettingCommOK, m_bOperationModeSettingResultOK;
        private bool m_bJobExecutionProhibitionCommOK, m_bJobExecutionProhibitionResultOK, m_bSequenceCounterControlCommOK, m_bSequenceCounterControlResultOK;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FunctionSettingPage()
        {
            InitializeComponent();
            // The singletons hold references to this page's handlers. Removing them on Unloaded
            // stops a page that has been left from still reacting to USB and communication events.
            Unloaded += (sender, e) => UnregisterEvent();
            m_hUSBConnection.USBDisconnected += OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn += OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff += OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived += OnBeaconReceived;
            m_hZALVEVELComm.ZALVEVELTransactionReceived += OnZALVEVELTransactionReceived;
        }

        /// <summary>
        /// イベントを解除します
        /// </summary>
        private void UnregisterEvent()
        {
            // This must mirror the constructor's list exactly. A handler added there without a
            // matching removal here stays attached after the page unloads.
            m_hUSBConnection.USBDisconnected -= OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn -= OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff -= OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived -= OnBeaconReceived;
            m_hZALVEVELComm.ZALVEVELTransactionReceived -= OnZALVEVELTransactionReceived;
        }

        private void OnUSBDisconnected(object sender, USBConnectionEventArgs e)
        {
            // A USB disconnect is passed straight to DisableWriteAndResetData.
            DisableWriteAndResetData();
        }

        private void OnLoadingScreenOn(object sender, USBConnectionEventArgs e)
        {
            // The USB connection singleton can raise and lower this page's loading screen on its
            // own, not only the page's own load and read paths.
            ShowLoadingScreen(true);
        }

        private void OnLoadingScreenOff(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(false);
        }

        /// <summary>
        /// ビーコン受信: 接続確認 (USB_Action1-3) の後、SettingSelectionPageへ戻る
        /// </summary>
        private void OnBeaconReceived(object sender, BeaconReceivedEventArgs e)
        {
            // A received beacon is handled through the same HandleUSBDisconnection path.
            HandleUSBDisconnection();
        }

        /// <summary>
        /// ローディング画面の表示/非表示
        /// </summary>
        private void ShowLoadingScreen(bool IN_bVisible)
        {
            // The discard drops the returned task, so this method returns at once instead of
            // waiting for the visibility change.
            _ = SetProgressVisibility(IN_bVisible);
        }

        /// <summary>
        /// ツールから機能設定を読み出して画面へ反映する
        /// </summary>
        private void CallLoadData()
        {
            // When the read fails, PopulateData is skipped and the controls keep whatever they
            // showed before.
            if (GetFunctionSettings())
            {
                PopulateData();
            }
        }

        private void LoadData()
        {
            CallLoadData();
        }

        /// <summary>
        /// Operation mode設定要求が通れば全設定を書き込み、値を読み直す
        /// </summary>
        private void CallWrite()
        {
            // Operation mode状態通知[03](問合せ)を送信する
            if (OperationmodeSettingRequest() == false)
            {
                // ShowWriteFailedDlg is async void, so it returns while the dialog is still open.
                // Nothing is written in this case.
                ShowWriteFailedDlg(null);
                return;
            }
            // This runs only after the operation-mode request has succeeded. The reload that
            // follows replaces any edits still on screen with the values the tool reports after
            // the write.
            WriteSetupData();

            // 読込処理を呼び出し、値を最新化する
            CallLoadData();
        }

        /// <summary>
        /// USB機器の選択処理: ControllerIDが異なる
        /// </summary>
        private async void USB_Action1()
        {
            // ShowControllerIdDialog is marshalled onto the UI thread at normal priority, and this
            // method awaits only that dispatch.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, ShowControllerIdDialog);
        }

        private void USB_Action2()
        {
            // USB_Action2 and USB_Action3 only forward to the two LoadSettings variants on the
            // shared USB functions object.
            m_hUSBFunctions.LoadSettings_NotCorrespond();
        }

        private void USB_Action3()
        {
            m_hUSBFunctions.LoadSettings_Correspond();
        }

        /// <summary>
        /// エラーの種類と対応
        /// </summary>
        async private void ShowWriteFailedDlg(string strMessage)
        {
            var dialog = DialogMaker.MakeDialog("[30]機能設定Write失敗通知ダイアログ", DialogType.CONFIRM);
            // Because the method is async void, CallWrite cannot await this dialog.
            await dialog.ShowAsync();
        }
    }
}
