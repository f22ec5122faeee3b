/*
 * Hosts two child frames, a job parameter editor and a job graph, and wires the page into shared
 * USB connection and beacon events while it is on screen. On load it registers the event handlers,
 * navigates both frames, adds an off-screen focus catcher to the editor and gives each child page
 * a reference back to this page. USB events drive a loading overlay, a reset of setup data, and a
 * device check whose three callbacks may show a dialog and navigate away, run the initial setting
 * with the editor's save queries, or load settings. The buttons export, import, save or reset the
 * parameters through the editor page. PopulateGraph passes the editor's speed and torque data to
 * the graph page and overlays a label for the last-step target.
 */
using ECToolSetup.Codes;
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.Foundation.Collections;
using ECToolLibrary;
using Windows.Storage.Pickers;
using Windows.Storage;
using Windows.Storage.Streams;
using System.Linq;
using Windows.UI.Xaml.Hosting;
using System.Timers;
using Windows.UI;
using System.Runtime.CompilerServices;

namespace ECToolSetup.Pages
{
    public sealed partial class JobParameterEditPage : Page
    {
        /// <summary>
        /// Shared objects fetched through GetInstance in the constructor; the page works on them
        /// instead of holding its own copies of connection, setup or job data.
        /// </summary>
        ECToolLibrary.ZALVEVELComm m_hZALVEVELComm;
        ECToolUSBCommonFunctions m_hUSBChecker;
        ECToolSetupData m_hSetupData;
        ECToolJobData m_hJobData;
        ECToolUSBCommonFunctions m_hUSBFunctions;
        ECToolUSBConnection m_hUSBConnection;
        MultiLanguageSupporter m_hMultiLanguage;
        JobParameterPage m_pJobParamPage;
        JobGraphPage m_pJobGraphPage;
        ECToolInitialSettingFunction m_hSettingFlags;

        /// <summary>
        /// The dialog USB_Action1 is showing at the moment, kept so OnUSBDisconnected can hide it;
        /// it is null when no such dialog is open.
        /// </summary>
        ContentDialog m_Dialog;

        /// <summary>
        /// Only fetches the shared objects here; handlers are added on Loaded and removed on
        /// Unloaded, so the long-lived USB objects stop calling into this page once it leaves the
        /// visual tree.
        /// </summary>
        public JobParameterEditPage()
        {
            m_hZALVEVELComm = ZALVEVELComm.GetInstance();
            m_hUSBChecker = ECToolUSBCommonFunctions.GetInstance();
            m_hSetupData = ECToolSetupData.GetInstance();
            m_hJobData = ECToolJobData.GetInstance();
            m_hUSBFunctions = ECToolUSBCommonFunctions.GetInstance();
            m_hUSBConnection = ECToolUSBConnection.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            m_hSettingFlags = ECToolInitialSettingFunction.GetInstance();

            InitializeComponent();
            Loaded += OnFormLoaded;
            Unloaded += (sender, e) => UnregisterEvent();
        }

        public void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            // イベントを登録する
            m_hUSBConnection.USBConnected += OnUSBConnected;
            m_hUSBConnection.USBDisconnected += OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn += OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff += OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived += OnBeaconReceived;

            // Navigate returns true on success, and Content is then the new JobParameterPage
            // instance; if it fails, the focus catcher, parent link and PopulateData are all
            // skipped.
            if (JobParameterFrame.Navigate(typeof(JobParameterPage)))
            {
                TextBox invisibleTxtBox = new TextBox()
                {
                    Height = 1,
                    Width = 1,
                    Margin = new Thickness(0, 3000, 0, 0)
                };
                // A 1x1 box pushed 3000 pixels down is off screen; any focus that lands on it is
                // sent straight on to the Import button.
                invisibleTxtBox.GotFocus += delegate (object a, RoutedEventArgs args)
                {
                    btnImport.Focus(FocusState.Programmatic);
                };
                // Reference : https://docs.microsoft.com/en-us/windows/uwp/controls-and-patterns/focus-navigation
                // Recommend to receive unexpected shift focus by using xaml control that shows no look and has no action, otherwise windows takes back to the 1st control.
                m_pJobParamPage = (JobParameterPage)JobParameterFrame.Content;
                // The cast requires the editor page's root content to be a Grid; the box is added
                // to that grid and the grid is assigned back as the page content.
                Grid invisibleGrid = (Grid)m_pJobParamPage.Content;
                invisibleGrid.Children.Add(invisibleTxtBox);
                m_pJobParamPage.Content = invisibleGrid;

                if (m_pJobParamPage != null)
                {
                    //親ページを引き渡す
                    m_pJobParamPage.m_pParentPage = this;
                }

                // Runs after the parent link is set, so the editor page can already reach this
                // page while it fills itself.
                PopulateData();
            }

