/*
 * Moves device settings between the shared setup data and the page's controls, and builds outgoing
 * requests from those controls. _View and _ViewControllerIPAddress copy values from m_hSetupData
 * into text boxes, drop-down lists and the WLAN toggle, turning stored codes into list indexes.
 * The three request builders read the controls back and reverse those conversions. Each one fills
 * numbered entries of m_hZALVEVELComm.ParameterDictionary under one request key, then sends that
 * same key with SendProtocol_Serial. The item order of the encryption, DHCP and subnet drop-downs
 * is therefore shared by the display and send paths, and _UsbStatusChecked and buttonBack_Click
 * both return to SettingSelectionPage through the dispatcher.
 */
using ECToolLibrary;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

// 空白ページの項目テンプレートについては、https://go.microsoft.com/fwlink/?LinkId=234238 を参照してください

namespace ECToolSetup.Pages
{
    /// <summary>
    /// それ自体で使用できる空白ページまたはフレーム内に移動できる空白ページ。
    /// </summary>
    public sealed partial class DeviceInfoSettingPage : Page
    {
        // AppDataから情報を読み込み、適したwidgetに書き込む
        void _View()
        {
            //各入力ボックスへの値の代入
            lblDeviceID.Text = m_hSetupData.m_uDevice_DeviceID.ToString("D5");
            // Descriptions and SSID are copied as stored strings. The SSID box is the same one
            // _WLANInfoNotUpdated later sends as entry 8 of the WLAN request.
            txtDescription1.Text = m_hSetupData.m_strDevice_DeviceDescription1;
            txtDescription2.Text = m_hSetupData.m_strDevice_DeviceDescription2;
            txtSSID.Text = m_hSetupData.m_strSSID;

            // Stored crypto codes map to list positions: 0 to index 0, 3 to index 1, 4 to index 2.
            // Any other code leaves the current selection as it is, so the list must keep this
            // order to match the codes sent back in _WLANInfoNotUpdated.
            if(m_hSetupData.m_uCryptoType == 0)//暗号化タイプの場合分け　暗号無し=0,WEP=3
            {
                ddlEncryptionType.SelectedIndex = 0;
            }
            else if (m_hSetupData.m_uCryptoType == 3)
            {
                ddlEncryptionType.SelectedIndex = 1;
            }
            else if (m_hSetupData.m_uCryptoType == 4)
            {
                ddlEncryptionType.SelectedIndex = 2;
            }
            
            //暗号化タイプだけindexにしている理由は　WAPIを飛ばしており、暗号化DLLが存在しないWPA-Auto=1を飛ばせないため

            if (m_hSetupData.m_uWLANSetting == 1)
            {
                // Any m_uWLANSetting other than 0 or 1 leaves the toggle as it was. The background
                // block at the end of this method reads the toggle, not the stored value.
                toggleWLAN.IsOn = true;
            }
            else if (m_hSetupData.m_uWLANSetting == 0)
            {
                toggleWLAN.IsOn = false;
            }

            // The password box is filled even when the crypto type is 0. In that case
            // _WLANInfoNotUpdated disables entry 10 and does not read the box.
            pwPassword.Password = m_hSetupData.m_strPassword;

            // A stored 0x0000 selects index 1 and 0x00ff selects index 0, and _IPNotUpdated sends
            // these back as 0 and 255. Any other value keeps the current selection.
            if (m_hSetupData.m_uDHCPSetting == 0x0000)
            {
                ddlDHCP.SelectedIndex = 1;
            }
            else if (m_hSetupData.m_uDHCPSetting == 0x00ff)
            {
                ddlDHCP.SelectedIndex = 0;
            }

            // CommonUtil.GetIpAsString_Array splits each stored address into strings, and elements
            // 0 to 3 fill boxes _1 to _4 in order. The same split is repeated for the gateway,
            // both DNS addresses and the controller address below.
            string[] bytes = CommonUtil.GetIpAsString_Array(m_hSetupData.m_uIPAddress);
            txtIPAddress_1.Text = bytes[0];
            txtIPAddress_2.Text = bytes[1];
            txtIPAddress_3.Text = bytes[2];
            txtIPAddress_4.Text = bytes[3];
            

            if (m_hSetupData.m_uSubnetMaskLength <= 32)//Indexとmasklengthに0が含まれていることで、ずれており、異常値は0-0になるから0に代入
            {
                // The index equals the prefix length, so a stored 24 selects item 24.
                // _IPNotUpdated later sends that index back unchanged as the mask length.
                ddlSubnetMaskLength.SelectedIndex = (int)m_hSetupData.m_uSubnetMaskLength;
            }
            else
            {
                ddlSubnetMaskLength.SelectedIndex = 0;
            }

            string[] bytes2 = CommonUtil.GetIpAsString_Array(m_hSetupData.m_uDefaultGateway);
            txtDefaultGateway_1.Text = bytes2[0];
            txtDefaultGateway_2.Text = bytes2[1];
            txtDefaultGateway_3.Text = bytes2[2];
            txtDefaultGateway_4.Text = bytes2[3];

            string[] bytes3 = CommonUtil.GetIpAsString_Array(m_hSetupData.m_uPrimaryDNSAddress);
            txtPrimaryDNSAddress_1.Text = bytes3[0];
            txtPrimaryDNSAddress_2.Text = bytes3[1];
            txtPrimaryDNSAddress_3.Text = bytes3[2];
            txtPrimaryDNSAddress_4.Text = bytes3[3];

            string[] bytes4 = CommonUtil.GetIpAsString_Array(m_hSetupData.m_uSecondaryDNSAddress);
            txtSecondaryDNSAddress_1.Text = bytes4[0];
            txtSecondaryDNSAddress_2.Text = bytes4[1];
            txtSecondaryDNSAddress_3.Text = bytes4[2];
            txtSecondaryDNSAddress_4.Text = bytes4[3];

            string[] bytes5 = CommonUtil.GetIpAsString_Array(m_hSetupData.m_uControllerIPAddress);
            txtControllerIPAddress_1.Text = bytes5[0];
            txtControllerIPAddress_2.Text = bytes5[1];
            txtControllerIPAddress_3.Text = bytes5[2];
            txtControllerIPAddress_4.Text = bytes5[3];

            //デバイス情報のバックグラウンド
            txtDescription1.Background = new SolidColorBrush(Windows.UI.Colors.White);
            txtDescription2.Background = new SolidColorBrush(Windows.UI.Colors.White);

            //WLAN設定　バックグラウンド
            if (toggleWLAN.IsOn)
            {
                // White backgrounds are set on the WLAN and IP fields only when the toggle is on.
                // When it is off, nothing here resets them, so they keep whatever background they
                // already had.
                txtSSID.Background = new SolidColorBrush(Windows.UI.Colors.White);
                ddlEncryptionType.Background = new SolidColorBrush(Windows.UI.Colors.White);
                ddlDHCP.Background = new SolidColorBrush(Windows.UI.Colors.White);
                ddlSubnetMaskLength.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtIPAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtIPAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtIPAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtIPAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtDefaultGateway_1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtDefaultGateway_2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtDefaultGateway_3.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtDefaultGateway_4.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtPrimaryDNSAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtPrimaryDNSAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtPrimaryDNSAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtPrimaryDNSAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtSecondaryDNSAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtSecondaryDNSAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtSecondaryDNSAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtSecondaryDNSAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.White);



                txtControllerIPAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtControllerIPAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtControllerIPAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.White);
                txtControllerIPAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.White);

            }



        }

        /// <summary>
        /// Refreshes only the four controller address boxes from m_uControllerIPAddress, using the
        /// same split as _View. Every other field and background is left untouched.
        /// </summary>
        void _ViewControllerIPAddress()//コントローラーのIPの更新
        {
            string[] bytes5 = CommonUtil.GetIpAsString_Array(m_hSetupData.m_uControllerIPAddress);
            txtControllerIPAddress_1.Text = bytes5[0];
            txtControllerIPAddress_2.Text = bytes5[1];
            txtControllerIPAddress_3.Text = bytes5[2];
            txtControllerIPAddress_4.Text = bytes5[3];
        }

        /// <summary>
        /// Works on the text boxes before their contents are converted. _IPNotUpdated passes these
        /// same boxes to CommonUtil.GetIpAsUInt32, so filling blanks here decides what that call
        /// receives.
        /// </summary>
        void _FillEmptyIPConfig()
        {
            //IPconfigはDHCP無効化だった場合にTEXTが空白だと、一部のみDHCPになってしまうため、
            //空白の場合　全て0.0.0.0に設定する
            if (ddlDHCP.SelectedIndex==1 && ddlDHCP.IsEnabled)
            {
                // Only an exactly empty string is replaced, so a box holding a space is left as
                // is. Nothing happens at all when DHCP is at index 0 or the list is disabled.
                if (txtIPAddress_1.Text.Equals("") == true) { txtIPAddress_1.Text = "0";}
                if (txtIPAddress_2.Text.Equals("") == true) { txtIPAddress_2.Text = "0"; }
                if (txtIPAddress_3.Text.Equals("") == true) { txtIPAddress_3.Text = "0"; }
                if (txtIPAddress_4.Text.Equals("") == true) { txtIPAddress_4.Text = "0"; }

                if (txtDefaultGateway_1.Text.Equals("") == true) { txtDefaultGateway_1.Text = "0"; }
                if (txtDefaultGateway_2.Text.Equals("") == true) { txtDefaultGateway_2.Text = "0"; }
                if (txtDefaultGateway_3.Text.Equals("") == true) { txtDefaultGateway_3.Text = "0"; }
                if (txtDefaultGateway_4.Text.Equals("") == true) { txtDefaultGateway_4.Text = "0"; }

                if (txtPrimaryDNSAddress_1.Text.Equals("") == true) { txtPrimaryDNSAddress_1.Text = "0"; }
                if (txtPrimaryDNSAddress_2.Text.Equals("") == true) { txtPrimaryDNSAddress_2.Text = "0"; }
                if (txtPrimaryDNSAddress_3.Text.Equals("") == true) { txtPrimaryDNSAddress_3.Text = "0"; }
                if (txtPrimaryDNSAddress_4.Text.Equals("") == true) { txtPrimaryDNSAddress_4.Text = "0"; }

                if (txtSecondaryDNSAddress_1.Text.Equals("") == true) { txtSecondaryDNSAddress_1.Text = "0"; }
                if (txtSecondaryDNSAddress_2.Text.Equals("") == true) { txtSecondaryDNSAddress_2.Text = "0"; }
                if (txtSecondaryDNSAddress_3.Text.Equals("") == true) { txtSecondaryDNSAddress_3.Text = "0"; }
                if (txtSecondaryDNSAddress_4.Text.Equals("") == true) { txtSecondaryDNSAddress_4.Text = "0"; }

                if (txtControllerIPAddress_1.Text.Equals("") == true) { txtControllerIPAddress_1.Text = "0"; }
                if (txtControllerIPAddress_2.Text.Equals("") == true) { txtControllerIPAddress_2.Text = "0"; }
                if (txtControllerIPAddress_3.Text.Equals("") == true) { txtControllerIPAddress_3.Text = "0"; }
                if (txtControllerIPAddress_4.Text.Equals("") == true) { txtControllerIPAddress_4.Text = "0"; }

            }

        }

        /// <summary>
        /// Delegates entirely to m_hInitFunction.InitialSetting. No control on this page is read or
        /// written here.
        /// </summary>
        void _Get()
        {
            m_hInitFunction.InitialSetting();
        }



        /// <summary>
        /// Being async void, the method returns to its caller at the first await, and the caller
        /// cannot await the rest.
        /// </summary>
        async void _UsbStatusChecked()
        {
            // 通信確認  --> USB回復後の処理
            if (m_hUSBConnection.m_bNeedBeaconReturn)
            {
                // The flag is cleared before the first await. A second call that arrives while the
                // check is still running therefore takes the else branch instead of starting
                // another check.
                m_hUSBConnection.m_bNeedBeaconReturn = false;

                //------------------------通信確認１-----------------------
                await m_hUSBConnection.CallCheckUSBDevice(USB_Action1, USB_Action2, USB_Action3, null);


                //通信確認後、NetworkViewは初期値か、前回選択したneighborDeviceのデータであるので
                //現在のデバイスを検索するように初期化する。
                m_hSetupData.ResetData();

                // ResetData runs before this navigation, so the next page starts from reset data.
                // Dispatcher.RunAsync queues Frame.Navigate onto the UI thread.
                await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () => { this.Frame.Navigate(typeof(SettingSelectionPage)); });

            }
            else
            {
                // When no beacon return is pending, only the connection status is reset and the
                // page stays where it is.
                m_hUSBConnection.LetResetUSBConnectStatus();
            }
        }

        /// <summary>
        /// Leaves the page without sending any request. Edits that none of the request builders
        /// below has sent are not transmitted.
        /// </summary>
        private async void buttonBack_Click(object sender, RoutedEventArgs e)
        {
            //--------------------- Page Transition --------
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () => { this.Frame.Navigate(typeof(SettingSelectionPage)); });
            //-------------------End Page Transition --------
        }


        /// <summary>
        /// Fills the "System Configuration Update Request" entries and sends them. The controller
        /// ID and name come from m_hSetupData, the device ID and both descriptions come from the
        /// controls, and entries 14 to 19 come from the local clock.
        /// </summary>
        void _DeviceInfoNotUpdated()
        {
            // 送信値現在値取得
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][3].m_uValue = m_hSetupData.m_uApp_ControllerID;
            // Numeric entries pair m_uValue with m_bUseRealValue = true. Text entries such as 6,
            // 8, 10 and 12 set only m_strValue, and the other request builders follow the same
            // pattern.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][3].m_bUseRealValue = true;

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][6].m_strValue = m_hSetupData.m_strApp_ControllerName;

            // The device ID is taken from the label text, which _View and _UpdateDeviceIDInTextBox
            // format with "D5". A stored ID of 42 is therefore sent as "00042".
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][8].m_strValue = lblDeviceID.Text;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][10].m_strValue = txtDescription1.Text;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][12].m_strValue = txtDescription2.Text;

            //------ 日時はコントローラに来てもらった日時で設定してあげる
            DateTime current = DateTime.Now;
            // The clock is read once into current, so all six fields come from the same instant.
            // Separate DateTime.Now reads could straddle a boundary, for example 12:59:59 for the
            // minute and 13:00:00 for the hour.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][14].m_uValue = (uint)current.Year;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][14].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][15].m_uValue = (uint)current.Month;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][15].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][16].m_uValue = (uint)current.Day;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][16].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][17].m_uValue = (uint)current.Hour;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][17].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][18].m_uValue = (uint)current.Minute;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][18].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][19].m_uValue = (uint)current.Second;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) System Configuration Update Request"][19].m_bUseRealValue = true;

            // 送信
            m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) System Configuration Update Request");
        }


        void _IPInfoNotUpdated()
        {
            // Sends only the IP request. The WLAN and device requests are built by their own
            // methods.
            _IPNotUpdated();



        }



        /// <summary>
        /// Reverses the _View mappings for the WLAN request. List indexes 0, 1 and 2 become the
        /// two-digit codes "00", "03" and "04", and the toggle becomes "01" or "00".
        /// </summary>
        void _WLANInfoNotUpdated()
        {
            string strCryptoType = "";


            // With no item selected (index -1), strCryptoType stays empty, which is not "00". The
            // key entry below is then enabled and the password is sent.
            switch (ddlEncryptionType.SelectedIndex)
            {
                case 0:
                    strCryptoType = "00";//暗号無し
                    break;
                case 1:
                    strCryptoType = "03";//WEP
                    break;
                case 2:
                    strCryptoType = "04";//WPA2
                    break;

            }

            string toggleBuf = "";
            if (toggleWLAN.IsOn == true)
            {
                toggleBuf = "01";
            }
            else if(toggleWLAN.IsOn == false)
            {
                toggleBuf = "00";
            }




            // Entries 3, 4 and 9 get fixed numbers here, while entries 5, 6 and 8 carry the
            // toggle, crypto and SSID strings.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][3].m_uValue = 1;//index[3]はSequencialNumber　1で固定
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][3].m_bUseRealValue = true;

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][4].m_uValue = 0;// index[4] Reserved
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][4].m_bUseRealValue = true;

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][5].m_strValue = toggleBuf;// index[5] WLAN利用有無

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][6].m_strValue = strCryptoType;// index [6] 暗号化Type

            // Only the flag is set for entry 7. Its m_uValue is not assigned here, so it keeps
            // whatever the entry already holds.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][7].m_bUseRealValue = true;//index[7] = reserved

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][8].m_strValue = txtSSID.Text;// index[8]　SSID

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][9].m_uValue = 0;// index[9]
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][9].m_bUseRealValue = true;

            // When entry 10 is disabled, its m_strValue is not overwritten. A key written by an
            // earlier call stays stored in the entry but is marked disabled.
            if (strCryptoType == "00")
            {
                //暗号無しの場合は暗号キーの欄が出ないので、index [10] はdisableにする
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][10].m_bEnabled = false;//index [10] 暗号キー
            }
            else
            {
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][10].m_bEnabled = true;
                m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"][10].m_strValue = pwPassword.Password; //index [10] 暗号キー
            }

            // 送信
            m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) WLAN Configuration Update Request");
            



        }




        /// <summary>
        /// Builds and sends the IP request from the DHCP list, the subnet list and the five groups
        /// of four octet boxes.
        /// </summary>
        void _IPNotUpdated()
        {
            uint u_DHCPSetting = 0;
            // Index 0 gives 255 and index 1 gives 0, matching the 0x00ff and 0x0000 codes read in
            // _View; any other index leaves 0. The value is sent as text through "X2", so 255
            // becomes "FF" and 0 becomes "00".
            switch (ddlDHCP.SelectedIndex)
            {
                case 0:
                    u_DHCPSetting = 255;//0000FF　255
                    break;
                case 1:
                    u_DHCPSetting = 0;//0000　0
                    break;

            }



            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][3].m_uValue = 1;//Sequence
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][3].m_bUseRealValue = true;

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][4].m_uValue = 0;//リザーブ
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][4].m_bUseRealValue = true;

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][5].m_strValue = u_DHCPSetting.ToString("X2");//DHCP1 or 0

            // The list index is sent as the prefix length, so index 24 sends 24.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][6].m_uValue = (uint)ddlSubnetMaskLength.SelectedIndex;//index 0 始まり　ビットマスク 何ビットマスクにするか
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][6].m_bUseRealValue = true;

            // CommonUtil.GetIpAsUInt32 rebuilds each address from its four octet strings. Blank
            // boxes reach it unless _FillEmptyIPConfig has filled them first.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][7].m_uValue = CommonUtil.GetIpAsUInt32(txtIPAddress_1.Text, txtIPAddress_2.Text, txtIPAddress_3.Text, txtIPAddress_4.Text);//IPadress
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][7].m_bUseRealValue = true;

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][8].m_uValue = CommonUtil.GetIpAsUInt32(txtDefaultGateway_1.Text, txtDefaultGateway_2.Text, txtDefaultGateway_3.Text, txtDefaultGateway_4.Text);//デフォルトゲートウェイ
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][8].m_bUseRealValue = true;

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][9].m_uValue = CommonUtil.GetIpAsUInt32(txtPrimaryDNSAddress_1.Text, txtPrimaryDNSAddress_2.Text, txtPrimaryDNSAddress_3.Text, txtPrimaryDNSAddress_4.Text);//プライマリDNS
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][9].m_bUseRealValue = true;

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][10].m_uValue = CommonUtil.GetIpAsUInt32(txtSecondaryDNSAddress_1.Text, txtSecondaryDNSAddress_2.Text, txtSecondaryDNSAddress_3.Text, txtSecondaryDNSAddress_4.Text);//セカンダリDNS
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][10].m_bUseRealValue = true;

            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][11].m_uValue = CommonUtil.GetIpAsUInt32(txtControllerIPAddress_1.Text, txtControllerIPAddress_2.Text, txtControllerIPAddress_3.Text, txtControllerIPAddress_4.Text);//コントローラIPアドレス
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"][11].m_bUseRealValue = true;

            // 送信
            m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) IP Configuration Update Request");
            




        }



        /// <summary>
        /// Asks m_hSetupData.IssueID for an ID and shows it zero-padded to five digits. Only the
        /// label changes here, and _DeviceInfoNotUpdated sends this label text as entry 8.
        /// </summary>
        void _UpdateDeviceIDInTextBox()
        {
            lblDeviceID.Text = m_hSetupData.IssueID().ToString("D5");
           
        }


    }
}
