/*
 * Copies the tool values held in m_hSetupData onto the page's controls. Fixed-point values stored
 * as integers in hundredths are first clamped into their allowed range, and clamping also rewrites
 * the stored value. Packed flag bytes are split into toggle states and dropdown indexes, and then
 * the change-highlight backgrounds are reset to white. All of this runs in one dispatcher
 * callback. The callback also invokes the no-input-time and operation-mode handlers, so their
 * derived display and enabling follow the loaded values.
 */
using System;
using System.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using ECToolLibrary;

// 空白ページの項目テンプレートについては、次の URL を参照してください: https://go.microsoft.com/fwlink/?LinkId=234238

namespace ECToolSetup.Pages
{
    /// <summary>
    /// それ自体で使用できる空白ページまたはフレーム内に移動できる空白ページ。
    /// </summary>
    public sealed partial class FunctionSettingPage : Page
    {
        #region 画面表示の入れ替え
        /// <summary>
        /// Controllerから読み出した各値を各コントロールへ設定
        /// </summary>
        async private void PopulateData()
        {
            // Controls must be touched on the UI thread. Because the method is async void, callers
            // return without waiting for the controls to be filled.
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
             () =>
             {
                 //// 輝度設定
                 txtBrightness.Text = m_hSetupData.m_uBrightness.ToString();
                 //// 輝度持続時間
                 txtContinueBrightnessTime.Text = m_hSetupData.m_uContinueBrightnessTime.ToString();
                 //// リスタート遅延時間（ OK ）
                 CheckInputRangeOfDouble2byteValue(ref m_hSetupData.m_uRestartDelayTimeOK, 0.1, 25.5);
                 // The value is stored in hundredths, so the clamp keeps it between 10 and 2550.
                 // The box shows that stored integer without dividing it by 100.
                 txtRestartDelayTimeOK.Text = m_hSetupData.m_uRestartDelayTimeOK.ToString();
                 //// リスタート遅延時間（ NG ）
                 CheckInputRangeOfDouble2byteValue(ref m_hSetupData.m_uRestartDelayTimeNG, 0.1, 25.5);
                 txtRestartDelayTimeNG.Text = m_hSetupData.m_uRestartDelayTimeNG.ToString();
                 //// トリガー動作フラグ

                 string strTriggerOperationFlag = Convert.ToString(m_hSetupData.m_uTriggerOperationFlag, 2).PadLeft(8, '0');
                 ////トリガーオフ中断
                 string strTriggerOperationFlagTriggerOffBreak = strTriggerOperationFlag.Substring(7, 1);
                 ////リスタート遅延時間（ OK ）指定有無
                 string strTriggerOperationFlagRestartDelayTimeOK = strTriggerOperationFlag.Substring(6, 1);
                 ////リスタート遅延時間（ NG ）指定有無
                 string strTriggerOperationFlagRestartDelayTimeNG = strTriggerOperationFlag.Substring(5, 1);
                 ////バッテリ誤動作防止指定有無
                 string strTriggerOperationFlagBattery = strTriggerOperationFlag.Substring(4, 1);

                 // Convert.ToString with base 2, padded to eight characters, puts the most
                 // significant bit first. So index 7 is bit 0, index 6 is bit 1, index 5 is bit 2
                 // and index 4 is bit 3. For example, flag 5 gives "00000101": trigger-off break
                 // on, OK delay off, NG delay on, battery protection off. These fixed indexes hold
                 // only while the flag stays within 0–255.
                 if (strTriggerOperationFlagTriggerOffBreak == "0")
                 {
                     this.ToggleTriggerOffBreak.IsOn = false;
                 }
                 else if (strTriggerOperationFlagTriggerOffBreak == "1")
                 {
                     this.ToggleTriggerOffBreak.IsOn = true;
                 }
                 if (strTriggerOperationFlagRestartDelayTimeOK == "0")
                 {
                     this.ToggleRestartDelayTimeOK.IsOn = false;
                 }
                 else if (strTriggerOperationFlagRestartDelayTimeOK == "1")
                 {
                     this.ToggleRestartDelayTimeOK.IsOn = true;
                 }
                 if (strTriggerOperationFlagRestartDelayTimeNG == "0")
                 {
                     this.ToggleRestartDelayTimeNG.IsOn = false;
                 }
                 else if (strTriggerOperationFlagRestartDelayTimeNG == "1")
                 {
                     this.ToggleRestartDelayTimeNG.IsOn = true;
                 }
                 if (strTriggerOperationFlagBattery == "0")
                 {
                     this.toggleBatteryMalfunctionPrevention.IsOn = false;
                 }
                 else if (strTriggerOperationFlagBattery == "1")
                 {
                     this.toggleBatteryMalfunctionPrevention.IsOn = true;
                 }

                 //// 自動OFF時間
                 txtNoInputTime.Text = m_hSetupData.m_uNoInputTime.ToString();

                 //// 自動OFFMAX時間表示
                 txtNoInputTime_TextChanged(null, null);

                 //// ブザー動作フラグ
                 string strBuzzerFlag = Convert.ToString(m_hSetupData.m_uBuzzerFlag, 2).PadLeft(8, '0');
                 // Bits 3–2 select the NG buzzer and bits 1–0 the OK buzzer, and each two-bit
                 // value equals the dropdown index. For example, 9 gives "00001001": NG is "10",
                 // so index 2, and OK is "01", so index 1.
                 string strNGSetting = strBuzzerFlag.Substring(4, 2);
                 if(strNGSetting == "00")
                 {
                     this.ddlNGBuzzer.SelectedIndex = 0;
                 }
                 else if(strNGSetting == "01")
                 {
                     this.ddlNGBuzzer.SelectedIndex = 1;
                 }
                 else if(strNGSetting == "10")
                 {
                     this.ddlNGBuzzer.SelectedIndex = 2;
                 }
                 else if(strNGSetting == "11")
                 {
                     this.ddlNGBuzzer.SelectedIndex = 3;
                 }
                 string strOKSetting = strBuzzerFlag.Substring(6, 2);
                 if(strOKSetting == "00")
                 {
                     this.ddlOKBuzzer.SelectedIndex = 0;
                 }
                 else if(strOKSetting == "01")
                 {
                     this.ddlOKBuzzer.SelectedIndex = 1;
                 }
                 else if(strOKSetting == "10")
                 {
                     this.ddlOKBuzzer.SelectedIndex = 2;
                 }
                 else if(strOKSetting == "11")
                 {
                     this.ddlOKBuzzer.SelectedIndex = 3;
                 }

                 //動作モード、検査結果データロックモードは、注文時同梱品により切り分ける
                 ///注文時にWLANプランが0を指定されていた場合
                 if(m_hSetupData.m_uWLANPlan == 0)
                 {
                     // This writes 0 into the shared data, not just the screen.
                     // ddlOperationMode_SelectionChanged, called further down, therefore also
                     // compares against mode 0 whenever the WLAN plan is 0.
                     m_hSetupData.m_uOperationMode = 0U;
                 }

                 //// 動作モード
                 if (m_hSetupData.m_uOperationMode == 0)
                 {
                     // A stored mode other than 0 or 1 leaves the dropdown's previous selection in
                     // place. Lock-mode values other than 0 or 1 likewise leave the toggle
                     // unchanged.
                     ddlOperationMode.SelectedIndex = 0;
                 }
                 else if(m_hSetupData.m_uOperationMode == 1)
                 {
                     ddlOperationMode.SelectedIndex = 1;
                 }
                 //// 検査結果データロックモード
                 if (m_hSetupData.m_uResultDataLockMode == 1)
                 {
                     toggleLockMode.IsOn = true;
                 }
                 else if (m_hSetupData.m_uResultDataLockMode == 0)
                 {
                     toggleLockMode.IsOn = false;
                 }

                 //// 動作モード設定時の操作可否変更
                 ddlOperationMode_SelectionChanged(null, null);

                 //// センサ回転比
                 CheckInputRangeOfDouble2byteValue(ref m_hSetupData.m_uSensorMotorReductionRatio, 0.01, 655.35);
                 double dSensorMotorReductionRatio = m_hSetupData.m_uSensorMotorReductionRatio;
                 // The double is the stored hundredths integer without scaling, so a stored 150 is
                 // shown as 150 rather than 1.5. The clamp above keeps the ratio between 0.01 and
                 // 655.35.
                 txtSensor1.Text = dSensorMotorReductionRatio.ToString();
                 //// 出力軸センサ回転比
                 CheckInputRangeOfDouble2byteValue(ref m_hSetupData.m_uOutputSensorReductionRatio, 0.05, 45);
                 double dOutputSensorReductionRatio = m_hSetupData.m_uOutputSensorReductionRatio;
                 // The clamp above keeps the ratio between 0.05 and 45. As before, the box shows
                 // the stored integer as it is.
                 txtSensor2.Text = dOutputSensorReductionRatio.ToString();
                 //// 計測系チェック
                 CheckInputRangeOfDouble2byteValue(ref m_hSetupData.m_uCalibrationRatio, 0.1, 6553.5);
                 double dCalibrationRatio = m_hSetupData.m_uCalibrationRatio;
                 // The clamp above keeps the value between 0.1 and 6553.5 before it is shown
                 // unscaled.
                 txtTorque.Text = dCalibrationRatio.ToString();

                 //// センサ受注フラグ
                 string strSensorStatus = Convert.ToString(m_hSetupData.m_uSensorSubscription, 2).PadLeft(8, '0');
                 ////回転速度センサ
                 string strSensorSubscriptionRotationSpeed = strSensorStatus.Substring(5, 1);
                 ////角度センサ種類
                 string strSensorSubscriptionAngleSensor = strSensorStatus.Substring(6, 1);
                 ////トルクセンサ種類
                 string strSensorSubscriptionTorqueSensor = strSensorStatus.Substring(7, 1);
                 // Index 5 is bit 2 (rotation speed), index 6 is bit 1 (angle) and index 7 is bit
                 // 0 (torque). Any character other than "1" selects index 0. For example, 3 gives
                 // "00000011": rotation 0, angle 1, torque 1.
                 if(strSensorSubscriptionRotationSpeed == "1")
                 {
                     this.ddlRotationSpeed.SelectedIndex = 1;
                 }
                 else
                 {
                     this.ddlRotationSpeed.SelectedIndex = 0;
                 }
                 if(strSensorSubscriptionAngleSensor == "1")
                 {
                     this.ddlAngleSensor.SelectedIndex = 1;
                 }
                 else
                 {
                     this.ddlAngleSensor.SelectedIndex = 0;
                 }
                 if(strSensorSubscriptionTorqueSensor == "1")
                 {
                     this.ddlTorqueSensor.SelectedIndex = 1;
                 }
                 else
                 {
                     this.ddlTorqueSensor.SelectedIndex = 0;
                 }

                 //// 表示前の状態にする
                 txtBrightness.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 // White marks a control as matching the loaded value. The change handlers turn a
                 // control yellow when an edit differs from what was loaded.
                 txtContinueBrightnessTime.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 txtSensor1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 txtSensor2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 txtTorque.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 // Only enabled restart-delay boxes are reset. A disabled one keeps its current
                 // background.
                 if (txtRestartDelayTimeOK.IsEnabled)
                 {
                     txtRestartDelayTimeOK.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 }
                 if (txtRestartDelayTimeNG.IsEnabled)
                 {
                     txtRestartDelayTimeNG.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 }
                 txtNoInputTime.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 ddlNGBuzzer.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 ddlOKBuzzer.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 ddlRotationSpeed.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 ddlAngleSensor.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 ddlTorqueSensor.Background = new SolidColorBrush(Windows.UI.Colors.White);
                 ddlOperationMode.Background = new SolidColorBrush(Windows.UI.Colors.White);
             });
        }

        /// <summary>
        /// 入力値の範囲判定 小数点付き2byte
        /// </summary>
        private void CheckInputRangeOfDouble2byteValue(ref uint uValue, double dMinValue, double dMaxValue)
        {
            // Dividing by 100.0 reads the stored integer as a two-decimal value, so 5 becomes
            // 0.05.
            double dValue = uValue / 100.0;

            //範囲確認
            if ((dValue < dMinValue) || (dMaxValue < dValue))
            {
                // Only out-of-range values reach this block; values already in range are left
                // untouched. For example, a restart delay stored as 3000 reads as 30.0 and is
                // clamped to 25.5, and one stored as 5 reads as 0.05 and is raised to 0.1.
                dValue = Math.Max(Math.Min(dMaxValue, dValue), dMinValue); // 範囲内に丸める
                // The cast truncates toward zero, so 25.5 is stored back as 2550 and 0.1 as 10.
                uValue = (uint)(dValue * 100);// 100倍した値を格納
            }
        }
        #endregion
    }
}
