/*
 * Loads the page's controls from the setup data held in m_hSetupData, and handles the page's USB,
 * dialog and progress work. ShowSetupData calls CheckInputRangeOfDouble2byteValue on several
 * decimal fields before showing them. It unpacks bit-packed bytes into toggles and dropdowns,
 * calls two change handlers directly so their logic runs for the loaded values, and then resets
 * control backgrounds to white. The other methods disconnect and return to SettingSelectionPage,
 * show or hide the progress overlay on the UI dispatcher, show dialogs, and disable writing while
 * resetting the data.
 */
using ECToolLibrary;
using ECToolSetup.Codes;
using System;
using System.Threading.Tasks;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
namespace ECToolSetup.Pages
{
	public sealed partial class FunctionSettingPage:Windows.UI.Xaml.Controls.Page
	{
		private void ShowSetupData()
		{
			txtBrightness.Text = m_hSetupData.m_uBrightness.ToString();
			txtContinueBrightnessTime.Text = m_hSetupData.m_uContinueBrightnessTime.ToString();
			// Each field is passed by reference along with its bounds, so the text box shows the
			// value as it stands after that call.
			CheckInputRangeOfDouble2byteValue(ref m_hSetupData.m_uRestartDelayTimeOK, 0.1, 25.5);
			txtRestartDelayTimeOK.Text = m_hSetupData.m_uRestartDelayTimeOK.ToString();
			CheckInputRangeOfDouble2byteValue(ref m_hSetupData.m_uRestartDelayTimeNG, 0.1, 25.5);
			txtRestartDelayTimeNG.Text = m_hSetupData.m_uRestartDelayTimeNG.ToString();
			// Padding to 8 binary digits makes index 7 bit 0, index 6 bit 1, index 5 bit 2 and
			// index 4 bit 3. For example, a flag of 5 ("00000101") turns on the trigger-off toggle
			// and the NG restart-delay toggle and turns off the other two.
			string text = Convert.ToString(m_hSetupData.m_uTriggerOperationFlag, 2).PadLeft(8, '0').Substring(7, 1);
			string text2 = Convert.ToString(m_hSetupData.m_uTriggerOperationFlag, 2).PadLeft(8, '0').Substring(6, 1);
			string text3 = Convert.ToString(m_hSetupData.m_uTriggerOperationFlag, 2).PadLeft(8, '0').Substring(5, 1);
			string text4 = Convert.ToString(m_hSetupData.m_uTriggerOperationFlag, 2).PadLeft(8, '0').Substring(4, 1);
			if (text == "0")
			{
				ToggleTriggerOffBreak.IsOn = false;
			}
			else if (text == "1")
			{
				ToggleTriggerOffBreak.IsOn = true;
			}
			if (text2 == "0")
			{
				ToggleRestartDelayTimeOK.IsOn = false;
			}
			else if (text2 == "1")
			{
				ToggleRestartDelayTimeOK.IsOn = true;
			}
			if (text3 == "0")
			{
				ToggleRestartDelayTimeNG.IsOn = false;
			}
			else if (text3 == "1")
			{
				ToggleRestartDelayTimeNG.IsOn = true;
			}
			if (text4 == "0")
			{
				toggleBatteryMalfunctionPrevention.IsOn = false;
			}
			else if (text4 == "1")
			{
				toggleBatteryMalfunctionPrevention.IsOn = true;
			}
			txtNoInputTime.Text = m_hSetupData.m_uNoInputTime.ToString();
			// The handler is called with null sender and arguments so that its handling also runs
			// for the value loaded in code.
			txtNoInputTime_TextChanged(null, null);
			// Bits 3–2 give the NG buzzer index and bits 1–0 give the OK buzzer index. For
			// example, 9 ("00001001") yields "10", which selects NG index 2, and "01", which
			// selects OK index 1.
			string text5 = Convert.ToString(m_hSetupData.m_uBuzzerFlag, 2).PadLeft(8, '0');
			string text6 = text5.Substring(4, 2);
			if (!(text6 == "00"))
			{
				if (!(text6 == "01"))
				{
					if (!(text6 == "10"))
					{
						if (text6 == "11")
						{
							ddlNGBuzzer.SelectedIndex = 3;
						}
					}
					else
					{
						ddlNGBuzzer.SelectedIndex = 2;
					}
				}
				else
				{
					ddlNGBuzzer.SelectedIndex = 1;
				}
			}
			else
			{
				ddlNGBuzzer.SelectedIndex = 0;
			}
			string text7 = text5.Substring(6, 2);
			if (!(text7 == "00"))
			{
				if (!(text7 == "01"))
				{
					if (!(text7 == "10"))
					{
						if (text7 == "11")
						{
							ddlOKBuzzer.SelectedIndex = 3;
						}
					}
					else
					{
						ddlOKBuzzer.SelectedIndex = 2;
					}
				}
				else
				{
					ddlOKBuzzer.SelectedIndex = 1;
				}
			}
			else
			{
				ddlOKBuzzer.SelectedIndex = 0;
			}
			// With a WLAN plan of 0, the stored operation mode is forced to 0 in the setup data
			// itself, not just in the dropdown. A mode other than 0 or 1 leaves the current
			// selection unchanged.
			if (m_hSetupData.m_uWLANPlan == 0u)
			{
				m_hSetupData.m_uOperationMode = 0u;
			}
			if (m_hSetupData.m_uOperationMode == 0u)
			{
				ddlOperationMode.SelectedIndex = 0;
			}
			else if (m_hSetupData.m_uOperationMode == 1u)
			{
				ddlOperationMode.SelectedIndex = 1;
			}
			if (m_hSetupData.m_uResultDataLockMode == 1u)
			{
				toggleLockMode.IsOn = true;
			}
			else if (m_hSetupData.m_uResultDataLockMode == 0u)
			{
				toggleLockMode.IsOn = false;
			}
			// This runs after the mode dropdown and the lock toggle are set, so the handler sees
			// the loaded state.
			ddlOperationMode_SelectionChanged(null, null);
			CheckInputRangeOfDouble2byteValue(ref m_hSetupData.m_uSensorMotorReductionRatio, 0.01, 655.35);
			double uSensorMotorReductionRatio = m_hSetupData.m_uSensorMotorReductionRatio;
			txtSensor1.Text = uSensorMotorReductionRatio.ToString();
			CheckInputRangeOfDouble2byteValue(ref m_hSetupData.m_uOutputSensorReductionRatio, 0.05, 45.0);
			double uOutputSensorReductionRatio = m_hSetupData.m_uOutputSensorReductionRatio;
			txtSensor2.Text = uOutputSensorReductionRatio.ToString();
			CheckInputRangeOfDouble2byteValue(ref m_hSetupData.m_uCalibrationRatio, 0.1, 6553.5);
			double uCalibrationRatio = m_hSetupData.m_uCalibrationRatio;
			txtTorque.Text = uCalibrationRatio.ToString();
			// Bit 2 selects the rotation-speed option, bit 1 the angle-sensor option and bit 0 the
			// torque-sensor option. A clear bit selects index 0.
			string text8 = Convert.ToString(m_hSetupData.m_uSensorSubscription, 2).PadLeft(8, '0');
			string text9 = text8.Substring(5, 1);
			string text10 = text8.Substring(6, 1);
			string text11 = text8.Substring(7, 1);
			if (text9 == "1")
			{
				ddlRotationSpeed.SelectedIndex = 1;
			}
			else
			{
				ddlRotationSpeed.SelectedIndex = 0;
			}
			if (text10 == "1")
			{
				ddlAngleSensor.SelectedIndex = 1;
			}
			else
			{
				ddlAngleSensor.SelectedIndex = 0;
			}
			if (text11 == "1")
			{
				ddlTorqueSensor.SelectedIndex = 1;
			}
			else
			{
				ddlTorqueSensor.SelectedIndex = 0;
			}
			txtBrightness.Background = new SolidColorBrush(Colors.White);
			txtContinueBrightnessTime.Background = new SolidColorBrush(Colors.White);
			txtSensor1.Background = new SolidColorBrush(Colors.White);
			txtSensor2.Background = new SolidColorBrush(Colors.White);
			txtTorque.Background = new SolidColorBrush(Colors.White);
			// The restart-delay boxes are repainted white only while enabled, so a disabled box
			// keeps whatever background it already has.
			if (txtRestartDelayTimeOK.IsEnabled)
			{
				txtRestartDelayTimeOK.Background = new SolidColorBrush(Colors.White);
			}
			if (txtRestartDelayTimeNG.IsEnabled)
			{
				txtRestartDelayTimeNG.Background = new SolidColorBrush(Colors.White);
			}
			txtNoInputTime.Background = new SolidColorBrush(Colors.White);
			ddlNGBuzzer.Background = new SolidColorBrush(Colors.White);
			ddlOKBuzzer.Background = new SolidColorBrush(Colors.White);
			ddlRotationSpeed.Background = new SolidColorBrush(Colors.White);
			ddlAngleSensor.Background = new SolidColorBrush(Colors.White);
			ddlTorqueSensor.Background = new SolidColorBrush(Colors.White);
			ddlOperationMode.Background = new SolidColorBrush(Colors.White);
		}
		private async void HandleUSBDisconnection()
		{
			// The flag is cleared before the awaited device check runs. The data is reset before
			// navigating, and the navigation is dispatched to the UI thread.
			if (m_hUSBConnection.m_bNeedBeaconReturn)
			{
				m_hUSBConnection.m_bNeedBeaconReturn = false;
				await m_hUSBConnection.CallCheckUSBDevice(USB_Action1, USB_Action2, USB_Action3);
				m_hSetupData.ResetData();
				await base.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
				{
					base.Frame.Navigate(typeof(SettingSelectionPage));
				});
			}
			else
			{
				m_hUSBConnection.LetResetUSBConnectStatus();
			}
		}
		private void WriteSetupData()
		{
			// Delegates to Write.
			Write();
		}
		private async void ShowSystemErrorDialog()
		{
			// Waits on ShowAwaitPreviousDialog instead of calling ShowAsync directly, unlike the
			// export dialog below.
			await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[99]システムエラー発生ダイアログ"));
		}
		private async Task SetProgressVisibility(bool IN_bVisible)
		{
			// The work is dispatched to the UI thread so callers can await it from any thread. The
			// overlay and the progress ring are always switched together.
			await base.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
			{
				if (IN_bVisible)
				{
					rectSemiTransparency.Visibility = Visibility.Visible;
					progressring.IsActive = true;
				}
				else if (!IN_bVisible)
				{
					rectSemiTransparency.Visibility = Visibility.Collapsed;
					progressring.IsActive = false;
				}
			});
		}
		private async void ShowExportCompletedDialog()
		{
			await DialogMaker.MakeDialog("[27]機能設定Export完了通知ダイアログ").ShowAsync();
		}
		private async void DisableWriteAndResetData()
		{
			// Any open dialog is hidden first, then the write button is disabled, and only after
			// that is the setup data reset and the controls turned off.
			if (m_Dialog != null)
			{
				await base.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
				{
					m_Dialog.Hide();
				});
			}
			await base.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
			{
				btnWrite.IsEnabled = false;
			});
			m_hSetupData.ResetData();
			EnableControls(false);
		}
	}
}
