/*
 * Shows the detail of one selected tightening record. On load it finds the panel at the tapped
 * position and shows its job ID and a pass or fail text. It then reads the stored torque, speed
 * and angle sample blobs from the database and turns them into angle-based and time-based series
 * for a TorqueChartPage hosted in ChartFrame. The decoded sample lists stay in fields so the
 * export button can later write them to a CSV file. Disconnecting the device or pressing back
 * returns to the status list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml;
using ECToolLibrary;
using ECToolManager.Codes;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using System.Collections.ObjectModel;
using Windows.UI.Xaml.Media;
using Windows.UI.Core;


namespace ECToolManager.Pages
{
    public sealed partial class StatusDetail2Page : Page
    {
        private ECToolDeviceManager m_hDeviceManager;
        public ECToolPanel m_pPanel;
        MultiLanguageSupporter m_hMultiLanguage;
        /// <summary>
        /// Instance held for access from other code; PopulateChart below does not fill it.
        /// </summary>
        public ECToolSensorTransitionData m_CurrentSensorTransitionData = new ECToolSensorTransitionData();
        /// <summary>
        /// Filled by PopulateChart and read again by btnExport_Click, so export writes whatever the
        /// last chart load decoded.
        /// </summary>
        List<Double> m_listTorque = new List<Double>();
        List<Double> m_listAngle = new List<Double>();
        List<Double> m_listSpeed = new List<Double>();
        UInt32 m_uSamplingPeriod;
        /// <summary>
        /// Caps how many 2-byte samples are taken from each blob, e.g. 50 samples reads at most 100
        /// bytes even if the blob is longer.
        /// </summary>
        int m_iTotalSumplingCount = 0;  //for removing unexpected value
        // PopulateChart が作り、TorqueChartPage に渡すグラフ
        TorqueChartManager2_Angle m_ChartManager_Angle;
        TorqueChartManager2_Time m_ChartManager_Time;

        /// <summary>
        /// BackRequested is subscribed per page instance, and the Unloaded handler removes it
        /// together with the device disconnect handler so neither outlives the page.
        /// </summary>
        public StatusDetail2Page()
        {
            this.InitializeComponent();
            m_hDeviceManager = ECToolDeviceManager.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            Loaded += OnFormLoaded;
            SystemNavigationManager.GetForCurrentView().BackRequested += OnBackRequested;
            Unloaded += (sender, e) =>
            {
                SystemNavigationManager.GetForCurrentView().BackRequested -= OnBackRequested;
                if (m_pPanel != null) m_pPanel.m_pDevice.DisconnectEvent -= OnDisconnectEvent;
            };
        }

        /// <summary>
        /// Only the first panel whose position equals the tapped panel number is used; if none
        /// matches, no data is shown and ChartFrame stays empty.
        /// </summary>
        private void OnFormLoaded(Object sender, RoutedEventArgs e)
        {
            foreach (var panel in m_hDeviceManager.m_listPanelData)
            {
                if (panel.m_iPosition == m_hDeviceManager.m_iCurrentTappedPanelNum)
                {
                    // SetPanel must run before the chart page is created, because it builds the
                    // two chart managers that are copied into that page right after navigation.
                    SetPanel(panel);

                    //////////////////////////////////  Select Default chart  //////////////
                    ChartFrame.Navigate(typeof(TorqueChartPage), null);
                    ((TorqueChartPage)ChartFrame.Content).m_ChartManager_Angle = m_ChartManager_Angle;
                    ((TorqueChartPage)ChartFrame.Content).m_ChartManager_Time = m_ChartManager_Time;
                    break;
                }
            }
        }

        private void SetPanel(ECToolPanel IN_pPanel)
        {
            m_pPanel = IN_pPanel;

            // The handler is added each time a panel is set and removed when the page unloads.
            m_pPanel.m_pDevice.DisconnectEvent += OnDisconnectEvent;


            // The localization key is the last part of the type's full name, e.g.
            // "ECToolManager.Pages.StatusDetail2Page" gives "StatusDetail2Page"; each row holds
            // one string per language, indexed by m_iCurrentLanguage.
            Dictionary<String, String[]> dicRow = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];

            ECToolTighteningData selectedTightening = m_pPanel.m_pDevice.m_pSelectedTighteningData;

            JobIDtext.Text = selectedTightening.m_uJobID.ToString();

            UInt32 uResultStatus = selectedTightening.m_uFinalStatusResult;
            // A final status of 0 shows row "0015" in the default colour; any nonzero status shows
            // row "0016" in red.
            if (uResultStatus == 0)
            {
                
                    TighteChecktext.Text = dicRow["0015"][m_hMultiLanguage.m_iCurrentLanguage];
                
            }
            else
            {
                
                    TighteChecktext.Text = dicRow["0016"][m_hMultiLanguage.m_iCurrentLanguage];
                
                TighteChecktext.Foreground = new SolidColorBrush(Windows.UI.Colors.Red);
            }

            PopulateChart();
        }

        private void PopulateChart()
        {            
            // Fresh managers are created on every call and kept in both the locals and the fields
            // that OnFormLoaded hands to the chart page.
            TorqueChartManager2_Angle torqueChartManager_angle = m_ChartManager_Angle = new TorqueChartManager2_Angle();
            TorqueChartManager2_Time torqueChartManager_time = m_ChartManager_Time = new TorqueChartManager2_Time();
            torqueChartManager_angle.GraphDataClear();
            torqueChartManager_time.GraphDataClear();

            byte[] torqueArray = null;
            byte[] speedArray = null;
            byte[] angleArray = null;

            // Clear List
            m_listTorque.Clear();
            m_listAngle.Clear();
            m_listSpeed.Clear();

            uint uDeviceID = m_pPanel.m_pDevice.m_uDeviceID;
            uint uTighteningID = m_pPanel.m_pDevice.m_pSelectedTighteningData.m_uTighteningID;
            uint uDataID = m_pPanel.m_pDevice.m_pSelectedTighteningData.m_uId;
            // The record is found by device ID, tightening ID and data ID, and only the first
            // returned row is read.
            string strQuery = 
                $"SELECT * FROM `t_sensor_transition_data` WHERE `DEVICE_ID`= '{uDeviceID}' " +
                $"and `TIGHTENING_ID` = '{uTighteningID}' " +
                $"AND `DATA_ID` = '{uDataID}';";

            DBManager dbManager = 
                new DBManager { m_strDeviceID = uDeviceID.ToString(),
                                m_strControllerID = m_hDeviceManager.m_uApp_ControllerID.ToString() };
            
            DBManager.QueryResult result = dbManager.DoTighteningQuery(strQuery);
            // If no row comes back, all three arrays stay null so each series takes its fallback
            // below, and the sampling period and count keep their previous values (0 on a new
            // page).
            if (result.QueryReader.Read())
            {
                speedArray = result.QueryReader["SPEED_DATA"] as byte[];
                angleArray = result.QueryReader["ANGLE_DATA"] as byte[];
                torqueArray = result.QueryReader["TORQUE_DATA"] as byte[];
                m_uSamplingPeriod = UInt32.Parse(result.QueryReader["SAMPLING_PERIOD"].ToString());
                m_iTotalSumplingCount = Int32.Parse(result.QueryReader["TOTAL_SAMPLING_COUNT"].ToString());
            }

            
            if (torqueArray != null)
            {
                if (torqueArray.Count() > 0)
                {
                    // Each sample is a 16-bit value in two bytes, read in the platform byte order.
                    // Example: count 3 with an 8-byte blob gives len 6 and reads offsets 0, 2 and
                    // 4. Torque is divided by 100, so raw 1234 becomes 12.34.
                    int len = m_iTotalSumplingCount * 2;
                    if (len > torqueArray.Count()) len = torqueArray.Count();

                    for (int i = 0; i < len; i += 2)
                        m_listTorque.Add(BitConverter.ToUInt16(torqueArray, i) / 100.0);
                }
                else
                    m_listTorque.Add(0);
            }
            else
                m_listTorque.Add(0);

            

            // A missing or empty torque or speed blob leaves a single 0 sample, so the time chart
            // still gets one point.
            if (speedArray != null)
            {
                if (speedArray.Count() > 0)
                {
                    int len = m_iTotalSumplingCount * 2;
                    if (len > speedArray.Count()) len = speedArray.Count();

                    // Speed values are stored as read, with no scaling.
                    for (int i = 0; i < len; i += 2)
                        m_listSpeed.Add(BitConverter.ToUInt16(speedArray, i));
                }
                else
                    m_listSpeed.Add(0);
            }
            else
                m_listSpeed.Add(0);

            // Unlike torque and speed, a missing or empty angle blob leaves m_listAngle empty and
            // disables the angle toggle, so both angle-based series come out empty.
            if (angleArray != null)
            {
                if (angleArray.Count() > 0)
                {
                    int len = m_iTotalSumplingCount * 2;
                    if (len > angleArray.Count()) len = angleArray.Count();

                    for (int i = 0; i < len; i += 2)
                    {
                        // Raw angle values are steps in tenths of a degree and are summed into a
                        // running total. Example: raw 0, 15, 20 gives 0, 1.5, 3.5.
                        int value = BitConverter.ToUInt16(angleArray, i);
                        double dAngle = value == 0 ? 0 : value / 10.0;

                        // i is a byte offset, so this skips only the first sample. Rounding to one
                        // decimal keeps floating-point error from building up over the running
                        // sum.
                        if (0 < i)
                            dAngle = Math.Round((m_listAngle[m_listAngle.Count - 1] + dAngle), 1);

                        m_listAngle.Add(dAngle);
                    }
                }
                else
                    toggleAngle.IsEnabled = false;
            }
            else
                toggleAngle.IsEnabled = false;

            // The time axis value of sample i is i * period / 1000, e.g. a period of 500 gives 0,
            // 0.5, 1.0.
            Double dTime = m_uSamplingPeriod / 1000.0;
            Collection<GraphData5> listSpeed_XAngle = new Collection<GraphData5>();
            Collection<GraphData5> listTorque_XAngle = new Collection<GraphData5>();
            Collection<GraphData5> listSpeed_XTime = new Collection<GraphData5>();
            Collection<GraphData5> listTorque_XTime = new Collection<GraphData5>();
            // The loop runs to the longest list, and each series only gets points where its lists
            // have that index, so the four series can differ in length.
            int iMaxCount = Math.Max(Math.Max(m_listAngle.Count, m_listSpeed.Count), m_listTorque.Count);
            for (int i = 0; i < iMaxCount; i++)
            {
                if (m_listAngle.Count > i && m_listSpeed.Count > i)
                    listSpeed_XAngle.Add(new GraphData5(m_listAngle[i], m_listSpeed[i]));
                if (m_listAngle.Count > i && m_listTorque.Count > i)
                    listTorque_XAngle.Add(new GraphData5(m_listAngle[i], m_listTorque[i]));
                if (m_listSpeed.Count > i)
                    listSpeed_XTime.Add(new GraphData5((dTime * i), m_listSpeed[i]));
                if (m_listTorque.Count > i)
                    listTorque_XTime.Add(new GraphData5((dTime * i), m_listTorque[i]));
            }

            // The series are assigned through static properties on the manager types, not on the
            // instances created at the top of this method.
            TorqueChartManager2_Angle.GetSetListSpeed_XAngle = listSpeed_XAngle;
            TorqueChartManager2_Angle.GetSetListTorque_XAngle = listTorque_XAngle;
            TorqueChartManager2_Time.GetSetListSpeed_XTime = listSpeed_XTime;
            TorqueChartManager2_Time.GetSetListTorque_XTime = listTorque_XTime;
        }

        // Function definition for Disconnectevent
        private async void OnDisconnectEvent(Object o, DisconnectEventArgs e)
        {
            // Navigation is run through the page's dispatcher so Frame.Navigate happens on the UI
            // thread whichever thread raised the event.
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                Frame.Navigate(typeof(StatusListPage));
            });
        }

        private void OnBackRequested(object sender, Windows.UI.Core.BackRequestedEventArgs e)
        {
            // Opens a new StatusListPage instead of calling GoBack, and only when the frame has
            // back history; e.Handled is left unchanged.
            if (this.Frame.CanGoBack)
            {
                this.Frame.Navigate(typeof(StatusListPage));
            }
        }

        /// <summary>
        /// Each item uses its default ToString, so number formatting follows the current culture.
        /// </summary>
        public List<string> uintToStringList(List<uint> list)
        {
            List<string> stringList = new List<string>();
            foreach (var item in list)
            {
                stringList.Add(item.ToString());
            }
            return stringList;
        }

        public List<string> DoubleToStringList( List<double> list)
        {
            List<string> stringList = new List<string>();
            foreach (var item in list)
            {
                stringList.Add(item.ToString());
            }
            return stringList;
        }


        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            List<string> trquelist;
            List<string> anglelist;
            List<string> speedlist;
            // The button stays disabled until the export dialog is shown or the picker is
            // cancelled, which blocks repeated exports.
            btnExport.IsEnabled = false;


            speedlist = DoubleToStringList(m_listSpeed);

            anglelist = DoubleToStringList(m_listAngle);

            trquelist = DoubleToStringList(m_listTorque);

            UInt32 uSamplingPeriod = m_uSamplingPeriod;
            Double dTime = uSamplingPeriod / 1000.0;
            int iMaxcount = Math.Max(Math.Max(speedlist.Count, anglelist.Count), trquelist.Count);

            // Pads the shorter lists with "0" up to the longest length. Example: lengths 3, 0, 3
            // give iMaxcount 3, and the empty angle list gains entries at i = 1, 2 and 3 to reach
            // 3.
            for (int i = 0; i <= iMaxcount; i++)
            {
                if (speedlist.Count < i)
                    speedlist.Add("0");

                if (anglelist.Count < i)
                    anglelist.Add("0");

                if (trquelist.Count < i)
                    trquelist.Add("0");
            }

            // The picker offers only the .csv type. A null file means the user cancelled, which
            // only re-enables the button.
            FileSavePicker savePicker = new FileSavePicker();
            savePicker.SuggestedStartLocation = PickerLocationId.ComputerFolder;
            savePicker.FileTypeChoices.Add("Export Files", new List<string>() { ".csv" });
            StorageFile file = await savePicker.PickSaveFileAsync();
            if (file != null)
            {
               
                await Dispatcher.RunAsync(
                    CoreDispatcherPriority.Normal,
                    async () =>
                    {
                        bool bResult = true;
                        // Each step's result is ANDed into bResult, and the flush runs before the
                        // header so the header starts the content.
                        Boolean bCSVSaved = await CSVManager.FlushFile(file);
                        bResult &= bCSVSaved;

                        Dictionary<String, String[]> dicRow = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];

                        String strArg1 = "";
                        String strArg2 = "";
                        String strArg3 = "";
                        String strArg4 = "";

                        // The header columns are time, torque, angle and speed, each with its unit
                        // appended to the localized label.
                        strArg1 = dicRow["0008"][m_hMultiLanguage.m_iCurrentLanguage] + "[ms]";
                        strArg2 = dicRow["0010"][m_hMultiLanguage.m_iCurrentLanguage] + "[Nm]";
                        strArg3 = dicRow["0009"][m_hMultiLanguage.m_iCurrentLanguage] + "[deg]";
                        strArg4 = dicRow["0013"][m_hMultiLanguage.m_iCurrentLanguage] + "[min-1]";

                        // Add header
                        bCSVSaved = await CSVManager.WriteLine(file, new String[] { strArg1, strArg2, strArg3, strArg4 });
                        bResult &= bCSVSaved;

                        String strCSVData = "";

                        // Each row puts the sample time first, concatenated in front of the format
                        // string, then torque, angle and speed joined by commas. All rows are
                        // built in memory and appended in one call.
                        for (int i = 0; i < iMaxcount; i++)
                        {
                            strCSVData = strCSVData + string.Format((double)dTime * i+ ",{0},{1},{2}\n", trquelist[i], anglelist[i],speedlist[i]);
                        }

                        try
                        {
                            await Windows.Storage.FileIO.AppendTextAsync(file, strCSVData, UnicodeEncoding.Utf8);
                            // bResult is set from the append alone, so only this step decides
                            // which dialog is shown.
                            bResult = true;
                        }
                        catch (Exception)
                        {
                            bResult = false;
                        }

                        if (bResult)
                            await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[52]トルクデータExport完了通知ダイアログ", DialogType.Normal));
                        else
                            await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[53]トルクデータExport失敗通知ダイアログ", DialogType.Normal));

                        // Re-enabled inside the dispatcher callback, after the dialog has been
                        // awaited.
                        btnExport.IsEnabled = true;
                    });
            }
            else
                btnExport.IsEnabled = true;
        }

        /// <summary>
        /// Clicking a toggle flips its own state, so both are set explicitly to keep exactly one of
        /// time or angle checked. The chart page in ChartFrame is then switched to match.
        /// </summary>
        private void toggleTime_Clicked(object sender, RoutedEventArgs e)
        {
            toggleTime.IsChecked = true;
            toggleAngle.IsChecked = false;

            ((TorqueChartPage)ChartFrame.Content).SwitchToTime();

        }

        private void toggleAngle_Clicked(object sender, RoutedEventArgs e)
        {
            toggleTime.IsChecked = false;
            toggleAngle.IsChecked = true;

            ((TorqueChartPage)ChartFrame.Content).SwitchToAngle();
        }

        /// <summary>
        /// Switches to the status detail view of the same tightening through a new page navigation.
        /// </summary>
        private void toggleStatus_Click(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(StatusDetailPage));
        }

        private void toggleTorque_Click(object sender, RoutedEventArgs e)
        {
            // Forces the torque toggle back on, so a second click cannot leave it unchecked while
            // this page is shown.
            toggleTorque.IsChecked = true;
        }

        private void NavigateToStatusList()
        {
            Frame.Navigate(typeof(StatusListPage));
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The new page size decides whether scrollViewer shows its scroll bar.
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }
    }
}
