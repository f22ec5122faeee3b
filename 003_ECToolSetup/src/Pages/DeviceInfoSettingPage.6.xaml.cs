using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Windows.Storage;
using ECToolLibrary;

namespace ECToolSetup.Pages
{
    /// <summary>
    /// デバイス情報設定ページ
    /// </summary>
    public sealed partial class DeviceInfoSettingPage : Page
    {
        #region メソッド
        /// <summary>
        /// 起動時設定ファイル読込ボタンクリック時イベントハンドラ
        /// </summary>
        private async void OnClick_ButtonReady(object sender, RoutedEventArgs e)
        {
            // Both flags are cleared before the background task starts, so a result left over from
            // an earlier click cannot count as success for this one.
            m_bSystemConfigurationCommOK = false;
            m_bSystemConfigurationResultOK = false;

            // 起動時設定ファイル読込引用通信
            Task tsk = new Task(EnqSystemConfiguration);
            tsk.Start();

            Stopwatch stw = new Stopwatch();
            stw.Start();
            while (true)
            {
                bool bCommOK;
                // The comm flag is written by the background task, so it is read under the same
                // lock that task is expected to use. The loop polls every millisecond without
                // blocking the UI thread.
                lock (m_objLock_Transaction)
                {
                    bCommOK = m_bSystemConfigurationCommOK;
                }
                if (bCommOK)
                {
                    break;
                }

                TimeSpan ts = stw.Elapsed;
                // The wait ends when the task reports completion or when
                // CommonUtil.g_iTimeoutCount seconds have passed. With a value of 10, a device
                // that never answers is given up on after about 10 seconds.
                if (ts.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                await Task.Delay(1);
            }

            // A timeout leaves the comm flag false, so the timeout case and a reply that reports
            // failure both take this branch.
            if (!m_bSystemConfigurationCommOK || !m_bSystemConfigurationResultOK)
            {
                FailedDialog();
                return;
            }

            ShowLoadingScreen(false);

            // ダイアログ表示
            await Dispatcher.RunAsync(
                Windows.UI.Core.CoreDispatcherPriority.Normal,
                async () =>
                {
                    ContentDialog dia = DialogMaker.MakeDialog("[14]デバイス情報Export完了通知ダイアログ", DialogType.INFO);
                    await dia.ShowAsync();
                }
            );
        }

        /// <summary>
        /// デバイス情報設定反映ボタンクリック時イベントハンドラ
        /// </summary>
        private async void OnClick_ButtonSetting(object sender, RoutedEventArgs e)
        {
            // All four flags are cleared up front because the WLAN and IP exchanges each have
            // their own pair. A stale IP result must not pass after a fresh WLAN run.
            m_bWLANConfigurationCommOK = false;
            m_bWLANConfigurationResultOK = false;
            m_bIPConfigurationCommOK = false;
            m_bIPConfigurationResultOK = false;

            // ローディング表示
            ShowLoadingScreen(true);

            // WLAN設定引用通信
            Task tsk = new Task(EnqWLANConfiguration);
            // WLAN is sent first, and the IP exchange only starts once WLAN has both completed and
            // succeeded.
            tsk.Start();

            Stopwatch stw = new Stopwatch();
            stw.Start();
            while (true)
            {
                bool bCommOK;
                lock (m_objLock_Transaction)
                {
                    bCommOK = m_bWLANConfigurationCommOK;
                }
                if (bCommOK)
                {
                    break;
                }

                TimeSpan ts = stw.Elapsed;
                if (ts.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                await Task.Delay(1);
            }

            // A WLAN failure returns here without sending IP settings, so the device never
            // receives IP settings when the WLAN step failed.
            if (!m_bWLANConfigurationCommOK || !m_bWLANConfigurationResultOK)
            {
                FailedDialog();
                return;
            }

            // IP設定引用通信
            tsk = new Task(EnqIPConfiguration);
            tsk.Start();

            // A separate stopwatch gives the IP step its own full timeout instead of whatever time
            // the WLAN wait left over. The whole button can therefore take up to twice
            // g_iTimeoutCount seconds.
            Stopwatch stw_ip = new Stopwatch();
            stw_ip.Start();
            while (true)
            {
                bool bCommOK;
                lock (m_objLock_Transaction)
                {
                    bCommOK = m_bIPConfigurationCommOK;
                }
                if (bCommOK)
                {
                    break;
                }

                TimeSpan ts = stw_ip.Elapsed;
                if (ts.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                await Task.Delay(1);
            }

            // ローディング非表示
            ShowLoadingScreen(false);

            // The loading screen is hidden before this check, so it is already gone when the
            // failure path runs.
            if (!m_bIPConfigurationCommOK || !m_bIPConfigurationResultOK)
            {
                FailedDialog();
                return;
            }

            // ダイアログ表示
            await Dispatcher.RunAsync(
                Windows.UI.Core.CoreDispatcherPriority.Normal,
                async () =>
                {
                    ContentDialog dia = DialogMaker.MakeDialog("[15]デバイス情報Export失敗通知ダイアログ", DialogType.INFO);
                    await dia.ShowAsync();
                }
            );
        }

        /// <summary>
        /// 設定ファイルEXPORTボタンクリック時イベントハンドラ
        /// </summary>
        private async void OnClick_ButtonLoadWlan(object sender, RoutedEventArgs e)
        {
            Windows.Storage.Pickers.FileSavePicker picker = new Windows.Storage.Pickers.FileSavePicker();
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;
            picker.FileTypeChoices.Add(CommonUtil.g_szRegDeviceInfoConfigFileFormat1st, new List<string> { CommonUtil.g_szRegDeviceInfoConfigFileFormat1stDetail });

            StorageFile file = await picker.PickSaveFileAsync();
            // A null file means the user cancelled the picker, and the method leaves without
            // showing any dialog.
            if (file == null)
            {
                return;
            }

            // The source file is looked up in the export work directory under the name the user
            // chose in the save picker. The export succeeds only if a file with that same name
            // already exists there.
            string szTargetPath = CommonUtil.g_szWorkPath + "/" + CommonUtil.g_szExportWorkDir + "/" + file.Name;
            if (CommonUtil.FileIsExistsOrNot(szTargetPath))
            {
                // ファイルが見つかった
                // ファイルコピー処理
                File.Copy(szTargetPath, file.Path, true);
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
            // The export runs on a thread-pool thread so file work does not block the UI. Because
            // the method is async void, the caller cannot await it.
            await Task.Run(ExecExportBackup);
        }

        /// <summary>
        /// ボタン設定ファイル読込クリック時イベントハンドラ
        /// </summary>
        private async void OnClick_ButtonLoadConfig(object sender, RoutedEventArgs e)
        {

            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;
            picker.FileTypeFilter.Add(CommonUtil.g_szRegDeviceInfoConfigFileFormat1stDetail);

            StorageFile file = await picker.PickSingleFileAsync();
            if (file == null)
            {
                return;
            }

            string szFileName = file.Name;

            // XMLファイルをタブレット内にコピーする
            // ファイルコピー処理
            String szOutputPath = CommonUtil.g_szWorkPath + @"\" + CommonUtil.g_szImportWorkDir + @"\" + szFileName;
            // The chosen file is copied into the import work directory, replacing any earlier file
            // with the same name. The restore and ImportConfigSet steps then read from that
            // directory, not from the user's location.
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
            // The restore must succeed before the settings are applied. On failure the method
            // shows the import-failure dialog and stops.
            bool bRet = await Task.Run(ExecImportRestore);

            if (!bRet)
            {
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
            // ImportConfigSet runs on a worker thread and is given the import work directory. The
            // out value cfg is not used afterward, and only the returned bool decides which dialog
            // is shown.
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

        #endregion
    }
}
