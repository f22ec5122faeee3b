#pragma warning disable 1591
using System;

namespace ECToolSetup.Pages
{
    public sealed partial class DeviceInfoSettingPage : global::Windows.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// 設定完了ダイアログを表示する
        /// </summary>
        private async void 大ファイアウォールを設定する完了ダイアログを表示する()
        {
            // The page reloads only when the dialog closes through the OK (Primary) button; any
            // other close leaves the page as it is.
            global::Windows.UI.Xaml.Controls.ContentDialogResult result = await global::ECToolLibrary.DialogMaker.MakeDialog("[12]デバイス情報設定完了通知ダイアログ", global::ECToolLibrary.DialogType.MessageOK).ShowAsync();

            if (result == global::Windows.UI.Xaml.Controls.ContentDialogResult.Primary)
            {
                this.CallLoadData();
            }
        }

        /// <summary>
        /// 無線情報設定送信ボタン押下時
        /// </summary>
        private async void 無線情報設定送信Async()
        {
            await this.Dispatcher.RunAsync(global::Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                string encryptionTypeValue = "";
                // An index outside 0–2, including -1 with nothing selected, leaves
                // encryptionTypeValue empty. That is not "00", so field 10 is enabled and the
                // password is sent.
                switch (this.ddlEncryptionType.SelectedIndex)
                {
                    case 0:
                        encryptionTypeValue = "00";
                        break;

                    case 1:
                        encryptionTypeValue = "03";
                        break;

                    case 2:
                        encryptionTypeValue = "04";
                        break;
                }

                string toggleWLANValue = "";
                if (this.toggleWLAN.IsOn == true)
                {
                    toggleWLANValue = "01";
                }
                else if (this.toggleWLAN.IsOn == false)
                {
                    toggleWLANValue = "00";
                }

                // 無線情報設定送信コマンドを送信する
                var zalvevelParam303 = this.m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) WLAN Configuration Update Request"];

                // Indices pick entries of the parameter list by position, so they must match the
                // list stored under this key.
                zalvevelParam303[3].m_uValue = 1; // リクエストタイプ
                zalvevelParam303[3].m_bUseRealValue = true;

                zalvevelParam303[4].m_uValue = 0; // 不使用は0固定
                zalvevelParam303[4].m_bUseRealValue = true;

                zalvevelParam303[5].m_strValue = toggleWLANValue; // 無線機能

                zalvevelParam303[6].m_strValue = encryptionTypeValue; // 暗号化方式

                // Field 7 gets no new value here and is sent with whatever m_uValue it already
                // holds.
                zalvevelParam303[7].m_bUseRealValue = true;

                zalvevelParam303[8].m_strValue = this.txtSSID.Text; // SSID


                zalvevelParam303[9].m_uValue = 0; // 不明フィールド
                zalvevelParam303[9].m_bUseRealValue = true;

                if (encryptionTypeValue == "00")
                {
                    // For "00", field 10 is only disabled; its m_strValue is left as before, not
                    // cleared.
                    zalvevelParam303[10].m_bEnabled = false;
                }
                else
                {
                    zalvevelParam303[10].m_bEnabled = true;
                    zalvevelParam303[10].m_strValue = this.pwPassword.Password;
                }

                this.m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) WLAN Configuration Update Request");
            });
        }

        /// <summary>
        /// IP情報設定送信ボタン押下時
        /// </summary>
        private async void IP情報設定送信Async()
        {
            await this.Dispatcher.RunAsync(global::Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                uint ipConfigurationMethodValue = 0;
                // With nothing selected (-1), the value stays 0, the same as index 1; index 0
                // gives 0xff.
                switch (this.ddlDHCP.SelectedIndex)
                {
                    case 0:
                        ipConfigurationMethodValue = 0xff;
                        break;

                    case 1:
                        ipConfigurationMethodValue = 0;
                        break;
                }

                var zalvevelParam304 = this.m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) IP Configuration Update Request"];

                zalvevelParam304[3].m_uValue = 1; // リクエストタイプ
                zalvevelParam304[3].m_bUseRealValue = true;

                zalvevelParam304[4].m_uValue = 0; // 不使用は0固定
                zalvevelParam304[4].m_bUseRealValue = true;

                // "X2" gives two uppercase hex digits: 0xff becomes "FF" and 0 becomes "00".
                zalvevelParam304[5].m_strValue = ipConfigurationMethodValue.ToString("X2"); // IPアドレスの設定方法

                // With nothing selected, -1 cast to uint becomes 4294967295.
                zalvevelParam304[6].m_uValue = (uint)this.ddlSubnetMaskLength.SelectedIndex; // サブネットマスク長
                zalvevelParam304[6].m_bUseRealValue = true;

                zalvevelParam304[7].m_uValue = global::ECToolLibrary.CommonUtil.GetIpAsUInt32(this.txtIPAddress_1.Text, this.txtIPAddress_2.Text, this.txtIPAddress_3.Text, this.txtIPAddress_4.Text); // 端末固有IPアドレス
                zalvevelParam304[7].m_bUseRealValue = true;
                
                zalvevelParam304[8].m_uValue = global::ECToolLibrary.CommonUtil.GetIpAsUInt32(this.txtDefaultGateway_1.Text, this.txtDefaultGateway_2.Text, this.txtDefaultGateway_3.Text, this.txtDefaultGateway_4.Text); // デフォルトルーターIPアドレス
                zalvevelParam304[8].m_bUseRealValue = true;

                zalvevelParam304[9].m_uValue = global::ECToolLibrary.CommonUtil.GetIpAsUInt32(this.txtPrimaryDNSAddress_1.Text, this.txtPrimaryDNSAddress_2.Text, this.txtPrimaryDNSAddress_3.Text, this.txtPrimaryDNSAddress_4.Text); // プライマリDNSのIPアドレス
                zalvevelParam304[9].m_bUseRealValue = true;

                zalvevelParam304[10].m_uValue = global::ECToolLibrary.CommonUtil.GetIpAsUInt32(this.txtSecondaryDNSAddress_1.Text, this.txtSecondaryDNSAddress_2.Text, this.txtSecondaryDNSAddress_3.Text, this.txtSecondaryDNSAddress_4.Text); // セカンダリDNSのIPアドレス
                zalvevelParam304[10].m_bUseRealValue = true;

                zalvevelParam304[11].m_uValue = global::ECToolLibrary.CommonUtil.GetIpAsUInt32(this.txtControllerIPAddress_1.Text, this.txtControllerIPAddress_2.Text, this.txtControllerIPAddress_3.Text, this.txtControllerIPAddress_4.Text); // コントローラIPアドレス
                zalvevelParam304[11].m_bUseRealValue = true;


                this.m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) IP Configuration Update Request");
            });
        }

        /// <summary>
        /// 設定完了ダイアログを表示する
        /// </summary>
        private async void IP情報設定完了ダイアログを表示する()
        {
            global::Windows.UI.Xaml.Controls.ContentDialogResult result = await global::ECToolLibrary.DialogMaker.MakeDialog("[12]デバイス情報設定完了通知ダイアログ", global::ECToolLibrary.DialogType.MessageOK).ShowAsync();

            if (result == global::Windows.UI.Xaml.Controls.ContentDialogResult.Primary)
            {
                // Reloading here replaces the form's values with whatever CallLoadData reads.
                this.CallLoadData();
            }
        }
    }
}
#pragma warning restore 1591
