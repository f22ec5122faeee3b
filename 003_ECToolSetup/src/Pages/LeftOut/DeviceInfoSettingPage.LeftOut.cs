// Left out of the build (ECToolSetup.csproj: <Compile Remove="src\Pages\LeftOut\**" />).
// DeviceInfoSettingPage members that need parts of another product which exist nowhere in this repository,
// kept here unchanged from their fragments. See README "Left out of the build".
// Usings of namespaces that exist nowhere, from DeviceInfoSetting.xaml.cs, DeviceInfoSettingPage.2.xaml.cs and .4.xaml.cs:
using ECToolSetup.Resources;
using ECToolLibrary.Models.Setting;
using ECToolSetup.Common;
using ECToolSetup.UserControls;
using ECToolLibrary.ECTool.Define;
using ECToolLibrary.Components.BLE;
using ECToolLibrary.ECTool.DataBase;
using ECToolLibrary.Components.PC;
using ECToolLibrary.ECTool;
using ECToolLibrary.ECTool.Comm;
using ECToolLibrary.ECTool.Utility;
using ECToolLibrary.Components.Serival;
using ECToolSetup.Models;

namespace ECToolSetup.Pages
{
    public sealed partial class DeviceInfoSettingPage : Page
    {
        // From DeviceInfoSetting.xaml.cs: m_hSerial_PortEnumComplete: needs m_hSerial (a serial port enumerator with IsLinked/PortEnumComplete), which exists nowhere.
        /// <summary>
        /// ポート列挙完了通知イベント
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private async void m_hSerial_PortEnumComplete(object source, EventArgs e)
        {
            // Waits two seconds after enumeration before checking the link, and reloads only when
            // a port is linked; the dialog below is shown whether or not that happened.
            await Task.Delay(2000);
            if (m_hSerial.IsLinked)
            {
                LoadData();
            }

            // DispatchedHandler returns void, so the async lambda runs fire-and-forget: this await
            // ends once the dialog starts showing, not when the user closes it, and CallLoadData
            // runs later only if the primary button is chosen.
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
            new DispatchedHandler(async () =>
            {
                //設定情報発信結果ダイアログ
                if (await DialogMaker.MakeDialog("[13]デバイス情報設定失敗通知ダイアログ", DialogType.OK).ShowAsync() == ContentDialogResult.Primary)
                {
                    CallLoadData();
                }
            }
            ));
        }

        // From DeviceInfoSettingPage.3.xaml.cs: _Update: calls the camera product's Write() (below).
        // UIからデータを更新し、それをAppDataに書き込む
        void _Update()
        {
            //システムコンフィグ
            Write();
        }

