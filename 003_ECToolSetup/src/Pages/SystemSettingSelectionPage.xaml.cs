/*
 * A UWP settings menu page that opens the device info, device maintenance or firmware write page
 * from its buttons, and otherwise returns to the setting selection page. It also follows USB state
 * through shared singletons fetched in the constructor. Their event handlers are attached on
 * Loaded and detached on Unloaded or on back navigation. When a beacon arrives and the connection
 * asks for a reply, the page runs a USB device check with three callbacks, resets setup data and
 * goes back to the setting selection page. A disconnect hides any open confirmation dialog and
 * resets setup data.
 */
using System;
using ECToolLibrary;
using ECToolSetup.Codes;
using Microsoft.Data.Sqlite;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace ECToolSetup.Pages
{
    public sealed partial class SystemSettingSelectionPage : Page
    {
        private ECToolUSBCommonFunctions m_hUSBFunctions;
        MultiLanguageSupporter m_hMultiLanguage;
        ECToolUSBConnection m_hUSBConnection;
        ECToolSetupData m_hSetupData;
        /// <summary>
        /// Holds the dialog opened by ConfirmControllerSettingsDialog while it is on screen, and is
        /// null otherwise; OnUSBDisconnected reads it to close that dialog.
        /// </summary>
        ContentDialog m_Dialog;

        public SystemSettingSelectionPage()
        {
            m_hUSBFunctions = ECToolUSBCommonFunctions.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            m_hUSBConnection = ECToolUSBConnection.GetInstance();
            m_hSetupData = ECToolSetupData.GetInstance();

            InitializeComponent();
            // Handlers on the shared singletons are attached in Loaded and removed in Unloaded, so
            // they run only while the page is in the visual tree.
            Loaded += OnFormLoaded;
            Unloaded += OnFormUnloaded;
        }

        /// <summary>
        /// Handlers are removed before navigating away; a second removal from Unloaded is harmless,
        /// because removing a delegate that is not attached does nothing.
        /// </summary>
        public void OnBackRequested(object sender, Windows.UI.Core.BackRequestedEventArgs e)
        {
            // イベントを解除します
            UnregisterEvent();
          
            // ページ遷移
            this.Frame.Navigate(typeof(SettingSelectionPage));
        }

        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            // イベントを登録します
            m_hUSBConnection.USBConnected += OnUSBConnected;
            m_hUSBConnection.USBDisconnected += OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn += OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff += OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived += OnBeaconReceived;
        }

        private void OnFormUnloaded(object sender, RoutedEventArgs e)
        {
            // イベントを解除します
            UnregisterEvent();
        }

        /// <summary>
        /// イベントを解除する
        /// </summary>
        private void UnregisterEvent()
        {
            m_hUSBConnection.USBConnected -= OnUSBConnected;
            m_hUSBConnection.USBDisconnected -= OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn -= OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff -= OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived -= OnBeaconReceived;
        }

        private async void ShowLoadingScreen(bool IN_bVisible)
        {
            // The visibility change is marshalled onto the UI thread, so the LoadingScreenOn/Off
            // events can be raised from any thread.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                if (IN_bVisible)
                {
                    this.rectSemiTransparency.Visibility = Visibility.Visible;
                    this.progressring.IsActive = true;
                }
                else if (!IN_bVisible)
                {
                    this.rectSemiTransparency.Visibility = Visibility.Collapsed;
                    this.progressring.IsActive = false;
                }
            });
        }

        private async void OnBeaconReceived(object sender, BeaconReceivedEventArgs e)
        {
            // A reply is made only when the connection has set this flag; otherwise the connection
            // is asked to reset its connect status.
            if (m_hUSBConnection.m_bNeedBeaconReturn)
            {
                // The flag is cleared before the await, so a beacon arriving during the device
                // check takes the else branch instead of starting a second check.
                m_hUSBConnection.m_bNeedBeaconReturn = false;
                // USB_Action1 to USB_Action3 are handed over as callbacks; CallCheckUSBDevice
                // decides which of them runs.
                await m_hUSBConnection.CallCheckUSBDevice(USB_Action1, USB_Action2, USB_Action3, null);

                m_hSetupData.ResetData();

                // Navigation is dispatched to the UI thread because this handler may run off it.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    this.Frame.Navigate(typeof(SettingSelectionPage));
                });
            }
            else
                m_hUSBConnection.LetResetUSBConnectStatus();
        }

        private void OnUSBConnected(object sender, USBConnectionEventArgs e)
        {
            // USB接続時のイベント
        }

        private void OnLoadingScreenOn(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(true);
        }

        private void OnLoadingScreenOff(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(false);
        }

        private async void OnUSBDisconnected(object o, USBConnectionEventArgs e)
        {
            // Hiding is attempted only while a confirmation dialog is open.
            if (m_Dialog != null)
            {
                await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                {
                    this.m_Dialog.Hide();
                });
            }
            // Setup data is reset on every disconnect, whether or not a dialog was showing.
            m_hSetupData.ResetData();
        }

        async void USB_Action1()
        {
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                // Creating and showing a ContentDialog must happen on the UI thread, so the
                // callback dispatches there.
                ConfirmControllerSettingsDialog();
            });
        }

        void USB_Action2()
        {
            m_hUSBFunctions.LoadSettings_NotCorrespond();
        }

        void USB_Action3()
        {
            m_hUSBFunctions.LoadSettings_Correspond();
        }

        /// <summary>
        /// アプリ設定変更ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSystemSetting_Click(object sender, RoutedEventArgs e)
        {
            // ページ遷移
            this.Frame.Navigate(typeof(DeviceInfoSettingPage));
        }

        private void btnSystemSetting_Copy_Click(object sender, RoutedEventArgs e)
        {
            // ページ遷移
            this.Frame.Navigate(typeof(DeviceMaintenanceSettingPage));
        }

        /// <summary>
        /// ファームウェア書込ボタンクリック
        /// </summary>
        private void btnFirmwareWrite_Click(object sender, RoutedEventArgs e)
        {
            // ページ遷移
            this.Frame.Navigate(typeof(FirmwareWritePage));
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Passes the new page size so the helper can decide whether the scroll viewer's scroll
            // bar is shown.
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }

        private async void ConfirmControllerSettingsDialog()
        {
            m_Dialog = DialogMaker.MakeDialog("[4]ControllerID情報確認ダイアログ", DialogType.DEFAULT);

            // Primary opens AppSettingPage and Secondary returns to SettingSelectionPage; any
            // other result, such as None after Hide from a disconnect, leaves the page where it
            // is.
            var result = await m_Dialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
                Frame.Navigate(typeof(AppSettingPage));
            else if (result == ContentDialogResult.Secondary)
                Frame.Navigate(typeof(SettingSelectionPage));

            // Cleared once the dialog has closed, so a later disconnect does not try to hide a
            // closed dialog.
            m_Dialog = null;
        }
    }
}