            if (JobGraphFrame.Navigate(typeof(JobGraphPage)))
            {
                // PopulateGraph dereferences m_pJobGraphPage, so it only works once this
                // navigation has succeeded.
                m_pJobGraphPage = (JobGraphPage)JobGraphFrame.Content;

                if (m_pJobGraphPage != null)
                {
                    //親ページを引き渡す
                    m_pJobGraphPage.m_pParentPage = this;
                }
            }
        }

        /// <summary>
        /// Goes through the dispatcher so handlers raised on any thread can switch the overlay;
        /// true shows the semi-transparent rectangle and starts the progress ring, false collapses
        /// the rectangle and stops the ring.
        /// </summary>
        async private void ShowLoadingScreen(bool IN_bVisible)
        {
            await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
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

        private void OnUSBConnected(object o, USBConnectionEventArgs e)
        {
        }

        private void OnLoadingScreenOn(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(true);
        }

        private void OnLoadingScreenOff(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(false);
        }
        /// <summary>
        /// Hides any open device dialog on the UI thread, then clears the setup data; hiding closes
        /// the dialog without a Primary or Secondary result, so USB_Action1 then navigates nowhere.
        /// </summary>
        async private void OnUSBDisconnected(object o, USBConnectionEventArgs e)
        {
            if (m_Dialog != null)
            {
                await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                {
                    m_Dialog.Hide();
                });
            }

            m_hSetupData.ResetData();
        }

        /// <summary>
        /// The flag is cleared before the awaited device check, so a beacon that arrives during the
        /// check takes the else branch. Setup data is reset only after the check and its callbacks
        /// have returned.
        /// </summary>
        async private void OnBeaconReceived(object sender, BeaconReceivedEventArgs e)
        {
            if (m_hUSBConnection.m_bNeedBeaconReturn == true)
            {
                m_hUSBConnection.m_bNeedBeaconReturn = false;
                await m_hUSBConnection.CallCheckUSBDevice(USB_Action1, USB_Action2, USB_Action3);
                m_hSetupData.ResetData();
            }
            else
            {
                m_hUSBConnection.LetResetUSBConnectStatus();
            }
        }

