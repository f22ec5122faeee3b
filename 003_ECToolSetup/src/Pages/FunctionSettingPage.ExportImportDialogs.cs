/*
 * Shows the failure notices for exporting and importing function settings. Each builds a
 * confirmation dialog from a fixed key through DialogMaker and waits for the user to close it.
 */
using ECToolLibrary;
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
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
        /// <summary>
        /// 機能設定 Export
        /// </summary>
        async private void btnExportFunctionSetting_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 機能設定 Import
        /// </summary>
        async private void btnImportFunctionSetting_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// [28]機能設定Export失敗通知ダイアログを表示
        /// </summary>
        async private void ShowExportFuncTitleErrorDlg(string strMessage)
        {
            // DialogMaker takes the dialog content from this key and DialogType.CONFIRM.
            var dialog = DialogMaker.MakeDialog("[28]機能設定Export失敗通知ダイアログ", DialogType.CONFIRM);
            // The method is async void, so the caller resumes at this await and cannot wait for
            // the dialog to close.
            await dialog.ShowAsync();
        }

        /// <summary>
        /// [29]機能設定Import失敗通知ダイアログを表示
        /// </summary>
        async private void ShowImportFuncTitleErrorDlg(string strMessage)
        {
            // Same pattern as the export notice; only the key passed to DialogMaker differs.
            var dialog = DialogMaker.MakeDialog("[29]機能設定Import失敗通知ダイアログ", DialogType.CONFIRM);
            await dialog.ShowAsync();
        }
    }
}
