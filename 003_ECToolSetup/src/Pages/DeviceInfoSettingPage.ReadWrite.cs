/*
 * Moves device setup data between the shared m_hSetupData object and the controls of the device
 * information page, and drives the read and write buttons. PageLoaded fills the text boxes,
 * dropdowns and WLAN toggle from m_hSetupData, and DisplayControllerIPAddress refreshes only the
 * controller address boxes. The read button moves to a worker thread, which then returns to the UI
 * dispatcher to run ReadAsync. The write button first zero-fills blank address boxes when DHCP is
 * off, then calls CallWrite, which shows the progress overlay and either writes or starts the
 * initial setting depending on the controller IDs. All control access in these methods is wrapped
 * in Dispatcher.RunAsync so that it runs on the UI thread.
 */
using System;
using Windows.UI.Core;
using ECToolLibrary;
using Windows.UI.Xaml.Controls;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;

namespace ECToolSetup.Pages
{
    /// <summary>
    /// 初期設定後のデバイス情報設定ページの動作を記述しているソースファイルです。
    /// </summary>
    public sealed partial class DeviceInfoSettingPage : Page
    {
        /// <summary>
        /// デバイス情報を表示するページのloadedイベントです。
        /// デバイスのデータをページに表示します。
        /// </summary>
        /// <param name="sender">イベントの発生主体</param>
        /// <param name="e">イベント引数</param>
        private async void PageLoaded(object sender, RoutedEventArgs e)
        {
            // The whole copy runs as one UI-thread job, so the later background colouring sees the
            // toggle state set earlier in the same job.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // The "D5" format pads the ID to five digits; for example, 42 is shown as "00042".
                lblDeviceID.Text = m_hSetupData.m_uDevice_DeviceID.ToString("D5");
                txtDescription1.Text = m_hSetupData.m_strDevice_DeviceDescription1;
                txtDescription2.Text = m_hSetupData.m_strDevice_DeviceDescription2;
                txtSSID.Text = m_hSetupData.m_strSSID;

                // The stored crypto codes map to dropdown positions as 0 to index 0, 3 to index 1
                // and 4 to index 2. Any other code leaves the current selection unchanged.
                if (m_hSetupData.m_uCryptoType == 0)
                {
                    ddlEncryptionType.SelectedIndex = 0;//WEP
                }
                else if (m_hSetupData.m_uCryptoType == 3)
                {
                    ddlEncryptionType.SelectedIndex = 1;//WPA
                }
                else if (m_hSetupData.m_uCryptoType == 4)
                {
                    ddlEncryptionType.SelectedIndex = 2;//WPA
                }
                // Only 1 and 0 change the toggle. Any other value keeps whatever state the toggle
                // already had, and that state also decides the white backgrounds further down.
                if (m_hSetupData.m_uWLANSetting == 1)
                {
                    toggleWLAN.IsOn = true;
                }
                else if (m_hSetupData.m_uWLANSetting == 0)
                {
                    toggleWLAN.IsOn = false;
                }
                pwPassword.Password = m_hSetupData.m_strPassword;

                // In the DHCP dropdown, index 0 means ON and index 1 means OFF. The stored value 0
                // selects OFF and 255 selects ON, and any other value leaves the selection as it
                // is. Write tests index 1 for the OFF case.
                if (m_hSetupData.m_uDHCPSetting == 0)
                {
                    ddlDHCP.SelectedIndex = 1;//OFF
                }
                else if (m_hSetupData.m_uDHCPSetting == 255)
                {
                    ddlDHCP.SelectedIndex = 0;//ON
                }

                // Each address is split into four strings, one per box, in the order the helper
                // returns them. The four indexes assume the array has at least four elements.
                string[] arrIP = CommonUtil.GetIpAsString_Array(m_hSetupData.m_uIPAddress);
                txtIPAddress_1.Text = arrIP[0];
                txtIPAddress_2.Text = arrIP[1];
                txtIPAddress_3.Text = arrIP[2];
                txtIPAddress_4.Text = arrIP[3];

                // The prefix length is used directly as the dropdown index, so the list order must
                // match the lengths; for example, 24 selects index 24. A value above 32 falls back
                // to index 0.
                if (m_hSetupData.m_uSubnetMaskLength <= 32)
                {
                    ddlSubnetMaskLength.SelectedIndex = (int)m_hSetupData.m_uSubnetMaskLength;
                }
                else
                {
                    ddlSubnetMaskLength.SelectedIndex = 0;//0(初期値)
                }

                string[] arrGateway = CommonUtil.GetIpAsString_Array(m_hSetupData.m_uDefaultGateway);
                txtDefaultGateway_1.Text = arrGateway[0];
                txtDefaultGateway_2.Text = arrGateway[1];
                txtDefaultGateway_3.Text = arrGateway[2];
                txtDefaultGateway_4.Text = arrGateway[3];

                string[] arrPrimaryDNS = CommonUtil.GetIpAsString_Array(m_hSetupData.m_uPrimaryDNSAddress);
                txtPrimaryDNSAddress_1.Text = arrPrimaryDNS[0];
                txtPrimaryDNSAddress_2.Text = arrPrimaryDNS[1];
                txtPrimaryDNSAddress_3.Text = arrPrimaryDNS[2];
                txtPrimaryDNSAddress_4.Text = arrPrimaryDNS[3];

                string[] arrSecondaryDNS = CommonUtil.GetIpAsString_Array(m_hSetupData.m_uSecondaryDNSAddress);
                txtSecondaryDNSAddress_1.Text = arrSecondaryDNS[0];
                txtSecondaryDNSAddress_2.Text = arrSecondaryDNS[1];
                txtSecondaryDNSAddress_3.Text = arrSecondaryDNS[2];
                txtSecondaryDNSAddress_4.Text = arrSecondaryDNS[3];

                string[] arrControllerIP = CommonUtil.GetIpAsString_Array
                (m_hSetupData.m_uControllerIPAddress);
                txtControllerIPAddress_1.Text = arrControllerIP[0];
                txtControllerIPAddress_2.Text = arrControllerIP[1];
                txtControllerIPAddress_3.Text = arrControllerIP[2];
                txtControllerIPAddress_4.Text = arrControllerIP[3];

                // Both description boxes always get a white background, while the network fields
                // get one only when WLAN is on.
                txtDescription1.Background = new SolidColorBrush(Colors.White);
                txtDescription2.Background = new SolidColorBrush(Colors.White);
                // This reads the toggle after it was set above, so it reflects the loaded WLAN
                // setting, or the earlier state if that setting was neither 0 nor 1.
                if (toggleWLAN.IsOn)
                {
                    txtSSID.Background = new SolidColorBrush(Colors.White);
                    ddlEncryptionType.Background = new SolidColorBrush(Colors.White);
                    ddlDHCP.Background = new SolidColorBrush(Colors.White);
                    ddlSubnetMaskLength.Background = new SolidColorBrush(Colors.White);
                    txtIPAddress_1.Background = new SolidColorBrush(Colors.White);
                    txtIPAddress_2.Background = new SolidColorBrush(Colors.White);
                    txtIPAddress_3.Background = new SolidColorBrush(Colors.White);
                    txtIPAddress_4.Background = new SolidColorBrush(Colors.White);
                    txtDefaultGateway_1.Background = new SolidColorBrush(Colors.White);
                    txtDefaultGateway_2.Background = new SolidColorBrush(Colors.White);
                    txtDefaultGateway_3.Background = new SolidColorBrush(Colors.White);
                    txtDefaultGateway_4.Background = new SolidColorBrush(Colors.White);
                    txtPrimaryDNSAddress_1.Background = new SolidColorBrush(Colors.White);
                    txtPrimaryDNSAddress_2.Background = new SolidColorBrush(Colors.White);
                    txtPrimaryDNSAddress_3.Background = new SolidColorBrush(Colors.White);
                    txtPrimaryDNSAddress_4.Background = new SolidColorBrush(Colors.White);
                    txtSecondaryDNSAddress_1.Background = new SolidColorBrush(Colors.White);
                    txtSecondaryDNSAddress_2.Background = new SolidColorBrush(Colors.White);
                    txtSecondaryDNSAddress_3.Background = new SolidColorBrush(Colors.White);
                    txtSecondaryDNSAddress_4.Background = new SolidColorBrush(Colors.White);
                    txtControllerIPAddress_1.Background = new SolidColorBrush(Colors.White);
                    txtControllerIPAddress_2.Background = new SolidColorBrush(Colors.White);
                    txtControllerIPAddress_3.Background = new SolidColorBrush(Colors.White);
                    txtControllerIPAddress_4.Background = new SolidColorBrush(Colors.White);
                }
            });

        }

        /// <summary>
        /// コントローラのIPアドレスをページに表示します。
        /// </summary>
        private async void DisplayControllerIPAddress()
        {
            // Uses the same four-way split as PageLoaded but touches only the controller boxes, so
            // that the address can be refreshed after it changes without reloading the rest of the
            // page.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                string[] arrControllerIP = CommonUtil.GetIpAsString_Array
                (m_hSetupData.m_uControllerIPAddress);
                txtControllerIPAddress_1.Text = arrControllerIP[0];
                txtControllerIPAddress_2.Text = arrControllerIP[1];
                txtControllerIPAddress_3.Text = arrControllerIP[2];
                txtControllerIPAddress_4.Text = arrControllerIP[3];
            });
        }

        /// <summary>
        /// 書込読込で使用するプログレスリングの表示、非表示を行います。
        /// </summary>
        /// <param name="IN_bVisible">表示:true,非表示:false</param>
        public async void ShowLoadingScreen(bool IN_bVisible)
        {
            // The method is async void, so callers do not wait. The overlay change is queued on
            // the UI thread and applied when the dispatcher reaches it.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // The overlay rectangle and the progress ring are always switched together: both
                // are shown for true and both are hidden for false.
                if (IN_bVisible)
                {
                    rectSemiTransparency.Visibility = Visibility.Visible;
                    progressring.IsActive = true;
                }
                else if (false == IN_bVisible)
                {
                    rectSemiTransparency.Visibility = Visibility.Collapsed;
                    progressring.IsActive = false;
                }
            });

        }

        /// <summary>
        /// 読込ボタンのClickイベントです。
        /// データの読込を別スレッドで行います。
        /// </summary>
        /// <param name="sender">イベントの発生主体</param>
        /// <param name="e">イベント引数</param>
        private async void Read(object sender, RoutedEventArgs e)
        {
            //UIスレッドを解放
            await System.Threading.Tasks.Task.Run(() =>
            {
                // This calls the parameterless Read overload, which goes back to the UI
                // dispatcher. Because that overload is async void, the task here ends as soon as
                // it starts waiting, not when the read finishes.
                Read();
            });
        }

        /// <summary>
        /// 書き込みボタンのClickイベントです。
        /// DHCPがOFFの場合は空欄のアドレスに0を設定してから、書き込みを行います。
        /// </summary>
        /// <param name="sender">イベントの発生主体</param>
        /// <param name="e">イベント引数</param>
        private async void Write(object sender, RoutedEventArgs e)
        {
            // The zero-filling runs on the UI thread and is awaited. CallWrite below therefore
            // starts only after every blank box has been changed to "0".
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {

                // The fill applies only when DHCP is OFF (index 1) and the dropdown is enabled. If
                // DHCP is on, or the dropdown is disabled, the boxes are left as they are.
                if ((ddlDHCP.SelectedIndex == 1) && (ddlDHCP.IsEnabled))
                {
                    // Only an exactly empty box is changed. A box holding spaces is not treated as
                    // blank and keeps its text.
                    if (txtIPAddress_1.Text.Equals(""))
                    {
                        txtIPAddress_1.Text = "0";
                    }
                    if (txtIPAddress_2.Text.Equals(""))
                    {
                        txtIPAddress_2.Text = "0";
                    }
                    if (txtIPAddress_3.Text.Equals(""))
                    {
                        txtIPAddress_3.Text = "0";
                    }
                    if (txtIPAddress_4.Text.Equals(""))
                    {
                        txtIPAddress_4.Text = "0";
                    }
                    if (txtDefaultGateway_1.Text.Equals(""))
                    {
                        txtDefaultGateway_1.Text = "0";
                    }
                    if (txtDefaultGateway_2.Text.Equals(""))
                    {
                        txtDefaultGateway_2.Text = "0";
                    }
                    if (txtDefaultGateway_3.Text.Equals(""))
                    {
                        txtDefaultGateway_3.Text = "0";
                    }
                    if (txtDefaultGateway_4.Text.Equals(""))
                    {
                        txtDefaultGateway_4.Text = "0";
                    }
                    if (txtPrimaryDNSAddress_1.Text.Equals(""))
                    {
                        txtPrimaryDNSAddress_1.Text = "0";
                    }
                    if (txtPrimaryDNSAddress_2.Text.Equals(""))
                    {
                        txtPrimaryDNSAddress_2.Text = "0";
                    }
                    if (txtPrimaryDNSAddress_3.Text.Equals(""))
                    {
                        txtPrimaryDNSAddress_3.Text = "0";
                    }
                    if (txtPrimaryDNSAddress_4.Text.Equals(""))
                    {
                        txtPrimaryDNSAddress_4.Text = "0";
                    }
                    if (txtSecondaryDNSAddress_1.Text.Equals(""))
                    {
                        txtSecondaryDNSAddress_1.Text = "0";
                    }
                    if (txtSecondaryDNSAddress_2.Text.Equals(""))
                    {
                        txtSecondaryDNSAddress_2.Text = "0";
                    }
                    if (txtSecondaryDNSAddress_3.Text.Equals(""))
                    {
                        txtSecondaryDNSAddress_3.Text = "0";
                    }
                    if (txtSecondaryDNSAddress_4.Text.Equals(""))
                    {
                        txtSecondaryDNSAddress_4.Text = "0";
                    }
                    if (txtControllerIPAddress_1.Text.Equals(""))
                    {
                        txtControllerIPAddress_1.Text = "0";
                    }
                    if (txtControllerIPAddress_2.Text.Equals(""))
                    {
                        txtControllerIPAddress_2.Text = "0";
                    }
                    if (txtControllerIPAddress_3.Text.Equals(""))
                    {
                        txtControllerIPAddress_3.Text = "0";
                    }
                    if (txtControllerIPAddress_4.Text.Equals(""))
                    {
                        txtControllerIPAddress_4.Text = "0";
                    }
                }
            });

            // CallWrite is async void and is not awaited, so this handler returns as soon as
            // CallWrite reaches its first await.
            CallWrite();
        }

        /// <summary>
        /// 書き込みハンドラです。
        /// プログレスリングを表示し、コントローラ情報が一致する場合は書き込みを行います。
        /// 一致しない場合は初期設定を行います。
        /// </summary>
        private async void CallWrite()
        {
            // The overlay is requested before the branch, so it covers the page in both cases.
            ShowLoadingScreen(true);
            // Writing goes ahead when the app's controller ID matches the device's, or when the
            // device's controller ID is 0. Otherwise the initial setting runs instead.
            if (m_hSetupData.m_uApp_ControllerID ==
                m_hSetupData.m_uDevice_ControllerID ||
                (m_hSetupData.m_uDevice_ControllerID == 0x00))
            {
                _Write();
            }
            else
            {
                // The stored query list is cleared before InitialSetting runs, so that method does
                // not reuse an earlier list.
                m_hInitFunction.m_listQueries = null;

                // InitialSetting works with page controls, so it is run on the UI thread, and the
                // overlay is hidden only after this dispatched call returns.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    m_hInitFunction.InitialSetting();
                    
                }); 
                // The overlay is hidden here only on the initial-setting path; the write path
                // above does not hide it in this method.
                ShowLoadingScreen(false);
            }
        }

        /// <summary>
        /// 実際にデータの読込を行います。
        /// </summary>
        private async void Read()
        {
            // The handler passed to RunAsync is an async lambda. The dispatcher treats it as
            // finished at its first await, so the outer await returns before ReadAsync has
            // completed.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                await ReadAsync();
            });
        }
    }
}
