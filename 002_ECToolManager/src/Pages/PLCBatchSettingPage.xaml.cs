/*
 * Shows four PLCDetailPage editors, each in its own frame and each bound to one PLC data entry
 * from the shared device manager. At startup and after each save, every editor snapshots its data
 * before filling its fields, and Reset returns to that snapshot. Save writes all four editors back
 * in order, persists the list, reinitializes the linked execution page and rebuilds the editors.
 * The device manager's list must hold at least four entries.
 */
using System;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using ECToolLibrary;
using ECToolManager.Codes;

namespace ECToolManager.Pages
{
    public sealed partial class PLCBatchSettingPage : Page
    {
        ECToolDeviceManager m_hDeviceManager;
        MultiLanguageSupporter m_hMultiLanguage;

        /// <summary>
        /// Must be assigned by whoever creates this page before Save is clicked, because
        /// btnSave_Click calls InitProcess on it after the data has already been persisted.
        /// </summary>
        public PLCBatchExecutionPage m_pExecutionPage;

        public PLCBatchSettingPage()
        {
            this.InitializeComponent();
            m_hDeviceManager = ECToolDeviceManager.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            PopulateData();
        }

        private void PopulateData()
        {
            // Navigate puts a new PLCDetailPage in each frame, so the casts below reach the new
            // instances. Entries 0–3 are shown with labels "1"–"4". Data is assigned before
            // BackupData, and BackupData runs before PopulateData, so the snapshot matches what is
            // first displayed.
            ElementFrame0.Navigate(typeof(PLCDetailPage));
            ElementFrame1.Navigate(typeof(PLCDetailPage));
            ElementFrame2.Navigate(typeof(PLCDetailPage));
            ElementFrame3.Navigate(typeof(PLCDetailPage));

            ((PLCDetailPage)ElementFrame0.Content).m_pPLCData = m_hDeviceManager.m_listPLCData[0];
            ((PLCDetailPage)ElementFrame1.Content).m_pPLCData = m_hDeviceManager.m_listPLCData[1];
            ((PLCDetailPage)ElementFrame2.Content).m_pPLCData = m_hDeviceManager.m_listPLCData[2];
            ((PLCDetailPage)ElementFrame3.Content).m_pPLCData = m_hDeviceManager.m_listPLCData[3];

            ((PLCDetailPage)ElementFrame0.Content).PanelIndex = "1";
            ((PLCDetailPage)ElementFrame1.Content).PanelIndex = "2";
            ((PLCDetailPage)ElementFrame2.Content).PanelIndex = "3";
            ((PLCDetailPage)ElementFrame3.Content).PanelIndex = "4";

            ((PLCDetailPage)ElementFrame0.Content).BackupData();
            ((PLCDetailPage)ElementFrame1.Content).BackupData();
            ((PLCDetailPage)ElementFrame2.Content).BackupData();
            ((PLCDetailPage)ElementFrame3.Content).BackupData();

            ((PLCDetailPage)ElementFrame0.Content).PopulateData();
            ((PLCDetailPage)ElementFrame1.Content).PopulateData();
            ((PLCDetailPage)ElementFrame2.Content).PopulateData();
            ((PLCDetailPage)ElementFrame3.Content).PopulateData();
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Awaited one at a time so that every editor has written its values back before
            // SavePLCData persists the whole list.
            await ((PLCDetailPage)ElementFrame0.Content).SaveData();
            await ((PLCDetailPage)ElementFrame1.Content).SaveData();
            await ((PLCDetailPage)ElementFrame2.Content).SaveData();
            await ((PLCDetailPage)ElementFrame3.Content).SaveData();
            m_hDeviceManager.SavePLCData();

            m_pExecutionPage.InitProcess();

            // Navigates fresh editors, so the Reset snapshot becomes the values just saved.
            PopulateData();

            await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("Batch設定保存完了"));
        }
         
        /// <summary>
        /// Restores each editor's snapshot from the most recent PopulateData, either at startup or
        /// after the last save, then redraws the fields.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            ((PLCDetailPage)ElementFrame0.Content).RestoreData();
            ((PLCDetailPage)ElementFrame1.Content).RestoreData();
            ((PLCDetailPage)ElementFrame2.Content).RestoreData();
            ((PLCDetailPage)ElementFrame3.Content).RestoreData();

            ((PLCDetailPage)ElementFrame0.Content).PopulateData();
            ((PLCDetailPage)ElementFrame1.Content).PopulateData();
            ((PLCDetailPage)ElementFrame2.Content).PopulateData();
            ((PLCDetailPage)ElementFrame3.Content).PopulateData();
        }

        private async void Page_GotFocus(object sender, RoutedEventArgs e)
        {
            // Runs on every focus change within the page and asks the main view's dispatcher to
            // resize to 1650×900. The TryResizeView result is ignored.
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                ApplicationView.GetForCurrentView().TryResizeView(new Size() { Width = 1650, Height = 900 });
            });
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Rechecks the scroll bar with the new page size.
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }

    }
}
