/*
 * Sets which inputs and buttons on the device-info setting page are enabled, running all changes
 * on the UI thread through the page's Dispatcher. The caller's flag is the starting point, and
 * then the encryption selection, the DHCP selection and m_hSetupData.m_uWLANPlan narrow it, in a
 * fixed order where later steps overwrite earlier ones. The page's WLAN-toggle and write-button
 * helpers run in between, and a final check of a WLAN plan of 0 runs last, so its disabling always
 * wins.
 */
using ECToolLibrary;

using System;
using System.Threading.Tasks;

using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Devices.Geolocation;

using Microsoft.Data.Sqlite;
using Windows.UI.Xaml.Navigation;

namespace ECToolSetup.Pages
{
    public sealed partial class DeviceInfoSettingPage : Page
    {
        /// <summary>
        /// Because the method is async void, callers cannot await it: it returns once the
        /// dispatcher call is queued, and the control states change afterwards on the UI thread.
        /// </summary>
        public async void EnableControls(bool IN_bEnabled)
        {
            // コントロールに対する EnabeldChange ハンドラーがエラー起こすので、退避
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // These fields take the caller's flag directly, but txtSSID, ddlEncryptionType and
                // ddlDHCP can be switched off again below.
                txtDescription1.IsEnabled = IN_bEnabled;
                txtDescription2.IsEnabled = IN_bEnabled;
                txtSSID.IsEnabled = IN_bEnabled;
                ddlEncryptionType.IsEnabled = IN_bEnabled;
                ddlDHCP.IsEnabled = IN_bEnabled;
                txtControllerIPAddress_1.IsEnabled = IN_bEnabled;
                txtControllerIPAddress_2.IsEnabled = IN_bEnabled;
                txtControllerIPAddress_3.IsEnabled = IN_bEnabled;
                txtControllerIPAddress_4.IsEnabled = IN_bEnabled;

                // The password box follows the encryption selection, where index 0 disables it,
                // not IN_bEnabled. Only the WLAN-plan checks in this method turn it off regardless
                // of that selection.
                if (ddlEncryptionType.SelectedIndex == 0)
                {
                    pwPassword.IsEnabled = false;
                }
                else
                {
                    pwPassword.IsEnabled = true;
                }

                // This runs before the DHCP test so that, with plan 0, the test sees ddlDHCP
                // disabled. For example, with IN_bEnabled true, plan 0 and DHCP index 1, ddlDHCP
                // becomes disabled here and the static address fields are disabled next.
                if (m_hSetupData.m_uWLANPlan == 0)
                {
                    toggleWLAN.IsEnabled = false;
                    txtSSID.IsEnabled = false;
                    ddlEncryptionType.IsEnabled = false;
                    pwPassword.IsEnabled = false;
                    ddlDHCP.IsEnabled = false;
                }

                // ddlDHCP.IsEnabled == false の場合もスキップする
                if (ddlDHCP.IsEnabled == false || ddlDHCP.SelectedIndex == 0) // Disable
                {
                    // The static address fields are disabled when DHCP is at index 0 or its
                    // dropdown is disabled. The dropdown is disabled whenever IN_bEnabled is false
                    // or the plan is 0.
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
                else // Enable
                {
                    // This branch is reached only when ddlDHCP is still enabled, which needs
                    // IN_bEnabled true and a nonzero plan, with a DHCP index other than 0.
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

                // WLAN Toggle に基づくコントロール状態を反映する
                // これを呼び出すと、Write ボタンと Write Network ボタンの ON/OFF 条件が、
                // toggle による条件とバグって Write が出来なくなるので注意すること。
                updateEnabledControlFromWLANToggled();

                // Writeボタン
                btnWrite.IsEnabled = IN_bEnabled;

                // Write Networkボタン
                btnWriteNetwork.IsEnabled = IN_bEnabled;
                // Both write buttons were just set to IN_bEnabled. Only when enabling does
                // updateWritebtnIsEnabled refine them; when disabling, they stay off.
                if (IN_bEnabled)
                {
                    updateWritebtnIsEnabled();
                }

                // Issue IDボタン
                btnIssueID.IsEnabled = IN_bEnabled;

                // Readボタン
                btnRead.IsEnabled = IN_bEnabled;

                // WLAN Toggle
                toggleWLAN.IsEnabled = IN_bEnabled;

                // IN_bEnabled が false の場合は、toggle を切る
                if (IN_bEnabled == false)
                {
                    // Clearing the toggle while disabling means the page is re-enabled later with
                    // WLAN switched off.
                    toggleWLAN.IsOn = false;
                }

                // The earlier plan-0 block is repeated because the steps since then, such as
                // setting toggleWLAN and btnWriteNetwork from IN_bEnabled, can turn these controls
                // back on. Running it last keeps plan 0 authoritative.
                if (m_hSetupData.m_uWLANPlan == 0)
                {
                    btnWriteNetwork.IsEnabled = false;
                    toggleWLAN.IsEnabled = false;
                    txtSSID.IsEnabled = false;
                    ddlEncryptionType.IsEnabled = false;
                    pwPassword.IsEnabled = false;
                    ddlDHCP.IsEnabled = false;

                    // The address fields are cleared here too, so with plan 0 they end up disabled
                    // whatever the toggle and write-button helpers set in between.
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
            });
        }
    }
}
