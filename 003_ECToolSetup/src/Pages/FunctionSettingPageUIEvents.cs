/*
 * Handles user input on the page. The Read button re-reads the tool and refreshes the screen. The
 * operation-mode dropdown and the no-input-time box turn yellow when their value differs from the
 * loaded one. Choosing the mode tagged 1 disables the result-lock toggle and shows a notice, while
 * any other choice enables the toggle. The no-input-time handler also derives the maximum-minutes
 * display, which is non-zero only for the mode tagged 0. PopulateData calls both handlers with
 * null arguments, which they never read.
 */
using ECToolLibrary;
using System;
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

// 空白ページの項目テンプレートについては、次の URL を参照してください: https://go.microsoft.com/fwlink/?LinkId=234238

namespace ECToolSetup.Pages
{
    /// <summary>
    /// それ自体で使用できる空白ページまたはフレーム内に移動できる空白ページ。
    /// </summary>
    public sealed partial class FunctionSettingPage : Page
    {
        #region ボタンイベント
        /// <summary>
        /// [ 機能設定読出し ]ボタン 押下
        /// </summary>
        async private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // GetFunctionSettings is called synchronously between the show and hide requests. If
            // it fails, nothing on screen changes.
            ShowLoadingScreen(true);
            //// ※通信処理 ここから ※

            bool b_ret = false;
            b_ret = GetFunctionSettings();
            if (b_ret == true)
            {
                //// 読み出したデータを画面へ反映
                PopulateData();
            }

            //// ※通信処理 ここまで ※
            ShowLoadingScreen(false);
        }
        #endregion

        #region ドロップダウンリストイベント
        /// <summary>
        /// 動作モードドロップダウン 選択変更
        /// </summary>
        async private void ddlOperationMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Operation modeの設定値を取得する
            int iSelectIndex = 0;
            // A stored mode other than 0 or 1 is compared as index 0.
            if (m_hSetupData.m_uOperationMode == 0)
            {
                iSelectIndex = 0;
            }
            else if (m_hSetupData.m_uOperationMode == 1)
            {
                iSelectIndex = 1;
            }

            // The selection is compared with the stored mode, not the previous selection, so
            // returning to the loaded choice turns the background white again.
            if (ddlOperationMode.SelectedIndex == iSelectIndex)
            {
                ddlOperationMode.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
            else
            {
                ddlOperationMode.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }

            //----- 動作モードの確認
            ComboBoxItem cboitemOperationMode = (ComboBoxItem)ddlOperationMode.SelectedItem;
            //動作モードが自動運転選択時...
            if (cboitemOperationMode != null && cboitemOperationMode.Tag.ToString() == "1")
            {
                // This runs on every call with the tag-1 mode selected, including PopulateData's.
                // Loading a tool set to that mode therefore also shows the notice below.
                await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                 () =>
                 {
                     //// 検査結果ロックモードを無効
                     toggleLockMode.IsEnabled = false;
                 });

                //メッセージ表示
                var dialog = new MessageDialog(
                   "Navi Setは検査ポイント情報等の設定を、PCから ECtool へ送信する必要があります。" +
                   "Navi PageまたはCockpitアプリの起動に通信ケーブルを接続する際は、ケーブルを接続した状態でPCを起動してください。", "ECtool Setup");
                // The toggle is already disabled before the notice appears, and this handler waits
                // here until the user dismisses it.
                await dialog.ShowAsync();
            }
            else
            {
                // With no item selected or any other tag, the lock toggle is enabled again. Its On
                // state is not changed.
                await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                 () =>
                 {
                     //// 検査結果ロックモードを有効
                     toggleLockMode.IsEnabled = true;
                 });
            }
        }

        /// <summary>
        /// 自動OFF時間表示更新(イベント)
        /// </summary>
        private void txtNoInputTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 入力ルールチェック(数字以外が入力されていた場合は文字を削除する)
            CommonUtil.CheckInputFormatOfInt(txtNoInputTime);

            // 変更通知を上げる
            if (txtNoInputTime.Text != m_hSetupData.m_uNoInputTime.ToString())
            {
                // The comparison is on text, so "030" counts as changed from a stored 30 even
                // though the number is the same.
                txtNoInputTime.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
            else
            {
                txtNoInputTime.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }

            // This stays 0 when the box is empty or its text does not parse.
            var changeTime = 0;
            //// 動作モードの判定
            ComboBoxItem cboitemOperationMode = (ComboBoxItem)ddlOperationMode.SelectedItem;
            //手動動作モードの場合
            if (cboitemOperationMode != null && cboitemOperationMode.Tag.ToString() == "0")
            {
                // An empty box or non-numeric text counts as 0 minutes.
                if (txtNoInputTime.Text != "")
                {
                    ///1分の値へ変換
                    int inputTime;
                    // A parse failure, such as a number too large for int, leaves changeTime at 0.
                    if (int.TryParse(txtNoInputTime.Text, out inputTime))
                    {
                        // Integer division drops the remainder, so 150 gives 2 and 59 gives 0.
                        changeTime = inputTime / 60;
                    }
                }
                if (changeTime == 0)
                {
                    // A result of 0 is raised to 1, so the display is never below 2. For example,
                    // empty text gives 1 and then 2, and 150 gives 2 and then 4.
                    changeTime = 1;
                }
                ///この設定時間の2倍の時間に変換する
                changeTime = changeTime * 2;
                ///「( 最大・分)」に値をセットする
                this.txtNoInputTime_View.Text = changeTime.ToString();
            }
            else
            {
                ///「( 最大・分)」を表示する動作モード以外は0をセットする
                this.txtNoInputTime_View.Text = "0";
            }
        }
        #endregion
    }
}
