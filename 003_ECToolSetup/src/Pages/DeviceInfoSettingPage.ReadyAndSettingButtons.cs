/*
 * Runs device exchanges on the thread pool and waits for them without blocking the UI: each
 * handler clears its flags, starts a Task, polls a completion flag under m_objLock_Transaction
 * every 1 ms, and stops after CommonUtil.g_iTimeoutCount seconds. A false completion or result
 * flag shows FailedDialog; otherwise a completion dialog is shown. The setting handler runs the
 * WLAN exchange, then starts the IP exchange only if WLAN succeeded.
 */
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
            // Both flags are cleared before the task starts, so a value left from an earlier click
            // cannot end the wait early or pass the check below.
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
                // The completion flag is read under the same lock as the transaction flags because
                // it is written from another thread.
                lock (m_objLock_Transaction)
                {
                    bCommOK = m_bSystemConfigurationCommOK;
                }
                if (bCommOK)
                {
                    break;
                }

                TimeSpan ts = stw.Elapsed;
                // The limit is in seconds; with a value of 5, the loop gives up once 5.0 s have
                // elapsed even if no reply came.
                if (ts.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    break;
                }
                // Awaiting instead of sleeping hands the UI thread back between checks, keeping
                // the page responsive.
                await Task.Delay(1);
            }

            // Reached on success or on timeout; a timeout leaves the comm flag false, so it fails
            // here.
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
                    ContentDialog dia = DialogMaker.MakeDialog("[12]デバイス情報設定完了通知ダイアログ", DialogType.INFO);
                    await dia.ShowAsync();
                }
            );
        }

        /// <summary>
        /// デバイス情報設定反映ボタンクリック時イベントハンドラ
        /// </summary>
        private async void OnClick_ButtonSetting(object sender, RoutedEventArgs e)
        {
            // All four flags are cleared up front because each exchange below is checked against
            // its own pair.
            m_bWLANConfigurationCommOK = false;
            m_bWLANConfigurationResultOK = false;
            m_bIPConfigurationCommOK = false;
            m_bIPConfigurationResultOK = false;

            // ローディング表示
            ShowLoadingScreen(true);

            // WLAN設定引用通信
            Task tsk = new Task(EnqWLANConfiguration);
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

            // A WLAN failure returns here, so the IP exchange is never started.
            if (!m_bWLANConfigurationCommOK || !m_bWLANConfigurationResultOK)
            {
                FailedDialog();
                return;
            }

            // IP設定引用通信
            tsk = new Task(EnqIPConfiguration);
            tsk.Start();

            // A fresh stopwatch gives the IP exchange its own full timeout instead of sharing the
            // time the WLAN wait used.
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

            // The loading screen is already hidden here, before either the failure or the
            // completion dialog appears.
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
                    ContentDialog dia = DialogMaker.MakeDialog("[12]デバイス情報設定完了通知ダイアログ", DialogType.INFO);
                    await dia.ShowAsync();
                }
            );
        }

        #endregion
    }
}
