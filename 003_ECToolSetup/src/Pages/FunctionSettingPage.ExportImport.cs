/*
 * Exports the page's function settings to a .prm file and imports them back, and shows the dialogs
 * that follow a write to the tool or a controller ID check. Export writes two rows: localized
 * column titles, then the current control values in a fixed column order. Import reads only the
 * second row and maps each column index back to the control it came from. The lock-mode flag is
 * written last but read before the numeric fields. ShowControllerIdDialog keeps its open dialog in
 * the shared m_Dialog field.
 */
using ECToolLibrary;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace ECToolSetup.Pages
{
	public sealed partial class FunctionSettingPage : Page
	{
		private async void OnExport(object sender, RoutedEventArgs e)
		{
			// Each entry holds one string per language, indexed by m_iCurrentLanguage. Keys 0000
			// to 0018 give the 19 header titles, matching the 19 values in the data row. A missing
			// key throws here, before any picker opens.
			Dictionary<string, string[]> dicPage = m_hMultiLanguage.m_dicPages["FunctionSettingPage_Export"];

			FileSavePicker fsPicker = new FileSavePicker
			{
				SuggestedStartLocation = PickerLocationId.ComputerFolder
			};
			fsPicker.FileTypeChoices.Add("Export Files", new List<string>() { ".prm" });
			// A cancelled picker returns null, and then nothing is written and no dialog is shown.
			StorageFile storageFile = await fsPicker.PickSaveFileAsync();
			if (storageFile != null)
			{
				bool result = true;

				// Because & on bool does not short-circuit, every later write still runs after an
				// earlier step returns false. Only the combined result picks the dialog.
				result &= await CSVManager.FlushFile(storageFile);
				result &= await CSVManager.WriteLine(storageFile, new string[]
				{
					dicPage["0000"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0001"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0002"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0003"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0004"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0005"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0006"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0007"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0008"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0009"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0010"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0011"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0012"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0013"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0014"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0015"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0016"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0017"][m_hMultiLanguage.m_iCurrentLanguage],
					dicPage["0018"][m_hMultiLanguage.m_iCurrentLanguage]
				});
				// This column order is the file layout that OnImport reads by index. Toggles are
				// written as "True" or "False" and dropdowns as their SelectedIndex, so an OK
				// buzzer on its third entry writes "2".
				result &= await CSVManager.WriteLine(storageFile, new string[]
				{
					txtBrightness.Text,
					txtContinueBrightnessTime.Text,
					ToggleTriggerOffBreak.IsOn.ToString(),
					ToggleRestartDelayTimeOK.IsOn.ToString(),
					txtRestartDelayTimeOK.Text,
					ToggleRestartDelayTimeNG.IsOn.ToString(),
					txtRestartDelayTimeNG.Text,
					toggleBatteryMalfunctionPrevention.IsOn.ToString(),
					txtNoInputTime.Text,
					ddlNGBuzzer.SelectedIndex.ToString(),
					ddlOKBuzzer.SelectedIndex.ToString(),
					txtSensor1.Text,
					txtSensor2.Text,
					txtTorque.Text,
					ddlRotationSpeed.SelectedIndex.ToString(),
					ddlAngleSensor.SelectedIndex.ToString(),
					ddlTorqueSensor.SelectedIndex.ToString(),
					ddlOperationMode.SelectedIndex.ToString(),
					toggleLockMode.IsOn.ToString()
				});

				// The completion dialog means every step succeeded, the failure dialog that at least one failed.
				if (result)
				{
					// The dialogs are shown through the page's dispatcher, so they open on the UI
					// thread.
					await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
						() => ShowExportCompletedDialog());
				}
				else
				{
					await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
						() => ShowExportFuncTitleErrorDlg(null));
				}
			}
		}

		private async void OnImport(object sender, RoutedEventArgs e)
		{
			// Thumbnail view and the .prm filter mirror the export picker; a cancelled pick
			// returns null and nothing changes.
			FileOpenPicker fileOpenPicker = new FileOpenPicker();
			fileOpenPicker.ViewMode = PickerViewMode.Thumbnail;
			fileOpenPicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder;
			fileOpenPicker.FileTypeFilter.Add(".prm");
			StorageFile storageFile = await fileOpenPicker.PickSingleFileAsync();

			if (storageFile != null)
			{
				// A missing column or a non-numeric index throws and shows the import failure dialog.
				// Fields assigned before the throw keep their new values.
				try
				{
					// Row 0 holds the header titles and is skipped; only row 1 is applied.
					List<string[]> cells = await CSVManager.ReadFile(storageFile);
					txtBrightness.Text			= cells[1][0];
					txtContinueBrightnessTime.Text = cells[1][1];
					// The comparison ignores case, so the exported "True" turns the toggle on. Any
					// other text, including an empty cell, turns it off.
					if (string.Compare(cells[1][2], "true", true) == 0)
						ToggleTriggerOffBreak.IsOn = true;
					else
						ToggleTriggerOffBreak.IsOn = false;
					if (string.Compare(cells[1][3], "true", true) == 0)
						ToggleRestartDelayTimeOK.IsOn = true;
					else
						ToggleRestartDelayTimeOK.IsOn = false;
					txtRestartDelayTimeOK.Text = cells[1][4];
					if (string.Compare(cells[1][5], "true", true) == 0)
						ToggleRestartDelayTimeNG.IsOn = true;
					else
						ToggleRestartDelayTimeNG.IsOn = false;
					txtRestartDelayTimeNG.Text = cells[1][6];
					if (string.Compare(cells[1][7], "true", true) == 0)
						toggleBatteryMalfunctionPrevention.IsOn = true;
					else
						toggleBatteryMalfunctionPrevention.IsOn = false;
					// Column 18 is read ahead of columns 8 to 17. A file with only 18 data columns
					// therefore throws here, before the buzzer and sensor fields are touched.
					if (string.Compare(cells[1][18], "true", true) == 0)
						toggleLockMode.IsOn = true;
					else
						toggleLockMode.IsOn = false;
					txtNoInputTime.Text			= cells[1][8];
					// int.Parse throws on text like "abc" or an empty cell, which lands in the
					// catch below.
					ddlNGBuzzer.SelectedIndex	= int.Parse(cells[1][9]);
					ddlOKBuzzer.SelectedIndex	= int.Parse(cells[1][10]);
					txtSensor1.Text				= cells[1][11];
					txtSensor2.Text				= cells[1][12];
					txtTorque.Text				= cells[1][13];
					ddlRotationSpeed.SelectedIndex = int.Parse(cells[1][14]);
					ddlAngleSensor.SelectedIndex	= int.Parse(cells[1][15]);
					ddlTorqueSensor.SelectedIndex	= int.Parse(cells[1][16]);
					ddlOperationMode.SelectedIndex	= int.Parse(cells[1][17]);
				}
				catch (Exception)
				{
					await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
						() => ShowImportFuncTitleErrorDlg(null));
				}
			}
		}

		/// <summary>
		/// Both the success dialog and the failure dialog reload the settings from the tool
		/// when the primary button is chosen.
		/// </summary>
		private async void ShowWriteResult(bool result)
		{
			// The handler passed to RunAsync returns no task, so the async lambda runs as
			// fire-and-forget. RunAsync can complete before the user closes the dialog.
			await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, async () =>
			{
				if (result)
				{
					ContentDialogResult dialogResult = await DialogMaker.MakeDialog("[25]機能設定書込み完了通知ダイアログ", DialogType.Information).ShowAsync();
					// Any result other than Primary, such as closing the dialog, leaves the page's
					// current values unchanged.
					if (dialogResult == ContentDialogResult.Primary)
						CallLoadData();
				}
				else
				{
					ContentDialogResult dialogResult = await DialogMaker.MakeDialog("[26]機能設定書込み失敗通知ダイアログ", DialogType.Information).ShowAsync();
					if (dialogResult == ContentDialogResult.Primary)
						CallLoadData();
				}
			});
		}

		private async void ShowControllerIdDialog()
		{
			// The dialog is stored in m_Dialog for as long as it is showing.
			m_Dialog = DialogMaker.MakeDialog("[4]ControllerID情報確認ダイアログ", DialogType.Confirmation);
			ContentDialogResult dialogResult = await m_Dialog.ShowAsync();

			// Primary goes to AppSettingPage and Secondary to SettingSelectionPage. Any other
			// result keeps the user on this page.
			if (dialogResult == ContentDialogResult.Primary)
				this.Frame.Navigate(typeof(AppSettingPage));
			else if (dialogResult == ContentDialogResult.Secondary)
				this.Frame.Navigate(typeof(SettingSelectionPage));

			// The field is cleared only after the dialog closes and any navigation has started.
			m_Dialog = null;
		}
	}
}
