using ECToolLibrary;
using ECToolSetup.Net;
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
        #region ボタンイベント
        /// <summary>
        /// [ 機能設定書込み ]ボタン 押下
        /// </summary>
        async private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
                // Any exception from building or writing the settings is caught so the loading
                // screen is always cleared.
                try
                {
                    //「SummaryMemoryMap」と「SettingMemoryMap」へ値を設定
                    m_hSetupData.m_uRandomDataControl = GetRandomDataControl();

                    ShowLoadingScreen(true);
                    //// ※通信処理 ここから ※
                    //// 機能設定情報を書き込む
                    await WriteFunctionSettings();
                    // Reached only when the write finishes without throwing; the catch clears the
                    // screen otherwise.
                    ShowLoadingScreen(false);
                    //// ※通信処理 ここまで ※
                }
                catch
                {
                ShowLoadingScreen(false);
                }
        }
        #endregion
    }
}