        // From DeviceInfoSettingPage.4.xaml.cs: BtnWrite_OnClick: needs SetDeviceInfo and BLEMAP_Communicate (a BLE "MAP" of another product).
        async void BtnWrite_OnClick(object sender, RoutedEventArgs e)
        {
            // A dialog still open from earlier is hidden on the UI thread before the exchange
            // starts.
            if (m_Dialog is not null)
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => m_Dialog.Hide());
            }

            // Setup data is reset and the controls disabled before the exchange, and they stay
            // disabled until SetDeviceInfo has run on the UI thread.
            m_hSetupData.ResetData();

            EnableControls(false);

            // The exchange runs on a thread-pool thread so the UI stays responsive; any exception
            // it throws is rethrown at this await.
            await Task.Run(BLEMAP_Communicate);

            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => SetDeviceInfo());

            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => EnableControls(true));
        }

        // From DeviceInfoSettingPage.4.xaml.cs: BLEMAP_Communicate: needs m_hMAP, a BLE "MAP" of another product.
        /// <summary>
        /// Runs off the UI thread through Task.Run. It must not touch page controls directly.
        /// </summary>
        void BLEMAP_Communicate()
        {
            m_hMAP.Communicate(true);
        }

        // From DeviceInfoSettingPage.6.xaml.cs: OnClick_ButtonLoadWlan, Proc_ExportEvent, OnClick_ButtonLoadConfig, Proc_ImportEvent: another product's backup/restore (ExecExportBackup, ExecImportRestore, DeviceIO.ImportConfigSet, WLANCfg, CommonUtil.g_szExportWorkDir/g_szImportWorkDir/g_szRegDeviceInfoConfigFileFormat1st(Detail)/FileIsExistsOrNot); the built .cfg export/import is DeviceInfoSetting.xaml.cs's.
        /// <summary>
        /// 設定ファイルEXPORTボタンクリック時イベントハンドラ
        /// </summary>
        private async void OnClick_ButtonLoadWlan(object sender, RoutedEventArgs e)
        {
            // The chosen name picks the source: a file of that name must already exist in the
            // export work folder, and it is copied to the chosen location, overwriting any file
            // there.
            Windows.Storage.Pickers.FileSavePicker picker = new Windows.Storage.Pickers.FileSavePicker();
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;
            picker.FileTypeChoices.Add(CommonUtil.g_szRegDeviceInfoConfigFileFormat1st, new List<string> { CommonUtil.g_szRegDeviceInfoConfigFileFormat1stDetail });

            StorageFile file = await picker.PickSaveFileAsync();
            // Null means the picker was cancelled; nothing is copied and no dialog is shown.
            if (file == null)
            {
                return;
            }

            string szTargetPath = CommonUtil.g_szWorkPath + "/" + CommonUtil.g_szExportWorkDir + "/" + file.Name;
            // With no file of that name in the export work folder, the export-failure dialog is
            // shown instead and nothing is written.
            if (CommonUtil.FileIsExistsOrNot(szTargetPath))
            {
                // ファイルが見つかった
                // ファイルコピー処理
                File.Copy(szTargetPath, file.Path, true);
                // The loading screen is hidden on both branches before the dialog is awaited.
                ShowLoadingScreen(false);
                ContentDialog dialog = DialogMaker.MakeDialog("[14]デバイス情報Export完了通知ダイアログ", DialogType.INFO);
                await dialog.ShowAsync();

            }
            else
            {
                // ファイルが見つからない
                ShowLoadingScreen(false);
                ContentDialog dialog = DialogMaker.MakeDialog("[12]デバイス情報Export失敗通知ダイアログ", DialogType.INFO);
                await dialog.ShowAsync();
            }
        }

        /// <summary>
        /// Exportイベント発生時処理
        /// </summary>
        private async void Proc_ExportEvent()
        {
            // Async void: the backup runs on a thread-pool thread, its result is discarded, and
            // callers cannot await its completion or catch its exceptions.
            await Task.Run(ExecExportBackup);
        }

        /// <summary>
        /// ボタン設定ファイル読込クリック時イベントハンドラ
        /// </summary>
        private async void OnClick_ButtonLoadConfig(object sender, RoutedEventArgs e)
        {

            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;
            // Only files whose extension matches the format's detail string are offered.
            picker.FileTypeFilter.Add(CommonUtil.g_szRegDeviceInfoConfigFileFormat1stDetail);

            StorageFile file = await picker.PickSingleFileAsync();
            if (file == null)
            {
                return;
            }

            // The picked file keeps its name inside the import work folder.
            string szFileName = file.Name;

            // XMLファイルをタブレット内にコピーする
            // ファイルコピー処理
            String szOutputPath = CommonUtil.g_szWorkPath + @"\" + CommonUtil.g_szImportWorkDir + @"\" + szFileName;
            // Overwrites any earlier copy of the same name. The loading screen shown next is
            // hidden by Proc_ImportEvent on each of its paths.
            File.Copy(file.Path, szOutputPath, true);

            // ローディング表示
            ShowLoadingScreen(true);

            // 取引処理を実行
            await Proc_ImportEvent();
        }

        /// <summary>
        /// Import イベント発生時処理
        /// </summary>
        private async Task Proc_ImportEvent()
        {
            // Two stages: the restore runs first on a thread-pool thread, and only its success
            // leads on to applying the configuration set from the import work folder.
            bool bRet = await Task.Run(ExecImportRestore);

            if (!bRet)
            {
                // Hidden before the dialog is dispatched; as the lambda is async void, the
                // dispatcher call returns once the dialog is showing, not when it closes.
                ShowLoadingScreen(false);

                // ダイアログ表示
                await Dispatcher.RunAsync(
                    Windows.UI.Core.CoreDispatcherPriority.Normal,
                    async () =>
                    {
                        ContentDialog dia = DialogMaker.MakeDialog("[16]デバイス情報Import失敗通知ダイアログ", DialogType.INFO);
                        await dia.ShowAsync();
                    }
                );
                return;
            }

            // ローディング非表示
            ShowLoadingScreen(false);

            WLANCfg cfg;
            // cfg receives the parsed set through the out argument inside the lambda; the loading
            // screen is already hidden while this second stage runs.
            bool bExec = await Task.Run(() => { return DeviceIO.ImportConfigSet(CommonUtil.g_szWorkPath + @"\" + CommonUtil.g_szImportWorkDir, out cfg); });
            if (bExec)
            {
                await Dispatcher.RunAsync(
                    Windows.UI.Core.CoreDispatcherPriority.Normal,
                    async () =>
                    {
                        ContentDialog dia = DialogMaker.MakeDialog("[13]デバイス情報Import完了通知ダイアログ", DialogType.INFO);
                        await dia.ShowAsync();
                    }
                );
            }
            else
            {
                // ダイアログ表示
                await Dispatcher.RunAsync(
                    Windows.UI.Core.CoreDispatcherPriority.Normal,
                    async () =>
                    {
                        ContentDialog dia = DialogMaker.MakeDialog("[16]デバイス情報Import失敗通知ダイアログ", DialogType.INFO);
                        await dia.ShowAsync();
                    }
                );
            }
        }

        // From DeviceInfoSettingPage.xaml.cs: Write, FailedDialog, _Write: a camera/key product (m_listport, m_hECTools, m_hZALVEVELTransactionReceiver, CheckingCameraConnectionPage, EcToolLib, CallPrepare, m_bDevice_DeviceReady, btnNext/btnBack/errorText/successText, ECToolSetupData m_uModel...m_uLanguage).
        private async void Write()
        {
            // i counts positions in m_listport, not port numbers, so device names follow the list
            // order.
            int i = 0;
            // 各ポートの機器に連番の機器名を書込む
            foreach (int port in m_listport)
            {
                // Pauses one second before each device's write, spacing successive ZALVEVEL
                // transactions.
                await Task.Delay(1000);
                // Each device's control is cleared, bound to its port and then named from its
                // position with three digits: position plus one for ports 0 to 7, position plus
                // two above that, so position 0 on port 3 gives "UC001" and position 2 on port 8
                // gives "UC004".
                m_hECTools[port].ECControl.m_strDeviceName = "";
                m_hECTools[port].ECControl.m_port = port;
                // ポート0～7に「UC」を設定
                if (port <= 7)
                {
                    m_hECTools[port].ECControl.m_strDeviceName = "UC" + (i + 1).ToString("D3");
                }
                // ポート8～15に「UC」を設定
                else
                {
                    m_hECTools[port].ECControl.m_strDeviceName = "UC" + (i + 2).ToString("D3"); ;
                }
                // The same model, firmware, status, PIN and language values from m_hSetupData are
                // set on every device in the list.
                m_hECTools[port].ECControl.m_uModel = m_hSetupData.m_uModel;
                m_hECTools[port].ECControl.m_uFirmverHigher = m_hSetupData.m_uFirmverHigher;
                m_hECTools[port].ECControl.m_uFirmverLower = m_hSetupData.m_uFirmverLower;
                m_hECTools[port].ECControl.m_uSVSStatus = m_hSetupData.m_uSVSStatus;
                m_hECTools[port].ECControl.m_uDeviceLinkResistanceStatus = m_hSetupData.m_uDeviceLinkResistanceStatus;
                m_hECTools[port].ECControl.m_ArrMorCamPIN = m_hSetupData.m_ArrMorCamPIN;
                m_hECTools[port].ECControl.m_uLanguage = m_hSetupData.m_uLanguage;

                // MLPトランザクション送信
                if (m_hZALVEVELTransactionReceiver[port].WriteData == true)
                {
                    // Only receivers flagged with WriteData send their data; the others keep the
                    // new values on their ECControl without a send here.
                    await m_hZALVEVELTransactionReceiver[port].SaveData();
                }
                // カメラ接続確認ページを表示
                this.Frame.Navigate(typeof(CheckingCameraConnectionPage));
                // The page navigation above runs inside the loop, once per port, before the
                // counter advances.
                i++;
            }
        }

        /// <summary>
        /// Two passes: first it waits for every port's write result in list order, then reports
        /// each failed port, so no message appears until all ports have finished.
        /// </summary>
        private async void FailedDialog()
        {
            foreach (int port in m_listport)
            {
                var task = m_hZALVEVELTransactionReceiver[port].WaitZALVEVELWriteSucceeded(errorText);
                await task;
            }

            foreach (int port in m_listport)
            {
                if (m_hZALVEVELTransactionReceiver[port].bZALVEVELWriteResult == false)
                {
                    await errorText.ShowMessageAsync(EcToolLib.ECTool_GetErrorMessage(EcToolLib.MEDECTOOLE_ERROR_FAILED));
                }
            }
            // Next and Back are enabled only when the success text is showing; otherwise they keep
            // their current state.
            if (successText.Visibility == Visibility.Visible)
            {
                btnNext.IsEnabled = true;
                btnBack.IsEnabled = true;
            }
        }

        private async void _Write()
        {
            // Async void, so the caller resumes at this first await; the 100 ms delay comes before
            // any button state changes.
            await Task.Delay(100);

            bool error;
            
            // Only the first entry's connection state decides between writing and merely waiting
            // on results.
            if (m_hECTools[0].Connecting == true)
            {
                // データ送信中は「Next」「戻る」を使用不可とする
                btnNext.IsEnabled = false;
                btnBack.IsEnabled = false;

                // データ書込
                Write();

                // Write is async void and returns at its first delay, so its per-port writes, one
                // second apart, carry on during this fixed 30-second wait; the re-read below does
                // not otherwise wait for them.
                await Task.Delay(30000);

                // データ書込後に機器情報を再取得
                CallPrepare();

                // 取得完了を待つ
                await Task.Delay(5000);

                // error only marks that the per-port waits have run, so they happen at most once.
                error = false;

                // 全て取得完了するまで続ける
                while (m_bDevice_DeviceReady == false)
                {
                    // Polls every five seconds; the waits inside run only in the pass where the
                    // ready flag turned true during this delay, after which the loop ends. If the
                    // flag is already true when the loop is reached, the body never runs and no
                    // per-port wait happens.
                    await Task.Delay(5000);

                    if ((m_bDevice_DeviceReady == true) && (error == false))
                    {
                        error = true;
                        foreach (int port in m_listport)
                        {
                            var task = m_hZALVEVELTransactionReceiver[port].WaitZALVEVELWriteSucceeded(errorText);
                            await task;
                        }
                        await Task.Delay(5000);
                    }
                }
            }
            else
            {
                // With no connection, nothing is written; it only waits for each port's result, in
                // list order.
                foreach (int port in m_listport)
                {
                    var task = m_hZALVEVELTransactionReceiver[port].WaitZALVEVELWriteSucceeded(errorText);
                    await task;
                }
            }

            // Every failed port gets its own message, shown one after another.
            foreach (int port in m_listport)
            {
                if (m_hZALVEVELTransactionReceiver[port].bZALVEVELWriteResult == false)
                {
                    await errorText.ShowMessageAsync(EcToolLib.ECTool_GetErrorMessage(EcToolLib.MEDECTOOLE_ERROR_SUCCESS));
                }
            }

            // Next and Back come back only while the error text is visible; otherwise their state
            // is left unchanged.
            if (errorText.Visibility == Visibility.Visible)
            {
                btnNext.IsEnabled = true;
                btnBack.IsEnabled = true;
            }
        }

        // From DeviceInfoSettingPage.xaml.cs: _WriteNetwork: the same camera/key product.
        private async void _WriteNetwork()
        {
            
            // Ports are handled strictly one after another: each connected port is written and
            // fully awaited before the next starts.
            foreach (int port in m_listport)
            {
                if (m_hECTools[port].Connecting == true)
                {
                    // データ送信中は「Next」「戻る」「書込」を使用不可とする
                    btnNext.IsEnabled = false;
                    btnBack.IsEnabled = false;
                    // btnWriteNetwork is disabled here but not re-enabled anywhere in this method.
                    btnWriteNetwork.IsEnabled = false;

                    // ネットワーク書込
                    await m_hZALVEVELTransactionReceiver[port].SaveNetworkData();

                    // データ送信完了を待つ…
                    var task = m_hZALVEVELTransactionReceiver[port].WaitZALVEVELNetworkWriteSucceeded(errorText);
                    await task;

                    // The result flag is checked right after this port's own wait, so a failure is
                    // reported before the next port is written.
                    if (m_hZALVEVELTransactionReceiver[port].bZALVEVELWriteResult == false)
                    {
                        await errorText.ShowMessageAsync(EcToolLib.ECTool_GetErrorMessage(EcToolLib.MEDECTOOLE_ERROR_FAILED));
                    }

                    if (errorText.Visibility == Visibility.Visible)
                    {
                        btnNext.IsEnabled = true;
                        btnBack.IsEnabled = true;
                    }
                }
                else
                {
                    // An unconnected port is not written; its ordinary write result is still
                    // awaited, which holds up the ports after it.
                    var task = m_hZALVEVELTransactionReceiver[port].WaitZALVEVELWriteSucceeded(errorText);
                    await task;
                }
            }
        }

        // From DeviceInfoSettingPage.xaml.cs: btnExport_Click, btnImport_Click: the same camera/key product (TSV_Export, static ECTool, PutInstructionText, btnLoadData, m_strLogPath, m_strErrorCause); the built .cfg export/import is DeviceInfoSetting.xaml.cs's.
        // エクスポートボタンおしたときの処理
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // One TSV_Export collects the files from every port and from the receiver, so later
            // steps see them all through FilesErrorLog.
            TSV_Export log = new TSV_Export();
            bool hasError = false;

            // (先頭ポートに接続できなかった場合はエクスポートボタンを無効化)
            if (!m_hECTools[0].Connecting)
            {
                // Without a connection on the first entry the button is disabled and the handler
                // returns; nothing else here enables it again on that path.
                btnExport.IsEnabled = false;
                return;
            }
            PutInstructionText("ログのエクスポートを開始しました。", "Log export has started");

            // Every action button is disabled for the whole export and restored at the end of the
            // handler.
            btnExport.Content = "エクスポート中";
            btnExport.IsEnabled = false;
            btnNext.IsEnabled = false;
            btnWrite.IsEnabled = false;
            btnBack.IsEnabled = false;

            // デバイスのエラー情報を取得
            foreach (int port in m_listport)
            {
                var task = m_hZALVEVELTransactionReceiver[port].SaveToFile_ErrorLog(errorText, log);
                await task;

                // Accumulates with OR, so one port returning a non-empty string marks the whole
                // run as having errors; task.Result is read only after the await, so it does not
                // block.
                hasError = hasError || !String.IsNullOrEmpty(task.Result);
                PutInstructionText("", "", "デバイスの処理を終了しました。", "Device processing has been completed");
            }

            // 受信機のエラー情報を取得
            var task2 = log.SaveAsErrorLog(null);
            // The receiver's log is gathered after all ports, into the same collector.
            await task2;
            PutInstructionText("", "", "受信機の処理を終了しました。", "Receiver processing has been completed");

            // 収集したログを開く
            if (!hasError)
            {
                // The log is opened only when no port reported an error and at least one file was
                // collected.
                if (log.FilesErrorLog.Count() != 0)
                {
                    PutInstructionText("", "", "ログのエクスポート完了しました。", "Log export has been completed");
                    await log.OpenErrorLog(ECTool.m_savePath);
                }
            }

            // Runs on every path, so the files listed in FilesErrorLog are removed once the
            // handler gets here, whether or not they were opened.
            foreach (var openPath in log.FilesErrorLog)
            {
                if (File.Exists(openPath))
                {
                    File.Delete(openPath);
                }
            }

            btnExport.Content = "エクスポート";
            btnExport.IsEnabled = true;
            btnNext.IsEnabled = true;
            btnWrite.IsEnabled = true;
            btnBack.IsEnabled = true;
        }

        // インポートボタンおしたときの処理
        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // FileOpenPicker
            var filePicker = new Windows.Storage.Pickers.FileOpenPicker();
            filePicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder;
            filePicker.ViewMode = Windows.Storage.Pickers.PickerViewMode.List;
            // Only .tsv files are offered; a cancelled picker leaves file null.
            filePicker.FileTypeFilter.Add(".tsv");
            StorageFile file = await filePicker.PickSingleFileAsync();

            // アプリケーションのローカルフォルダを取得
            var AppFolder = Windows.Storage.ApplicationData.Current.LocalFolder;
            // ローカルフォルダ内のインポート用フォルダを取得
            var folder = await AppFolder.GetFolderAsync(ECTool.m_logPath_Setup);

            // フォルダ内の古いファイルを削除
            var oldFiles = await folder.GetFilesAsync();
            // Old files are removed before the cancel check below, so cancelling the picker still
            // empties the import folder.
            foreach (var oldfile in oldFiles)
            {
                await oldfile.DeleteAsync();
            }

            // 選択したファイルをフォルダに保存
            if (file != null)
            {
                await file.CopyAsync(folder);
                // The stored path names the copy inside the import folder, not the picked
                // original.
                m_hSetupData.m_strLogPath = Path.Combine(folder.Path, file.Name);


                Debug.WriteLine("インポートするファイルのパス ：" + m_hSetupData.m_strLogPath);
            }
            else
            {
                return;
            }

            string strData = "";

            // With the first entry connected, it first waits for every port's pending write and
            // reports failures before importing.
            if (m_hECTools[0].Connecting == true)
            {
                // データ送信中は各ボタンを使用不可とする
                btnNext.IsEnabled = false;
                btnBack.IsEnabled = false;
                btnWrite.IsEnabled = false;
                btnExport.IsEnabled = false;
                btnImport.IsEnabled = false;

                foreach (int port in m_listport)
                {
                    var task = m_hZALVEVELTransactionReceiver[port].WaitZALVEVELWriteSucceeded(errorText);
                    await task;
                }

                foreach (int port in m_listport)
                {
                    if (m_hZALVEVELTransactionReceiver[port].bZALVEVELWriteResult == false)
                    {
                        await errorText.ShowMessageAsync(EcToolLib.ECTool_GetErrorMessage(EcToolLib.MEDECTOOLE_ERROR_SUCCESS));
                    }
                }

                if (errorText.Visibility == Visibility.Visible)
                {
                    btnNext.IsEnabled = true;
                    btnBack.IsEnabled = true;
                    btnWrite.IsEnabled = true;
                    btnExport.IsEnabled = true;
                    btnImport.IsEnabled = true;
                }
            }

            // データ送信中は各ボタンを使用不可とする
            btnNext.IsEnabled = false;
            // These disables run on every path through here, undoing any re-enable done in the
            // branch above.
            btnBack.IsEnabled = false;
            btnWrite.IsEnabled = false;
            btnExport.IsEnabled = false;
            btnImport.IsEnabled = false;

            // データ書込
            strData = m_hECTools[0].Import(m_hSetupData);
            // A non-empty error cause stops the import and re-enables every button, btnLoadData
            // included.
            if (!string.IsNullOrEmpty(m_hSetupData.m_strErrorCause))
            {
                PutInstructionText("鍵設定ファイルに不正なデータがあったため、インポートを中止しました。", "The import was stopped because there was invalid data in the key setting file.");
                ECTool.ERROR_BOX_PARTS(m_hSetupData.m_strErrorCause, m_hSetupData.m_strErrorCause);
                btnLoadData.IsEnabled = true;
                btnNext.IsEnabled = true;
                btnBack.IsEnabled = true;
                btnWrite.IsEnabled = true;
                btnExport.IsEnabled = true;
                btnImport.IsEnabled = true;
                return;
            }

            // Success is recognized by the substring "Complete" anywhere in the returned text; on
            // this path and on the failure path below, the buttons disabled above are left
            // disabled.
            if (strData.Contains("Complete"))
            {
                PutInstructionText("設定ツールから鍵設定ファイルへのインポートが完了しました。", "Import from setting tool to key setting file has been completed");
                return;
            }
            else
            {
                PutInstructionText("鍵設定ファイルが設定ツールに正常にインポートされませんでした。", "Key setting file was not imported to setting tool normally.");
                ECTool.ERROR_BOX_PARTS(strData, strData);
                return;
            }
        }

        // From DeviceInfoSettingPage.xaml.cs: IssueID: the same camera/key product (static ECTool, KeyPair_KeyOut); the built IssueID issues the device ID.
        private async void IssueID()
        {
            // The folder sits under the current directory; CreateDirectory does nothing when it
            // already exists, so a second call reuses it. The generator is awaited before
            // KeyPair_KeyOut starts copying.
            string loadpath = Path.Combine(ECTool.GetCurrentDirectory(), ECTool.SW0802);

            Directory.CreateDirectory(loadpath);

            // パスワード生成ツールを実行
            await ECTool.StartProcessAsync(loadpath, ECTool.GeneratePassword);
  
            // KeyPair.keyファイルをローカルファイルにコピー
            await KeyPair_KeyOut(loadpath);
        }
    }
}
