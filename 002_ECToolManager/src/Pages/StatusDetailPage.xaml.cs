/*
 * Shows the tightening history of the device whose panel was last tapped, keeps it current as the
 * device reports new data, and exports it to CSV. On load the page finds that panel in the
 * singleton device manager, subscribes four device events and fills lvJob. OnFormUnloaded removes
 * the same handlers. PopulateData rebuilds m_listJobData newest first on the UI thread. Selecting
 * a row stores it in m_SelectionJob and m_DispTightening and pushes it into whichever page
 * DetailFrame currently shows. Transit-data events rewrite at most one status cell of the list in
 * place, and the export button writes every record of the device's list, newest first, to a file
 * the user picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Popups; 
using Windows.UI.Core;
using Windows.UI.Text;
using Windows.Storage;

using ECToolLibrary;
using ECToolManager.Codes;
using Windows.Storage.Pickers;



namespace ECToolManager.Pages
{
    /// <summary>
    /// StatusDetailPage 
    /// 
    /// </summary>
    public sealed partial class StatusDetailPage : Page
    {
        //DeviceManager参照用フィールド
        private ECToolDeviceManager m_hDeviceManager;

        // ECToolDevice
        public ECToolPanel m_pCurrentPanel;

        // ロードする締付履歴データリスト
        public List<lvJobData> m_listJobData;

        // 表示する締付履歴データオブジェクト
        public lvJobData m_SelectionJob;
        /// <summary>
        /// Record currently pushed into the tightening detail page; PopulateTighteningData sets it
        /// from the selected row, and DetailFrame_Navigated reads it.
        /// </summary>
        public ECToolTighteningData m_DispTightening;

        /// <summary>
        /// Localized texts, looked up by page name, then text key, then the index
        /// m_iCurrentLanguage.
        /// </summary>
        MultiLanguageSupporter m_hMultiLanguage;

        // トレースコントロールフラグ
        public bool m_bTraceOn;

        /// <summary>
        /// Takes both singletons once. m_listJobData is created here and reused by every
        /// PopulateData call, so the ListView and the graph page are always handed the same list
        /// instance. BackRequested is attached here rather than on load, and OnFormUnloaded
        /// detaches it.
        /// </summary>
        public StatusDetailPage()
        {
            this.InitializeComponent();
            m_hDeviceManager = ECToolDeviceManager.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            m_listJobData = new List<lvJobData>();
            Loaded += OnFormLoaded;
            SystemNavigationManager.GetForCurrentView().BackRequested += OnBackRequested;
            Unloaded += OnFormUnloaded;
        }

        /// <summary>
        /// 画面を離れるとき、戻るボタンと ECToolDevice のコールバックを外す
        /// </summary>
        private void OnFormUnloaded(object sender, RoutedEventArgs e)
        {
            SystemNavigationManager.GetForCurrentView().BackRequested -= OnBackRequested;
            // m_pCurrentPanel stays null when no panel matched on load, and in that case no device
            // handlers were added.
            if (m_pCurrentPanel != null)
            {
                // Removing exactly the four handlers added in OnFormLoaded stops the device, which
                // the singleton manager still holds, from calling into this page after it has left
                // the screen.
                m_pCurrentPanel.m_pDevice.TighteningDataReceivedEvent -= OnTighteningDataReceived;
                m_pCurrentPanel.m_pDevice.WarningStateReceivedEvent -= OnWarningStateDataReceived;
                m_pCurrentPanel.m_pDevice.TransitionDataReadEvent -= OnTransitDataReadEvent;
                m_pCurrentPanel.m_pDevice.DisconnectEvent -= OnDisconnectEvent;
            }
        }

        /// <summary>
        /// ページが読み込まれた直後のイベント
        /// 
        /// 締付履歴情報データをコントロールにセットする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            // Kept disabled until a selected row or a transit-data event shows that a torque graph
            // can be opened (isTrqGraphOpenCheck).
            toggleTorque.IsEnabled = false;

            // ECToolDeviceオブジェクト設定
            foreach (ECToolPanel iterPanel in m_hDeviceManager.m_listPanelData)
            {
                // The first panel whose position equals the tapped panel number wins. If none
                // matches, m_pCurrentPanel keeps its previous value, which is null on a fresh
                // page, and the rest of the setup is skipped.
                if (iterPanel.m_iPosition == this.m_hDeviceManager.m_iCurrentTappedPanelNum)
                {
                    m_pCurrentPanel = iterPanel;
                    break;
                }
            }

            // ECToolDeviceのコールバック登録
            if (m_pCurrentPanel != null)
            {
                // Handlers are added on every load of this page and removed in OnFormUnloaded.
                m_pCurrentPanel.m_pDevice.TighteningDataReceivedEvent += OnTighteningDataReceived;
                m_pCurrentPanel.m_pDevice.WarningStateReceivedEvent += OnWarningStateDataReceived;
                m_pCurrentPanel.m_pDevice.TransitionDataReadEvent += OnTransitDataReadEvent;
                m_pCurrentPanel.m_pDevice.DisconnectEvent += OnDisconnectEvent;

                // m_bTraceOn is only written in toggleTrace_Toggled. So this first PopulateData
                // reads device data, but fills the controls only if that handler has already
                // turned tracing on. Setting toggleTrace.IsOn below raises the handler when the
                // switch was off, and the handler refreshes again.
                LoadData();

                // Starts with the detail view; m_DispTightening is filled later, by the row
                // selection that PopulateData makes.
                DetailFrame.Navigate(typeof(StatusDetail_TighteningPage));

                // StatusDetail1PageとStatusDetail2Pageの差異によりコネクションの状態が初期化されないため、
                // StatusDetail1Pageへの遷移毎に選択項目を初期化する
                m_pCurrentPanel.m_pDevice.m_pSelectedTighteningData = null;

                // Traceコントロールを表示する
                toggleTrace.IsOn = true;

                // 「初期画面」ボタン、「ｸﾞﾗﾌ」ボタンを非選択にする。
                toggleShowGraph.IsChecked = false;
                // Matches the frame content chosen above, so the pair of toggle buttons shows that
                // the detail view is active.
                toggleShowDetail.IsChecked = true;
            }
        }

        /// <summary>
        /// データロード
        /// 
        /// </summary>
        private void LoadData()
        {
            // Used only for the initial load; later refreshes call PopulateData directly from
            // device events and the trace switch.
            this.PopulateData();
        }

        /// <summary>
        /// システムバックボタンが押下された時の処理
        /// 
        /// 画面を戻る
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBackRequested(object sender, Windows.UI.Core.BackRequestedEventArgs e)
        {
            // Goes to the status list by a fresh navigation rather than through the frame's back
            // stack.
            this.Frame.Navigate(typeof(StatusListPage));
        }

        /// <summary>
        /// 切断イベント
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        async private void OnDisconnectEvent(Object o, DisconnectEventArgs e)
        {
            // The dispatcher runs the navigation on the UI thread, whatever thread raised the
            // event. Leaving the page raises Unloaded, which removes the device handlers.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // 画面遷移
                this.Frame.Navigate(typeof(StatusListPage));
            });
        }

        /// <summary>
        /// 締付結果通知イベント
        /// 
        /// イベントが発生したら、リストを取得し、画面を更新する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTighteningDataReceived(object sender, ECToolTighteningDataResultEventArgs e)
        {
            // PopulateData rereads the device list and does its own dispatching, so this handler
            // needs no UI-thread switch.
            this.PopulateData();
        }

        /// <summary>
        /// 警告状態データ受信
        /// 
        /// 呼び出しを受けて親列挙内の処理に移行する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWarningStateDataReceived(object sender, WarningStateEventArgs e)
        {
            // PopulateWarningState dispatches to the UI thread itself.
            this.PopulateWarningState();
        }

        /// <summary>
        /// 推定締結力データ選択
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async private void OnTransitDataReadEvent(object sender, TransitionDataReadEventArgs e)
        {
            // プロパティの取得
            var pLanguageDic = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
                // The text dictionary above is picked by class name: the default ToString gives
                // the full type name, and its third dot-separated part is the page name. The list
                // and the visual tree are only touched inside this dispatched block.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    // count ends as the list position of the record whose tightening ID matches
                    // the event. If none matches, it equals m_listJobData.Count.
                    int count = 0;
                    foreach (lvJobData iter in m_listJobData)
                    {
                        if (iter.Data.m_uTighteningID.Equals(e.m_uTightening_ID))
                        {
                            // Only state 1 makes the torque graph openable, the same rule
                            // lvJobData applies to m_iTransitDataStatus.
                            if (e.m_iState == 1)
                            {
                                iter.isTrqGraphOpenCheck = true;
                            }
                            else
                            {
                                iter.isTrqGraphOpenCheck = false;
                            }

                            // Enables the button only when the updated record is the row currently
                            // selected; this block never disables it.
                            if (iter.No == this.m_SelectionJob.No && iter.isTrqGraphOpenCheck)
                            {
                                this.toggleTorque.IsEnabled = true;
                            }

                            break;
                        }
                        count++;
                    }

                    //Visualのサブツリー取得
                    Queue<DependencyObject> stackPanels = new Queue<DependencyObject>();
                    // Walks lvJob's visual tree breadth first, counting TextBlocks in j, to reach
                    // the one that shows the status of the matched row.
                    stackPanels.Enqueue(lvJob); //ListViewからツリーを取得する

                    int j = 0;
                    while (stackPanels.Count > 0)
                    {
                        //Count + ヘッダ + アイテム＋　結果(表示している部分のみ）で
                        DependencyObject thisNode = stackPanels.Dequeue();
                        if (thisNode is TextBlock)
                        {
                            // The target index treats the TextBlocks as rows of four, with one row
                            // ahead of the items, and takes the fourth TextBlock of row count+1.
                            // For count = 0 it is TextBlock 7; for count = 2 it is TextBlock 15.
                            if (j == (count + 1) * 4 + 3)
                            {
                                // State values outside 0 to 3 leave the text and colour unchanged.
                                switch (e.m_iState)
                                {
                                    case 0: ((TextBlock)thisNode).Text = pLanguageDic["0037"][m_hMultiLanguage.m_iCurrentLanguage]; ((TextBlock)thisNode).Foreground = new SolidColorBrush(Windows.UI.Colors.Black); break;//0037=なし
                                    case 1: ((TextBlock)thisNode).Text = pLanguageDic["0038"][m_hMultiLanguage.m_iCurrentLanguage]; ((TextBlock)thisNode).Foreground = new SolidColorBrush(Windows.UI.Colors.Black); break;//0038=遷移中
                                    case 2: ((TextBlock)thisNode).Text = pLanguageDic["0039"][m_hMultiLanguage.m_iCurrentLanguage]; ((TextBlock)thisNode).Foreground = new SolidColorBrush(Windows.UI.Colors.Red); break;//0039=成功
                                    case 3: ((TextBlock)thisNode).Text = pLanguageDic["0040"][m_hMultiLanguage.m_iCurrentLanguage]; ((TextBlock)thisNode).Foreground = new SolidColorBrush(Windows.UI.Colors.Red); break;//0040=エラー
                                }
                                // This break leaves the while loop, not just the switch, so each
                                // event changes at most one TextBlock.
                                break;
                            }
                            j += 1;
                        }

                        // Children are queued after their parent has been examined, which gives
                        // the breadth-first order the index formula counts in.
                        int childrensCount = VisualTreeHelper.GetChildrenCount(thisNode);
                        for (int i = 0; i < childrensCount; i++)
                        {
                            stackPanels.Enqueue(VisualTreeHelper.GetChild(thisNode, i));
                        }
                    }
                });
        }


        /// <summary>
        /// 一覧出力処理
        ///  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async private void btnJobHistoryExport_Click(object sender, RoutedEventArgs e)
        {
            // プロパティの取得
            var pLanguageDic = m_hMultiLanguage.m_dicPages["TransitTighteningResultPage"];
            // Transit-field texts come from the TransitTighteningResultPage dictionary; the pass
            // and fail texts come from this page's own dictionary.
            var pLanguageDic2 = m_hMultiLanguage.m_dicPages["StatusDetailPage"];
            string strRet = "";

            // 締付履歴CSV形式出力
            var savePicker = new Windows.Storage.Pickers.FileSavePicker();
            // Only the .csv type is offered, so the picked file always carries that extension
            // choice.
            savePicker.SuggestedStartLocation = PickerLocationId.ComputerFolder;
            savePicker.FileTypeChoices.Add("Export Files", new List<string>() { ".csv" });

            // The result is null when the user cancels, and then nothing is written and no dialog
            // is shown.
            StorageFile file = await savePicker.PickSaveFileAsync();

            if (file != null)
            {
                // Each awaited CSV step is combined with &=. One failure makes the result false,
                // while the later steps still run.
                bool bResult = true;

                // View情報取得が遅くなるので、Async-Awaitを使用して非同期で処理を行う。
                await ((Func<Task>)(async () =>
                {
                    // ファイルへの書き込み非同期処理を行う
                    bResult &= await CSVManager.FlushFile(file);

                    // ヘッダ部作成
                    List<string> listColumn = new List<string>();
                    // listWriteData collects one comma-joined line per record. listRow holds the
                    // cells of the record being built and is cleared after each one.
                    List<string> listWriteData = new List<string>();
                    List<string> listRow = new List<string>();

                    // The common part of the header has 27 columns, matching the 27 cells written
                    // per record before its transit entries.
                    listColumn.Add(String.Format("NO,TIME_STAMP,TIGHTENING_ID,DEVICE_ID,DEVICE_DESCRIPTION1,DEVICE_DESCRIPTION2,PROCESS_ID,VEHICLE_ID_NUMBER," +
                                                                "SEQUENCE_ID, SEQUENCE_DESCRIPTION, JOB_ID, JOB_DESCRIPTION, PROGRESS_COUNTER_NOW, PROGRESS_COUNTER_TOTAL," +
                                                                "FINAL_STATUS_RESULT, FINAL_STATUS_TORQUE, FINAL_STATUS_ANGLE, FINAL_STATUS_ALLTIME," +
                                                                "STEPCMN_INTEGRATION_TM_LOWER_ERR, STEPCMN_INTEGRATION_TM_UPPER_ERR, STEPCMN_INTEGRATION_AGL_LOWER_ERR, STEPCMN_INTEGRATION_AGL_UPPER_ERR," +
                                                                "STEPCMN_INTEGRATION_AGL_TRQ_THRESHOLD, STEPCMN_INTEGRATION_AGL_LOWER, STEPCMN_INTEGRATION_AGL_UPPER, STEPCMN_INTEGRATION_TM_LOWER," +
                                                                "STEPCMN_INTEGRATION_TM_UPPER"));

                    // Each step adds 5+5+5+5+5+2 = 27 header columns for steps 1 to 6. That is the
                    // same count of cells a transit entry adds below when its motor direction is 0
                    // or 1.
                    for (int j = 1; j <= 6; j++)
                    {
                        listColumn.Add(String.Format(
                            "TRANSIT_STEP_CTRL{0},TRANSIT_SLOWDOWN_CTRL{0},TRANSIT_STEP_WAIT{0},TRANSIT_SOFT_START{0},TRANSIT_STEP_SWITCHING{0}",
                            j));
                        listColumn.Add(String.Format(
                            "TRANSIT_MOTOR_DIRECTION{0},TRANSIT_WAIT{0},TRANSIT_COMPLETION_CONDITION{0},TRANSIT_TIME_LOWER_ERR{0},TRANSIT_TIME_UPPER_ERR{0}",
                            j));
                        listColumn.Add(String.Format(
                            "TRANSIT_ANGLE_LOWER_ERR{0},TRANSIT_ANGLE_UPPER_ERR{0},TRANSIT_TORQUE_LOWER_ERR{0},TRANSIT_TORQUE_UPPER_ERR{0},TRANSIT_SPEED{0}",
                            j));
                        listColumn.Add(String.Format(
                            "TRANSIT_SOFTSTART_TIME{0},TRANSIT_SLOWDOWN_START_TRQ{0},TRANSIT_TORQUE_THRESHOLD{0},TRANSIT_ANGLE_THRESHOLD{0},TRANSIT_TIME_THRESHOLD{0}",
                            j));
                        listColumn.Add(String.Format(
                            "TRANSIT_WAIT_TIME{0},TRANSIT_TORQUE_LOWER{0},TRANSIT_TORQUE_UPPER{0},TRANSIT_DIRECTION_TRQ_LOWER{0},TRANSIT_DIRECTION_TRQ_UPPER{0}",
                            j));
                        listColumn.Add(String.Format(
                            "TRANSIT_TIME_THRESHOLD_LOWER{0},TRANSIT_TIME_THRESHOLD_UPPER{0}",
                            j));
                    }

                    // The header is written before any row is prepared, so a failed header write
                    // already makes bResult false.
                    bResult &= await CSVManager.WriteLine(file, listColumn.ToArray());
                    
                    List<ECToolTighteningData> dataList = new List<ECToolTighteningData>();
                    // rowCount starts at the record count and falls by one per row, so the newest
                    // record, which is first in dataList, gets the highest number. With records A,
                    // B, C the file holds C as 3, B as 2 and A as 1, the same No values
                    // PopulateData gives the list rows.
                    int rowCount = m_pCurrentPanel.m_pDevice.m_listTighteningData.Count;
                    for (int i = 0; i < m_pCurrentPanel.m_pDevice.m_listTighteningData.Count; i++)
                    {
                        // Inserting each record at the front reverses the device list, so rows are
                        // written newest first, as in lvJob.
                        dataList.Insert(0, this.m_pCurrentPanel.m_pDevice.m_listTighteningData[i]);
                    }

                    foreach (ECToolTighteningData data in dataList)
                    {
                        string strSeqID = "";

                        // The semi-auto ID is tested first. Then 1 to 65534 is written as a
                        // number, and anything else, including 0, is written empty.
                        if (data.m_uSequenceID == ECToolDevice.c_uSemiAutoID)
                        {
                            strSeqID = "semi";
                        }
                        else if(data.m_uSequenceID > 0 && data.m_uSequenceID < 65535)
                        {
                            strSeqID = data.m_uSequenceID.ToString();
                        }
                        else
                        {
                            strSeqID = "";
                        }

                        // CSV出力用データ作成
                        listRow.Add(rowCount.ToString());
                        // The cells below follow the header order column by column.
                        listRow.Add(data.m_strTimeStamp);
                        listRow.Add(data.m_uTighteningID.ToString());
                        listRow.Add(data.m_uDeviceID.ToString());
                        listRow.Add(data.m_strDeviceDescription1);
                        listRow.Add(data.m_strDeviceDescription2);
                        listRow.Add(data.m_strProcessID);
                        listRow.Add(data.m_strVehicleIDNumber);

                        listRow.Add(strSeqID);

                        listRow.Add(data.m_strSequenceDescription);
                        listRow.Add(data.m_uJobID.ToString());
                        listRow.Add(data.m_strJobDescription);                        
                        listRow.Add(data.m_uProgressCounterNow.ToString());
                        listRow.Add(data.m_uProgressCounterTotal.ToString());

                        // コードを変換して出力
                        if (data.m_uFinalStatusResult == 0){
                            // Final status 0 writes text key 0035 and any other value writes 0036,
                            // the same keys lvJobData uses for TighteningResult.
                            listRow.Add(pLanguageDic2["0035"][m_hMultiLanguage.m_iCurrentLanguage]);
                        }else{
                            listRow.Add(pLanguageDic2["0036"][m_hMultiLanguage.m_iCurrentLanguage]);
                        }

                        listRow.Add(data.m_dFinalStatusTorque.ToString());
                        listRow.Add(data.m_dFinalStatusAngle.ToString());
                        listRow.Add(data.m_dFinalStatusAllTM.ToString());
                        // Each flag goes through TextConvertONOFF, and the result is compared with
                        // the fixed on text. A match writes key 0031; anything else writes 0030.
                        // The same pattern repeats for every flag below.
                        strRet = CSVManager.TextConvertONOFF(data.m_bStepCmnIntegTMlowerErr);

                        if (strRet.Equals("オン"))
                        {
                            listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                        }
                        else
                        {
                            listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                        }

                        strRet = CSVManager.TextConvertONOFF(data.m_bStepCmnIntegTMupperErr);

                        if (strRet.Equals("オン"))
                        {
                            listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                        }
                        else
                        {
                            listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                        }

                        strRet = CSVManager.TextConvertONOFF(data.m_bStepCmnIntegAGLloewrErr);

                        if (strRet.Equals("オン"))
                        {
                            listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                        }
                        else
                        {
                            listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                        }

                        strRet = CSVManager.TextConvertONOFF(data.m_bStepCmnIntegAGLupperErr);

                        if (strRet.Equals("オン"))
                        {
                            listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                        }
                        else
                        {
                            listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                        }

                        listRow.Add(data.m_dStepCmnIntegAGLtrqThreshold.ToString());
                        listRow.Add(data.m_dStepCmnIntegAGLlower.ToString());
                        listRow.Add(data.m_dStepCmnIntegAGLupper.ToString());
                        listRow.Add(data.m_dStepCmnIntegTMlower.ToString());
                        listRow.Add(data.m_dStepCmnIntegTMupper.ToString());

                        // Adds the cells of each transit entry in list order: 27 per entry when
                        // the motor direction is 0 or 1.
                        for (int i = 0; i < data.m_listTransitData.Count; i++)
                        {
                            ECToolTransitData transitData = data.m_listTransitData[i];

                            strRet = CSVManager.TextConvertONOFF(transitData.m_bTransitStepCtrl);

                            if (strRet.Equals("オン"))
                            {
                                listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }
                            else
                            {
                                listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }

                            strRet = CSVManager.TextConvertONOFF(transitData.m_bTransitSlowDownCtrl);

                            if (strRet.Equals("オン"))
                            {
                                listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }
                            else
                            {
                                listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }

                            strRet = CSVManager.TextConvertONOFF(transitData.m_bTransitStepWait);

                            if (strRet.Equals("オン"))
                            {
                                listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }
                            else
                            {
                                listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }

                            strRet = CSVManager.TextConvertONOFF(transitData.m_bTransitSoftStart);

                            if (strRet.Equals("オン"))
                            {
                                listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }
                            else
                            {
                                listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }

                            // Switching values 0 and 1 map to keys 0032 and 0033; other values
                            // write a single space, so the column still gets a cell.
                            switch (transitData.m_uTransitStepSwitching)
                            {
                                case 0u: listRow.Add(pLanguageDic["0032"][m_hMultiLanguage.m_iCurrentLanguage]); break;
                                case 1u: listRow.Add(pLanguageDic["0033"][m_hMultiLanguage.m_iCurrentLanguage]); break;
                                default: listRow.Add(" "); break;
                            }

                            // Direction 0 writes key 0034 and direction 1 writes key 0035; any
                            // other value adds no cell.
                            if (transitData.m_uTransitMotorDirection == 0){
                                listRow.Add(pLanguageDic["0034"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }else if (transitData.m_uTransitMotorDirection == 1){
                                listRow.Add(pLanguageDic["0035"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }

                            // Wait values 0 and 1 map to keys 0039 and 0040; other values write a
                            // single space.
                            switch (transitData.m_uTransitWait)
                            {
                                case 0u: listRow.Add(pLanguageDic["0039"][m_hMultiLanguage.m_iCurrentLanguage]); break;
                                case 1u: listRow.Add(pLanguageDic["0040"][m_hMultiLanguage.m_iCurrentLanguage]); break;
                                default: listRow.Add(" "); break;
                            }

                            // Completion conditions 0, 1 and 2 map to keys 0036, 0037 and 0038;
                            // other values write a single space.
                            switch (transitData.m_uTransitCompletionCondition)
                            {
                                case 0u: listRow.Add(pLanguageDic["0036"][m_hMultiLanguage.m_iCurrentLanguage]); break;
                                case 1u: listRow.Add(pLanguageDic["0037"][m_hMultiLanguage.m_iCurrentLanguage]); break;
                                case 2u: listRow.Add(pLanguageDic["0038"][m_hMultiLanguage.m_iCurrentLanguage]); break;
                                default: listRow.Add(" "); break;
                            }

                            strRet = CSVManager.TextConvertONOFF(transitData.m_bTransitTMlowerErr);

                            if (strRet.Equals("オン"))
                            {
                                listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }
                            else
                            {
                                listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }

                            strRet = CSVManager.TextConvertONOFF(transitData.m_bTransitTMupperErr);

                            if (strRet.Equals("オン"))
                            {
                                listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }
                            else
                            {
                                listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }

                            strRet = CSVManager.TextConvertONOFF(transitData.m_bTransitAGLlowerErr);

                            if (strRet.Equals("オン"))
                            {
                                listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }
                            else
                            {
                                listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }

                            strRet = CSVManager.TextConvertONOFF(transitData.m_bTransitAGLupperErr);

                            if (strRet.Equals("オン"))
                            {
                                listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }
                            else
                            {
                                listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }

                            strRet = CSVManager.TextConvertONOFF(transitData.m_bTransitTRQlowerErr);

                            if (strRet.Equals("オン"))
                            {
                                listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }
                            else
                            {
                                listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }

                            strRet = CSVManager.TextConvertONOFF(transitData.m_bTransitTRQupperErr);

                            if (strRet.Equals("オン"))
                            {
                                listRow.Add(pLanguageDic["0031"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }
                            else
                            {
                                listRow.Add(pLanguageDic["0030"][m_hMultiLanguage.m_iCurrentLanguage]);
                            }

                            // Thirteen numeric values follow, each written with its default
                            // ToString.
                            listRow.Add(transitData.m_uTransitSpeed.ToString());
                            listRow.Add(transitData.m_dTransitSoftStartTM.ToString());
                            listRow.Add(transitData.m_dTransitSlowDownStartTRQ.ToString());
                            listRow.Add(transitData.m_dTransitTRQthreshold.ToString());
                            listRow.Add(transitData.m_dTransitAGLThreshold.ToString());
                            listRow.Add(transitData.m_dTransitTMthreshold.ToString());
                            listRow.Add(transitData.m_dTransitWaitTM.ToString());
                            listRow.Add(transitData.m_dTransitTRQlower.ToString());
                            listRow.Add(transitData.m_dTransitTRQupper.ToString());
                            // Angle lower then upper, as the header's TRANSIT_DIRECTION_TRQ_LOWER and
                            // _UPPER columns; keep this order in step with the header when changing either.
                            listRow.Add(transitData.m_dTransitAGLlower.ToString());
                            listRow.Add(transitData.m_dTransitAGLupper.ToString());
                            listRow.Add(transitData.m_dTransitTMlower.ToString());
                            listRow.Add(transitData.m_dTransitTMupper.ToString());
                        }

                        // .CSV形式に変換する
                        string writedata = "";

                        // Puts a comma between neighbouring cells only; cells a, b, c become
                        // "a,b,c".
                        for (int i = 0; i < listRow.ToArray().Length; i++)
                        {
                            writedata += listRow.ToArray()[i];

                            if (i < listRow.ToArray().Length - 1)
                            {
                                writedata += ",";
                            }
                        }

                        // 書き込むデータをリストに格納する
                        listWriteData.Add(writedata); // CSVファイル用

                        // Clearing listRow readies it for the next record; without this step each
                        // row would repeat the cells of all earlier records.
                        listRow.Clear();

                        rowCount--;
                    }
                    // ファイルを書き込みモードで開いて、１行ずつ書き込んで、ファイルを閉じる動作
                    bResult &= await CSVManager.WriteAll(file, listWriteData);
                }))();

                // The dialog is chosen from the combined result of the flush, header and row
                // writes.
                if(bResult)
                {
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                    {
                        // ファイルが完成しているのでダイアログを表示
                        await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[50]Job履歴Export完了通知ダイアログ", DialogType.NormalMode));
                    });
                }
                else
                {
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                    {
                        // IO失敗でダイアログを表示
                        await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[51]Job履歴Export失敗通知ダイアログ", DialogType.NormalMode));
                    });
                }
            }
        }

        /// <summary>
        /// 警告状態更新処理
        /// </summary>
        public async void PopulateWarningState()
        {
            // Dereferences m_pCurrentPanel, so callers rely on OnFormLoaded having found a panel.
            ECToolDevice device = m_pCurrentPanel.m_pDevice;

            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                //電動工具のワーニング状態を切り取る
                UInt32 uWarningBit15 = device.m_uWarningState & 0x8000u;
                // Each mask keeps one bit of m_uWarningState, from bit 15 down to bit 3, so each
                // local is either 0 or that bit's value. A state of 0x8008 gives uWarningBit15 =
                // 0x8000, uWarningBit3 = 0x0008 and zero for the rest.
                UInt32 uWarningBit14 = device.m_uWarningState & 0x4000u;
                UInt32 uWarningBit13 = device.m_uWarningState & 0x2000u;
                UInt32 uWarningBit12 = device.m_uWarningState & 0x1000u;
                UInt32 uWarningBit11 = device.m_uWarningState & 0x0800u;
                UInt32 uWarningBit10 = device.m_uWarningState & 0x0400u;
                UInt32 uWarningBit9 = device.m_uWarningState & 0x0200u;
                UInt32 uWarningBit8 = device.m_uWarningState & 0x0100u;
                UInt32 uWarningBit7 = device.m_uWarningState & 0x0080u;
                UInt32 uWarningBit6 = device.m_uWarningState & 0x0040u;
                UInt32 uWarningBit5 = device.m_uWarningState & 0x0020u;
                UInt32 uWarningBit4 = device.m_uWarningState & 0x0010u;
                UInt32 uWarningBit3 = device.m_uWarningState & 0x0008u;
            });
        }

        /// <summary>
        /// データ表示処理
        /// 
        /// </summary>
        public async void PopulateData()
        {
            // Dereferences m_pCurrentPanel, so callers rely on OnFormLoaded having found a panel.
            ECToolDevice device = m_pCurrentPanel.m_pDevice;

            //締付データを取得
            device.ReadTighteningData();

            // ReadTighteningData runs on the calling thread before the UI work is queued. With
            // m_bTraceOn false the read still happens, but no control changes.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // トレースコントロールを表示に設定されている場合は画面更新処理を行う
                if (this.m_bTraceOn)
                {
                    // The ID is padded to five digits, so 42 shows as "00042".
                    this.lblDeviceID.Text = device.m_uDeviceID.ToString("D5");   //５桁に変換
                    this.lblModelName.Text = device.m_strModelName;
                    this.lblDeviceDescription1.Text = device.m_strDescription1;
                    this.lblDeviceDescription2.Text = device.m_strDescription2;

                    //ListViewのアイテムをリセット
                    this.lvJob.ItemsSource = null;

                    // The list instance is reused. Setting ItemsSource to null first makes the
                    // ListView rebind, because a plain List raises no change notifications.
                    m_listJobData.Clear();

                    // With no records the ListView is left without a source and without a
                    // selection.
                    if (device.m_listTighteningData.Count > 0)
                    {
                        // No counts from 1 in device-list order, while Insert(0) reverses the
                        // display: records A, B, C show as C 3, B 2, A 1. Selecting index 0 then
                        // raises lvJob_SelectionChanged for the newest record.
                        int No = 1;
                        foreach (ECToolTighteningData data in device.m_listTighteningData)
                        {
                            //受信したデータは最新のものから
                            m_listJobData.Insert(0, new lvJobData(No, data)); //表示用Jobデータプロパティに変換済み
                            No++;
                        }

                        //ListViewにデータをセット
                        this.lvJob.ItemsSource = m_listJobData;

                        //最新の項目を選択状態にする
                        this.lvJob.SelectedIndex = 0;
                    }
                }
            });
            // Runs after the list refresh has finished, because the RunAsync above is awaited.
            this.PopulateWarningState();
        }

        /// <summary>
        /// ListViewSelectionChanged
        /// 
        /// 締付結果データの選択情報を変更した場合のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvJob_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while PopulateData has the list cleared; in that case the
            // previous selection fields are kept.
            lvJobData iter = (sender as ListView).SelectedItem as lvJobData;
            if (iter != null)
            {
                // The selected row is also stored on the device, so the choice is still there
                // after navigating to the torque graph page.
                this.m_SelectionJob = iter;

                this.PopulateTighteningData(iter);

                // デバイスにも選択データを設定
                this.m_pCurrentPanel.m_pDevice.m_pSelectedTighteningData = m_SelectionJob.Data;

                // Follows the row's flag, which is true only while its transit state is 1.
                this.toggleTorque.IsEnabled = iter.isTrqGraphOpenCheck;
            }
        }

        ///<summary>
        ///選択している締付履歴データを画面へ表示する 
        /// 
        ///締付条件詳細ページ、塑性域締付条件詳細ページのコントロールに、
        ///選択している締付履歴データを表示させる
        ///</summary>
        ///<param name="iter"></param>
        private void PopulateTighteningData(lvJobData iter)
        {
            if (iter != null)
            {
                this.m_DispTightening = iter.Data;

                // DetailFrame_Navigated ignores its arguments, so calling it with nulls refreshes
                // whichever page the frame currently shows.
                DetailFrame_Navigated(null, null);
            }
        }

        /// <summary>
        /// ページ移り変わり
        /// 
        /// StatusDetail1_TighteningPageにコントロールに履歴情報データを表示させる。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DetailFrame_Navigated(object sender, NavigationEventArgs e)
        {
            //タイトルを締付データニするかグラフにするかで
            if (this.DetailFrame.Content is StatusDetail_TighteningPage)
            {
                // Nothing is pushed to the detail page until a row has been selected.
                if (this.m_DispTightening != null)
                {
                    (this.DetailFrame.Content as StatusDetail_TighteningPage).PopulateTighteningData(this.m_DispTightening);
                }
            }
            else if (this.DetailFrame.Content is StatusDetail_GraphPage)
            {
                // Without a selection the graph page gets only the list; otherwise it also gets
                // the selected row.
                if (this.m_SelectionJob == null)
                {
                    (this.DetailFrame.Content as StatusDetail_GraphPage).PopulateData(this.m_listJobData);
                }
                else
                {
                    (this.DetailFrame.Content as StatusDetail_GraphPage).PopulateData(this.m_listJobData, this.m_SelectionJob);
                }
            }
        }

        /// <summary>
        /// 初期画面クリック
        /// </summary>
        private void toggleStatus_Click(object sender, RoutedEventArgs e)
        {            
            // クリック後、ONにする。
            this.toggleStatus.IsChecked = true;
        }

        /// <summary>
        /// トルクグラフ
        /// 
        /// トルクグラフページを表示
        /// </summary>
        private void toggleTorque_Click(object sender, RoutedEventArgs e)
        {
            // Leaves this page in the outer frame, which raises Unloaded and drops the device
            // handlers.
            this.Frame.Navigate(typeof(StatusDetail2Page));
        }

        // Traceコントロール
        private void toggleTrace_Toggled(object sender, RoutedEventArgs e)
        {
            // When tracing is switched off, later PopulateData calls still read device data but
            // leave the controls as they are.
            this.m_bTraceOn = this.toggleTrace.IsOn;

            // 画面更新
            if (this.toggleTrace.IsOn)
            {
                this.PopulateData();
            }
        }

            /// <summary>
            /// The detail and graph buttons act as a pair: clicking one forces it on and the other
            /// off, and swaps DetailFrame's content.
            /// </summary>
            private void toggleShowDetail_Click(object sender, RoutedEventArgs e)
        {            
            // クリック時にON。表示部切り替え時
            this.toggleShowDetail.IsChecked = true;
            this.toggleShowGraph.IsChecked = false;
            DetailFrame.Navigate(typeof(StatusDetail_TighteningPage));
        }

        /// <summary>
        /// Mirror of toggleShowDetail_Click that shows the graph view instead.
        /// </summary>
        private void toggleShowGraph_Click(object sender, RoutedEventArgs e)
        {           
            // クリック時にON。表示部切り替え時
            this.toggleShowGraph.IsChecked = true;
            this.toggleShowDetail.IsChecked = false;
            DetailFrame.Navigate(typeof(StatusDetail_GraphPage));
        }

        /// <summary>
        /// サイズ変更時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // スクロールバー表示領域/非表示領域を再計算
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }
    }
} // namespace ECToolManager.Pages
