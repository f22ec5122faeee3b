/*
 * Part of a UWP settings page for a device's network setup. It marks the subnet mask dropdown when
 * its value differs from the loaded setup data, and enables or disables the WLAN, password and
 * static address fields from the WLAN toggle and the dropdown choices. It also enables the write
 * button only when an active password has at least 8 characters. The handlers share the page's
 * controls and m_hSetupData, and the toggle handler recomputes every dependent control each time
 * it runs.
 */
using System;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace ECToolSetup.Pages
{
    public sealed partial class DeviceInfoSettingPage : Page
    {
        private void ddlSubnetMaskLength_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The number is the text before the first space, so an item like "24 xyz" gives 24; an
            // item whose first token is not an integer makes int.Parse throw.
            int nSubnetMaskLength = int.Parse(
                ((string)ddlSubnetMaskLength.SelectedItem).Split(' ')[0]);

            // White means the choice matches the loaded value and yellow means it was changed, so
            // the user can see what a write would alter.
            if (m_hSetupData.m_uSubnetMaskLength == nSubnetMaskLength)
            {
                ddlSubnetMaskLength.Background = new SolidColorBrush(Colors.White);
            }
            else
            {
                ddlSubnetMaskLength.Background = new SolidColorBrush(Colors.Yellow);
            }
        }

        /// <summary>
        /// WLAN on with a non-zero encryption index and a 7-character password gives a red border
        /// and a disabled button. With WLAN on, 8 or more characters enable the button whatever the
        /// encryption index. Every other case enables it and leaves the border as it was.
        /// </summary>
        private void updateWritebtnIsEnabled()
        {
            if (toggleWLAN.IsOn == true &&
                ddlEncryptionType.SelectedIndex != 0 &&
                pwPassword.Password.Length < 8)
            {
                pwPassword.BorderBrush = new SolidColorBrush(Colors.Red);
                btnWriteNetwork.IsEnabled = false;
            } else if (toggleWLAN.IsOn == true && 
                pwPassword.Password.Length >= 8)
            {
                pwPassword.BorderBrush = new SolidColorBrush(Colors.Gray);
                btnWriteNetwork.IsEnabled = true;
            } else
            {
                btnWriteNetwork.IsEnabled = true;
            }
        }

        private void toggleWLAN_Toggled(object sender, RoutedEventArgs e)
        {
            updateEnabledControlFromWLANToggled();
        }

        private void updateEnabledControlFromWLANToggled()
        {
            bool bIsWLAN = toggleWLAN.IsOn;

            txtSSID.IsEnabled = bIsWLAN;

            ddlEncryptionType.IsEnabled = bIsWLAN;

            // Encryption index 0 or WLAN off takes no password, so writing is allowed. Otherwise
            // the same 8-character rule as updateWritebtnIsEnabled applies, but the border color
            // is not changed here.
            if (ddlEncryptionType.IsEnabled == false ||
                ddlEncryptionType.SelectedIndex == 0)
            {
                pwPassword.IsEnabled = false;

                btnWriteNetwork.IsEnabled = true;
            }
            else
            {
                pwPassword.IsEnabled = true;

                if (pwPassword.Password.Length < 8)
                {
                    btnWriteNetwork.IsEnabled = false;
                }
                else
                {
                    btnWriteNetwork.IsEnabled = true;
                }
            }

            // The DHCP dropdown follows the WLAN toggle, and its state decides the static address
            // fields below.
            ddlDHCP.IsEnabled = bIsWLAN;

            // WLAN off or DHCP index 0 disables the subnet dropdown and all four octet boxes of
            // the IP, gateway and both DNS addresses; any other index enables them all.
            if (ddlDHCP.IsEnabled == false ||
                ddlDHCP.SelectedIndex == 0)
            {
                ddlSubnetMaskLength.IsEnabled = false;

                //IPアドレス
                txtIPAddress_1.IsEnabled = false;
                txtIPAddress_2.IsEnabled = false;
                txtIPAddress_3.IsEnabled = false;
                txtIPAddress_4.IsEnabled = false;

                //デフォルトゲートウェイ
                txtDefaultGateway_1.IsEnabled = false;
                txtDefaultGateway_2.IsEnabled = false;
                txtDefaultGateway_3.IsEnabled = false;
                txtDefaultGateway_4.IsEnabled = false;

                //プライマリDNSサーバIPアドレス
                txtPrimaryDNSAddress_1.IsEnabled = false;
                txtPrimaryDNSAddress_2.IsEnabled = false;
                txtPrimaryDNSAddress_3.IsEnabled = false;
                txtPrimaryDNSAddress_4.IsEnabled = false;

                //セカンダリDNSサーバIPアドレス
                txtSecondaryDNSAddress_1.IsEnabled = false;
                txtSecondaryDNSAddress_2.IsEnabled = false;
                txtSecondaryDNSAddress_3.IsEnabled = false;
                txtSecondaryDNSAddress_4.IsEnabled = false;
            }
            else
            {
                ddlSubnetMaskLength.IsEnabled = true;

                //IPアドレス
                txtIPAddress_1.IsEnabled = true;
                txtIPAddress_2.IsEnabled = true;
                txtIPAddress_3.IsEnabled = true;
                txtIPAddress_4.IsEnabled = true;

                //デフォルトゲートウェイ
                txtDefaultGateway_1.IsEnabled = true;
                txtDefaultGateway_2.IsEnabled = true;
                txtDefaultGateway_3.IsEnabled = true;
                txtDefaultGateway_4.IsEnabled = true;

                //プライマリDNSサーバIPアドレス
                txtPrimaryDNSAddress_1.IsEnabled = true;
                txtPrimaryDNSAddress_2.IsEnabled = true;
                txtPrimaryDNSAddress_3.IsEnabled = true;
                txtPrimaryDNSAddress_4.IsEnabled = true;

                //セカンダリDNSサーバIPアドレス
                txtSecondaryDNSAddress_1.IsEnabled = true;
                txtSecondaryDNSAddress_2.IsEnabled = true;
                txtSecondaryDNSAddress_3.IsEnabled = true;
                txtSecondaryDNSAddress_4.IsEnabled = true;
            }
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The new page size and the page's scroll viewer go to the shared helper, which sets
            // the scroll bar visibility.
            ECToolLibrary.CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }
    }
}