        /// <summary>
        /// Primary opens AppSettingPage and Secondary opens SettingSelectionPage; any other result
        /// leaves the page as it is. m_Dialog is cleared once the dialog has finished.
        /// </summary>
        async private void USB_Action1()
        {
            await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, async () =>
            {
                ContentDialogResult chosen;
                m_Dialog = DialogMaker.MakeDialog("[4]ControllerID情報確認ダイアログ", DialogType.Yes_No);
                chosen = await DialogMaker.ShowAwaitPreviousDialog(m_Dialog);

                if (chosen == ContentDialogResult.Primary)
                {
                    this.Frame.Navigate(typeof(AppSettingPage));
                }
                else if (chosen == ContentDialogResult.Secondary)
                {
                    this.Frame.Navigate(typeof(SettingSelectionPage));
                }
                m_Dialog = null;
            });
        }

        /// <summary>
        /// Reads the editor page from the frame again at run time; if the frame no longer holds
        /// one, the queries are set to null before InitialSetting runs.
        /// </summary>
        async private void USB_Action2()
        {
            await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, async () =>
            {
                JobParameterPage pJobParamPage = JobParameterFrame.Content as JobParameterPage;

                if (pJobParamPage != null)
                {
                    m_hSettingFlags.m_listQueries = await pJobParamPage.GetSaveQueries();
                }
                else
                {
                    m_hSettingFlags.m_listQueries = null;
                }
                await m_hSettingFlags.InitialSetting();
            });
        }

        /// <summary>
        /// Runs synchronously, unlike the other two callbacks, which are dispatched to the UI
        /// thread.
        /// </summary>
        private void USB_Action3()
        {
            m_hUSBFunctions.LoadSettings_NotCorrespond();
        }

        /// <summary>
        /// Handlers are removed before the navigation, and the shared job data records that it is
        /// coming from this page.
        /// </summary>
        public void OnBackRequested(object sender, Windows.UI.Core.BackRequestedEventArgs e)
        {
            //USBイベントの解除
            UnregisterEvent();
            m_hJobData.m_bFromJobParamEditPage = true;
            this.Frame.Navigate(typeof(JobParameterSettingPage));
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
        void PopulateData()
        {
            m_pJobParamPage.PopulateData();
        }

        /// <summary>
        /// Fills the graph from the editor first, because createChart builds on that data. A
        /// non-null result carries the step category at index 0 and the target text at index 1.
        /// </summary>
        public void PopulateGraph()
        {
            //（2021/03/30 change）start
            // populate job data then make a chart.
            m_pJobGraphPage.PopulateData(m_pJobParamPage.GetSpeedData(), m_pJobParamPage.GetTorqueData());
            string[] strTarget = m_pJobGraphPage.createChart();
            // Display the very target value along with the last step according to the last step category.
            if(strTarget != null)
            {
                // In case when creating a chart which was not for making flame of last step target value.
                if ((MainGrid.FindName("tbx_LastStepTarget") != null))
                {
                    // Relies on the rectangle and the label being the last two children. For
                    // example, with 5 children the label is at 4 and the rectangle at 3:
                    // RemoveAt(4) and then RemoveAt(3) remove both, and removing the higher index
                    // first keeps the lower index valid.
                    int count = MainGrid.Children.Count;
                    MainGrid.Children.RemoveAt(count - 1);
                    MainGrid.Children.RemoveAt(count - 2);
                }
                // Actual-time graphics will appear from the last step chart (TransitStepParameters Page)
                if(strTarget[0] == m_hMultiLanguage.m_dicPages["TransitStepParametersPage"]["0019"][m_hMultiLanguage.m_iCurrentLanguage])
                {
                    // Display a TextBlock for making flame of last step target value.
                    MainGrid.Children.Add(createTextBlockForLastStepFlame());
                    // Display a TextBlock includes the language-depends strings for the target value. 
                    MainGrid.Children.Add(createTextBlockForLastStep(strTarget));
                }
            }
            //（2021/03/30 change）end
        }

        //（2021/03/30 add case）start
        // Create a TextBlock including the last step Target value for displaying it on the Editpage.
        public TextBlock createTextBlockForLastStep(string[] strTarget)
        {
            // The label text is two lines: the localized title, then the target value followed by
            // the localized suffix "0046".
            TextBox tbx_temp = new TextBox();
            TextBlock tbk_temp = new TextBlock();
            String strTitle = m_hMultiLanguage.m_dicPages["TransitStepParametersPage"]["0041"][m_hMultiLanguage.m_iCurrentLanguage];
            String strLast = m_hMultiLanguage.m_dicPages["TransitStepParametersPage"]["0046"][m_hMultiLanguage.m_iCurrentLanguage];
            tbk_temp.Text = strTitle + "\r\n" + strTarget[1] + strLast;
            // Language indices 7, 8 and 10 get a height of 75 instead of 50; the code does not say
            // why.
            if (m_hMultiLanguage.m_iCurrentLanguage == 7 || m_hMultiLanguage.m_iCurrentLanguage == 8 || m_hMultiLanguage.m_iCurrentLanguage == 10)
            {
                tbk_temp.Height = 75;
            }
            else
            {
                tbk_temp.Height = 50;
            }
            tbk_temp.Width = 200;
            // PopulateGraph looks up this name to decide whether an earlier overlay must be
            // removed.
            tbk_temp.Name = "tbx_LastStepTarget";
            tbk_temp.FontSize = 18;
            tbk_temp.FontFamily = new FontFamily("Bold");
            tbk_temp.TextAlignment = TextAlignment.Left;
            tbk_temp.HorizontalAlignment = HorizontalAlignment.Left;
            // The left margin of 135 matches the rectangle's. The bottom margin of 800 sits 10
            // below the rectangle's 810, so the text lies on the white box.
            tbk_temp.Margin = new Thickness(135, 0, 0, 800);

            return tbk_temp;
        }

        // Create a Rectangle as a base of background of TextBlock including the last step Target value for displaying it on the Editpage.
        public Rectangle createTextBlockForLastStepFlame()
        {
            // A white 160 by 70 backdrop for the last-step label; it has no stroke, so only its
            // fill shows.
            Rectangle rct_temp = new Rectangle();
            rct_temp.Name = "rctagl_LastStepTargetFlame";
            rct_temp.Height = 70;
            rct_temp.Width = 160;
            rct_temp.HorizontalAlignment = HorizontalAlignment.Left;
            rct_temp.Fill = new SolidColorBrush(Colors.White);
            rct_temp.Margin = new Thickness(135, 0, 0, 810);
            return rct_temp;
        }
        //（2021/03/30 add case）end

        async private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            //dialog
            FileSavePicker savePicker = new FileSavePicker();
            // A cancelled picker returns null and nothing further happens. If the editor reports
            // unsaved changes, the export runs only after a Primary answer, and Secondary only
            // closes the dialog. Success shows dialog [39] and failure shows [40].
            savePicker.SuggestedStartLocation = PickerLocationId.Desktop;
            savePicker.FileTypeChoices.Add("Export Files", new List<string>() { ".job" });
            StorageFile file = await savePicker.PickSaveFileAsync();

            if (file != null)
            {
                //Save flow
                if (await m_pJobParamPage.CheckModified() == true)
                {
                    ContentDialogResult chosen;
                    chosen = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[38]Job parameter未保存確認ダイアログ", DialogType.Yes_No));

                    if (chosen == ContentDialogResult.Primary)
                    {
                        if (await m_pJobParamPage.ExportData(file) == true)
                        {
                            await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[39]Job parameter設定Export完了通知ダイアログ", DialogType.OneButton));
                        }
                        else
                        {
                            await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[40]Job parameter設定Export失敗通知ダイアログ", DialogType.OneButton));
                        }
                    }
                    else if (chosen == ContentDialogResult.Secondary)
                    {
                        //close dialog only
                    }
                }

                else
                {
                    if (await m_pJobParamPage.ExportData(file) == true)
                    {
                        await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[39]Job parameter設定Export完了通知ダイアログ", DialogType.OneButton));
                    }
                    else
                    {
                        await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[40]Job parameter設定Export失敗通知ダイアログ", DialogType.OneButton));
                    }
                }
            }
        }

        async private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // success starts as true, so a cancelled picker shows no error. A read exception, a
            // parse exception or a false result from PopulateData(datas) all lead to the failure
            // dialog [32].
            FileOpenPicker openpicker = new FileOpenPicker();
            openpicker.ViewMode = PickerViewMode.List;
            openpicker.SuggestedStartLocation = PickerLocationId.Desktop;
            openpicker.FileTypeFilter.Add(".job");
            Windows.Storage.StorageFile file = await openpicker.PickSingleFileAsync();
            bool success = true;

            if (file != null)
            {
                //Open flow

                try
                {
                    // Each array in the list is one row of the chosen file, handed as a whole to
                    // the editor page to fill its fields.
                    List<string[]> datas = await CSVManager.ReadFile(file);
                    success = await m_pJobParamPage.PopulateData(datas);
                }
                catch (Exception e1)
                {
                    success = false;
                }

                if (!success)
                {
                    await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, async () =>
                    {
                        await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[32]Job parameter Import失敗通知ダイアログ", DialogType.OneButton));

                    });
                }
            }
        }

        async private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //dialog
            ContentDialogResult chosen;

            //check strategy
            JobParameterPage m_pJobParamPage = JobParameterFrame.Content as JobParameterPage;

            // If the frame does not hold a JobParameterPage, nothing is saved and no dialog is
            // shown.
            if (m_pJobParamPage != null)
            {
                // A step strategy that fails the check stops the save before SaveData is called,
                // and dialog [77] is shown instead.
                if (!m_pJobParamPage.GetStepStrategy())
                {
                    //dialogを表示(コミットする場合は不正です)
                    chosen = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[77]Job parameter保存失敗通知ダイアログ", DialogType.OneButton));
                    return;
                }
                else if (await m_pJobParamPage.SaveData() == false)
                {
                    //dialog Job parameter保存失敗
                    chosen = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[42]Job parameter保存失敗通知ダイアログ", DialogType.OneButton));
                }
                else
                {
                    //reading data
                    //constructing screen components to make sure there is no data manipulation error
                    m_hJobData.JobListReadQuery();
                    // After a successful save the job list is read again and the editor is
                    // refilled from it, so the screen shows what was stored rather than what was
                    // typed. The modified flag on the shared job data is then set.
                    m_pJobParamPage.PopulateData();

                    m_hJobData.m_bJobParameterDataModified = true;

                    chosen = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[41]Job parameter保存完了通知ダイアログ", DialogType.OneButton));
                }
            }
        }

        /// <summary>
        /// Discards the edits on screen by reading the stored job list again and refilling the
        /// editor from it.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            //reading data
            m_hJobData.JobListReadQuery();
            //PopulateData in case failed
            PopulateData();
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Checks the new page size against the scroll viewer each time the size changes.
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }
    }
}
