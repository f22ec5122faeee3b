/*
 * Shows, edits, adds and deletes the sequence records kept in the database table t_sequence_data,
 * and writes them together with the jobs they use to a device over USB. On load the page
 * subscribes to USB and beacon events and starts an init pass on a background task. That pass
 * reloads the job and sequence lists, reads the device's sequence parameters when a USB link is
 * ready, compares them with the app list to set the write and semi-auto flags, and fills the list
 * view. Selecting a sequence fills the detail panel and its job rows; edits are shown in yellow
 * until Save turns them into UPDATE queries. Write checks the device limits and then replaces the
 * device's jobs and sequences. Shared state lives in singleton data objects, above all the
 * modified flag and the semi-auto sequence ID, and because init and write run off the UI thread
 * every control access goes through the Dispatcher.
 */
using ECToolLibrary;
using ECToolSetup.Codes;
using Microsoft.Data.Sqlite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace ECToolSetup.Pages
{
    /// <summary>
    /// Sequence data setting page.
    /// 
    /// If ZALVEVEL is connected to a device via USB, get sequence parameters from the device.
    /// 
    /// </summary>
    public sealed partial class SequenceDataSettingPage : Page
    {
        //Libraryのメンバー参照
        ZALVEVELComm m_hZALVEVELComm = null;
        /// <summary>
        /// The library objects here and below are process-wide singletons fetched in the
        /// constructor, so any state this page changes on them, such as the modified flag, is still
        /// there after the page is left.
        /// </summary>
        ECToolUSBCommonFunctions m_hUSBFunctions = null;
        ECToolUSBConnection m_hUSBConnection = null;

        ECToolSetupData m_hSetupData = null;
        MultiLanguageSupporter m_hMultiLanguage = null;

        ECToolJobData m_hJobData = null;

        ECToolSequenceData m_hSequenceData = null;

        ECToolInitialSettingFunction m_hSettingFlags = null;
        ECToolCommonCommFunctions m_hCommonCommFunctions = null;

        /// <summary>
        /// Sequence shown in the detail panel and target of Save; a null list selection does not
        /// clear it, and only a successful delete sets it back to null.
        /// </summary>
        ECToolSequenceParameter m_pSelectedParameter;
        /// <summary>
        /// Holds the ControllerID dialog while USB_Action1 shows it, so OnUSBDisconnected can hide
        /// it; it is set back to null once the dialog returns.
        /// </summary>
        ContentDialog m_Dialog = null;
        /// <summary>
        /// True only after a USB link was ready and GetSequenceParameters succeeded; New and Delete
        /// reuse it to decide whether sequence rows and the Write button are enabled again.
        /// </summary>
        bool m_bInitProcessOK = false;

        //共通自身が持つメンバー参照
        List<SequenceDatailListBoxElement> m_listSequenceDetailListBox = null;

        /// <summary>
        /// The USB and beacon handlers are attached in OnFormLoaded rather than here, so they can
        /// be removed on Unloaded or before navigating; the list selection and LostFocus handlers
        /// stay attached for the life of the page.
        /// </summary>
        public SequenceDataSettingPage()
        {
            m_hZALVEVELComm = ZALVEVELComm.GetInstance();
            m_hUSBFunctions = ECToolUSBCommonFunctions.GetInstance();
            m_hUSBConnection = ECToolUSBConnection.GetInstance();
            m_hSetupData = ECToolSetupData.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            m_hJobData = ECToolJobData.GetInstance();
            m_hSequenceData = ECToolSequenceData.GetInstance();
            m_hSettingFlags = ECToolInitialSettingFunction.GetInstance();
            m_hCommonCommFunctions = ECToolCommonCommFunctions.GetInstance();
            m_listSequenceDetailListBox = new List<SequenceDatailListBoxElement>();

            this.InitializeComponent();
            Loaded += OnFormLoaded;
            Unloaded += OnFormUnloaded;
            lvList.SelectionChanged += OnlvListSelectionChanged;
            txtBatchProcessCompleteTimeCount.LostFocus += TxtBatchProcessCompleteTimeCount_LostFocus;
        }

        /// <summary>
        /// Asks before leaving only when there are unwritten changes and the USB link is ready;
        /// Primary writes first, Secondary leaves without writing, and any other result keeps the
        /// user on this page.
        /// </summary>
        public async void OnBackRequested(object sender, BackRequestedEventArgs e)
        {
            if (m_hSequenceData.m_bSequenceDataModified
                && m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.USB)
                && m_hUSBConnection.IsUSBConnectProcessOK())
            {
                ContentDialogResult result = await DialogMaker.ShowAwaitPreviousDialog(
                    DialogMaker.MakeDialog("[58]Sequence data書込み確認", DialogType.OKCancel));

                if (result == ContentDialogResult.Primary)
                {
                    // The exit flag makes Write navigate away only after its success dialog is
                    // confirmed, so a failed write leaves the user on this page with the changes
                    // still pending.
                    CallWrite(true);
                }
                else if (result == ContentDialogResult.Secondary)
                {
                    // Handlers are removed before navigating so that the singleton USB objects
                    // stop calling back into this page.
                    UnregisterEvent();
                    this.Frame.Navigate(typeof(SettingSelectionPage));
                }
            }
            else
            {
                UnregisterEvent();
                this.Frame.Navigate(typeof(SettingSelectionPage));
            }
        }

        /// <summary>
        /// Handlers are registered before the init pass starts, so a disconnect or beacon that
        /// arrives during init is already handled.
        /// </summary>
        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            // イベントを登録する
            m_hUSBConnection.USBConnected += OnUSBConnected;
            m_hUSBConnection.USBDisconnected += OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn += OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff += OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived += OnBeaconReceived;
            // Runs the init pass on a thread-pool task; this handler returns at once and does not
            // wait for the data to load.
            CallInitProcess();
        }

        private void OnFormUnloaded(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// A null selection, as happens when PopulateData clears ItemsSource, keeps the previous
        /// sequence, yet the panel and job rows are still rebuilt from it.
        /// </summary>
        private void OnlvListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ECToolSequenceParameter selected = (ECToolSequenceParameter)((ListView)sender).SelectedItem;
            if (selected != null)
            {
                m_pSelectedParameter = selected;
            }
            PopulateParameter();
        }

        /// <summary>
        /// 選択中のシーケンスの内容を右側の詳細欄に表示する
        /// </summary>
        private async void PopulateParameter()
        {
            // Called without await from several places, so the panel update runs on the UI thread
            // later than the caller continues.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                if (m_pSelectedParameter == null)
                {
                    lblSequenceID.Text = "";
                    lblSequenceDescription.Text = "";
                    ddlCountType.SelectedIndex = -1;
                    txtBatchProcessCompleteTimeCount.Text = "";
                }
                else
                {
                    // D5 pads the ID to five digits, e.g. 42 is shown as "00042".
                    lblSequenceID.Text = m_pSelectedParameter.SequenceID.ToString("D5");
                    lblSequenceDescription.Text = m_pSelectedParameter.SequenceDescription;
                    // The stored count type is used directly as the combo box index, so type 1
                    // selects the second entry.
                    ddlCountType.SelectedIndex = (int)m_pSelectedParameter.m_uCountType;
                    txtBatchProcessCompleteTimeCount.Text = m_pSelectedParameter.m_uBatchCompTimeout.ToString();
                }
                // The job rows are rebuilt inside the same dispatcher call, so they always match
                // the values just written to the panel.
                InitSequenceDetailListBox();
            });
        }

        /// <summary>
        /// シーケンス一覧のリストビューにデータを表示する
        /// </summary>
        private async void PopulateData()
        {
            // ItemsSource is set to null first so the ListView binds again even when the same list
            // instance is assigned; when the chosen list is empty the view stays unbound.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                lvList.ItemsSource = null;
                if (m_hSequenceData.m_bSequenceParameter_ShowAll)
                {
                    if (m_hSequenceData.m_App_ListSequenceParameter_All.Count > 0)
                    {
                        // The uint difference is cast to int: for IDs 3 and 5, 3-5 wraps to
                        // 4294967294, which casts to -2, so 3 sorts before 5.
                        m_hSequenceData.m_App_ListSequenceParameter_All.Sort((a, b) => (int)(a.SequenceID - b.SequenceID));
                        lvList.ItemsSource = m_hSequenceData.m_App_ListSequenceParameter_All;
                    }
                }
                else if (m_hSequenceData.m_App_ListSequenceParameter_Filtered.Count > 0)
                {
                    m_hSequenceData.m_App_ListSequenceParameter_Filtered.Sort((a, b) => (int)(a.SequenceID - b.SequenceID));
                    lvList.ItemsSource = m_hSequenceData.m_App_ListSequenceParameter_Filtered;
                }

                // The page key is the third dot-separated part of the page's type name, here
                // "SequenceDataSettingPage"; the text under key "0010" for the current language is
                // put on every record of the full list, including records hidden by the filter.
                Dictionary<string, string[]> dicPageTexts = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
                foreach (ECToolSequenceParameter record in m_hSequenceData.m_App_ListSequenceParameter_All)
                {
                    record.isLabelDelete = dicPageTexts["0010"][m_hMultiLanguage.m_iCurrentLanguage];
                    CommonUtil_UI.ListViewHack_SetDeleteText(lvList, record.isLabelDelete);
                }
            });
        }

        /// <summary>
        /// 詳細欄の入力コントロールの背景色を白に戻す
        /// </summary>
        private async void ResetParameterElementColor()
        {
            // Clears the yellow "changed" marks that the change handlers put on the count-type
            // combo and the timeout box.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                ddlCountType.Background = new SolidColorBrush(Colors.White);
                txtBatchProcessCompleteTimeCount.Background = new SolidColorBrush(Colors.White);
            });
        }

        /// <summary>
        /// 各シーケンスと書込みボタンの有効／無効を切り替える
        /// </summary>
        /// <param name="IN_bEnabled"></param>
        private async void EnableControls(bool IN_bEnabled)
        {
            // The record flags are set on the calling thread before dispatching, and only the
            // Write button change goes through the Dispatcher.
            foreach (ECToolSequenceParameter record in m_hSequenceData.m_App_ListSequenceParameter_All)
            {
                record.IsEnabled = IN_bEnabled;
            }

            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                btnWrite.IsEnabled = IN_bEnabled;
            });
        }

        //半自動のシーケンスをチェックする為の関数
        //戻り値 0:一致 1:不一致 2:半自動シーケンスが変更されている
        private int CheckSameData()
        {
            // The flag is only ever raised: any differing record sets 1, and a semi-auto slot with
            // no matching app record forces 2 at the end, even when 1 was already set.
            int iErrorFlag = 0;
            // Starts as true, so a device without the semi-auto key counts as nothing to find; it
            // turns false only when that key is seen, and only a matching app record turns it true
            // again.
            bool bIsFound = true;

            ECToolSequenceParameter SemiAutoTemp = null;
            foreach (KeyValuePair<uint, ECToolSequenceParameter> pair in m_hSequenceData.m_Device_DicSequenceParameter)
            {
                //ここではリストボックスを最大９まで拡張する為に動的リストの要素数を拡張します
                int iJobCount = pair.Value.m_listJobs.Count();
                // Pads each device job list in place with unassigned entries up to MaxJobs, e.g.
                // with MaxJobs 9 and 4 jobs read, 5 empty entries are added, so code that indexes
                // rows by position finds every slot.
                for (int i = 0; i < (m_hSequenceData.MaxJobs - iJobCount); i++)
                {
                    pair.Value.m_listJobs.Add(new ECToolSequence_Job(0, 0, false));
                }

                #region デバイスからシーケンス辞書から辞書をとってきて半自動のシーケンスのIDを保存しておく処理
                // The semi-auto entry is kept aside because its reserved ID matches no app record
                // by ID, so it is matched by content further down.
                if (pair.Key == ECToolSequenceData.c_uSemiAutoID)
                {
                    SemiAutoTemp = pair.Value;
                    bIsFound = false;
                }
                #endregion

                #region　SequenceIDの一致判定

                // An app record whose ID also exists on the device is marked for writing, and if
                // the two records are not equal the result becomes 1.
                foreach (ECToolSequenceParameter AppListID in m_hSequenceData.m_App_ListSequenceParameter_All)
                {
                    if (pair.Value.SequenceID == AppListID.SequenceID)
                    {
                        //ここはデバイス情報から取ってきた辞書のSequenceIDと
                        AppListID.isForWriting = true;
                        //アプリのリストボックスにSequenceIDが一致するデータが見つかったら
                        if (!pair.Value.Equals(AppListID)) //一致判定（
                        {
                            //デバイスから取ってきたデータとアプリが持っているデータが異なったら
                            iErrorFlag = 1;
                        }
                    }

                    // While the semi-auto match is open, each app record's ID is copied into the
                    // held entry before Equals; a match also needs isForWriting, which device
                    // pairs seen earlier or in this pass may have set, and the reserved ID is put
                    // back once a match is found.
                    if (!bIsFound)
                    {
                        SemiAutoTemp.SequenceID = AppListID.SequenceID;
                        if (SemiAutoTemp.Equals(AppListID) && AppListID.isForWriting)
                        {
                            AppListID.isSemiAuto = true;
                            bIsFound = true;
                            // Records which app sequence mirrors the device's semi-auto slot; the
                            // checkbox handlers and delete read and clear this value.
                            m_hSequenceData.m_uOriginalSemiID = AppListID.SequenceID;

                            SemiAutoTemp.SequenceID = ECToolSequenceData.c_uSemiAutoID;
                        }
                    }
                }
                #endregion

            }

            // Any unmatched semi-auto slot ends as 2, which overrides an earlier 1.
            if (!bIsFound)
            {
                iErrorFlag = 2;
            }

            return iErrorFlag;
        }

        #region MLP関係
        //ビーコン受信処理
        private async void OnBeaconReceived(object sender, BeaconReceivedEventArgs e)
        {
            // The flag is cleared before the await, so a beacon that arrives during the USB check
            // takes the reset branch instead of starting a second check.
            if (m_hUSBConnection.m_bNeedBeaconReturn)
            {
                m_hUSBConnection.m_bNeedBeaconReturn = false;
                // The three USB_Action methods are handed over as callbacks, and the setup data is
                // reset once the check has finished.
                await m_hUSBConnection.CallCheckUSBDevice(USB_Action1, USB_Action2, USB_Action3);
                m_hSetupData.ResetData();
            }
            else
            {
                m_hUSBConnection.LetResetUSBConnectStatus();
            }
        }

        /// <summary>
        /// Does nothing; reloading after a connection is left to the beacon handler and its
        /// callbacks.
        /// </summary>
        void OnUSBConnected(object o, USBConnectionEventArgs e)
        {
            return;
        }

        void OnLoadingScreenOn(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(true);
        }

        void OnLoadingScreenOff(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(false);
        }

        /// <summary>
        /// On disconnect, any open ControllerID dialog is hidden, the setup data is reset, the
        /// sequence rows and Write button are disabled, and the list is refreshed.
        /// </summary>
        private async void OnUSBDisconnected(object o, USBConnectionEventArgs e)
        {
            if (m_Dialog != null)
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    m_Dialog.Hide();
                });
            }
            m_hSetupData.ResetData();
            EnableControls(false);
            PopulateData();
        }

        /// <summary>
        /// On Primary the page navigates to the app settings, on Secondary back to the selection
        /// page; leaving raises Unloaded, which removes the event handlers.
        /// </summary>
        private async void USB_Action1()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                m_Dialog = DialogMaker.MakeDialog("[4]ControllerID情報確認ダイアログ", DialogType.OKCancel);
                ContentDialogResult result = await DialogMaker.ShowAwaitPreviousDialog(m_Dialog);
                if (result == ContentDialogResult.Primary)
                {
                    this.Frame.Navigate(typeof(AppSettingPage));
                }
                else if (result == ContentDialogResult.Secondary)
                {
                    this.Frame.Navigate(typeof(SettingSelectionPage));
                }
                m_Dialog = null;
            });
        }

        /// <summary>
        /// Hands the current panel's UPDATE queries to the initial-setting object before
        /// InitialSetting runs; GetSaveQueries returns null when no sequence is selected and also
        /// rewrites the selected record from the controls.
        /// </summary>
        private async void USB_Action2()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                m_hSettingFlags.m_listQueries = await GetSaveQueries();
                await m_hSettingFlags.InitialSetting();
            });
        }

        /// <summary>
        /// Loads the corresponding settings first, then reruns the full init pass so the page
        /// reflects them.
        /// </summary>
        private void USB_Action3()
        {
            m_hUSBFunctions.LoadSettings_Correspond();
            CallInitProcess();
        }



        //初期処理をトリガーする
        private async void CallInitProcess()
        {
            // InitProcess is async void, so this task finishes at its first await; the await here
            // does not wait for the whole init to finish.
            await Task.Run(() => InitProcess());
        }

        //初期処理，Job/Sequenceリストボックスや各UIコンポーネントの初期化
        async void InitProcess()
        {
            // The overlay is shown through the Dispatcher, so it appears a little after this call
            // returns.
            ShowLoadingScreen(true);
            // The job list is loaded before the sequences because InitSequenceDetailListBox looks
            // up job IDs in the name dictionary that GetJobList_ForSequencePage builds.
            m_hSequenceData.Clear();

            GetJobList_ForSequencePage();
            m_hSequenceData.SequenceListReadQuery();

            // Resets the view to "all" through toggleWhatToShow, which also fills the list with
            // the database data before any device data is read.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                toggleShowChecked.IsChecked = false;
                toggleShowAll.IsChecked = true;
                toggleWhatToShow(true);
            });

            // Device parameters are read only when USB is open and the connect process has
            // completed; otherwise the controls stay disabled and the database list stays on
            // screen.
            if (m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.USB) && m_hUSBConnection.IsUSBConnectProcessOK())
            {
                // CheckSameData then compares the device dictionary with the app list and sets the
                // isForWriting and isSemiAuto flags.
                if (m_hSequenceData.GetSequenceParameters())
                {
                    m_bInitProcessOK = true;
                    //下のpopulateの直前にデータの差異をチェックする
                    switch (CheckSameData())
                    {
                        // Result 2 drops the semi-auto ID and shows the semi-auto read failure at
                        // High priority, then the general difference notice; a result of 0 shows
                        // no dialog.
                        case 2:
                            m_hSequenceData.m_uOriginalSemiID = 0;
                            await Dispatcher.RunAsync(CoreDispatcherPriority.High, async () =>
                            {
                                await DialogMaker.ShowAwaitPreviousDialog(
                                    DialogMaker.MakeDialog("[73]Semi Auto Sequence読込み失敗通知ダイアログ", DialogType.OK));
                            });
                            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                            {
                                await DialogMaker.ShowAwaitPreviousDialog(
                                    DialogMaker.MakeDialog("[64]Sequence data差異通知ダイアログ", DialogType.OK));
                            });
                            break;
                        case 1:
                            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                            {
                                await DialogMaker.ShowAwaitPreviousDialog(
                                    DialogMaker.MakeDialog("[64]Sequence data差異通知ダイアログ", DialogType.OK));
                            });
                            break;
                    }
                }
                else
                {
                    m_bInitProcessOK = false;
                }
                // Runs after the dialogs have been awaited; the list is filled again so that the
                // flags set by CheckSameData become visible.
                ShowLoadingScreen(false);
                EnableControls(m_bInitProcessOK);
                PopulateData();
            }
            else
            {
                // Without a ready USB link the list keeps the database data shown by the toggle,
                // but writing is disabled.
                m_bInitProcessOK = false;
                ShowLoadingScreen(false);
                EnableControls(m_bInitProcessOK);
            }
        }


        #endregion

        /// <summary>
        /// Load処理中の半透明・ローディング画面をコントロールする
        /// </summary>
        /// <param name="IN_bVisible"></param>
        private async void ShowLoadingScreen(bool IN_bVisible)
        {
            // Goes through the Dispatcher so that InitProcess and Write, which run on Task.Run
            // threads, can call it directly.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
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


        #region 画面・データ初期化

        /// <summary>
        /// Job名とJob IDを拾ってきてリストボックス用のコレクションに読みこむ
        /// </summary>
        private void GetJobList_ForSequencePage()
        {
            #region Joblist
            // Position 0 of the name list is a blank entry meaning "no job", and the dictionary
            // maps each JobID to its position from 1 up: jobs 7 and 12 give [" ", "00007(desc)",
            // "00012(desc)"] and {7→1, 12→2}; a repeated JobID makes Add throw.
            m_hJobData.JobListReadQuery();

            m_hSequenceData.m_listJobNames_ForList = new List<string>();
            m_hSequenceData.m_listJobNames_ForList.Add(" ");
            m_hSequenceData.m_dicJobNames_ForList = new Dictionary<uint, int>();

            int iCount = 1;
            foreach (ECToolJobParameter record in m_hJobData.m_App_ListJobParameter_All)
            {
                m_hSequenceData.m_listJobNames_ForList.Add(
                    string.Format("{0}({1})", record.JobID.ToString("D5"), record.JobDescription)
                    );
                m_hSequenceData.m_dicJobNames_ForList.Add(record.JobID, iCount);

                iCount++;
            }
            #endregion
        }

        /// <summary>
        ///  リストボックスのリストボックス初期化
        /// </summary>
        private void InitSequenceDetailListBox()
        {
            // Builds MaxJobs rows that all share the same job name list; each row's 1-based number
            // is what the row handlers turn back into an index by subtracting one from the
            // control's Tag.
            m_listSequenceDetailListBox.Clear();
            for (int i = 0; i < m_hSequenceData.MaxJobs; i++)
            {
                SequenceDatailListBoxElement es = new SequenceDatailListBoxElement(i + 1, m_hSequenceData.m_listJobNames_ForList, 0);
                m_listSequenceDetailListBox.Add(es);
            }

            if (m_pSelectedParameter == null)
            {
                for (int i = 0; i < m_hSequenceData.MaxJobs; i++)
                {
                    m_listSequenceDetailListBox[i].SelectedJobIndex = 0;
                    m_listSequenceDetailListBox[i].RepeatCount = 0;
                }
            }
            else
            {
                for (int i = 0; i < m_hSequenceData.MaxJobs; i++)
                {
                    // Assigned slots select their job's position through the dictionary, which
                    // throws if the ID is missing from the loaded job list; unassigned slots get
                    // -1 (nothing selected) rather than 0, and the selected record needs at least
                    // MaxJobs job entries.
                    if (m_pSelectedParameter.m_listJobs[i].m_bAssigned)
                    {
                        m_listSequenceDetailListBox[i].SelectedJobIndex = m_hSequenceData.m_dicJobNames_ForList[m_pSelectedParameter.m_listJobs[i].m_uJobID];
                        m_listSequenceDetailListBox[i].RepeatCount = m_pSelectedParameter.m_listJobs[i].m_uRepeatCount;
                    }
                    else
                    {
                        m_listSequenceDetailListBox[i].SelectedJobIndex = -1;
                        m_listSequenceDetailListBox[i].RepeatCount = 0;
                    }
                }
            }

            // The rows don't raise change notifications, so the list is unbound and bound again to
            // show the values set above.
            lvList2.ItemsSource = null;
            lvList2.ItemsSource = m_listSequenceDetailListBox;

            // The total is recalculated from the RepeatCount values just set.
            update_totalcount();
        }

        /// <summary>
        /// 明細リストビュー内のComboBox・TextBoxの背景色を白に戻す
        /// </summary>
        public void ListViewHack_ResetListViewElementColor()
        {
            // Start from the top of the tree
            var HackQueue = new Queue<DependencyObject>();
            // Walks the visual tree of the detail list breadth-first and turns every ComboBox and
            // TextBox it finds white, which clears the yellow marks the row handlers set.
            HackQueue.Enqueue(lvList2);

            while (HackQueue.Count > 0)
            {
                // Pop it off the queue
                var HackDependencyObject = HackQueue.Dequeue();

                if (HackDependencyObject is ComboBox)
                {
                    (HackDependencyObject as ComboBox).Background = new SolidColorBrush(Colors.White);
                }
                if (HackDependencyObject is TextBox)
                {
                    (HackDependencyObject as TextBox).Background = new SolidColorBrush(Colors.White);
                }

                // Queue all of the children
                int count = VisualTreeHelper.GetChildrenCount(HackDependencyObject);
                for (int i = 0; i < count; ++i)
                {
                    HackQueue.Enqueue(VisualTreeHelper.GetChild(HackDependencyObject, i));
                }
            }
        }
        #endregion

        #region 画面コントロール ボタンコントロール

        /// <summary>
        /// New ボタンクリック、新規シーケンスを追加する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // The dialog supplies the new ID and description; single quotes in the description are
            // doubled so it stays inside the SQL literal, e.g. O'Neil becomes O''Neil.
            NewFileDialogResult NewFileResult = await DialogMaker.NewFileDialog("[43]新規Sequence追加ダイアログ");
            if(NewFileResult.m_Result == ContentDialogResult.Primary)
            {
                int iSequenceID = NewFileResult.m_iID;
                string description = NewFileResult.m_strDescription;
                string escapedDescription = (description ?? "").Replace("'", "''");

                DBManager.DoQuery(
                    string.Format("INSERT INTO `t_sequence_data` " +
                    "(`SEQUENCE_ID`, `SEQUENCE_DESCRIPTION`, `COUNT_TYPE`, `1ST_COMP_TIMEOUT`, `BATCH_COMP_TIMEOUT`) " +
                    "VALUES ('{0}', '{1}', 0, 0, 0);", iSequenceID, escapedDescription)
                    ).QueryReader.Dispose();

                //新規Sequence追加後、m_App_ListSequenceParameter_Allとかの管理をしている
                //ECToolSequenceDataクラスを再読込みして新規追加分のデータを反映させる
                m_hSequenceData.SetSeqIDIsForWriting();
                // The reload sits between SetSeqIDIsForWriting and ReCheckSeqIDIsForWriting, the
                // same three calls in the same order as after a delete, so the app list includes
                // the new row.
                m_hSequenceData.SequenceListReadQuery();
                m_hSequenceData.ReCheckSeqIDIsForWriting();

                // Setting this flag makes leaving the page ask whether to write to the device.
                m_hSequenceData.m_bSequenceDataModified = true;

                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    // When the filtered view is active it switches to "all", whose toggle refills
                    // the list; otherwise the list is refilled directly.
                    if (toggleShowAll.IsChecked == false)
                    {
                        toggleShowChecked.IsChecked = false;
                        toggleShowAll.IsChecked = true;
                        toggleWhatToShow(true);
                    }
                    else
                    {
                        PopulateData();
                    }
                    EnableControls(m_bInitProcessOK);
                });
            }
        }

        //表示する項目のコントロール（全件／書込み対象のみ）
        private void toggleWhatToShow(bool IN_bShowAll)
        {
            // The filtered list is rebuilt only when switching to filtered mode, and in "all" mode
            // PopulateData does not read it, so it can go stale without effect.
            m_hSequenceData.m_bSequenceParameter_ShowAll = IN_bShowAll;

            if (!m_hSequenceData.m_bSequenceParameter_ShowAll) {
                m_hSequenceData.m_App_ListSequenceParameter_Filtered.Clear();

                foreach (ECToolSequenceParameter record in m_hSequenceData.m_App_ListSequenceParameter_All) {
                    if (record.isForWriting) {
                        m_hSequenceData.m_App_ListSequenceParameter_Filtered.Add(record);
                    }
                }
            }

            PopulateData();
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            CallWrite();
        }

        private async void CallWrite(bool IN_bExitCall = false)
        {
            // Write is async void, so the task ends at its first await and this call does not wait
            // for the whole write to finish.
            await Task.Run(() => Write(IN_bExitCall));
        }

        private void UpdateJobForWriting()
        {
            // Runs after the sequence write: an app job that also exists on the device is marked
            // for writing only if it equals the device copy, and the inner loop stops at the first
            // ID match; app jobs not on the device keep the flag set from UsedJobIDs.
            foreach (KeyValuePair<uint, ECToolJobParameter> pair in m_hJobData.m_Device_DicJobParameter)
            {
                //アプリが持ってる部分のリストをループ回して
                foreach (ECToolJobParameter AppListID in m_hJobData.m_App_ListJobParameter_All)
                {
                    //キーの数だけループ回せば一致するものは全て見つかる
                    if (pair.Value.JobID == AppListID.JobID)
                    {
                        if (pair.Value.Equals(AppListID))
                        {
                            AppListID.isForWriting = true;
                            break;
                        }
                        else
                        {
                            AppListID.isForWriting = false;
                            break;
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Checks device ability, the job entries per sequence, the number of sequences and the
        /// number of distinct jobs, in that order; then reads the device jobs, deletes all device
        /// jobs and sequences, writes sequences and jobs, and sends both activation requests, with
        /// success only if all six results are true.
        /// </summary>
        private async void Write(bool IN_bExitCall = false)
        {
            ShowLoadingScreen(true);

            bool bQueryOK;

            bool bWROK = false;
            bool bEditableOK = false;

            bool bDeleteUntouchableOK = false;

            // The limits checked below are read from m_hSetupData; if this call fails, the write
            // failure dialog is shown and nothing is written.
            if (m_hJobData.GetDeviceAbilityInfo())
            {
                #region Job Listにエントリー上限数に対しての書込み限度数オーバーチェック
                //書き込みをスタートする前にアプリが持ってるリストを見て、Job IDの集合を作る
                List<ECToolSequenceParameter> WritableSequenceList = new List<ECToolSequenceParameter>();
                SortedSet<UInt32> UsedJobIDs = new SortedSet<uint>();
                UInt32 JobIDCounter;
                // Only records marked for writing count; JobIDCounter counts assigned slots in one
                // sequence, with repeats counted each time, while UsedJobIDs collects distinct IDs
                // across all sequences, e.g. jobs 5, 5, 8 give a counter of 3 and the set {5, 8}.
                foreach (ECToolSequenceParameter AppListElement in m_hSequenceData.m_App_ListSequenceParameter_All)
                {
                    JobIDCounter = 0;
                    if (!AppListElement.isForWriting)
                    {
                        continue;
                    }
                    WritableSequenceList.Add(AppListElement);

                    foreach (ECToolSequence_Job ThisSequenceJobEnt in AppListElement.m_listJobs)
                    {
                        if (!ThisSequenceJobEnt.m_bAssigned)
                        {
                            continue;
                        }

                        UsedJobIDs.Add(ThisSequenceJobEnt.m_uJobID);
                        JobIDCounter++;
                    }

                    // The first sequence over the entry limit stops the whole write before
                    // anything is deleted; the overlay is hidden only in the dialog's Primary
                    // branch.
                    if (JobIDCounter > m_hSetupData.m_uMaxJoblistEntries)
                    {
                        //Job listエントリーオーバーのメッセージボックスを表示して関数を抜ける
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                        {
                            if (await DialogMaker.ShowAwaitPreviousDialog(
                                DialogMaker.MakeDialog("[71]Sequence data最大Job listエントリー数オーバー通知ダイアログ", DialogType.OK)) == ContentDialogResult.Primary)
                            {
                                ShowLoadingScreen(false);
                            }
                        });
                        return;
                    }

                }
                #endregion

                // The sequence count is checked before the distinct job count, so when both are
                // over their limits only the sequence dialog appears.
                if (WritableSequenceList.Count > m_hSetupData.m_uMaxSequenceParameters)
                {
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                    {
                        if (await DialogMaker.ShowAwaitPreviousDialog(
                            DialogMaker.MakeDialog("[70]Sequence data書込み上限数オーバー通知ダイアログ", DialogType.OK)) == ContentDialogResult.Primary)
                        {
                            ShowLoadingScreen(false);
                        }
                    });
                }
                else if (UsedJobIDs.Count <= m_hSetupData.m_uMaxJobParameters)
                {
                    // Marks exactly the app jobs used by some writable sequence;
                    // UpdateJobForWriting later replaces this for jobs the device already holds.
                    foreach (ECToolJobParameter AppListElement in m_hJobData.m_App_ListJobParameter_All)
                    {
                        AppListElement.isForWriting = UsedJobIDs.Contains(AppListElement.JobID);
                    }

                    // Every step runs even if an earlier one fails, because the results are only
                    // combined in the final check; the device jobs must be read first because
                    // UpdateJobForWriting compares against them.
                    bWROK = m_hJobData.GetJobParameters();

                    bEditableOK = m_hJobData.DeleteAllJobParameters();
                    //job list削除
                    bDeleteUntouchableOK = m_hSequenceData.DeleteAllSequenceParameters();

                    //sequence書き込み
                    //job list params書き込み
                    bQueryOK = m_hSequenceData.WriteSequenceParameter();

                    //isForWritingの判定の組み直し
                    UpdateJobForWriting();

                    bQueryOK &= m_hJobData.WriteJobParameters();

                    bool bJobWriteOK = m_hJobData.CWJobParameterActivationRequest();
                    bool bJobWriteOK2 = m_hJobData.CCWJobParameterActivationRequest();

                    if (bWROK && bEditableOK
                            && bDeleteUntouchableOK && bQueryOK
                            && bJobWriteOK && bJobWriteOK2)
                    {
                        // The modified flag is cleared only when all six steps succeed, so a
                        // failed write still prompts on leaving.
                        m_hSequenceData.m_bSequenceDataModified = false; //変更に応じて書込みをするかどうかのフラグ管理

                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                        {
                            if (await DialogMaker.ShowAwaitPreviousDialog(
                                DialogMaker.MakeDialog("[45]Sequence Data書込み完了通知ダイアログ", DialogType.OK)) == ContentDialogResult.Primary)
                            {
                                ShowLoadingScreen(false);
                                ResetParameterElementColor();
                                // Walks the visual tree, so it runs inside the dispatcher
                                // callback.
                                ListViewHack_ResetListViewElementColor();
                                if (IN_bExitCall)
                                {
                                    UnregisterEvent();
                                    this.Frame.Navigate(typeof(SettingSelectionPage));
                                }
                            }
                        });
                    }
                    else
                    {
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                        {
                            if (await DialogMaker.ShowAwaitPreviousDialog(
                                DialogMaker.MakeDialog("[46]Sequence Data書込み失敗通知ダイアログ", DialogType.OK)) == ContentDialogResult.Primary)
                            {
                                ShowLoadingScreen(false);
                            }
                        });
                    }

                }
                else
                {
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                    {
                        if (await DialogMaker.ShowAwaitPreviousDialog(
                            DialogMaker.MakeDialog("[36]Job parameter書込み上限数オーバー通知ダイアログ", DialogType.OK)) == ContentDialogResult.Primary)
                        {
                            ShowLoadingScreen(false);
                        }
                    });
                }
            }
            else
            {
                // Reached when the device ability info could not be read.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                {
                    if (await DialogMaker.ShowAwaitPreviousDialog(
                        DialogMaker.MakeDialog("[46]Sequence Data書込み失敗通知ダイアログ", DialogType.OK)) == ContentDialogResult.Primary)
                    {
                        ShowLoadingScreen(false);
                    }
                });
            }
        }

        /// <summary>
        /// On success the list and panel are refreshed and the yellow marks cleared, and the
        /// modified flag is set only in the dialog's Primary branch, so leaving then offers to
        /// write the saved data to the device.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (await SaveData())
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                {
                    PopulateData();
                    PopulateParameter();
                    ResetParameterElementColor();
                    ListViewHack_ResetListViewElementColor();
                    if (await DialogMaker.ShowAwaitPreviousDialog(
                        DialogMaker.MakeDialog("[48]Sequence data保存完了通知ダイアログ", DialogType.OK)) == ContentDialogResult.Primary)
                    {
                        m_hSequenceData.m_bSequenceDataModified = true;
                    }
                });
            }
            else
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                {
                    await DialogMaker.ShowAwaitPreviousDialog(
                        DialogMaker.MakeDialog("[49]Sequence data保存失敗通知ダイアログ", DialogType.OK));
                });
            }
        }

        //既存Sequence更新(UpdateTableData)のためのクエリ作成
        public async Task<List<string>> GetSaveQueries()
        {
            // Returns null when no sequence is selected; otherwise it gives one UPDATE for the
            // header fields plus one per job row, and as a side effect rewrites the selected
            // record in memory from the controls, even when the queries are never run.
            if (m_pSelectedParameter != null)
            {
                List<string> listSaveQueries = new List<string>();

                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    //　sequenceテーブルのメンバー更新
                    m_pSelectedParameter.m_uCountType = (uint)ddlCountType.SelectedIndex;
                    // The first-completion timeout is always saved as 0.
                    m_pSelectedParameter.m_u1stCompTimeout = 0;

                    UInt32 u1j;
                    // TryParse sets the value to 0 when it fails, so an empty box saves a timeout
                    // of 0.
                    UInt32.TryParse(txtBatchProcessCompleteTimeCount.Text, out u1j);
                    m_pSelectedParameter.m_uBatchCompTimeout = u1j;

                    string sSQLQuery = string.Format(
                        "UPDATE `t_sequence_data` SET \r\n`COUNT_TYPE`= {0}, \r\n`1ST_COMP_TIMEOUT`= {1},\r\n`BATCH_COMP_TIMEOUT`= {2}\r\n" +
                        "WHERE `SEQUENCE_ID`= {3};", m_pSelectedParameter.m_uCountType.ToString(), m_pSelectedParameter.m_u1stCompTimeout.ToString(),
                        m_pSelectedParameter.m_uBatchCompTimeout.ToString(), m_pSelectedParameter.SequenceID.ToString()
                        );
                    listSaveQueries.Add(sSQLQuery);

                    int iCount = m_listSequenceDetailListBox.Count;
                    List<ECToolSequence_Job> _listJobs = m_pSelectedParameter.m_listJobs;
                    // The in-memory job list is emptied and rebuilt with one entry per detail row,
                    // so its length matches the row count.
                    _listJobs.Clear();

                    for (int i = 0; i < iCount; i++)
                    {
                        // Both -1 (nothing selected) and 0 (blank entry) save the slot as null;
                        // columns are numbered from 1, so row 0 updates JOB_ID1 and
                        // JOB_REPEAT_COUNT1.
                        if (
                            m_listSequenceDetailListBox[i].SelectedJobIndex == -1
                            || m_listSequenceDetailListBox[i].SelectedJobIndex == 0)
                        {
                            sSQLQuery = string.Format(
                                "UPDATE `t_sequence_data` SET `JOB_ID{0}`=null, `JOB_REPEAT_COUNT{0}`=null WHERE `SEQUENCE_ID`={1}",
                                i + 1, m_pSelectedParameter.SequenceID.ToString());

                            listSaveQueries.Add(sSQLQuery);
                            _listJobs.Add(new ECToolSequence_Job(0, 0, false));
                        }
                        else
                        {
                            // Finds the JobID by searching the dictionary for the row's list
                            // position, e.g. with {7→1, 12→2} position 2 gives job 12; First
                            // throws if no entry has that position.
                            uint uSelctedJobID = m_hSequenceData.m_dicJobNames_ForList.First(x => x.Value == m_listSequenceDetailListBox[i].SelectedJobIndex).Key;
                            uint uSelectedRepeatCount = m_listSequenceDetailListBox[i].RepeatCount;

                            sSQLQuery = string.Format(
                                "UPDATE `t_sequence_data` SET `JOB_ID{0}`={1}, `JOB_REPEAT_COUNT{0}`={2} WHERE `SEQUENCE_ID`={3}",
                                i + 1, uSelctedJobID.ToString(), uSelectedRepeatCount.ToString(), m_pSelectedParameter.SequenceID.ToString());
                            listSaveQueries.Add(sSQLQuery);
                            _listJobs.Add(new ECToolSequence_Job(uSelctedJobID, uSelectedRepeatCount, true));
                        }
                    }
                });

                return listSaveQueries;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Every query runs even after one fails, and the result is false if any failed; nothing is
        /// run when no sequence is selected.
        /// </summary>
        private async Task<bool> SaveData()
        {
            var listSaveQueries = await GetSaveQueries();
            if (listSaveQueries != null)
            {
                bool bQueryOK = true;
                foreach (string Query in listSaveQueries)
                {
                    bQueryOK &= DBManager.DoNonQuery(Query);
                }
                // Updates the selected record's job count from the job list that GetSaveQueries
                // rebuilt.
                m_pSelectedParameter.UpdateJobCount();

                return bQueryOK;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// データベースから再びシーケンスパラメータを読み込んでくる処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReadAgain_Click(object sender, RoutedEventArgs e)
        {
            // Reruns the full init, so database and device data are loaded again and the
            // difference dialogs can reappear.
            CallInitProcess();
        }

        /// <summary>
        /// Any click marks the data as modified; the checkbox Tag holds the sequence ID as a boxed
        /// uint, and if it is the current semi-auto sequence, every record flagged semi-auto is
        /// cleared, the ID reset and its checkbox at that position in the full list unchecked.
        /// </summary>
        private void OnForWritingCheckClicked(object sender, RoutedEventArgs e)
        {
            m_hSequenceData.m_bSequenceDataModified = true;

            if ((uint)((CheckBox)(sender)).Tag == m_hSequenceData.m_uOriginalSemiID)
            {
                int iCounter = 0;

                foreach (ECToolSequenceParameter record in m_hSequenceData.m_App_ListSequenceParameter_All)
                {
                    if (record.isSemiAuto)
                    {
                        record.isSemiAuto = false;

                        m_hSequenceData.m_uOriginalSemiID = 0;

                        CommonUtil_UI.ListViewHack_SetCheck(this.lvList, 2, iCounter, 1, false);
                    }
                    iCounter++;
                }
            }

        }

        //半自動移行チェック時挙動
        private void OnSemiAutoCheckClicked(object sender, RoutedEventArgs e)
        {
            // When unchecked, the stored semi-auto ID is cleared only if it belonged to this
            // sequence.
            CheckBox seguitei = (CheckBox)sender;



            if (seguitei.IsChecked == false)
            {
                if ((uint)((CheckBox)(sender)).Tag == m_hSequenceData.m_uOriginalSemiID)
                {
                    m_hSequenceData.m_uOriginalSemiID = 0;
                }
            }
            else
            {
                // When checked, a sequence not marked for writing is refused by unchecking it, and
                // the first pick when no semi-auto ID is set is taken directly; otherwise the loop
                // finishes and finds the position of the previous semi-auto record.
                int iCounter = 0;
                int iChosenIndex = 0;
                foreach (ECToolSequenceParameter record in m_hSequenceData.m_App_ListSequenceParameter_All)
                {
                    if (record.SequenceID == (uint)((CheckBox)sender).Tag)
                    {
                        if (!(record.isForWriting))
                        {
                            //書込み対象でないシーケンスは半自動に設定できない
                            seguitei.IsChecked = false;
                            return;
                        }

                        if (m_hSequenceData.m_uOriginalSemiID == 0)
                        {
                            m_hSequenceData.m_uOriginalSemiID = record.SequenceID;
                            return;
                        }
                    }

                    if (record.SequenceID == m_hSequenceData.m_uOriginalSemiID)
                    {
                        iChosenIndex = iCounter;
                    }


                    iCounter++;
                }

                // The previous holder loses its flag and checkbox before the new ID is stored,
                // e.g. semi-auto 3 at position 1 and a click on 8 clear position 1 and store 8; if
                // the old ID isn't found, position 0 is cleared.
                m_hSequenceData.m_App_ListSequenceParameter_All[iChosenIndex].isSemiAuto = false;
                CommonUtil_UI.ListViewHack_SetCheck(lvList, 2, iChosenIndex, 1, false);
                m_hSequenceData.m_uOriginalSemiID = (uint)((CheckBox)(sender)).Tag;

            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The delete button Tag holds the sequence ID; the modified flag is set before the
            // confirmation is answered, so Cancel also leaves it set.
            UInt32 uSequenceID = (uint)((Button)(sender)).Tag;
            DeleteSequence(uSequenceID);
            m_hSequenceData.m_bSequenceDataModified = true;
        }

        private async void DeleteSequence(uint IN_uSequenceID)
        {
            // On Primary the row is deleted and, if it was the semi-auto sequence, the semi-auto
            // ID is cleared; Secondary does nothing.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                switch (await DialogMaker.ShowAwaitPreviousDialog(
                    DialogMaker.MakeDialog("[47]Sequence data削除確認ダイアログ", DialogType.OKCancel)))
                {
                    case ContentDialogResult.Primary:
                        _DeleteSequence(IN_uSequenceID);
                        if (IN_uSequenceID == m_hSequenceData.m_uOriginalSemiID)
                        {
                            m_hSequenceData.m_uOriginalSemiID = 0;
                        }

                        break;
                    case ContentDialogResult.Secondary:
                        break;
                }
            });
        }

        private async void _DeleteSequence(uint IN_uSequenceID)
        {
            // The delete is run by ID, and only on success is the reader disposed and the page
            // reloaded; on failure the page and data stay as they were.
            var queryResult = DBManager.DoQuery(
            string.Format(
                "DELETE FROM `t_sequence_data` WHERE `SEQUENCE_ID`= {0};", IN_uSequenceID.ToString()));
            if (queryResult.IsSucceed)
            {
                queryResult.QueryReader.Dispose();
                // The selection is dropped whichever sequence was deleted, so the panel no longer
                // refers to a removed record.
                m_pSelectedParameter = null;

                m_hSequenceData.SetSeqIDIsForWriting();
                m_hSequenceData.SequenceListReadQuery();
                m_hSequenceData.ReCheckSeqIDIsForWriting();

                // Switches to "all" so the reloaded list is shown, then fills it and sets the
                // controls again using the last init result.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    toggleShowChecked.IsChecked = false;
                    toggleShowAll.IsChecked = true;
                    toggleWhatToShow(true);
                });

                PopulateData();
                EnableControls(m_bInitProcessOK);
            }
        }


        private void ddlCountType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Yellow marks a count type that differs from the stored value; with no selected
            // sequence the color is left unchanged.
            if (m_pSelectedParameter != null)
            {
                int iCurrentValue = (int)m_pSelectedParameter.m_uCountType;
                if (ddlCountType.SelectedIndex == iCurrentValue)
                {
                    ddlCountType.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    ddlCountType.Background = new SolidColorBrush(Colors.Yellow);
                }
            }
        }

        //Total Timeoutの入力文字チェック
        private void CheckInputRangeOfCompleteTimeCount(object sender)
        {
            try
            {
                var txt = (sender as TextBox);
                // Empty text is allowed; otherwise text that isn't an integer, is above 65535 or
                // has a leading zero loses its last character, e.g. "65536" becomes "6553" and
                // "07" becomes "0", and the caret moves to the end.
                if (txt.Text == "")
                {
                    return;
                }
                int ITest;

                if (!Int32.TryParse(txt.Text, out ITest) || 65535 < ITest
                    ||txt.Text[0].Equals('0') && txt.Text.Length > 1)
                {
                    // Setting Text raises TextChanged again, so trimming repeats until the text
                    // passes, e.g. a pasted "abc" shrinks to "".
                    txt.Text = txt.Text.Substring(0, txt.Text.Length - 1);
                    txt.Select(txt.Text.Length, 0);
                }

            }
            catch (Exception)
            {
                //文字入力チェック時に例外が発生したらそのときはもう気にしない方がいいです
            }
        }

        /// <summary>
        /// フォーカスが当たっているコントロールのテキストが変更された時（イベント）に発火する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt1stJobCompleteTimeCount_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void txtBatchProcessCompleteTimeCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is checked and trimmed first, then compared as a string with the stored
            // timeout, so emptying the box when the stored value is 0 shows yellow ("" differs
            // from "0").
            CheckInputRangeOfCompleteTimeCount(sender);

            if (m_pSelectedParameter != null)
            {
                if (txtBatchProcessCompleteTimeCount.Text != m_pSelectedParameter.m_uBatchCompTimeout.ToString())
                {
                    txtBatchProcessCompleteTimeCount.Background = new SolidColorBrush(Colors.Yellow);
                }
                else
                {
                    txtBatchProcessCompleteTimeCount.Background = new SolidColorBrush(Colors.White);
                }
            }
            else
            {
                txtBatchProcessCompleteTimeCount.Background = new SolidColorBrush(Colors.White);
            }
        }

        //Job列のChangedイベント
        private void ddlSelectedJobIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox ddl = (ComboBox)sender;

            // With no sequence selected, every job combo is forced back to the blank entry.
            if (m_pSelectedParameter == null)
            {
                ddl.SelectedIndex = 0;
            }

            if (ddl.Tag != null)
            {
                // Tag holds the 1-based row number, so row 1 reads m_listSequenceDetailListBox[0].
                int iSelectedJobOrder = (int)ddl.Tag - 1;

                if (m_pSelectedParameter != null)
                {
                    if (m_listSequenceDetailListBox[iSelectedJobOrder].SelectedJobIndex > 0)
                    {
                        // A chosen job is white only if its ID equals the stored slot's ID;
                        // unassigned slots are padded with ID 0, so picking any job with another
                        // ID there shows yellow.
                        if ((m_hSequenceData.m_dicJobNames_ForList.First(x => x.Value == m_listSequenceDetailListBox[iSelectedJobOrder].SelectedJobIndex).Key.CompareTo(m_pSelectedParameter.m_listJobs[iSelectedJobOrder].m_uJobID) == 0))
                        {
                            ddl.Background = new SolidColorBrush(Colors.White);
                        }
                        else
                        {
                            ddl.Background = new SolidColorBrush(Colors.Yellow);
                        }
                    }
                    else if (m_pSelectedParameter.m_listJobs[iSelectedJobOrder].m_bAssigned)
                    {
                        ddl.Background = new SolidColorBrush(Colors.Yellow);
                    }
                    else
                    {
                        ddl.Background = new SolidColorBrush(Colors.White);
                    }
                }
            }
        }

        //Repeat Countの入力チェック
        private void CheckInputRangeOfRepeatCount(object sender)
        {
            try
            {
                var txt = (sender as TextBox);
                int ITest;

                // Empty text is allowed; anything not an integer in 1 to 255 loses its last
                // character, e.g. "256" becomes "25" and "0" becomes "", and the caret moves to
                // the end.
                if (txt.Text == "")
                {
                    txt.Text = "";
                }
                else if (!Int32.TryParse(txt.Text, out ITest) || 255 < ITest || ITest < 1)
                {
                    txt.Text = txt.Text.Substring(0, txt.Text.Length - 1);
                    txt.Select(txt.Text.Length, 0);
                }
            }
            catch (Exception)
            {
                //文字入力チェック時に例外が発生したらそのときはもう気にしない方がいいです
            }
        }

        private void txtRepeatCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckInputRangeOfRepeatCount(sender);

            TextBox txt = (TextBox)sender;

            // The total is recalculated on every edit from the rows' RepeatCount values.
            update_totalcount();

            if (txt.Tag != null)
            {
                int iSelectedJobOrder = (int)txt.Tag - 1;

                if (m_pSelectedParameter != null)
                {
                    // An empty box compares as "0", so clearing a slot whose stored count is 0
                    // stays white.
                    string sRepeatCount = txt.Text.Equals("") ? "0" : txt.Text;

                    if (sRepeatCount != m_pSelectedParameter.m_listJobs[iSelectedJobOrder].m_uRepeatCount.ToString())
                    {
                        txt.Background = new SolidColorBrush(Colors.Yellow);
                    }
                    else
                    {
                        txt.Background = new SolidColorBrush(Colors.White);
                    }
                }
            }
        }

        //REPEAT数の合計値の算出
        private void update_totalcount()
        {
            try
            {
                // Sums RepeatCount over all rows, e.g. 2, 5 and 0 give 7; with every count at most
                // 255 the total stays small.
                int iTemp = m_listSequenceDetailListBox.Select(x => (int)x.RepeatCount).Sum();
                lblTorqueCounter.Text = iTemp.ToString();
            }
            catch (ArgumentException)
            {

            }
        }

        private void toggleShowChecked_Checked(object sender, RoutedEventArgs e)
        {
            // The two toggles act as a pair: each forces the other off; this one shows only
            // records marked for writing.
            toggleShowChecked.IsChecked = true;
            toggleShowAll.IsChecked = false;

            toggleWhatToShow(false);
        }

        private void toggleShowAll_Checked(object sender, RoutedEventArgs e)
        {
            // Shows every record and switches the filter back to the full list.
            toggleShowChecked.IsChecked = false;
            toggleShowAll.IsChecked = true;

            toggleWhatToShow(true);
        }

        #region テキストボックス入力コントロール

        /// <summary>
        /// フォーカスが外れた時、数値でなければテキストを空にする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            // With no sequence selected any typed text is discarded; text that isn't an integer is
            // also cleared when focus leaves.
            if (m_pSelectedParameter == null)
            {
                txt.Text = "";
            }

            int iTestInt;

            if (!Int32.TryParse(txt.Text, out iTestInt))
            {
                txt.Text = "0";
                txt.Text = "";
            }
        }
        #endregion

        /// <summary>
        /// 明細リストビューの選択状態を解除する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvList2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Detail rows can't stay selected; any selection is cleared at once.
            lvList2.SelectedIndex = -1;
        }


        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Shows or hides the page scroll bar based on the new page size.
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }

        /// <summary>
        /// Total Timeoutテキストボックスの入力範囲をチェックする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtBatchProcessCompleteTimeCount_LostFocus(object sender, RoutedEventArgs e)
        {
            // With no sequence selected the box is cleared; otherwise the value is checked by
            // CommonUtil against the range 0 to 65535.
            if (m_pSelectedParameter == null)
            {
                (sender as TextBox).Text = "";
                return;
            }

            CommonUtil.CheckInputRangeOfInt(sender, 0, 65535, 0);
        }
        #endregion

        /// <summary>
        /// One row of the detail list: a 1-based read-only row number, the shared job name list,
        /// the selected position in it (-1 none, 0 blank) and a repeat count; it raises no change
        /// notifications, so InitSequenceDetailListBox binds the list again after changing rows.
        /// </summary>
        private class SequenceDatailListBoxElement
        {
            private int m_iCount;
            private List<string> m_listJobNames;
            private int m_iSelectedJobIndex;
            private uint m_uRepeatCount;

            public int Count
            {
                get { return m_iCount; }
            }

            public List<string> ListJobID
            {
                get { return m_listJobNames; }
                set { m_listJobNames = value; }
            }

            public int SelectedJobIndex
            {
                get { return m_iSelectedJobIndex; }
                set { m_iSelectedJobIndex = value; }
            }

            public uint RepeatCount
            {
                get { return m_uRepeatCount; }
                set { m_uRepeatCount = value; }
            }

            public SequenceDatailListBoxElement(int IN_iCount, List<string> IN_pList, uint IN_uRepeatCount)
            {
                m_iCount = IN_iCount;
                // The list is stored by reference, so all rows share the one list built by
                // GetJobList_ForSequencePage; SelectedJobIndex is not set here and starts at 0.
                m_listJobNames = IN_pList;
                m_uRepeatCount = IN_uRepeatCount;
            }
        }

    }
}
