/*
 * Runs the page's first load and decides which controls the user may touch. The tool is read only
 * when three things hold: the network link is open, the USB connection process reports OK, and the
 * controller ID read from the device matches the application's. A successful read is then copied
 * onto the screen. Whatever the outcome, the result goes to EnableControls, so a skipped or failed
 * read leaves the editing controls disabled. The loading screen is requested before the checks and
 * hidden again after the controls are set.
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
        #region ページOpen時

        /// <summary>
        /// ページOpen時イベント
        /// </summary>
        async private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ShowLoadingScreen(true);

            bool b_ret = false;

            if (
                  (true == m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.ZALVEVELComm_NETWORK))
               && (true == m_hUSBConnection.IsUSBConnectProcessOK())
               && (m_hSetupData.m_uDevice_ControllerID == m_hSetupData.m_uApp_ControllerID)
               )
            {
                //// ※通信処理 ここから ※
                //// 機能設定情報を読み出す
                b_ret = GetFunctionSettings();

                // GetFunctionSettings is called synchronously, so this handler does not continue
                // until the read has finished.
                if (b_ret == true)
                {
                    //// 読み出したデータを画面へ反映
                    PopulateData();
                }
                else
                {
                    await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                     () =>
                     {
                     });
                }
                //// ※通信処理 ここまで ※
            }
            // This runs on every path, including a skipped read where b_ret is still false, so
            // each listed control is set from this result.
            EnableControls(b_ret);

            // ShowLoadingScreen discards the task from SetProgressVisibility, so hiding is
            // requested without waiting for it to finish.
            ShowLoadingScreen(false);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// コントロールを有効にするかを指定します。
        /// </summary>
        private async void EnableControls(bool IN_bEnabled)
        {
            // Control properties are set through the dispatcher on the UI thread. Because the
            // method is async void, callers go on without waiting for these updates.
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
             () =>
             {
                 txtBrightness.IsEnabled = IN_bEnabled;
                 txtContinueBrightnessTime.IsEnabled = IN_bEnabled;
                 sliderBrightness.IsEnabled = IN_bEnabled;
                 sliderContinueBrightnessTime.IsEnabled = IN_bEnabled;

                 ToggleTriggerOffBreak.IsEnabled = IN_bEnabled;
                 // A restart-delay box is enabled only when its toggle is on and IN_bEnabled is
                 // true. With the toggle off, the box stays disabled even after a successful load.
                 if (ToggleRestartDelayTimeOK.IsOn)
                 {
                     txtRestartDelayTimeOK.IsEnabled = IN_bEnabled;
                 }
                 else
                 {
                     txtRestartDelayTimeOK.IsEnabled = false;
                 }

                 if (ToggleRestartDelayTimeNG.IsOn)
                 {
                     txtRestartDelayTimeNG.IsEnabled = IN_bEnabled;
                 }
                 else
                 {
                     txtRestartDelayTimeNG.IsEnabled = false;
                 }

                 ToggleRestartDelayTimeOK.IsEnabled = IN_bEnabled;
                 ToggleRestartDelayTimeNG.IsEnabled = IN_bEnabled;
                 toggleBatteryMalfunctionPrevention.IsEnabled = IN_bEnabled;
                 txtNoInputTime.IsEnabled = IN_bEnabled;

                 ddlNGBuzzer.IsEnabled = IN_bEnabled;
                 ddlOKBuzzer.IsEnabled = IN_bEnabled;
                 ddlRotationSpeed.IsEnabled = IN_bEnabled;
                 ddlAngleSensor.IsEnabled = IN_bEnabled;
                 ddlTorqueSensor.IsEnabled = IN_bEnabled;
                 ddlOperationMode.IsEnabled = IN_bEnabled;

                 //// WLANプランが0の場合
                 if (0 == m_hSetupData.m_uWLANPlan)
                 {
                     ///// OperationModeが動作モード以外の場合
                     ddlOperationMode.Visibility = Visibility.Collapsed;
                     // Visibility depends only on m_uWLANPlan, never on IN_bEnabled. With plan 0
                     // the operation-mode dropdown is hidden and the manual-mode text is shown in
                     // its place.
                     textBlock_ManualMode.Visibility = Visibility.Visible;
                 }
                 else /// WLANプランが1～3の場合
                 {
                     ///// OperationModeが動作モードの場合
                     ddlOperationMode.Visibility = Visibility.Visible;
                     textBlock_ManualMode.Visibility = Visibility.Collapsed;
                 }

                 // Read and Write follow the same flag, so neither can be pressed after a skipped
                 // or failed load.
                 btnRead.IsEnabled = IN_bEnabled;
                 btnWrite.IsEnabled = IN_bEnabled;
                 toggleLockMode.IsEnabled = IN_bEnabled;

                 txtTorque.IsEnabled = IN_bEnabled;
                 txtSensor1.IsEnabled = IN_bEnabled;
                 txtSensor2.IsEnabled = IN_bEnabled;
             });
        }
        #endregion
    }
}
