using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using ECToolLibrary;

namespace ECToolSetup.Pages
{
    // NOTE
    //      各「Write」関数から「LoadData」を呼び出した方が処理の一貫性は取れるが、
    //      MLPトランザクション毎に「受信完了通知(2バイト)」を送信し、
    //      受信機側は「受信完了通知」受信後にキー入力を有効化する仕組みを取っているため、
    //      「Write」関数の終了時に「LoadData」関数を呼び出すと、
    //      キー入力が有効になるまで時間がかかってしまい、処理効率が低下する。
    //      そのため、各「Write」関数からは「LoadData」関数の呼び出しは行わない…
    //
    public sealed partial class DeviceInfoSettingPage : Page
    {
        private void txtDefaultGateway_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The gateway is only compared while the WLAN toggle is on; when it is off the
                // colours keep whatever they last were.
                if (toggleWLAN.IsOn)
                {
                    // Yellow marks a gateway that differs from the value last read from the
                    // device, white one that matches. A half-typed octet that GetIpAsUInt32
                    // rejects throws, the colour stays as it was, and CheckInputIP still runs.
                    if (CommonUtil.GetIpAsUInt32(txtDefaultGateway_1.Text, txtDefaultGateway_2.Text, txtDefaultGateway_3.Text, txtDefaultGateway_4.Text) != m_hSetupData.m_uDefaultGateway)
                    {
                        txtDefaultGateway_1.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtDefaultGateway_2.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtDefaultGateway_3.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtDefaultGateway_4.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                    }
                    else
                    {
                        txtDefaultGateway_1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtDefaultGateway_2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtDefaultGateway_3.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtDefaultGateway_4.Background = new SolidColorBrush(Windows.UI.Colors.White);
                    }
                }
            }
            catch (Exception)
            {

            }
            // Validation runs after the colour check and outside its try, so a bad octet is still
            // trimmed even when the comparison threw.
            CheckInputIP(sender);
        }

        private void txtPrimaryDNSAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // As with the gateway, the DNS comparison only runs while WLAN is on.
                if (toggleWLAN.IsOn)
                {
                    if (CommonUtil.GetIpAsUInt32(txtPrimaryDNSAddress_1.Text, txtPrimaryDNSAddress_2.Text, txtPrimaryDNSAddress_3.Text, txtPrimaryDNSAddress_4.Text) != m_hSetupData.m_uPrimaryDNSAddress)
                    {
                        txtPrimaryDNSAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtPrimaryDNSAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtPrimaryDNSAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtPrimaryDNSAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                    }
                    else
                    {
                        txtPrimaryDNSAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtPrimaryDNSAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtPrimaryDNSAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtPrimaryDNSAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.White);
                    }
                }
            }
            catch (Exception)
            {

            }
            CheckInputIP(sender);
        }

        private void txtSecondaryDNSAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // As with the gateway, the DNS comparison only runs while WLAN is on.
                if (toggleWLAN.IsOn)
                {
                    if (CommonUtil.GetIpAsUInt32(txtSecondaryDNSAddress_1.Text, txtSecondaryDNSAddress_2.Text, txtSecondaryDNSAddress_3.Text, txtSecondaryDNSAddress_4.Text) != m_hSetupData.m_uSecondaryDNSAddress)
                    {
                        txtSecondaryDNSAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtSecondaryDNSAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtSecondaryDNSAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtSecondaryDNSAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                    }
                    else
                    {
                        txtSecondaryDNSAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtSecondaryDNSAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtSecondaryDNSAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtSecondaryDNSAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.White);
                    }
                }
            }
            catch (Exception)
            {

            }
            CheckInputIP(sender);
        }

        private void txtControllerIPAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The controller address is compared whether or not WLAN is on, unlike the gateway
                // and DNS fields.
                if (CommonUtil.GetIpAsUInt32(txtControllerIPAddress_1.Text, txtControllerIPAddress_2.Text, txtControllerIPAddress_3.Text, txtControllerIPAddress_4.Text) != m_hSetupData.m_uControllerIPAddress)
                {
                    txtControllerIPAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                    txtControllerIPAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                    txtControllerIPAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                    txtControllerIPAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                }
                else
                {
                    txtControllerIPAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                    txtControllerIPAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                    txtControllerIPAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.White);
                    txtControllerIPAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.White);
                }
            }
            catch (Exception)
            {

            }
            CheckInputIP(sender);
        }

        public void CheckInputIP(object sender)
        {
            try
            {
                int val;
                // The cast throws if the sender is not a TextBox; the catch below turns that into
                // a no-op.
                TextBox txtBox = (TextBox)sender;
                // Reverts the keystroke that made the octet invalid: non-numeric text, a value
                // above 255, or a leading zero such as "01". An empty box fails TryParse and then
                // Substring(0, -1) throws; the catch swallows that, so clearing a box is left
                // alone.
                if (!int.TryParse(txtBox.Text, out val) || val > 255 || txtBox.Text[0].Equals('0') && txtBox.Text.Length > 1)
                {
                    // Only the last character is dropped, which assumes the rejected character was
                    // typed at the end. A paste or a mid-text edit can leave text that is still
                    // invalid, and the TextChanged that this assignment raises checks it again.
                    txtBox.Text = txtBox.Text.Substring(0, txtBox.Text.Length - 1);
                    // Moves the caret back to the end, since assigning Text would otherwise reset
                    // it to the start.
                    txtBox.Select(txtBox.Text.Length, 0);
                }
            }
            catch (Exception)
            {

            }
        }

        // MLPトランザクション受信完了イベントハンドラ
        private void OnZALVEVELTransactionReceived(object obj, ZALVEVELEventArgs e)
        {
            bool bWLANTransaction = false;
            bool bIPTransaction = false;

            bool bWLANDest = false;
            bool bIPDest = false;

            // Results arrive in wire order. The Destination entry must come before the fields it
            // governs, because bWLANDest and bIPDest only gate the entries that follow it in this
            // same list.
            foreach (ECTool_ReadResult hRes in e.m_listReadResult)
            {
                // (ZALVEVEL システム仕様) WLAN Configuration Upload Response
                if (hRes.m_strCommandName == "(ZALVEVEL システム仕様) WLAN Configuration Upload Response")
                {
                    bWLANTransaction = true;

                    if (hRes.m_strGroupName == "WLAN Configuration")
                    {
                        // 送信元の送信処理では「WLAN Destination」が「０（WLAN有無に関係なく0000:0000）」以外の場合、下位の項目
                        // を送信しないようになっているので送信先を判定する必要がある。
                        if (hRes.m_strName.Contains("WLAN Destination"))
                        {
                            // Only destination 0 is stored. Entries that follow a nonzero
                            // destination are skipped, so fields meant for another target never
                            // overwrite the setup data.
                            if (hRes.m_uData == 0)
                            {
                                bWLANDest = true;
                            }
                            else
                            {
                                bWLANDest = false;
                            }
                        }
                        else if (bWLANDest == true)
                        {
                            if (hRes.m_strName.Contains("WLAN 設定"))
                            {
                                m_hSetupData.m_uWLANSetting = hRes.m_uData;
                            }

                            // This is a separate if, not else-if, so an entry whose name also
                            // matches "WLAN 設定" can still be stored as one of the fields below.
                            if (hRes.m_strName.Contains("暗号化方式"))
                            {
                                m_hSetupData.m_uCryptoType = hRes.m_uData;
                            }
                            else if (hRes.m_strName.Contains("SSID"))
                            {
                                m_hSetupData.m_strSSID = hRes.m_strData;
                            }
                            else if (hRes.m_strName.Contains("Pre-Shared Key"))
                            {
                                m_hSetupData.m_strPassword = hRes.m_strData;
                            }
                        }
                    }
                }
                // (ZALVEVEL システム仕様) IP Configuration Upload Response
                else if (hRes.m_strCommandName == "(ZALVEVEL システム仕様) IP Configuration Upload Response")
                {
                    bIPTransaction = true;

                    if (hRes.m_strGroupName == "IP Configuration")
                    {
                        // 「IP Destination」が「０」以外の場合、下位の「IP Address」等は対象外なので送信先を判定する必要がある。
                        if (hRes.m_strName.Contains("IP Destination"))
                        {
                            // Same gating as the WLAN destination: address fields are kept only
                            // while the last IP Destination seen was 0.
                            if (hRes.m_uData == 0)
                            {
                                bIPDest = true;
                            }
                            else
                            {
                                bIPDest = false;
                            }
                        }
                        else if (bIPDest == true)
                        {
                            if (hRes.m_strName.Contains("DHCP設定"))
                            {
                                m_hSetupData.m_uDHCPSetting = hRes.m_uData;
                            }
                            else if (hRes.m_strName.Contains("サブネットマスク長"))
                            {
                                m_hSetupData.m_uSubnetMaskLength = hRes.m_uData;
                            }
                            // 「Controller IP Address」は「IP Address」を含むため、先に「IP Address」「Controller IP Address」
                            // の順に判定
                            else if (hRes.m_strName.Contains("IP Address") && !hRes.m_strName.Contains("Controller IP Address"))
                            {
                                m_hSetupData.m_uIPAddress = hRes.m_uData;
                            }
                            else if (hRes.m_strName.Contains("Default Gateway Address"))
                            {
                                m_hSetupData.m_uDefaultGateway = hRes.m_uData;
                            }
                            else if (hRes.m_strName.Contains("Primary DNS Address"))
                            {
                                m_hSetupData.m_uPrimaryDNSAddress = hRes.m_uData;
                            }
                            else if (hRes.m_strName.Contains("Secondary DNS Address"))
                            {
                                m_hSetupData.m_uSecondaryDNSAddress = hRes.m_uData;
                            }
                            else if (hRes.m_strName.Contains("Controller IP Address"))
                            {
                                m_hSetupData.m_uControllerIPAddress = hRes.m_uData;
                            }
                        }
                    }
                }
                // (ZALVEVEL システム仕様) System Configuration Update Response
                else if (hRes.m_strCommandName == "(ZALVEVEL システム仕様) System Configuration Update Response")
                {
                    // The result code decides the outcome flag. The CommOK flag is raised under
                    // the transaction lock only after the outcome is set, so a waiter that sees
                    // CommOK reads a final result.
                    if (hRes.m_strName == "(Result of Request) Result code")
                    {
                        if (hRes.m_uData == 0)
                        {
                            m_bSystemConfigurationResultOK = true;
                        }
                        else
                        {
                            m_bSystemConfigurationResultOK = false;
                        }

                        lock (m_objLock_Transaction)
                        {
                            m_bSystemConfigurationCommOK = true; // 結果コードを受信したら、受信完了許可をアサートする
                        }
                    }
                }
                // (ZALVEVEL システム仕様) WLAN Configuration Update Response
                else if (hRes.m_strCommandName == "(ZALVEVEL システム仕様) WLAN Configuration Update Response")
                {
                    if (hRes.m_strName == "(Result of Request) Result code")
                    {
                        if (hRes.m_uData == 0)
                        {
                            m_bWLANConfigurationResultOK = true;
                        }
                        else
                        {
                            m_bWLANConfigurationResultOK = false;
                        }

                        lock (m_objLock_Transaction)
                        {
                            m_bWLANConfigurationCommOK = true; // 結果コードを受信したら、受信完了許可をアサートする
                        }
                    }
                }
                // (ZALVEVEL システム仕様) IP Configuration Update Response
                else if (hRes.m_strCommandName == "(ZALVEVEL システム仕様) IP Configuration Update Response")
                {
                    if (hRes.m_strName == "(Result of Request) Result code")
                    {
                        if (hRes.m_uData == 0)
                        {
                            m_bIPConfigurationResultOK = true;
                        }
                        else
                        {
                            m_bIPConfigurationResultOK = false;
                        }

                        lock (m_objLock_Transaction)
                        {
                            m_bIPConfigurationCommOK = true; // 結果コードを受信したら、受信完了許可をアサートする
                        }
                    }
                }
            }

            // The loaded flags are raised once, after the whole list is processed, so a reader
            // polling them never sees half-filled setup data. They are set even when no entry had
            // destination 0.
            if (bWLANTransaction == true)
            {
                lock (m_objLock)
                {
                    m_bWLANInfoLoaded = true;
                }
            }

            if (bIPTransaction == true)
            {
                lock (m_objLock)
                {
                    m_bIPInfoLoaded = true;
                }
            }
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            CallLoadData();
        }

        /// <summary>
        /// Write and FailedDialog are async void and are not awaited, so FailedDialog starts
        /// waiting on results while the writes are still in progress.
        /// </summary>
        private async void CallWrite()
        {
            Write();

            FailedDialog();
        }

        private async void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            _Write();
        }

        private async void Write()
        {
            // i counts the devices written, not the port number, so names are numbered by their
            // position in m_listport.
            int i = 0;
            // 各ポートの機器に連番の機器名を書込む
            foreach (int port in m_listport)
            {
                // Pauses one second before each device's write, spacing successive ZALVEVEL
                // transactions.
                await Task.Delay(1000);
                m_hECTools[port].ECControl.m_strDeviceName = "";
                m_hECTools[port].ECControl.m_port = port;
                // ポート0～7に「UC」を設定
                if (port <= 7)
                {
                    // Ports 0 to 7 take names starting at UC001 from i+1. Higher ports use i+2, so
                    // the first device on port 8 or above skips a number, e.g. with i = 0 it
                    // becomes UC002.
                    m_hECTools[port].ECControl.m_strDeviceName = "UC" + (i + 1).ToString("D3");
                }
                // ポート8～15に「UC」を設定
                else
                {
                    m_hECTools[port].ECControl.m_strDeviceName = "UC" + (i + 2).ToString("D3"); ;
                }
                m_hECTools[port].ECControl.m_uModel = m_hSetupData.m_uModel;
                m_hECTools[port].ECControl.m_uFirmverHigher = m_hSetupData.m_uFirmverHigher;
                m_hECTools[port].ECControl.m_uFirmverLower = m_hSetupData.m_uFirmverLower;
                m_hECTools[port].ECControl.m_uSVSStatus = m_hSetupData.m_uSVSStatus;
                m_hECTools[port].ECControl.m_uDeviceLinkResistanceStatus = m_hSetupData.m_uDeviceLinkResistanceStatus;
                // Assigns the array reference, so every port shares one PIN array with the setup
                // data.
                m_hECTools[port].ECControl.m_ArrMorCamPIN = m_hSetupData.m_ArrMorCamPIN;
                m_hECTools[port].ECControl.m_uLanguage = m_hSetupData.m_uLanguage;

                // MLPトランザクション送信
                if (m_hZALVEVELTransactionReceiver[port].WriteData == true)
                {
                    // Only receivers flagged WriteData send anything. The navigation below happens
                    // on every iteration either way.
                    await m_hZALVEVELTransactionReceiver[port].SaveData();
                }
                // カメラ接続確認ページを表示
                this.Frame.Navigate(typeof(CheckingCameraConnectionPage));
                i++;
            }
        }

        private async void FailedDialog()
        {
            foreach (int port in m_listport)
            {
                // Waits for each port in turn, so the total wait is the sum over all ports.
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
            // The buttons are re-enabled only when successText is showing; otherwise they stay
            // disabled after a write.
            if (successText.Visibility == Visibility.Visible)
            {
                btnNext.IsEnabled = true;
                btnBack.IsEnabled = true;
            }
        }

        private async void _Write()
        {
            await Task.Delay(100);

            bool error;
            
            // Only port 0's connection state is checked before writing to every port in
            // m_listport.
            if (m_hECTools[0].Connecting == true)
            {
                // データ送信中は「Next」「戻る」を使用不可とする
                btnNext.IsEnabled = false;
                btnBack.IsEnabled = false;

                // データ書込
                Write();

                await Task.Delay(30000);

                // データ書込後に機器情報を再取得
                CallPrepare();

                // 取得完了を待つ
                await Task.Delay(5000);

                error = false;

                // 全て取得完了するまで続ける
                while (m_bDevice_DeviceReady == false)
                {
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
                foreach (int port in m_listport)
                {
                    var task = m_hZALVEVELTransactionReceiver[port].WaitZALVEVELWriteSucceeded(errorText);
                    await task;
                }
            }

            foreach (int port in m_listport)
            {
                if (m_hZALVEVELTransactionReceiver[port].bZALVEVELWriteResult == false)
                {
                    await errorText.ShowMessageAsync(EcToolLib.ECTool_GetErrorMessage(EcToolLib.MEDECTOOLE_ERROR_SUCCESS));
                }
            }

            // The buttons come back only when errorText is visible. Otherwise they stay disabled,
            // as they were set on entry.
            if (errorText.Visibility == Visibility.Visible)
            {
                btnNext.IsEnabled = true;
                btnBack.IsEnabled = true;
            }
        }

        private async void CallWriteNetwork()
        {
            _WriteNetwork();
        }

        private void btnWriteNetwork_Click(object sender, RoutedEventArgs e)
        {
            CallWriteNetwork();
        }

        private async void _WriteNetwork()
        {
            
            // Ports are written one after another, each send awaited through its result before the
            // next port starts, so one receiver's completion notice does not overlap the next
            // transaction.
            foreach (int port in m_listport)
            {
                if (m_hECTools[port].Connecting == true)
                {
                    // データ送信中は「Next」「戻る」「書込」を使用不可とする
                    btnNext.IsEnabled = false;
                    btnBack.IsEnabled = false;
                    btnWriteNetwork.IsEnabled = false;

                    // ネットワーク書込
                    await m_hZALVEVELTransactionReceiver[port].SaveNetworkData();

                    // データ送信完了を待つ…
                    var task = m_hZALVEVELTransactionReceiver[port].WaitZALVEVELNetworkWriteSucceeded(errorText);
                    await task;

                    if (m_hZALVEVELTransactionReceiver[port].bZALVEVELWriteResult == false)
                    {
                        await errorText.ShowMessageAsync(EcToolLib.ECTool_GetErrorMessage(EcToolLib.MEDECTOOLE_ERROR_FAILED));
                    }

                    // Re-enabling depends on errorText being visible. The Write button for
                    // networks is never re-enabled here.
                    if (errorText.Visibility == Visibility.Visible)
                    {
                        btnNext.IsEnabled = true;
                        btnBack.IsEnabled = true;
                    }
                }
                else
                {
                    var task = m_hZALVEVELTransactionReceiver[port].WaitZALVEVELWriteSucceeded(errorText);
                    await task;
                }
            }
        }

        // エクスポートボタンおしたときの処理
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            TSV_Export log = new TSV_Export();
            bool hasError = false;

            // (先頭ポートに接続できなかった場合はエクスポートボタンを無効化)
            if (!m_hECTools[0].Connecting)
            {
                btnExport.IsEnabled = false;
                return;
            }
            PutInstructionText("ログのエクスポートを開始しました。", "Log export has started");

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

                // A non-empty string from any port marks an error; later successes do not clear
                // it.
                hasError = hasError || !String.IsNullOrEmpty(task.Result);
                PutInstructionText("", "", "デバイスの処理を終了しました。", "Device processing has been completed");
            }

            // 受信機のエラー情報を取得
            var task2 = log.SaveAsErrorLog(null);
            await task2;
            PutInstructionText("", "", "受信機の処理を終了しました。", "Receiver processing has been completed");

            // 収集したログを開く
            if (!hasError)
            {
                if (log.FilesErrorLog.Count() != 0)
                {
                    PutInstructionText("", "", "ログのエクスポート完了しました。", "Log export has been completed");
                    await log.OpenErrorLog(ECTool.m_savePath);
                }
            }

            // The gathered files are deleted whether or not they were opened, so only the copy
            // under m_savePath remains after OpenErrorLog.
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
            filePicker.FileTypeFilter.Add(".tsv");
            StorageFile file = await filePicker.PickSingleFileAsync();

            // アプリケーションのローカルフォルダを取得
            var AppFolder = Windows.Storage.ApplicationData.Current.LocalFolder;
            // ローカルフォルダ内のインポート用フォルダを取得
            var folder = await AppFolder.GetFolderAsync(ECTool.m_logPath_Setup);

            // フォルダ内の古いファイルを削除
            var oldFiles = await folder.GetFilesAsync();
            foreach (var oldfile in oldFiles)
            {
                await oldfile.DeleteAsync();
            }

            // 選択したファイルをフォルダに保存
            if (file != null)
            {
                await file.CopyAsync(folder);
                // The path points at the copy in the local folder, not the picked original.
                // CopyAsync with default options fails if the name already exists, which the
                // deletion above prevents.
                m_hSetupData.m_strLogPath = Path.Combine(folder.Path, file.Name);


                Debug.WriteLine("インポートするファイルのパス ：" + m_hSetupData.m_strLogPath);
            }
            else
            {
                return;
            }

            string strData = "";

            if (m_hECTools[0].Connecting == true)
            {
                // データ送信中は各ボタンを使用不可とする
                btnNext.IsEnabled = false;
                btnBack.IsEnabled = false;
                btnWrite.IsEnabled = false;
                btnExport.IsEnabled = false;
                btnImport.IsEnabled = false;

                // Waits on the write results of any earlier transaction before importing.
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
            btnBack.IsEnabled = false;
            btnWrite.IsEnabled = false;
            btnExport.IsEnabled = false;
            btnImport.IsEnabled = false;

            // データ書込
            strData = m_hECTools[0].Import(m_hSetupData);
            // An error cause set by Import means the data was rejected. Every button, including
            // Read, is restored here.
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

            // Success is detected by the substring "Complete" in the returned text. On both the
            // success and the failure path the buttons stay disabled.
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

        public void checkInputUtf8(object sender)
        {
            if (sender == null)
            {
                return;
            }

            TextBox txtBox = (TextBox)sender;

            // 文字列の文字数に関わらずバイト数でチェック（スペースなど見えない文字も文字数に含まれる）
            if (Encoding.UTF8.GetByteCount(txtBox.Text) > 32)
            {
                // 入力文字を削除
                txtBox.Text = txtBox.Text.Substring(0, txtBox.Text.Length - 1);
                txtBox.Select(txtBox.Text.Length, 0);
            }
        }

        public void checkInputASCII(object sender)
        {
            if (sender == null)
            {
                return;
            }

            TextBox txtBox = (TextBox)sender;

            // 文字列の文字数に関わらずバイト数でチェック（スペースなど見えない文字も文字数に含まれる）
            if (Encoding.ASCII.GetByteCount(txtBox.Text) > 32)
            {
                // 入力文字を削除
                txtBox.Text = txtBox.Text.Substring(0, txtBox.Text.Length - 1);
                txtBox.Select(txtBox.Text.Length, 0);
            }
        }

        private void txtDescription1_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkInputUtf8(sender);
            if (txtDescription1.Text != m_hSetupData.m_strDevice_DeviceDescription1)
            {
                txtDescription1.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
            else
            {
                txtDescription1.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
        }

        private void txtDescription2_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkInputUtf8(sender);
            if (txtDescription2.Text != m_hSetupData.m_strDevice_DeviceDescription2)
            {
                txtDescription2.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
            else
            {
                txtDescription2.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
        }

        private void txtSSID_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkInputASCII(sender);
            if (txtSSID.Text != m_hSetupData.m_strSSID)
            {
                txtSSID.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
            else
            {
                txtSSID.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
        }

        // 暗号化方式
        private void ddlEncryptionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = 0;
            // Maps the stored crypto type to its list position: none is 0, WPA2-AES is 1,
            // WPA2-TKIP is 2. An unknown type falls back to 0.
            if (m_hSetupData.m_uCryptoType == (uint)WLAN_CRYPTO_TYPEs.WLAN_CRYPTO_TYPE_NONE)
            {
                index = 0;
            }
            else if(m_hSetupData.m_uCryptoType == (uint)WLAN_CRYPTO_TYPEs.WLAN_CRYPTO_TYPE_WPA2_AES)
            {
                index = 1;
            }
            else if (m_hSetupData.m_uCryptoType == (uint)WLAN_CRYPTO_TYPEs.WLAN_CRYPTO_TYPE_WPA2_TKIP)
            {
                index = 2;
            }
            
            if (ddlEncryptionType.SelectedIndex == index)
            {
                ddlEncryptionType.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
            else
            {
                ddlEncryptionType.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }

            // With no encryption, index 0, the password is disabled because there is no key to
            // enter.
            if (ddlEncryptionType.SelectedIndex == 0)
            {
                pwPassword.IsEnabled = false;
            }
            else
            {
                pwPassword.IsEnabled = true;
            }

            updateWritebtnIsEnabled();
        }

        private void pwPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The same 32-byte cap as the SSID. PasswordBox has no Select, so the caret is not
            // repositioned.
            if (Encoding.ASCII.GetByteCount(pwPassword.Password) > 32)
            {
                pwPassword.Password = pwPassword.Password.Substring(0, pwPassword.Password.Length - 1);
            }
            
            if (pwPassword.Password != m_hSetupData.m_strPassword)
            {
                pwPassword.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
            else
            {
                pwPassword.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }

            updateWritebtnIsEnabled();
        }

        private void btnIssueID_Click(object sender, RoutedEventArgs e)
        {
            IssueID();
        }

        private async void IssueID()
        {
            // The tool directory is created if absent, so the process start and the key copy have
            // a folder to work in.
            string loadpath = Path.Combine(ECTool.GetCurrentDirectory(), ECTool.SW0802);

            Directory.CreateDirectory(loadpath);

            // パスワード生成ツールを実行
            await ECTool.StartProcessAsync(loadpath, ECTool.GeneratePassword);
  
            // KeyPair.keyファイルをローカルファイルにコピー
            await KeyPair_KeyOut(loadpath);
        }

        private void ddlDHCP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = 0;
            // The DHCP list order is the reverse of the flag: index 0 is enabled and index 1 is
            // disabled. An unknown value compares as index 0.
            if (m_hSetupData.m_uDHCPSetting == (int)DHCP_ENABLEs.DISABLE)
            {
                index = 1;
            }
            else if (m_hSetupData.m_uDHCPSetting == (int)DHCP_ENABLEs.ENABLE)
            {
                index = 0;
            }

            if (ddlDHCP.SelectedIndex == index)
            {
                ddlDHCP.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
            else
            {
                ddlDHCP.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }

            // With DHCP on, index 0, or the list disabled, the static address fields are locked
            // because the device does not use them.
            if (ddlDHCP.IsEnabled == false || ddlDHCP.SelectedIndex == 0)
            {
                ddlSubnetMaskLength.IsEnabled = false;
                txtIPAddress_1.IsEnabled = false;
                txtIPAddress_2.IsEnabled = false;
                txtIPAddress_3.IsEnabled = false;
                txtIPAddress_4.IsEnabled = false;
                txtDefaultGateway_1.IsEnabled = false;
                txtDefaultGateway_2.IsEnabled = false;
                txtDefaultGateway_3.IsEnabled = false;
                txtDefaultGateway_4.IsEnabled = false;
                txtPrimaryDNSAddress_1.IsEnabled = false;
                txtPrimaryDNSAddress_2.IsEnabled = false;
                txtPrimaryDNSAddress_3.IsEnabled = false;
                txtPrimaryDNSAddress_4.IsEnabled = false;
                txtSecondaryDNSAddress_1.IsEnabled = false;
                txtSecondaryDNSAddress_2.IsEnabled = false;
                txtSecondaryDNSAddress_3.IsEnabled = false;
                txtSecondaryDNSAddress_4.IsEnabled = false;
            }
            else
            {
                ddlSubnetMaskLength.IsEnabled = true;
                txtIPAddress_1.IsEnabled = true;
                txtIPAddress_2.IsEnabled = true;
                txtIPAddress_3.IsEnabled = true;
                txtIPAddress_4.IsEnabled = true;
                txtDefaultGateway_1.IsEnabled = true;
                txtDefaultGateway_2.IsEnabled = true;
                txtDefaultGateway_3.IsEnabled = true;
                txtDefaultGateway_4.IsEnabled = true;
                txtPrimaryDNSAddress_1.IsEnabled = true;
                txtPrimaryDNSAddress_2.IsEnabled = true;
                txtPrimaryDNSAddress_3.IsEnabled = true;
                txtPrimaryDNSAddress_4.IsEnabled = true;
                txtSecondaryDNSAddress_1.IsEnabled = true;
                txtSecondaryDNSAddress_2.IsEnabled = true;
                txtSecondaryDNSAddress_3.IsEnabled = true;
                txtSecondaryDNSAddress_4.IsEnabled = true;
            }
        }
    }
}
