/*
 * Shows the device's WLAN and IP settings, lets the user edit them, and reads them back through
 * the ZALVEVELComm singleton. A read clears the two loaded flags and sends each Upload Request
 * over serial. It then polls until OnZALVEVELTransactionReceived has copied the response fields
 * into the ECToolSetupData instance and raised the matching flag, after which PageLoaded redraws
 * the controls. Each edit handler compares its control with the stored value, painting it yellow
 * when they differ and white when they match, and the length checks trim over-long input as it is
 * typed. Update Responses only record a result code and a completion flag under a separate lock.
 * The four singleton event handlers are attached in the constructor and removed when the page
 * unloads.
 */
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
using ECToolSetup.Codes;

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
        #region Fields
        /// <summary>
        /// Objects fetched through GetInstance in the constructor. m_hSetupData holds the values
        /// last read from the device, and every yellow/white comparison on this page is made
        /// against it.
        /// </summary>
        ECToolSetupData m_hSetupData;
        ZALVEVELComm m_hZALVEVELComm;
        ECToolUSBConnection m_hUSBConnection;
        ECToolUSBCommonFunctions m_hUSBFunctions;
        ECToolInitialSettingFunction m_hInitFunction;
        MultiLanguageSupporter m_hMultiLanguage;
        ContentDialog m_Dialog;

        /// <summary>
        /// m_objLock guards m_bWLANInfoLoaded and m_bIPInfoLoaded between the response handler and
        /// UploadRequest's polling loop. m_objLock_Transaction guards the three CommOK flags set
        /// when an Update Response's result code arrives.
        /// </summary>
        object m_objLock = new object();
        object m_objLock_Transaction = new object();

        /// <summary>
        /// Each ResultOK flag is true when the last matching Update Response carried result code 0.
        /// Each CommOK flag turns true once that result code has been received, and it is written
        /// after its ResultOK flag.
        /// </summary>
        bool m_bSystemConfigurationCommOK;
        bool m_bSystemConfigurationResultOK;
        bool m_bWLANConfigurationCommOK;
        bool m_bWLANConfigurationResultOK;
        bool m_bIPConfigurationCommOK;
        bool m_bIPConfigurationResultOK;
        /// <summary>
        /// Raised once a WLAN or IP Upload Response has been seen, whether or not its destination
        /// let any field be stored. ReadAsync clears both before sending.
        /// </summary>
        bool m_bWLANInfoLoaded;
        bool m_bIPInfoLoaded;
        #endregion

        /// <summary>
        /// コンストラクタ: the layout is built in code (DeviceInfoSettingPage.2.xaml.cs).
        /// </summary>
        public DeviceInfoSettingPage()
        {
            InitializeComponent();

            m_hSetupData = ECToolSetupData.GetInstance();
            m_hZALVEVELComm = ZALVEVELComm.GetInstance();
            m_hUSBConnection = ECToolUSBConnection.GetInstance();
            m_hUSBFunctions = ECToolUSBCommonFunctions.GetInstance();
            m_hInitFunction = ECToolInitialSettingFunction.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();

            // The lists are read by index (_View, _IPNotUpdated): crypto codes 0/3/4, DHCP on (0xFF)/off (0),
            // and mask lengths 0-32 as "n (mask)" strings (ddlSubnetMaskLength_SelectionChanged takes the first word).
            ddlEncryptionType.Items.Add("None");
            ddlEncryptionType.Items.Add("WPA-PSK (TKIP)");
            ddlEncryptionType.Items.Add("WPA2-PSK (AES)");
            ddlDHCP.Items.Add("ON");
            ddlDHCP.Items.Add("OFF");
            // The index of ddlSubnetMaskLength equals the mask length. i == 0 is special-cased
            // because C# masks a uint shift count to five bits, so uint.MaxValue << 32 would leave
            // every bit set instead of none. For i = 24 the value is uint.MaxValue << 8, which is
            // 0xFFFFFF00.
            for (int i = 0; i <= 32; i++)
            {
                ddlSubnetMaskLength.Items.Add(i + " (" + string.Join(".", CommonUtil.GetIpAsString_Array(i == 0 ? 0 : uint.MaxValue << (32 - i))) + ")");
            }

            // UnregisterEvent removes the four singleton handlers again when the page unloads. An
            // event holds a reference to each subscriber, so without that step the singletons
            // would keep calling into this page, and keep it alive, after it leaves the screen.
            Loaded += PageLoaded;
            SizeChanged += Page_SizeChanged;
            Unloaded += (sender, e) => UnregisterEvent();
            m_hUSBConnection.LoadingScreenOn += OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff += OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived += OnBeaconReceived;
            m_hZALVEVELComm.ZALVEVELTransactionReceived += OnZALVEVELTransactionReceived;
        }

        /// <summary>
        /// イベントの解除
        /// </summary>
        void UnregisterEvent()
        {
            m_hUSBConnection.LoadingScreenOn -= OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff -= OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived -= OnBeaconReceived;
            m_hZALVEVELComm.ZALVEVELTransactionReceived -= OnZALVEVELTransactionReceived;
        }

        /// <summary>
        /// Relays the connection's loading-screen events to this page's ring; the Off handler below
        /// does the reverse.
        /// </summary>
        private void OnLoadingScreenOn(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(true);
        }

        private void OnLoadingScreenOff(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(false);
        }

        /// <summary>
        /// Each beacon from the USB functions singleton triggers a status re-check through
        /// _UsbStatusChecked.
        /// </summary>
        private void OnBeaconReceived(object sender, BeaconReceivedEventArgs e)
        {
            _UsbStatusChecked();
        }

        /// <summary>
        /// 戻る (App relays BackRequested here)
        /// </summary>
        private void OnBackRequested(object sender, BackRequestedEventArgs e)
        {
            btnBack_Click();
        }

        private void txtIPAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Colors the four octet boxes together by comparing their combined value with
            // m_uIPAddress, but only while toggleWLAN is on. Any exception from the conversion is
            // swallowed and the colors stay as they were.
            try
            {
                if (toggleWLAN.IsOn)
                {
                    if (CommonUtil.GetIpAsUInt32(txtIPAddress_1.Text, txtIPAddress_2.Text, txtIPAddress_3.Text, txtIPAddress_4.Text) != m_hSetupData.m_uIPAddress)
                    {
                        txtIPAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtIPAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtIPAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                        txtIPAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                    }
                    else
                    {
                        txtIPAddress_1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtIPAddress_2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtIPAddress_3.Background = new SolidColorBrush(Windows.UI.Colors.White);
                        txtIPAddress_4.Background = new SolidColorBrush(Windows.UI.Colors.White);
                    }
                }
            }
            catch (Exception)
            {

            }
            // Runs after the coloring and on every change, whether or not WLAN is on, and may trim
            // the box that raised the event.
            CheckInputIP(sender);
        }

        private void txtDefaultGateway_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same pattern as the IP address boxes, compared against m_uDefaultGateway.
            try
            {
                if (toggleWLAN.IsOn)
                {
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
            CheckInputIP(sender);
        }

        private void txtPrimaryDNSAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same pattern, compared against m_uPrimaryDNSAddress.
            try
            {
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
            // Same pattern, compared against m_uSecondaryDNSAddress.
            try
            {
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
                // Unlike the other address groups, this comparison does not depend on toggleWLAN.
                // The controller boxes are also left out of the enabling done in
                // ddlDHCP_SelectionChanged.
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

        /// <summary>
        /// Undoes the last keystroke by dropping the box's final character and moving the caret to
        /// the end.
        /// </summary>
        public void CheckInputIP(object sender)
        {
            try
            {
                int val;
                // If the sender is not a TextBox, the cast throws and the empty catch ends the
                // check with nothing changed.
                TextBox txtBox = (TextBox)sender;
                // Trims when the text does not parse, is above 255, or has a leading zero. &&
                // binds tighter than ||, so the leading-zero test is a single clause. Examples:
                // "256" becomes "25", "07" becomes "0", "1a" becomes "1", and a lone "0" stays. An
                // empty box fails the parse, Substring(0, -1) throws, and the catch leaves the box
                // empty.
                if (!int.TryParse(txtBox.Text, out val) || val > 255 || txtBox.Text[0].Equals('0') && txtBox.Text.Length > 1)
                {
                    txtBox.Text = txtBox.Text.Substring(0, txtBox.Text.Length - 1);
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
            // The four local flags live only for this one event, so a destination decided in one
            // event never carries into the next.
            bool bWLANTransaction = false;
            bool bIPTransaction = false;

            bool bWLANDest = false;
            bool bIPDest = false;

            // Each read result is sorted by command name. Upload Responses copy fields into
            // m_hSetupData, and Update Responses record their result code.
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
                            // A destination of 0 opens storing for the entries that follow it, and
                            // any other value closes it until the next destination entry. Example:
                            // [Destination=0, SSID] stores the SSID, while [Destination=1, SSID]
                            // leaves m_strSSID unchanged.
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
                            // This test is a separate if, not part of the chain below, so the same
                            // entry is then also checked against the crypto, SSID and key names.
                            if (hRes.m_strName.Contains("WLAN 設定"))
                            {
                                m_hSetupData.m_uWLANSetting = hRes.m_uData;
                            }

                            if (hRes.m_strName.Contains("暗号化方式"))
                            {
                                m_hSetupData.m_uCryptoType = hRes.m_uData;
                            }
                            else if (hRes.m_strName.Contains("SSID"))
                            {
                                // Text items are taken from m_strData and numeric items from
                                // m_uData. The Pre-Shared Key entry fills m_strPassword, which
                                // pwPassword is later compared with.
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
                            // Same gate as the WLAN Destination: only entries after an IP
                            // Destination of 0 reach the setup data.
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
                            // Matching is by substring, so the first branch whose text occurs in
                            // the entry name wins. DHCP and mask length are tested before any of
                            // the address names.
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
                    // Only the entry named exactly "(Result of Request) Result code" counts; the
                    // response's other entries are ignored.
                    if (hRes.m_strName == "(Result of Request) Result code")
                    {
                        // Code 0 means success and any other code sets the flag false. The result
                        // flag is written outside the lock, before the completion flag below.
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
                    // Same handling as the System Configuration result, applied to the WLAN flags.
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
                    // Same handling again, applied to the IP flags.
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

            // The loaded flags are raised only after the whole list has been processed, so when
            // UploadRequest sees them true, the setup data already holds every stored field.
            // Taking m_objLock here pairs with the lock in UploadRequest's polling loop.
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

        /// <summary>
        /// Reading is the only path that refreshes the view from the device; it runs through
        /// CallLoadData and Read.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            CallLoadData();
        }

        private async void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            // Passes the click's sender and args on to Write unchanged.
            Write(sender, e);
        }

        private async void CallWriteNetwork()
        {
            _WriteNetwork();
        }

        /// <summary>
        /// The network write runs btnWriteNetwork_Click, CallWriteNetwork, _WriteNetwork and then
        /// OnClick_ButtonSetting, in that order.
        /// </summary>
        private void btnWriteNetwork_Click(object sender, RoutedEventArgs e)
        {
            CallWriteNetwork();
        }

        /// <summary>
        /// Caps the box at 32 UTF-8 bytes by dropping its last character when the count is
        /// exceeded. Example: eleven three-byte characters make 33 bytes, so the last one is
        /// dropped, leaving 30. A null sender returns at once.
        /// </summary>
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

        /// <summary>
        /// Encoding.ASCII counts one byte per UTF-16 character and replaces non-ASCII characters
        /// with '?', so this 32-byte cap works out as 32 characters.
        /// </summary>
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

        /// <summary>
        /// The first description must fit in 32 UTF-8 bytes. After trimming, it is colored against
        /// m_strDevice_DeviceDescription1.
        /// </summary>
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

        /// <summary>
        /// Same as the first description, compared against m_strDevice_DeviceDescription2.
        /// </summary>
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

        /// <summary>
        /// The SSID uses the ASCII check, so it is limited to 32 characters. It is compared with
        /// the m_strSSID stored from the WLAN Upload Response.
        /// </summary>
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
            // Maps the stored crypto type to its list position: none is 0, WPA-PSK (TKIP, 3) is 1,
            // WPA2-PSK (AES, 4) is 2, as _View shows them. An unknown type falls back to 0.
            if (m_hSetupData.m_uCryptoType == (uint)WLAN_CRYPTOTYPE.Not_Use)
            {
                index = 0;
            }
            else if(m_hSetupData.m_uCryptoType == (uint)WLAN_CRYPTOTYPE.WPA_PSK_TKIP)
            {
                index = 1;
            }
            else if (m_hSetupData.m_uCryptoType == (uint)WLAN_CRYPTOTYPE.WPA2_PSK_AES)
            {
                index = 2;
            }
            
            // Yellow marks a selection that differs from the device's stored crypto type.
            if (ddlEncryptionType.SelectedIndex == index)
            {
                ddlEncryptionType.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
            else
            {
                ddlEncryptionType.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }

            // With "None" at index 0 there is no key to enter, so the password box is disabled.
            // Any other index, including -1 when nothing is selected, enables it.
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
            // Same 32-byte ASCII cap as checkInputASCII, applied to the PasswordBox directly.
            if (Encoding.ASCII.GetByteCount(pwPassword.Password) > 32)
            {
                pwPassword.Password = pwPassword.Password.Substring(0, pwPassword.Password.Length - 1);
            }
            
            // Compared with m_strPassword, which the WLAN Upload Response fills from the
            // Pre-Shared Key entry.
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

        private void ddlDHCP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list holds ON at 0 and OFF at 1, so Not_Use maps to 1 and AutoSetting maps to 0.
            // Any other stored value falls back to 0.
            int index = 0;
            if (m_hSetupData.m_uDHCPSetting == (int)DHCPSetting.Not_Use)
            {
                index = 1;
            }
            else if (m_hSetupData.m_uDHCPSetting == (int)DHCPSetting.AutoSetting)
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

            // Manual addressing is editable only when the list is enabled and OFF is chosen. ON
            // (index 0) or a disabled list locks the mask and the IP, gateway and DNS boxes. Any
            // other index, including -1 when nothing is selected, unlocks them. The controller IP
            // boxes are not touched.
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

        #region USB_Actions
        /// <summary>
        /// ControllerID情報確認ダイアログ (btnBack_Click shows it)
        /// </summary>
        async void USB_Action1()
        {
            // Runs btnBack_Click through the dispatcher at normal priority, so it executes on the
            // UI thread whichever thread calls this.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => btnBack_Click(this, null));
        }

        void USB_Action2()
        {
            // Calls LoadSettings_NotCorrespond, then reruns PageLoaded so the controls are redrawn
            // from the resulting data.
            m_hUSBFunctions.LoadSettings_NotCorrespond();
            PageLoaded(this, null);
        }

        void USB_Action3()
        {
            // Same as USB_Action2, but through LoadSettings_Correspond.
            m_hUSBFunctions.LoadSettings_Correspond();
            PageLoaded(this, null);
        }
        #endregion

        #region Read / Write
        /// <summary>
        /// デバイスからWLAN・IP設定を読み込んで表示します (Read → ReadAsync on the UI thread).
        /// </summary>
        private void CallLoadData()
        {
            Read(this, null);
        }

        /// <summary>
        /// WLAN and IP Configuration Upload Requests, each awaited until OnZALVEVELTransactionReceived
        /// raises its loaded flag or CommonUtil.g_iTimeoutCount seconds pass; then the page shows the data.
        /// </summary>
        private async Task ReadAsync()
        {
            // The ring goes up before the requests are sent. FailedDialog takes it down on
            // failure, and the step below does so on success.
            ShowLoadingScreen(true);
            // Clearing both flags first keeps a response from an earlier read from ending the wait
            // at once.
            lock (m_objLock)
            {
                m_bWLANInfoLoaded = false;
                m_bIPInfoLoaded = false;
            }
            // || short-circuits, so the IP request is sent only after the WLAN response has
            // arrived. If either request times out, the method stops without redrawing;
            // FailedDialog returns before its dialog is closed.
            if (!await UploadRequest("(ZALVEVEL システム仕様) WLAN Configuration Upload Request", () => m_bWLANInfoLoaded)
                || !await UploadRequest("(ZALVEVEL システム仕様) IP Configuration Upload Request", () => m_bIPInfoLoaded))
            {
                FailedDialog();
                return;
            }
            ShowLoadingScreen(false);
            // PageLoaded redraws the controls from the setup data the response handler has just
            // filled.
            PageLoaded(this, null);
        }

        /// <summary>
        /// Sends the named command over serial, then checks IN_pLoaded under m_objLock about once
        /// per millisecond until it is true or g_iTimeoutCount seconds have passed. Example: with a
        /// count of 3 and no response, it returns false after about 3 s. A count of zero or less
        /// skips the loop and returns false at once.
        /// </summary>
        private async Task<bool> UploadRequest(string IN_strCommand, Func<bool> IN_pLoaded)
        {
            m_hZALVEVELComm.SendProtocol_Serial(IN_strCommand);
            Stopwatch stw = Stopwatch.StartNew();
            while (stw.Elapsed.TotalSeconds < CommonUtil.g_iTimeoutCount)
            {
                lock (m_objLock)
                {
                    if (IN_pLoaded())
                    {
                        return true;
                    }
                }
                // Awaiting the delay yields between checks, so the calling thread is not held
                // while waiting.
                await Task.Delay(1);
            }
            return false;
        }

        // 送信 (run in a Task by OnClick_ButtonReady/OnClick_ButtonSetting; each marshals to the UI thread)
        private void EnqSystemConfiguration()
        {
            // The System Configuration send goes through btnSet_Click with this page as sender and
            // no args.
            btnSet_Click(this, null);
        }

        private void EnqWLANConfiguration()
        {
            // The WLAN send is delegated to 無線情報設定送信Async; its task is not awaited here.
            無線情報設定送信Async();
        }

        private void EnqIPConfiguration()
        {
            // The IP send is delegated to IP情報設定送信Async; its task is not awaited here.
            IP情報設定送信Async();
        }

        /// <summary>
        /// デバイス情報 (System Configuration) の書込み; CallWrite shows the loading ring and
        /// OnClick_ButtonReady or FailedDialog hides it.
        /// </summary>
        private void _Write()
        {
            OnClick_ButtonReady(this, null);
        }

        /// <summary>
        /// WLAN設定、続いてIP設定の書込み
        /// </summary>
        private void _WriteNetwork()
        {
            OnClick_ButtonSetting(this, null);
        }

        /// <summary>
        /// 通信失敗: hides the loading ring and shows the failure dialog.
        /// </summary>
        private async void FailedDialog()
        {
            // The ring is hidden before the dialog is queued. Because this is async void, callers
            // such as ReadAsync carry on without waiting for the user to press OK.
            ShowLoadingScreen(false);
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                // Shown inside the dispatcher callback, so the dialog opens on the UI thread
                // whichever thread called FailedDialog.
                await DialogMaker.MakeDialog("[13]デバイス情報設定失敗通知ダイアログ", DialogType.OK).ShowAsync();
            });
        }

        /// <summary>
        /// デバイスID発券
        /// </summary>
        private void IssueID()
        {
            // Delegates entirely to LoadData.
            LoadData();
        }
        #endregion
    }
}
