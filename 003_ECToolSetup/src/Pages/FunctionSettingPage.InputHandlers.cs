/*
 * Input handlers for a settings page, plus one routine that sends an operation-mode request over
 * serial and waits for the reply. Text box handlers first strip invalid characters through
 * CommonUtil and keep each paired slider in step. They then colour the box yellow when its text
 * differs from the value held in m_hSetupData, and white when it matches. LostFocus handlers apply
 * range limits, and drop-down handlers decode bit fields from m_uBuzzerFlag and
 * m_uSensorSubscription to compare with the current selection. OperationmodeSettingRequest starts
 * the send on a background task and polls flags under m_objLock until a reply or a timeout.
 */
using System.Threading.Tasks;
using ECToolLibrary;
using ECToolSetup.Codes;
using Windows.ApplicationModel;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace ECToolSetup.Pages
{
    public sealed partial class FunctionSettingPage : Page
    {
        /// <summary>
        /// Returns true only if a reply arrives before CommonUtil.g_iTimeoutCount seconds pass and
        /// the reply's result flag is also set. The two flags are cleared first, so a reply left
        /// over from an earlier request cannot end this wait with success.
        /// </summary>
        private bool OperationmodeSettingRequest()
        {
            m_bOperationModeSettingCommOK = false;
            m_bOperationModeSettingResultOK = false;

            // Index 0 sends 0; any other index sends 1, including -1 when nothing is selected.
            uint operationModePayload = (ddlOperationMode.SelectedIndex == 0) ? (uint)0 : (uint)1;
            uint lockModePayload = (toggleLockMode.IsOn == true) ? (uint)1 : (uint)0;

            // Operation mode状態通知[03](問合せ)のペイロードをセットする
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Request"][3].m_uValue = operationModePayload;
            // Both payload slots, 3 and 5, are filled before the send task starts, so the send
            // uses the values chosen in the UI.
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Request"][3].m_bUseRealValue = true;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Request"][5].m_uValue = lockModePayload;
            m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Request"][5].m_bUseRealValue = true;

            // Operation mode状態通知[03](問合せ)送信
            var task = new Task(() =>
            {
                m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Operation mode Setting Request");
            });
            task.Start();

            bool requestResult = false;

            // タイムアウト時間Check用のストップウォッチをリスタートする
            sw.Restart();
            // Exits on the first check that sees the reply flag set, or once the stopwatch reaches
            // the timeout. With a timeout of 3, a reply arriving at 3.2 s is not seen and the
            // method returns false.
            while (true)
            {
                // The reply flag is read inside m_objLock, so this read is serialised with any
                // code that holds the same lock.
                lock (m_objLock)
                {
                    // Operation mode状態通知[03](回答)を受信できたらループをぬける
                    requestResult = m_bOperationModeSettingCommOK;
                }

                if (requestResult == true)
                {
                    break;
                }
                if (sw.Elapsed.TotalSeconds >= CommonUtil.g_iTimeoutCount)
                {
                    // タイムアウト時間をすぎたらループをぬける
                    break;
                }

                Task.Delay(1);
            }
            // 受信できた場合(ループ終了時iRequestResult = trueの場合)はResultの値もチェックする
            requestResult &= m_bOperationModeSettingResultOK;

            return requestResult;
        }

        /// <summary>
        /// All write work is delegated to CallWrite.
        /// </summary>
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            // 書き込み処理を呼び出し
            CallWrite();
        }

        /// <summary>
        /// Setting the text raises txtBrightness_TextChanged, which assigns the same number back to
        /// the slider.
        /// </summary>
        private void sliderBrightness_ValueChanged(object sender, Windows.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            // スライダーがドラッグされたら、値を反映する
            txtBrightness.Text = sliderBrightness.Value.ToString();
        }

        private void sliderContinueBrightnessTime_ValueChanged(object sender, Windows.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            // スライダーがドラッグされたら、値を反映する
            txtContinueBrightnessTime.Text = sliderContinueBrightnessTime.Value.ToString();
        }

        /// <summary>
        /// The box's text is turned into the slider position. A failed parse leaves iValue at 0, so
        /// clearing the box moves the slider to 0. Text outside 0–100, such as "150", leaves the
        /// slider where it was; the range limit is applied only on LostFocus.
        /// </summary>
        private void txtBrightness_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 入力ルールチェック(数字以外が入力されていた場合は文字を削除する)
            CommonUtil.CheckInputFormatOfInt(sender);

            // テキストボックスの値をスライダーに反映する
            int iValue;
            int.TryParse((sender as TextBox).Text, out iValue);
            if ((iValue >= 0) && (iValue <= 100))
            {
                sliderBrightness.Value = iValue;
            }

            // This is a string comparison with the stored value. With 50 stored, "50" shows white,
            // while "5" typed on the way to "50" shows yellow.
            if (txtBrightness.Text != m_hSetupData.m_uBrightness.ToString())
            {
                txtBrightness.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
            else
            {
                txtBrightness.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
        }

        /// <summary>
        /// The range passed here, 0 to 100, matches the slider range accepted in
        /// txtBrightness_TextChanged.
        /// </summary>
        private void txtBrightness_LostFocus(object sender, RoutedEventArgs e)
        {
            // 入力ルールチェック
            CommonUtil.CheckInputRangeOfInt(sender, 0, 100, 0);
        }

        /// <summary>
        /// Same flow as txtBrightness_TextChanged, but the slider accepts 0 to 255.
        /// </summary>
        private void txtContinueBrightnessTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 入力ルールチェック(数字以外が入力されていた場合は文字を削除する)
            CommonUtil.CheckInputFormatOfInt(sender);

            // テキストボックスの値をスライダーに反映する
            int iValue;
            int.TryParse((sender as TextBox).Text, out iValue);
            if ((iValue >= 0) && (iValue <= 255))
            {
                sliderContinueBrightnessTime.Value = iValue;
            }

            if (txtContinueBrightnessTime.Text != m_hSetupData.m_uContinueBrightnessTime.ToString())
            {
                txtContinueBrightnessTime.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
            else
            {
                txtContinueBrightnessTime.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
        }

        private void txtContinueBrightnessTime_LostFocus(object sender, RoutedEventArgs e)
        {
            // 入力ルールチェック
            CommonUtil.CheckInputRangeOfInt(sender, 0, 255, 0);
        }

        /// <summary>
        /// Shows whether the text differs from the stored motor reduction ratio.
        /// </summary>
        private void txtSensor1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 入力ルールチェック(数字以外が入力されていた場合は文字を削除する)
            CommonUtil.CheckInputFormatOfDouble(sender, 3, 2);

            // 変更通知を上げる
            try
            {
                // The stored value is converted to double and compared as text, so a stored 2
                // gives "2", and a typed "2.00" stays yellow. Any exception in this block is
                // swallowed, so the handler itself never throws.
                double dbValue = m_hSetupData.m_uSensorMotorReductionRatio;

                if (txtSensor1.Text != dbValue.ToString())
                {
                    txtSensor1.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                }
                else
                {
                    txtSensor1.Background = new SolidColorBrush(Windows.UI.Colors.White);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern as txtSensor1_TextChanged, compared against m_uOutputSensorReductionRatio.
        /// </summary>
        private void txtSensor2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 入力ルールチェック(数字以外が入力されていた場合は文字を削除する)
            CommonUtil.CheckInputFormatOfDouble(sender, 3, 2);

            // 変更通知を上げる
            try
            {
                double dbValue = m_hSetupData.m_uOutputSensorReductionRatio;

                if (txtSensor2.Text != dbValue.ToString())
                {
                    txtSensor2.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                }
                else
                {
                    txtSensor2.Background = new SolidColorBrush(Windows.UI.Colors.White);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// One handler serves both sensor boxes and picks its limits by control name. Any sender
        /// not named txtSensor2 gets the 0.01 to 655.35 range. 655.35 is 65535 × 0.01.
        /// </summary>
        private void txtSensor_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).Name == "txtSensor2")
            {
                // 入力ルールチェック
                CommonUtil.CheckInputRangeOfDouble(sender, 0.05, 45.0, 0.05);
            }
            else
            {
                // 入力ルールチェック
                CommonUtil.CheckInputRangeOfDouble(sender, 0.01, 655.35, 0.01);
            }
        }

        /// <summary>
        /// Compared as text against m_uCalibrationRatio, with exceptions swallowed as in the sensor
        /// handlers.
        /// </summary>
        private void txtTorque_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 入力ルールチェック(数字以外が入力されていた場合は文字を削除する)
            CommonUtil.CheckInputFormatOfDouble(sender, 4, 1);

            // 変更通知を上げる
            try
            {
                double dbValue = m_hSetupData.m_uCalibrationRatio;

                if (txtTorque.Text != dbValue.ToString())
                {
                    txtTorque.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                }
                else
                {
                    txtTorque.Background = new SolidColorBrush(Windows.UI.Colors.White);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 6553.5 is 65535 × 0.1.
        /// </summary>
        private void txtTorque_LostFocus(object sender, RoutedEventArgs e)
        {
            // 入力ルールチェック
            CommonUtil.CheckInputRangeOfDouble(sender, 0.1, 6553.5, 0.1);
        }

        /// <summary>
        /// Clamps value into [min, max] in place. For example, 700 with limits 0.01 and 655.35
        /// becomes 655.35. NaN fails both comparisons and is left unchanged. If min exceeds max,
        /// values above max are set to max.
        /// </summary>
        public void CheckInputRangeOfDouble2byteValue(ref double value, double min, double max)
        {
            try
            {
                if (value > max)
                {
                    value = max;
                }
                else if (value < min)
                {
                    value = min;
                }
            }
            catch (System.Exception)
            {
                //メソッドを正常に終了させるためここでは何もしない
            }
        }

        /// <summary>
        /// The box is recoloured only while it is enabled, so a disabled box keeps whatever
        /// background it last had.
        /// </summary>
        private void txtRestartDelayTimeOK_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 入力ルールチェック(数字以外が入力されていた場合は文字を削除する)
            CommonUtil.CheckInputFormatOfDouble(sender, 2, 1);

            // 変更通知を上げる
            if (txtRestartDelayTimeOK.IsEnabled == true)
            { 
                if (txtRestartDelayTimeOK.Text != m_hSetupData.m_uRestartDelayTimeOK.ToString())
                {
                    txtRestartDelayTimeOK.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                }
                else
                {
                    txtRestartDelayTimeOK.Background = new SolidColorBrush(Windows.UI.Colors.White);
                }
            }
        }

        /// <summary>
        /// Same pattern as the OK box, compared against m_uRestartDelayTimeNG.
        /// </summary>
        private void txtRestartDelayTimeNG_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 入力ルールチェック(数字以外が入力されていた場合は文字を削除する)
            CommonUtil.CheckInputFormatOfDouble(sender, 2, 1);

            // 変更通知を上げる
            if (txtRestartDelayTimeNG.IsEnabled == true)
            {
                if (txtRestartDelayTimeNG.Text != m_hSetupData.m_uRestartDelayTimeNG.ToString())
                {
                    txtRestartDelayTimeNG.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
                }
                else
                {
                    txtRestartDelayTimeNG.Background = new SolidColorBrush(Windows.UI.Colors.White);
                }
            }
        }

        /// <summary>
        /// Shared by the OK and NG restart delay boxes. 25.5 is 255 × 0.1.
        /// </summary>
        private void txtRestartDelayTime_LostFocus(object sender, RoutedEventArgs e)
        {
            // 入力ルールチェック
            CommonUtil.CheckInputRangeOfDouble(sender, 0.1, 25.5, 0.1);
        }

        /// <summary>
        /// The lower limit here is 1, not 0, and the fourth argument is also 1.
        /// </summary>
        private void txtNoInputTime_LostFocus(object sender, RoutedEventArgs e)
        {
            // 入力ルールチェック
            CommonUtil.CheckInputRangeOfInt(sender, 1, 255, 1);
        }

        /// <summary>
        /// m_uBuzzerFlag is written as 8 binary digits, and characters 4–5 are taken, which are
        /// bits 3 and 2. For a flag of 36 ("00100100") this gives "01", so index 1. PadLeft only
        /// widens the string, so these positions match those bits only for values up to 255.
        /// </summary>
        private void ddlNGBuzzer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Buzzerフラグ Onの案内 0:OK 1:NG 2:No Input 3:常時のどれかを取得する
            string strNGFlag = System.Convert.ToString(m_hSetupData.m_uBuzzerFlag, 2).PadLeft(8, '0').Substring(4, 2);
            // The four branches cover every two-character binary string, so the 0 set here stays
            // only when the same pattern is already "00".
            int iSelectIndex = 0;

            if (strNGFlag == "00")
            {
                iSelectIndex = 0;
            }
            else if (strNGFlag == "01")
            {
                iSelectIndex = 1;
            }
            else if (strNGFlag == "10")
            {
                iSelectIndex = 2;
            }
            else if (strNGFlag == "11")
            {
                iSelectIndex = 3;
            }
            // White means the selection equals the stored setting; yellow means it has been
            // changed.
            if (ddlNGBuzzer.SelectedIndex == iSelectIndex)
            {
                ddlNGBuzzer.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
            else
            {
                ddlNGBuzzer.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
        }

        private void ddlOKBuzzer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Buzzerフラグ Onの案内 0:OK 1:NG 2:No Input 3:常時のどれかを取得する
            string strOKFlag = System.Convert.ToString(m_hSetupData.m_uBuzzerFlag, 2).PadLeft(8, '0').Substring(6, 2);
            int iSelectIndex = 0;

            if (strOKFlag == "00")
            {
                iSelectIndex = 0;
            }
            else if (strOKFlag == "01")
            {
                iSelectIndex = 1;
            }
            else if (strOKFlag == "10")
            {
                iSelectIndex = 2;
            }
            else if (strOKFlag == "11")
            {
                iSelectIndex = 3;
            }

            if (ddlOKBuzzer.SelectedIndex == iSelectIndex)
            {
                ddlOKBuzzer.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
            else
            {
                ddlOKBuzzer.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
        }

        private void ddlRotationSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // センサ購読 回転速度 有無を取得する
            int iSelectIndex = 0;
            // Character 5 is bit 2. For a subscription value of 5 ("00000101") it is "1", so index
            // 1 is expected.
            if (System.Convert.ToString(m_hSetupData.m_uSensorSubscription, 2).PadLeft(8, '0').Substring(5, 1) == "1")
            {
                iSelectIndex = 1;
            }
            else
            {
                iSelectIndex = 0;
            }

            if (ddlRotationSpeed.SelectedIndex == iSelectIndex)
            {
                ddlRotationSpeed.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
            else
            {
                ddlRotationSpeed.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
        }

        private void ddlAngleSensor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // センサ購読 関節角度 有無を取得する
            int iSelectIndex = 0;
            // Character 6 is bit 1. For 5 ("00000101") it is "0", so index 0 is expected.
            if (System.Convert.ToString(m_hSetupData.m_uSensorSubscription, 2).PadLeft(8, '0').Substring(6, 1) == "1")
            {
                iSelectIndex = 1;
            }
            else
            {
                iSelectIndex = 0;
            }

            if (ddlAngleSensor.SelectedIndex == iSelectIndex)
            {
                ddlAngleSensor.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
            else
            {
                ddlAngleSensor.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
        }

        private void ddlTorqueSensor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // センサ購読 軸トルク 有無を取得する
            int iSelectIndex = 0;
            // Character 7 is bit 0. For 5 it is "1", so index 1 is expected.
            if (System.Convert.ToString(m_hSetupData.m_uSensorSubscription, 2).PadLeft(8, '0').Substring(7, 1) == "1")
            {
                iSelectIndex = 1;
            }
            else
            {
                iSelectIndex = 0;
            }

            if (ddlTorqueSensor.SelectedIndex == iSelectIndex)
            {
                ddlTorqueSensor.Background = new SolidColorBrush(Windows.UI.Colors.White);
            }
            else
            {
                ddlTorqueSensor.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            }
        }

        /// <summary>
        /// The null check covers the Toggled event firing before the text box field is assigned,
        /// which can happen while the page is still being built. Disabling the box also stops
        /// txtRestartDelayTimeOK_TextChanged from recolouring it.
        /// </summary>
        private void ToggleRestartDelayTimeOK_Toggled(object sender, RoutedEventArgs e)
        {
            if (txtRestartDelayTimeOK == null)
            {
                return;
            }

            if (ToggleRestartDelayTimeOK.IsOn == true)
            {
                txtRestartDelayTimeOK.IsEnabled = true;
            }
            else
            {
                txtRestartDelayTimeOK.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same guard and enable logic as the OK toggle, applied to the NG box.
        /// </summary>
        private void ToggleRestartDelayTimeNG_Toggled(object sender, RoutedEventArgs e)
        {
            if (txtRestartDelayTimeNG == null)
            {
                return;
            }

            if (ToggleRestartDelayTimeNG.IsOn == true)
            {
                txtRestartDelayTimeNG.IsEnabled = true;
            }
            else
            {
                txtRestartDelayTimeNG.IsEnabled = false;
            }
        }

        /// <summary>
        /// The new page size and the page's scrollViewer are handed to CommonUtil_UI on every
        /// resize.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }
    }
}
