/*
 * Lets the user fill in device network settings, save them to and load them from a .cfg file
 * through CSVManager, show a device ID issued by m_hSetupData, and send a configuration update
 * request over serial through m_hZALVEVELComm. The saved file has two rows: a header row of
 * localized labels, then one data row of 14 values. Import reads that data row back by column
 * position, so the export and import column orders must stay the same. Result dialogs come from
 * DialogMaker. The m_Dialog field is shared between the back handler and the send-complete event,
 * and each of them overwrites it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using ECToolLibrary;

// https://go.microsoft.com/fwlink/?LinkId=234238 を参照して、空白ページのアイテム テンプレートについて学んでください

namespace ECToolSetup.Pages
{
    /// <summary>
    /// それ自体で使用できる空白ページまたはフレーム内に移動できる空白ページ。
    /// </summary>
    public sealed partial class DeviceInfoSettingPage : Page
    {
        /// <summary>
        /// バックボタンクリック時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnBack_Click(object sender, RoutedEventArgs e)
        {
            //ダイアログ作成
            m_Dialog = DialogMaker.MakeDialog("[4]ControllerID情報確認ダイアログ", DialogType.YESNO);

            //ダイアログ表示して、YesかNoかが返るのを待つ（同期処理のように書ける）
            ContentDialogResult returnCode = await m_Dialog.ShowAsync();

            // Primary (Yes) goes to AppSettingPage and Secondary (No) goes to
            // SettingSelectionPage. Any other result, such as closing the dialog without choosing,
            // keeps the user on this page.
            if (returnCode == ContentDialogResult.Primary)
            {
                Frame.Navigate(typeof(AppSettingPage));
            }
            else if (returnCode == ContentDialogResult.Secondary)
            {
                Frame.Navigate(typeof(SettingSelectionPage));
            }

            // Drops the reference once the choice is handled, so the shared field no longer points
            // at a dialog that has closed.
            m_Dialog = null;
        }

        /// <summary>
        /// ファイル入力ボタンクリック時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // The picker starts at the computer root and lists only .cfg files, which is the
            // extension btnExport_Click offers when saving.
            FileOpenPicker fileOpenPicker = new FileOpenPicker();

            fileOpenPicker.ViewMode = PickerViewMode.Thumbnail;
            fileOpenPicker.SuggestedStartLocation = PickerLocationId.ComputerFolder;
            // FileOpenPicker needs at least one filter entry before PickSingleFileAsync can be
            // called.
            fileOpenPicker.FileTypeFilter.Add(".cfg");

            StorageFile file = await fileOpenPicker.PickSingleFileAsync();

            // A null result means the user cancelled the picker, so no field on the page changes.
            if(file != null)
            {
                try
                {
                    // ReadFile returns one string array per line. Row 0 is the header of localized
                    // labels, so only row 1, the data row, is read here.
                    List<string[]> readList = await CSVManager.ReadFile(file);

                    // Columns follow the export order: 3 WLAN toggle, 4 SSID, 5 encryption index,
                    // 6 password, 7 DHCP index, 8 IP, 9 subnet index, 10 gateway, 11 and 12 DNS,
                    // 13 controller IP. Columns 0 to 2 (device ID and two descriptions) are not
                    // read back, so those fields keep their current values.
                    txtSSID.Text = readList[1][4];
                    // The dropdown is stored as an index rather than as text, so a file only
                    // restores the same choice while the dropdown items keep their order. Text
                    // that is not a number makes int.Parse throw, and the catch below handles it.
                    ddlEncryptionType.SelectedIndex = int.Parse(readList[1][5]);
                    pwPassword.Password = readList[1][6];
                    ddlDHCP.SelectedIndex = int.Parse(readList[1][7]);
                    string[] arrayIPAddress = readList[1][8].Split(".");
                    txtIPAddress_1.Text = arrayIPAddress[0];
                    txtIPAddress_2.Text = arrayIPAddress[1];
                    txtIPAddress_3.Text = arrayIPAddress[2];
                    txtIPAddress_4.Text = arrayIPAddress[3];
                    ddlSubnetMaskLength.SelectedIndex = int.Parse(readList[1][9]);
                    string[] arrayDefaultGateway = readList[1][10].Split(".");
                    txtDefaultGateway_1.Text = arrayDefaultGateway[0];
                    txtDefaultGateway_2.Text = arrayDefaultGateway[1];
                    txtDefaultGateway_3.Text = arrayDefaultGateway[2];
                    txtDefaultGateway_4.Text = arrayDefaultGateway[3];
                    string[] arrayPrimaryDNSAddress = readList[1][11].Split(".");
                    txtPrimaryDNSAddress_1.Text = arrayPrimaryDNSAddress[0];
                    txtPrimaryDNSAddress_2.Text = arrayPrimaryDNSAddress[1];
                    txtPrimaryDNSAddress_3.Text = arrayPrimaryDNSAddress[2];
                    txtPrimaryDNSAddress_4.Text = arrayPrimaryDNSAddress[3];
                    string[] arraySecondaryDNSAddress = readList[1][12].Split(".");
                    txtSecondaryDNSAddress_1.Text = arraySecondaryDNSAddress[0];
                    txtSecondaryDNSAddress_2.Text = arraySecondaryDNSAddress[1];
                    txtSecondaryDNSAddress_3.Text = arraySecondaryDNSAddress[2];
                    txtSecondaryDNSAddress_4.Text = arraySecondaryDNSAddress[3];
                    string[] arrayControllerIP = readList[1][13].Split(".");
                    txtControllerIPAddress_1.Text = arrayControllerIP[0];
                    txtControllerIPAddress_2.Text = arrayControllerIP[1];
                    txtControllerIPAddress_3.Text = arrayControllerIP[2];
                    txtControllerIPAddress_4.Text = arrayControllerIP[3];
                    // The compare ignores case because export writes bool.ToString(), which gives
                    // "True" or "False". Any text other than "true" in some casing turns WLAN off.
                    if (string.Compare(readList[1][3], "true", true) == 0)
                    {
                        toggleWLAN.IsOn = true;
                    }
                    else
                    {
                        toggleWLAN.IsOn = false;
                    }
                }
                catch (Exception)
                {
                    // Any exception in the block, such as a missing row, a short row or a bad
                    // number, shows failure dialog [13]. Fields assigned before the exception keep
                    // their new values. The dialog is not awaited.
                    await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                    new DispatchedHandler(() =>
                    {
                        //処理エラー
                        _ = DialogMaker.MakeDialog("[13]デバイス情報設定失敗通知ダイアログ", DialogType.OK).ShowAsync();
                    }
                    ));
                }
            }
        }

        /// <summary>
        /// ファイル出力ボタンクリック時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            //多言語対応データに使う辞書
            Dictionary<string, string[]> filter = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];

            StorageFile file;
            // The save picker offers only the .cfg extension, which matches the filter used by
            // btnImport_Click.
            FileSavePicker savePicker = new FileSavePicker();
            savePicker.SuggestedStartLocation = PickerLocationId.ComputerFolder;
            savePicker.FileTypeChoices.Add("Export Files", new List<string>() { ".cfg" });
            file = await savePicker.PickSaveFileAsync();

            // PickSaveFileAsync returns null when the user cancels, and in that case nothing is
            // written and no dialog is shown.
            if(file != null)
            {
                // Each address is rebuilt from its four text boxes. Empty boxes are kept as they
                // are, so "192", "", "0", "1" is written as "192..0.1", and a later import of that
                // file would fill an empty box again.
                string strIPAddress = string.Format("{0}.{1}.{2}.{3}", txtIPAddress_1.Text, txtIPAddress_2.Text, txtIPAddress_3.Text, txtIPAddress_4.Text);
                string strDefaultGateway = string.Format("{0}.{1}.{2}.{3}", txtDefaultGateway_1.Text, txtDefaultGateway_2.Text, txtDefaultGateway_3.Text, txtDefaultGateway_4.Text);
                string strPrimaryDNSAddress = string.Format("{0}.{1}.{2}.{3}", txtPrimaryDNSAddress_1.Text, txtPrimaryDNSAddress_2.Text, txtPrimaryDNSAddress_3.Text, txtPrimaryDNSAddress_4.Text);
                string strSecondaryDNSAddress = string.Format("{0}.{1}.{2}.{3}", txtSecondaryDNSAddress_1.Text, txtSecondaryDNSAddress_2.Text, txtSecondaryDNSAddress_3.Text, txtSecondaryDNSAddress_4.Text);
                string strControllerIPAddress = string.Format("{0}.{1}.{2}.{3}", txtControllerIPAddress_1.Text, txtControllerIPAddress_2.Text, txtControllerIPAddress_3.Text, txtControllerIPAddress_4.Text);

                // The flag collects the three results with &=. For bool, & does not short-circuit,
                // so every call below still runs after an earlier one returns false, and the flag
                // stays true only if all three return true.
                bool bWriteSuccess = true;

                bWriteSuccess &= await CSVManager.FlushFile(file);

                // Header row: 14 labels looked up by code in the page's language dictionary and
                // indexed by the current language. A code missing from the dictionary throws
                // KeyNotFoundException.
                bWriteSuccess &= await CSVManager.WriteLine(file, new string[] {
                        filter["0002"][m_hMultiLanguage.m_iCurrentLanguage], filter["0003"][m_hMultiLanguage.m_iCurrentLanguage], filter["0004"][m_hMultiLanguage.m_iCurrentLanguage], filter["0005"][m_hMultiLanguage.m_iCurrentLanguage],
                        filter["0007"][m_hMultiLanguage.m_iCurrentLanguage], filter["0008"][m_hMultiLanguage.m_iCurrentLanguage],
                        filter["0009"][m_hMultiLanguage.m_iCurrentLanguage], filter["0013"][m_hMultiLanguage.m_iCurrentLanguage], filter["0014"][m_hMultiLanguage.m_iCurrentLanguage], filter["0015"][m_hMultiLanguage.m_iCurrentLanguage],
                        filter["0016"][m_hMultiLanguage.m_iCurrentLanguage], filter["0017"][m_hMultiLanguage.m_iCurrentLanguage], filter["0018"][m_hMultiLanguage.m_iCurrentLanguage], filter["0019"][m_hMultiLanguage.m_iCurrentLanguage]
                    });

                // Data row in the column order btnImport_Click reads: the toggle is written as
                // "True" or "False", dropdowns as index strings, the password as typed, and each
                // address as dotted text.
                bWriteSuccess &= await CSVManager.WriteLine(file, new string[] { lblDeviceID.Text, txtDescription1.Text, txtDescription2.Text, toggleWLAN.IsOn.ToString(), txtSSID.Text,
                            ddlEncryptionType.SelectedIndex.ToString(), pwPassword.Password, ddlDHCP.SelectedIndex.ToString(), strIPAddress, ddlSubnetMaskLength.SelectedIndex.ToString(),
                            strDefaultGateway, strPrimaryDNSAddress, strSecondaryDNSAddress, strControllerIPAddress});

                // Shows dialog [14] only when all three writes succeeded, and failure dialog [15]
                // otherwise. Neither dialog is awaited.
                if (bWriteSuccess)
                {
                    await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                    new DispatchedHandler(() =>
                    {
                        //処理成功通知ダイアログ
                        _ = DialogMaker.MakeDialog("[14]デバイス情報データ出力成功通知ダイアログ", DialogType.OK).ShowAsync();
                    }
                    ));
                }
                else
                {
                    await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                    new DispatchedHandler(() =>
                    {
                        //処理失敗通知ダイアログ
                        _ = DialogMaker.MakeDialog("[15]デバイス情報データ出力失敗通知ダイアログ", DialogType.OK).ShowAsync();
                    }
                    ));
                }
                strIPAddress = null;
                strDefaultGateway = null;
                strPrimaryDNSAddress = null;
                strSecondaryDNSAddress = null;
                strControllerIPAddress = null;
            }
        }

        /// <summary>
        /// デバイスID発券
        /// </summary>
        private async void LoadData()
        {
            // The query only decides whether an ID is issued: the rows are never read, the reader
            // is disposed at once, and the ID itself comes from m_hSetupData.IssueID.
            DBManager.QueryResult result = DBManager.DoQuery("SELECT * FROM `t_deviceid_mng`;");

            if (result.IsSucceed)
            {
                result.QueryReader.Dispose();
                await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                new DispatchedHandler(() =>
                {
                    // "D5" pads the issued number to five digits, for example 42 becomes "00042".
                    // This label text is what export writes in column 0 and what btnSet_Click
                    // sends in slot 8.
                    lblDeviceID.Text = m_hSetupData.IssueID().ToString("D5");
                }
                ));
            }
        }

        /// <summary>
        /// 情報発信ボタンクリック時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSet_Click(object sender, RoutedEventArgs e)
        {
            // Fills numbered slots of the request entry and then sends it. Slots 3 and 14 to 19
            // take uint values with m_bUseRealValue set to true. Slots 6, 8, 10 and 12 take
            // strings copied from setup data and the page.
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
            new DispatchedHandler(() =>
            {
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][3].m_uValue = m_hSetupData.m_uApp_ControllerID;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][3].m_bUseRealValue = true;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][6].m_strValue = m_hSetupData.m_strApp_ControllerName;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][8].m_strValue = lblDeviceID.Text;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][10].m_strValue = txtDescription1.Text;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][12].m_strValue = txtDescription2.Text;
                // One DateTime.Now snapshot feeds all six time slots, so they cannot disagree. For
                // example, 10:59:59.9 cannot turn into hour 10 with minute 00.
                DateTime dt = DateTime.Now;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][14].m_uValue = (uint)dt.Year;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][14].m_bUseRealValue = true;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][15].m_uValue = (uint)dt.Month;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][15].m_bUseRealValue = true;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][16].m_uValue = (uint)dt.Day;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][16].m_bUseRealValue = true;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][17].m_uValue = (uint)dt.Hour;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][17].m_bUseRealValue = true;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][18].m_uValue = (uint)dt.Minute;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][18].m_bUseRealValue = true;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][19].m_uValue = (uint)dt.Second;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][19].m_bUseRealValue = true;
                // Sending comes after every slot is set, so the request carries the values just
                // assigned, including the current description and device ID text.
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) System Configuration Update Request");
            }
            ));
        }

        /// <summary>
        /// 情報発信終了通知イベント
        /// </summary>
        /// <param name="strAckBuffer"></param>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public async void SerialComm_SendCompleteEvent(string strAckBuffer, object source, EventArgs e)
        {
            // The dialog is built and shown through the Dispatcher because this handler is public
            // and may be raised off the UI thread. strAckBuffer is not inspected, so success
            // dialog [12] appears for every completion.
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
            new DispatchedHandler(() =>
            {
                //設定情報発信結果ダイアログ
                m_Dialog = DialogMaker.MakeDialog("[12]デバイス情報設定成功通知ダイアログ", DialogType.YESNO);

                // The dialog is not awaited and its Yes/No result is discarded. m_Dialog keeps
                // pointing at it until another handler replaces it.
                _ = m_Dialog.ShowAsync();
            }
            ));
        }
    }
}
