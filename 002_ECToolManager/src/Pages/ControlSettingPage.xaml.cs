/*
 * Shows one device's operation mode as radio buttons and lets the user apply a new mode. The
 * caller sets m_pPanel; PopulateData then reads the device's stored settings, checks the matching
 * button, fills the labels and background, and subscribes to panel status events. Apply runs
 * OperationModeSet on the thread pool, which shows an overlay, writes the mode, requests the
 * semi-auto sequence and reports failures in dialogs. PLC status events enable or lock the
 * controls, and every UI change is marshalled through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media.Imaging;

using ECToolLibrary;
using ECToolManager.Codes;
using Windows.UI.Xaml.Media;
using Windows.UI;

namespace ECToolManager.Pages
{
    public sealed partial class ControlSettingPage : Page
	{
		public ControlSettingListPage m_pSettingListPage = null;
		private MultiLanguageSupporter m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
		/// <summary>
		/// Must be set by the caller; while it is null, PopulateData, Apply and the overlay update
		/// return without doing anything.
		/// </summary>
		public ECToolPanel m_pPanel = null;

		public ControlSettingPage()
		{
			this.InitializeComponent();
			Loaded += OnFormLoaded;
		}


        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
			if (m_pPanel != null && m_pPanel.m_pDevice != null)
			{
				// The PLC handler is attached only if the panel and device exist at load time;
				// otherwise PLC status changes never reach this page.
				m_pPanel.m_pDevice.PLCExcuteStatusEvent += new ECToolDevice.PLCExcuteStatusEventHandler(OnPLCExcuteStatusEvent);
			}
		}

		private void OnPLCExcuteStatusEvent(object obj, PLCExcuteStatusEventArgs e)
		{
			// In semi-auto mode the controls stay enabled whatever the PLC reports; in other modes
			// a running PLC (status true) locks them.
			if(m_pPanel.m_pDevice.m_uAppOperationMode == Codes.ECToolManager.c_uOperatinModeValueSemiAuto)
            {
				EnableControl(true);
				return;
            }
			if(e.m_bPLCExcuteStatus == false)
            {
				EnableControl(true);
			}
            else
            {
				EnableControl(false);
			}
		}

		/// <summary>
		/// Called from event threads, so changes go through the Dispatcher. Automatic and
		/// FullControl are disabled whatever IN_bEnable is, and SemiAuto is also disabled when
		/// m_uWLANPlan is 0.
		/// </summary>
		private async void EnableControl(bool IN_bEnable)
		{
			await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
			{
				this.btnApply.IsEnabled			 = IN_bEnable;
				this.rdoManual.IsEnabled 		 = IN_bEnable;
				this.rdoSemiAuto.IsEnabled		 = IN_bEnable;
				this.rdoAutomatic.IsEnabled		 = false;
				this.rdoFullControl.IsEnabled	 = false;
				if (m_pPanel.m_pDevice.m_uWLANPlan == 0)
				{
					this.rdoSemiAuto.IsEnabled = false;
				}
			});
		}

		public async void PopulateData()
        {
            if (m_pPanel == null)
            {
                return;
            }

            ECToolDevice pDevice = m_pPanel.m_pDevice;

			// Reads stored settings first so m_uAppOperationMode matches the database before the
			// radio button is set from it.
			pDevice.ReadECToolmngDB();

			await ChangeModeToggle(pDevice.m_uAppOperationMode);

			await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
			{
				// D5 pads to five digits, e.g. 42 becomes 00042.
				this.lblDeviceID.Text 			 = pDevice.m_uDeviceID.ToString("D5");
				this.lblDeviceDescription1.Text  = pDevice.m_strDescription1;
                this.lblDeviceDescription2.Text  = pDevice.m_strDescription2;

				if (m_pPanel.m_bConnected == true)
                {
					this.Background = new SolidColorBrush(Colors.White);
				}
				else
				{
					this.Background = new SolidColorBrush(ColorHelper.FromArgb(255, 219, 238, 244));
				}

				if (pDevice.m_uAppOperationMode == Codes.ECToolManager.c_uOperatinModeValueSemiAuto)
				{
					EnableControl(true);
				}
				else if (pDevice.m_bPLCExcuteStatus == true)
				{
					EnableControl(false);
				}
				else
				{
					EnableControl(true);
				}

				SetOverlapVisibility();

				// Subscribing after the first fill lets later panel status changes re-sync the
				// radio buttons and overlay.
				m_pPanel.m_pDevice.ProcessPanelStatusEvent += new ECToolDevice.ProcessPanelStatusEventHandler(RaiseProcessPanelStatusChangeEvent);
			});
        }


		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			if (m_pPanel == null)
            {
				return;
            }

			CallApply();
		}
		private async void CallApply()
        {

			// OperationModeSet is async void, so it runs as an Action on the thread pool and this
			// task completes once it yields at its first await.
			await Task.Run(OperationModeSet);
		}


		private async void OperationModeSet()
		{
			m_pPanel.m_bProcessRing = true;
			// Kind 2 hits the default case in SetOverlapVisibility, so the overlay shows with
			// empty text.
			m_pPanel.m_iOverlapKind = 2;

            await SetOverlapVisibility();

			//ECToolメンテDBのOperationModeカラムへ、モードの値を書き込みます。
			bool bResult1	= false;
			bool bResult2	= true;

			bResult1 = await m_pPanel.m_pDevice.OperationModeSet();

			// Runs after the mode write whatever that write returned; the write failure dialog
			// takes priority when both fail.
			bResult2 = await m_pPanel.m_pDevice.RequestSemiAutoSequence();

			//失敗処理
			if (bResult1 && bResult2)
			{
				//いずれも成功している場合

				//IOWRITE
				m_pPanel.m_pDevice.WriteECToolmngDB();

				// Re-syncs the radio buttons with the mode as it stands after the write.
				await ChangeModeToggle(m_pPanel.m_pDevice.m_uAppOperationMode);

			}
			else if(bResult1 == false)
			{
				//ECToolDB書き込み失敗時のみ実行する
				//モーダル表示を行う
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                {
                    //モーダルを作成する
                    ContentDialog dialog1 = DialogMaker.MakeMsgDialog("[100]システムエラー発生ダイアログ", DialogType.Error, "OperationModeSettingRequest");

                    await DialogMaker.ShowAwaitPreviousDialog(dialog1);
                });
            }
			else if(bResult2 == false)
            {
                //自動化プラン接続テスト失敗時
                //モーダル表示を行う
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                {
                    //モーダルを作成する
                    ContentDialog dialog1 = DialogMaker.MakeDialog("[74]Semi Autoモード反映失敗通知ダイアログ", DialogType.Error);

                    await DialogMaker.ShowAwaitPreviousDialog(dialog1);
                });
            }

			// Refreshes the overlay from the current m_bProcessRing and m_iOverlapKind after the
			// requests and any dialog.
			await SetOverlapVisibility();
		}
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Tag maps to the mode: Manual 0, FullControl 1, Automatic 2, SemiAuto 3, the same
            // mapping ChangeModeToggle uses in reverse. Only the in-memory mode changes; nothing
            // is written until Apply.
            switch (((RadioButton)sender).Tag.ToString())
            {
                case "Manual":
                    this.rdoManual.IsChecked		= true;
                    m_pPanel.m_pDevice.m_uAppOperationMode = 0;
                    break;
                case "FullControl":
                    this.rdoFullControl.IsChecked   = true;
                    m_pPanel.m_pDevice.m_uAppOperationMode = 1;
                    break;
                case "Automatic":
                    this.rdoAutomatic.IsChecked 	= true;
                    m_pPanel.m_pDevice.m_uAppOperationMode = 2;
                    break;
                case "SemiAuto":
                    this.rdoSemiAuto.IsChecked 		= true;
                    m_pPanel.m_pDevice.m_uAppOperationMode = 3;
                    break;
            }
        }

		public async void RaiseProcessPanelStatusChangeEvent(object sender, ProcessPanelStatusEventArgs e)
        {

			await ChangeModeToggle(m_pPanel.m_pDevice.m_uAppOperationMode);
			await SetOverlapVisibility();
		}

		private async Task SetOverlapVisibility()
        {
			if(m_pPanel == null)
            {
				return;
            }

			await Dispatcher.RunAsync(CoreDispatcherPriority.High, () =>
			{
				// The page key is the third segment of the type's full name, e.g.
				// ECToolManager.Pages.ControlSettingPage gives ControlSettingPage.
				Dictionary<string, string[]> pDic = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
				int iCurrentLanguage = m_hMultiLanguage.m_iCurrentLanguage;

				// Kind 0 shows text 0009, kind 1 shows text 0010, any other kind shows no text.
				if (m_pPanel.m_bProcessRing)
				{
					gdOverlap.Visibility = Visibility.Visible;

					//オーバーラップの種類に応じてテキストを変更する
					switch (m_pPanel.m_iOverlapKind)
					{
						case 0:
							tbOverlapText.Text = pDic["0009"][iCurrentLanguage];
							break;
						case 1:
							tbOverlapText.Text = pDic["0010"][iCurrentLanguage];
							break;
						default:
							tbOverlapText.Text = "";
							break;
					}
				}
				else
				{
					gdOverlap.Visibility = Visibility.Collapsed;
				}
			});
		}

		/// <summary>
		/// Values outside 0 to 3 leave the radio buttons as they are.
		/// </summary>
		private async Task ChangeModeToggle(uint IN_mode)
        {
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
			{
				switch (IN_mode)
				{
					case 0:
						this.rdoManual.IsChecked		= true;
						break;
					case 1:
						this.rdoFullControl.IsChecked	= true;
						break;
					case 2:
						this.rdoAutomatic.IsChecked 	= true;
						break;
					case 3:
						this.rdoSemiAuto.IsChecked 		= true;
						break;
				}
			});
		}
	}
}
