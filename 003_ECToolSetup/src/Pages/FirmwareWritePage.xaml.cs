/*
 * Firmware write screen that shows the device's current firmware versions and writes a chosen .bin
 * file to the device over the ZALVEVEL protocol. On load it subscribes to USB and ZALVEVEL events,
 * then a background task sends a Product Information Upload Request and polls a flag until the
 * reply arrives or the timeout passes. A write sends a reservation request carrying the file's
 * first 32 bytes, then the rest in chunks of up to 100 bytes, then a final update request. Each
 * step waits for its reply. OnZALVEVELTransactionReceived runs on another thread and raises flags
 * under m_objLock_Transaction, and the polling loops read those flags under the same lock.
 * Handlers are removed on unload or back navigation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel.AppExtensions;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using ECToolLibrary;
using ECToolSetup.Codes;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace ECToolSetup.Pages
{
    /// <summary>
    /// ファームウェア書込画面
    /// </summary>
    public sealed partial class FirmwareWritePage : Page
    {
        /// <summary>
        /// Collaborators come from GetInstance, so this page shares their state and event lists
        /// with any other code that calls GetInstance.
        /// </summary>
        private ZALVEVELComm m_hZALVEVELComm;
        private ECToolUSBCommonFunctions m_hUSBFunctions;
        private ECToolUSBConnection m_hUSBConnection;
        private ECToolSetupData m_hSetupData;
        private MultiLanguageSupporter m_hMultiLanguage;
        private ECToolCommonCommFunctions m_hCommonCommFunctions;

        /// <summary>
        /// Holds the dialog this page is currently showing, so OnUSBDisconnected can close it.
        /// USB_Action1 sets it back to null once its dialog is answered.
        /// </summary>
        private ContentDialog m_Dialog;
        /// <summary>
        /// Set by btnBrowseFile_Click and read by Write both for its content and for the name sent
        /// in the reservation request.
        /// </summary>
        private StorageFile m_File;
        /// <summary>
        /// Whole file content read in Write. Bytes 0 to 31 form the header and the rest is sent in
        /// chunks.
        /// </summary>
        private byte[] m_szFileContent;

        // スレッド間の排他制御に使用するオブジェクト
        private object m_objLock_Transaction;
        /// <summary>
        /// Flags 44 to 47 are raised by OnZALVEVELTransactionReceived and polled by Write and
        /// LoadData. Each is cleared before its request is sent, so an earlier reply cannot satisfy
        /// a new wait.
        /// </summary>
        private bool m_bFirmwareUpdateReversationOK;
        private bool m_bFirmwareDownloadRequestOK;
        private bool m_bFirmwareUpdateOK;
        /// <summary>
        /// Set when a Product Information Upload Response has been parsed. LoadData stops waiting
        /// on it.
        /// </summary>
        private bool m_bProductInformationLoaded;
        // 製品情報（Firmware Version グループ）の Version情報。Firmware が複数あれば順に並べる
        private string m_strFirmwareVersion = "";

        public FirmwareWritePage()
        {
            // Every field is assigned before InitializeComponent and the event wiring, so the
            // Loaded handler can use them.
            m_hZALVEVELComm = ZALVEVELComm.GetInstance();
            m_hUSBFunctions = ECToolUSBCommonFunctions.GetInstance();
            m_hUSBConnection = ECToolUSBConnection.GetInstance();
            m_hSetupData = ECToolSetupData.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            m_hCommonCommFunctions = ECToolCommonCommFunctions.GetInstance();
            m_objLock_Transaction = new object();

            InitializeComponent();
            // Events are subscribed in OnFormLoaded rather than here, which pairs each
            // subscription with the removal in OnFormUnloaded.
            Loaded += OnFormLoaded;
            Unloaded += OnFormUnloaded;
        }

        /// <summary>
        /// システム設定選択画面へ、NavigationView で、ハードウェアボタンによる背面遷移を押したときに動作する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnBackRequested(object sender, BackRequestedEventArgs e)
        {
            // Event handlers are removed before leaving, so this page gets no further USB or ZALVEVEL
            // events after navigation.
            UnregisterEvent();
            Frame.Navigate(typeof(SystemSettingSelectionPage));
        }

        /// <summary>
        /// このフォームが生成されたときに実行する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            // イベントを登録する
            m_hUSBConnection.USBConnected += OnUSBConnected;
            // Each of these six subscriptions is matched by a removal in UnregisterEvent. Keep the
            // two lists in step when adding an event.
            m_hUSBConnection.USBDisconnected += OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn += OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff += OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived += OnBeaconReceived;
            m_hZALVEVELComm.ZALVEVELTransactionReceived += OnZALVEVELTransactionReceived;

            // LoadDataメソッドを非同期で実行
            // 非同期処理のバグを回避するため、
            // ConfigureAwait(false)は使用しない
            CallLoadData();
        }

        /// <summary>
        /// このフォームが消えるときに実行する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFormUnloaded(object sender, RoutedEventArgs e)
        {
            UnregisterEvent();
        }

        /// <summary>
        /// イベントを解除する
        /// </summary>
        private void UnregisterEvent()
        {
            // Called from both OnBackRequested and OnFormUnloaded, so it may run twice for one
            // navigation away from the page.
            m_hUSBConnection.USBConnected -= OnUSBConnected;
            m_hUSBConnection.USBDisconnected -= OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn -= OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff -= OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived -= OnBeaconReceived;
            m_hZALVEVELComm.ZALVEVELTransactionReceived -= OnZALVEVELTransactionReceived;
        }

        /// <summary>
        /// USBが接続されたら発行されるビーコン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnBeaconReceived(object sender, BeaconReceivedEventArgs e)
        {
            // 操作パネルとUSBの接続処理を行う
            if (m_hUSBConnection.m_bNeedBeaconReturn)
            {
                // The flag is cleared before the await, so a second beacon that arrives during the
                // device check takes the else branch instead of starting another check. The three
                // USB_Action methods are handed over as callbacks, and the summaries on those
                // methods say when each one applies.
                m_hUSBConnection.m_bNeedBeaconReturn = false;
                // USB機器を２回呼び出して、処理終了
                await m_hUSBConnection.CallCheckUSBDevice(USB_Action1, USB_Action2, USB_Action3, null);

                // 必要情報リセット
                m_hSetupData.ResetData();

                // ビーコンコールバックを実行したスレッドではFrame遷移が失敗するのでUIスレッドで実行
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate()
                {
                    // Leaves this page once the check is done. The setup data was reset just
                    // before, so the next page starts from cleared values.
                    Frame.Navigate(typeof(SettingSelectionPage));
                });
            }
            else
            {
                // A beacon that arrives without a pending return request only resets the
                // connection status and leaves the page as it is.
                m_hUSBConnection.LetResetUSBConnectStatus();
            }
        }

        /// <summary>
        /// MLPのInit処理
        /// </summary>
        /// <returns></returns>
        private async void CallLoadData()
        {
            // Task.Run moves the blocking poll in LoadData off the UI thread. Being async void,
            // callers cannot await the load or see its exceptions.
            await Task.Run(() => LoadData());
        }

        /// <summary>
        /// データ読込処理
        /// </summary>
        private void LoadData()
        {
            // 製品情報を吸い上げ、応答（Firmware Version）を待ってから表示する
            lock (m_objLock_Transaction)
            {
                // Cleared under the lock before the request is sent, so only a response that
                // arrives after this point ends the wait below.
                m_bProductInformationLoaded = false;
            }
            m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) Product Information Upload Request");

            // The wait lasts until the response flag is set or CommonUtil.g_iTimeoutCount seconds
            // have passed, whichever comes first.
            Stopwatch hStopwatch = Stopwatch.StartNew();
            while (true)
            {
                bool bComplete = false;
                lock (m_objLock_Transaction)
                {
                    bComplete = m_bProductInformationLoaded;
                }
                if (bComplete || hStopwatch.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                // Task.Delay(1).Wait() blocks this thread-pool thread for about a millisecond per
                // check. This is acceptable only because LoadData runs inside Task.Run.
                Task.Delay(1).Wait();
            }
            // Runs even after a timeout. The label then shows whatever m_strFirmwareVersion
            // already holds, which is the empty string if no response has ever arrived.
            PopulateData();
        }

        /// <summary>
        /// ボタンが押せるかどうかを切り替える
        /// </summary>
        /// <param name="IN_bEnabled"></param>
        private async void EnableControls(bool IN_bEnabled)
        {
            // Button state can only be changed on the UI thread, so the change is queued through
            // the Dispatcher from whichever thread calls this method.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate ()
            {
                btnWrite.IsEnabled = IN_bEnabled;
                btnBrowseFile.IsEnabled = IN_bEnabled;

            });
        }

        /// <summary>
        /// USB接続することによりコールされる
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void OnUSBConnected(Object o, USBConnectionEventArgs e)
        {
        }

        /// <summary>
        /// ローディング画面をオンにする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoadingScreenOn(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(true);
        }

        /// <summary>
        /// ローディング画面をオフにする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoadingScreenOff(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(false);
        }

        /// <summary>
        /// USB接続を切断することによりコールされる
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private async void OnUSBDisconnected(Object o, USBConnectionEventArgs e)
        {
            // ダイアログを消します。
            if (m_Dialog != null)
            {
                // Hiding the dialog makes its pending ShowAsync return ContentDialogResult.None.
                // USB_Action1 then navigates nowhere and clears m_Dialog.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate ()
                {
                    m_Dialog.Hide();
                });
            }

            // InitDataでm_hSetupDataの情報を設定しているので、InitDataを正常に動作させるためにm_hSetupDataをリセットする
            m_hSetupData.ResetData();

            // ボタンを一時無効にして、ユーザーが押せないようにする。
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate ()
            {
                // Only the write button is disabled here. The browse button stays usable while the
                // device is disconnected.
                btnWrite.IsEnabled = false;
            });
        }

        /// <summary>
        /// 初期構成通信前の処理
        /// </summary>
        private async void USB_Action1()
        {
            // ControllerID情報確認ダイアログをUIスレッドで表示する
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate ()
            {
                // The dialog is stored in m_Dialog so a disconnect during the prompt can close it
                // through OnUSBDisconnected.
                m_Dialog = DialogMaker.MakeDialog("[4]ControllerID情報確認ダイアログ", DialogType.OK_Cancel);
                ContentDialogResult ret = await m_Dialog.ShowAsync();
                // Primary goes to AppSettingPage and Secondary to SettingSelectionPage. Any other
                // result, such as None after Hide, keeps this page.
                if (ret == ContentDialogResult.Primary)
                {
                    Frame.Navigate(typeof(AppSettingPage));
                }
                else if (ret == ContentDialogResult.Secondary)
                {
                    Frame.Navigate(typeof(SettingSelectionPage));
                }

                // Cleared after the answer, so a later disconnect does not try to hide a dialog
                // that is already closed.
                m_Dialog = null;
            });
        }

        /// <summary>
        /// 初期構成通信失敗時の処理
        /// </summary>
        private void USB_Action2()
        {
            // After the fallback settings are loaded, PopulateData refreshes the version label
            // from the last stored value. It does not send a new product information request.
            m_hUSBFunctions.LoadSettings_NotCorrespond();
            PopulateData();
        }

        /// <summary>
        /// 初期構成通信成功時の処理
        /// </summary>
        private void USB_Action3()
        {
            // Same refresh as USB_Action2, but after the settings for a successful initial
            // exchange are loaded.
            m_hUSBFunctions.LoadSettings_Correspond();
            PopulateData();
        }

        /// <summary>
        /// データをセットするメソッド
        /// </summary>
        private async void PopulateData()
        {
            // The label is written on the UI thread, and m_strFirmwareVersion is read under the
            // lock because the receive callback replaces it from another thread.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate ()
            {
                lock (m_objLock_Transaction)
                {
                    lblFirmwareVersion.Text = m_strFirmwareVersion;
                }
            });
        }

        /// <summary>
        /// ローディング中のページが操作されるのを防ぐためのレイヤー開閉
        /// </summary>
        /// <param name="IN_bVisible">trueでバックレイヤーと回転アイコンを表示、falseで両方非表示にする</param>
        private async void ShowLoadingScreen(bool IN_bVisible)
        {
            // ユーザーメッセージが別クラスの
            // スレッドから呼び出されたときにエラー
            // とにかくどのクラスからでも使えるようにする
            // そのためにUIスレッドを呼び出すようにした。
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate() 
            {
                // Visible blocks input with the semi-transparent rectangle and spins the ring.
                // false collapses both, so the two always change together.
                if (IN_bVisible == true)
                {
                    rectSemiTransparency.Visibility = Windows.UI.Xaml.Visibility.Visible;
                    progressring.IsActive = true;
                }
                else if(IN_bVisible == false)
                {
                    rectSemiTransparency.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                    progressring.IsActive = false;
                }
            });
        }

        /// <summary>
        /// ファイル選択ボタンが押下されたら実行される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            picker.ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail;
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder;
            // Only .bin files can be picked. Write treats the first 32 bytes of the file as its
            // header.
            picker.FileTypeFilter.Add(".bin");

            // PickSingleFileAsync returns null when the picker is cancelled, and that null is
            // stored in m_File as well.
            m_File = await picker.PickSingleFileAsync();

            if (m_File != null)
            {
                // Application now has read/write access to the picked file
                try
                {
                    this.txtFilePath.Text = m_File.Path;
                }
                catch (Exception)
                {
                    return;
                }
            }

            string strTest = this.txtFilePath.Text;
        }

        /// <summary>
        /// Writeボタンが押下されたら実行される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            // CallWrite is async void, so the click returns at once and the whole write sequence
            // runs without blocking the handler.
            CallWrite();
        }

        /// <summary>
        /// Writeボタンから呼び出される非同期実行の起点メソッド
        /// </summary>
        private async void CallWrite()
        {
            await Task.Run(() => Write());
        }

        /// <summary>
        /// 実際にWriteを行う場所
        /// </summary>
        private async void Write()
        {
            // Write starts on a thread pool thread, so the dialog and everything after it is
            // queued to the UI thread. Because the dispatched handler returns void, this await
            // finishes when the delegate first yields, not when the write ends.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate ()
            {
                //FirmwareWriteを不用意に複数回実施しないためここで確認を求める
                m_Dialog = DialogMaker.MakeDialog("[22]Firmware書換確認ダイアログ", DialogType.OK_Cancel);
                // OKの場合はFirmware書込みを実行
                ContentDialogResult ret = await m_Dialog.ShowAsync();
                // Only Primary (OK) starts the write. Any other result ends Write without sending
                // anything to the device.
                if (ret == ContentDialogResult.Primary)
                {
                    // UIスレッドに１アクション送ってからアクションしてもらう
                    //ファームアップデート用の非同期処理
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate ()
                    {
                        //ローディング処理
                        ShowLoadingScreen(true);
                        // The whole file is read into memory at once, because it is then sliced
                        // into a 32-byte header and 100-byte chunks.
                        IBuffer buffer = await Windows.Storage.FileIO.ReadBufferAsync(m_File);
                        using (var dataReader = DataReader.FromBuffer(buffer))
                        {
                            m_szFileContent = new byte[dataReader.UnconsumedBufferLength];
                            dataReader.ReadBytes(m_szFileContent);
                        }
                        // The first 32 bytes become the header sent in the reservation request,
                        // and chunked sending below starts at index 32.
                        byte[] szHeader = new byte[32];
                        for (int iHeaderIndex = 0; iHeaderIndex < 32; iHeaderIndex++)
                        {
                            szHeader[iHeaderIndex] = m_szFileContent[iHeaderIndex];
                        }

                        // スレッド間の共有フラグを更新
                        m_bFirmwareUpdateReversationOK = false;
                        // All three step flags are cleared before the first request, so replies
                        // from an earlier write cannot count for this one.
                        m_bFirmwareDownloadRequestOK = false;
                        m_bFirmwareUpdateOK = false;

                        //ファームアップデートリクエスト送信
                        //ヘッダ情報
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Update Reservation Request"][3].m_uValue = (UInt32)m_szFileContent.Length;
                        // Parameter 3 of the reservation request carries the total file length
                        // including the header. For example, a 250-byte file sends 250.
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Update Reservation Request"][3].m_bUseRealValue = true;
                        //送信データ情報
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Update Reservation Request"][4].m_szPacket = szHeader;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Update Reservation Request"][4].m_bUseRealValue = true;
                        //ファイル名
                        string strFileNaneBuff = "";
                        // Names longer than 255 characters are cut to their first 255 characters.
                        // Shorter names are sent unchanged.
                        if (m_File.Name.Length > 255)
                        {
                            strFileNaneBuff = m_File.Name.Substring(0, 255);
                        }
                        else
                        {
                            strFileNaneBuff = m_File.Name;
                        }
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Update Reservation Request"][6].m_strValue = strFileNaneBuff;
                        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Update Reservation Request"][6].m_bUseRealValue = true;
                        // Slots 3, 4 and 6 were set above with m_bUseRealValue = true before this
                        // send, so the request carries the file length, header and name.
                        m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) Firmware Update Reservation Request");

                        // ファームアップデートリクエストの応答コールバックが帰ってくるまで待つ
                        Stopwatch hStopwatch1 = new Stopwatch();
                        // Same wait pattern as in LoadData, but await Task.Delay(1) lets the UI
                        // thread keep running while the reply is polled.
                        hStopwatch1.Start();
                        while (true)
                        {
                            bool bComplete = false;
                            // The flags are set by OnZALVEVELTransactionReceived on another thread, so
                            // reads take the same lock as the writes.
                            lock (m_objLock_Transaction)
                            {
                                bComplete = m_bFirmwareUpdateReversationOK;
                            }

                            if (bComplete || hStopwatch1.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                            {
                                break;
                            }
                            await Task.Delay(1);
                        }

                        // A false flag here means no reservation response arrived before the
                        // timeout. The failure dialog is shown and nothing further is sent.
                        if (!m_bFirmwareUpdateReversationOK)
                        {
                            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate ()
                            {
                                // ファームアップデート失敗確認ダイアログ
                                ContentDialogResult retFail = await DialogMaker.MakeDialog("[24]Firmwareの書換失敗通知ダイアログ", DialogType.OK).ShowAsync();
                                if (retFail == ContentDialogResult.Primary)
                                {
                                    //ローディングも止めます
                                    ShowLoadingScreen(false);
                                }
                            });
                            return;
                        }

                        // 100データ単位で分割して送信 開始
                        int iIndex = 32;
                        // Example for a 250-byte file: the chunks are bytes 32 to 131, 132 to 231
                        // and 232 to 249 (100, 100 and 18 bytes). The remaining counts sent are
                        // 118, 18 and 0. A fourth pass collects nothing and leaves the loop.
                        while (true)
                        {
                            // 100データを準備 開始
                            List<byte> szSendData = new List<byte> { };
                            int iCounter = 0;
                            // Up to 100 bytes are taken starting at iIndex. The loop stops early
                            // once iIndex reaches the file length, so the last chunk can be
                            // shorter.
                            for (iCounter = 0; iCounter < 100; iCounter++)
                            {
                                // 送信データ終了
                                if (iIndex == m_szFileContent.Length)
                                {
                                    break;
                                }

                                szSendData.Add(m_szFileContent[iIndex]);
                                iIndex++;
                            }
                            // 100データを準備 終了

                            // データ送信
                            if (szSendData.Count > 0)
                            {
                                // 送りきれなかったデータ数： 全データ数 - 送ったデータ数
                                UInt32 uSendData = (uint)m_szFileContent.Length - (uint)iIndex;
                                // ファームアップデートダウンロードリクエスト送信
                                //アドレス情報
                                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Download Request"][3].m_uValue = uSendData;
                                // Parameter 3 carries the bytes still left after this chunk,
                                // because iIndex has already moved past the chunk. Parameter 4
                                // carries the chunk size, and parameter 5 carries the chunk bytes.
                                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Download Request"][3].m_bUseRealValue = true;
                                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Download Request"][4].m_uValue = (uint)szSendData.Count;
                                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Download Request"][4].m_bUseRealValue = true;
                                //送信データ情報
                                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Download Request"][5].m_szPacket = szSendData.ToArray();
                                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Firmware Download Request"][5].m_bUseRealValue = true;
                                // 応答待ちはチャンク毎なので、送信前にフラグを戻す
                                m_bFirmwareDownloadRequestOK = false;
                                // Each chunk is sent only after the previous one's Download
                                // Response has arrived, so at most one chunk is waiting for a
                                // reply at a time.
                                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) Firmware Download Request");

                                // ファームアップデートダウンロードリクエストの応答コールバックが帰ってくるまで待つ
                                Stopwatch hStopwatch2 = new Stopwatch();
                                hStopwatch2.Start();
                                while (true)
                                {
                                    bool bComplete = false;
                                    lock (m_objLock_Transaction)
                                    {
                                        bComplete = m_bFirmwareDownloadRequestOK;
                                    }

                                    if (bComplete || hStopwatch2.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                                    {
                                        break;
                                    }
                                    await Task.Delay(1);
                                }
                                hStopwatch2 = null;
                                // A chunk with no reply before the timeout ends the loop. The
                                // check below then reports the failure.
                                if (!m_bFirmwareDownloadRequestOK)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // An empty chunk means every byte after the header has been sent.
                                // If the file had no bytes past the header, no chunk was ever
                                // sent, so the flag is still false and the failure dialog is
                                // shown.
                                break;
                            }
                        }
                        // 分割して送信 終了
                        if (!m_bFirmwareDownloadRequestOK)
                        {
                            // The loading layer is removed only when the user presses OK. Either
                            // way, Write returns without sending the Firmware Update Request.
                            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate ()
                            {
                                // ファームアップデート失敗確認ダイアログ
                                ContentDialogResult retFail = await DialogMaker.MakeDialog("[24]Firmwareの書換失敗通知ダイアログ", DialogType.OK).ShowAsync();
                                if (retFail == ContentDialogResult.Primary)
                                {
                                    //ローディングも止めます
                                    ShowLoadingScreen(false);
                                }
                            });

                            return;
                        }

                        // ファームアップデート実施
                        //送信データ情報が無い
                        m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) Firmware Update Request");

                        // ファームアップデートリクエストの応答コールバックが帰ってくるまで待つ
                        Stopwatch hStopwatch3 = new Stopwatch();
                        // The update request carries no data of its own. Completion is signalled
                        // only by a Firmware Update Response setting m_bFirmwareUpdateOK.
                        hStopwatch3.Start();
                        while (true)
                        {
                            bool bComplete = false;
                            lock (m_objLock_Transaction)
                            {
                                bComplete = m_bFirmwareUpdateOK;
                            }

                            if (bComplete || hStopwatch3.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                            {
                                break;
                            }
                            await Task.Delay(1);
                        }

                        // A false flag here means no update response arrived before the timeout.
                        // The device already holds every chunk at this point.
                        if (!m_bFirmwareUpdateOK)
                        {
                            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate ()
                            {
                                // ファームアップデート失敗確認ダイアログ
                                ContentDialogResult retFail = await DialogMaker.MakeDialog("[24]Firmwareの書換失敗通知ダイアログ", DialogType.OK).ShowAsync();
                                if (retFail == ContentDialogResult.Primary)
                                {
                                    //ローディングも止めます
                                    ShowLoadingScreen(false);
                                }
                            });

                            return;
                        }

                        // Success is reported only after all three replies have arrived, in order:
                        // reservation, every chunk, then update.
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate ()
                        {
                            // ファームアップデート完了確認ダイアログ
                            ContentDialogResult retFinish = await DialogMaker.MakeDialog("[23]Firmwareの書換完了通知ダイアログ", DialogType.OK).ShowAsync();
                            if (retFinish == ContentDialogResult.Primary)
                            {
                                //ローディングも止めます
                                ShowLoadingScreen(false);
                                // Reloads product information so the label shows the version the
                                // device reports after the update.
                                CallLoadData();
                            }
                        });
                    });
                }
            });
        }

        /// <summary>
        /// FwWriteを受信した事を表すイベント(CallBack)
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void OnZALVEVELTransactionReceived(Object o, ZALVEVELEventArgs e)
        {
            // Stays null unless a Product Information Upload Response appears in this event, which
            // keeps unrelated events from changing the stored version.
            List<string> listFirmwareVersion = null;
            foreach (ECTool_ReadResult ReadResult in e.m_listReadResult)
            {
                // The list is created on any result of this command, even one with no version
                // entries. Such a response still ends LoadData's wait, but with an empty string.
                if (ReadResult.m_strCommandName == "(ZALVEVEL システム仕様) Product Information Upload Response")
                {
                    // Version情報1, 2 ... (one per firmware); the loaded flag is raised after the whole response
                    listFirmwareVersion = listFirmwareVersion ?? new List<string>();
                    // Only entries in the Firmware Version group whose name starts with Version情報
                    // are kept, in the order they arrive. For example, 1.00 and 2.01 become "1.00,
                    // 2.01".
                    if (ReadResult.m_strGroupName == "Firmware Version" && ReadResult.m_strName.StartsWith("Version情報"))
                    {
                        listFirmwareVersion.Add(ReadResult.m_strData);
                    }
                }
                // 全角文字
                if (ReadResult.m_strCommandName == "(ZALVEVEL システム仕様) Firmware Update Reservation Response")
                {
                    // Each reply flag is set under the lock that the polling loops in Write and
                    // LoadData use for their reads.
                    lock (m_objLock_Transaction)
                    {
                        m_bFirmwareUpdateReversationOK = true;
                    }
                }
                else if (ReadResult.m_strCommandName == "(ZALVEVEL システム仕様) Firmware Download Response")
                {
                    lock (m_objLock_Transaction)
                    {
                        m_bFirmwareDownloadRequestOK = true;
                    }
                }
                else if (ReadResult.m_strCommandName == "(ZALVEVEL システム仕様) Firmware Download Cancel Response")
                {
                    // A cancel response takes the lock but changes no flag, so it does not end any
                    // of the waits in Write.
                    lock (m_objLock_Transaction)
                    {

                    }
                }
                else if (ReadResult.m_strCommandName == "(ZALVEVEL システム仕様) Firmware Update Response")
                {
                    lock (m_objLock_Transaction)
                    {
                        m_bFirmwareUpdateOK = true;
                    }
                }
            }
            if (listFirmwareVersion != null)
            {
                lock (m_objLock_Transaction)
                {
                    // The joined text and the loaded flag are updated in one locked block, so
                    // LoadData never sees the flag set before the text is ready.
                    m_strFirmwareVersion = string.Join(", ", listFirmwareVersion);
                    m_bProductInformationLoaded = true;
                }
            }
        }

        /// <summary>
        /// スクロールバーの有無をチェックする処理
        /// スクロールバー検出は、サイズ変更毎にしないといけないので、サイズ変更イベントで呼び出す。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs on every size change so the scroll bar check matches the current page size.
            ECToolLibrary.CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize,scrollViewer);

        }
    }
}
