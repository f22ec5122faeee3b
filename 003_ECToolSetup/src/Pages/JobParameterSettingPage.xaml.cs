/*
 * Lists the job parameters kept in the local database, lets the user add, import, delete and mark
 * jobs, and writes the marked jobs to a USB-connected device. On load, InitProcess reads the local
 * job and sequence lists. When the USB link is up and the controller IDs match, it also reads the
 * device's jobs and sequences, compares them in CheckSameData and checks them against device
 * limits in CheckValueLimits. Per-job flags, the ordered m_listCWJobID list and the single counter
 * job ID live in the shared ECToolJobData object, and LabelUpdate mirrors them into the list view.
 * Slow work runs on the thread pool, and control changes go back through the Dispatcher.
 */
using ECToolLibrary;
using ECToolSetup.Codes;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace ECToolSetup.Pages
{
    public sealed partial class JobParameterSettingPage : Page
    {
        private ZALVEVELComm m_hZALVEVELComm;

        private ECToolUSBCommonFunctions m_hUSBFunctions;

        private ECToolUSBConnection m_hUSBConnection;

        private ECToolSetupData m_hSetupData;

        private MultiLanguageSupporter m_hMultiLanguage;

        private ECToolJobData m_hJobData;

        private ECToolSequenceData m_hSequenceData;

        private ECToolInitialSettingFunction m_hSettingFlags;

        private ECToolCommonCommFunctions m_hCommonCommFunctions;

        /// <summary>
        /// Set when a deleted or unwritten job is still used by a device sequence; Write then wipes
        /// the device sequences and clears this only if that wipe succeeds, so a failed wipe is
        /// retried on the next write.
        /// </summary>
        private bool m_bSequenceDeleteCheck;

        /// <summary>
        /// Distinct non-zero job IDs used by any sequence read from the device, rebuilt by
        /// CreateSequenceUseJobIDList after each device read.
        /// </summary>
        private List<uint> m_listSequenceUseJobID;

        /// <summary>
        /// Holds only the controller ID dialog from USB_Action1, so OnUSBDisconnected can hide it;
        /// it is reset to null once that dialog closes.
        /// </summary>
        private ContentDialog m_Dialog;

        /// <summary>
        /// False when the USB link was not usable during InitProcess, true once CheckValueLimits
        /// has run; it drives the Write button.
        /// </summary>
        private bool m_bInitProcessOK;

        public string strJobDelete { get; private set; }

        /// <summary>
        /// Each service object comes from its GetInstance call, so job and sequence state held
        /// there outlives this page between navigations. USB and beacon handlers are not attached
        /// here but in OnFormLoaded, so that every load pairs with the unsubscription done on
        /// unload or before navigating away.
        /// </summary>
        public JobParameterSettingPage()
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
            m_listSequenceUseJobID = new List<uint>();

            InitializeComponent();
            Loaded += OnFormLoaded;
            Unloaded += OnFormUnloaded;
        }

        /// <summary>
        /// Offers to save only when unsaved changes exist and the USB link is usable. OK writes
        /// with IN_bExitCall set, so the page navigates away only after the write-complete dialog.
        /// Cancel discards the changes and leaves. Closing the dialog any other way keeps the user
        /// on the page.
        /// </summary>
        public async void OnBackRequested(object sender, Windows.UI.Core.BackRequestedEventArgs e)
        {
            if (m_hJobData.m_bJobParameterDataModified && m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.MLPCOMM_TYPE_USB) && m_hUSBConnection.IsUSBConnectProcessOK())
            {
                ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[57]Job parameter書込み確認", DialogType.DIALOG_OKCANCEL));
                if (contentDialogResult == ContentDialogResult.Primary)
                {
                    CallWrite(true);
                }
                else if (contentDialogResult == ContentDialogResult.Secondary)
                {
                    UnregisterEvent();
                    base.Frame.Navigate(typeof(SettingSelectionPage));
                }
            }
            else
            {
                UnregisterEvent();
                base.Frame.Navigate(typeof(SettingSelectionPage));
            }
        }

        /// <summary>
        /// Returning from the edit page reuses the job data held in ECToolJobData instead of
        /// reading the device again: it re-reads the local list, re-checks activation and redraws.
        /// Any other arrival runs the full InitProcess.
        /// </summary>
        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            if (!m_hJobData.m_bFromJobParamEditPage)
            {
                CallInitProcess();
            }
            else
            {
                m_hJobData.JobListReadQuery();
                m_hJobData.ReCheckActivation();
                PopulateData();
                if (m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.MLPCOMM_TYPE_USB) && m_hUSBConnection.IsUSBConnectProcessOK())
                {
                    // With a zero max torque, every enabled step whose torque threshold is above
                    // zero would fail CheckValueLimits, so the full init path, which fetches the
                    // device limits, runs instead.
                    if (m_hSetupData.m_uMaxTorque == 0.0)
                    {
                        CallInitProcess();
                    }
                    else
                    {
                        CheckValueLimits(true);
                    }
                }
                else
                {
                    EnableControls(IN_bEnabled: false);
                }
            }
            // Cleared so that a later arrival does not still see the job chosen by btnEdit_Click
            // as selected.
            m_hJobData.m_bSelectedJobIDSet = false;
            m_hUSBConnection.USBConnected += OnUSBConnected;
            m_hUSBConnection.USBDisconnected += OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn += OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff += OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived += OnBeaconReceived;
        }

        /// <summary>
        /// Each beacon starts a USB device check; the three USB_Action methods are the callbacks
        /// that CallCheckUSBDevice may invoke, and null is passed for its fourth callback.
        /// </summary>
        private void OnBeaconReceived(object sender, BeaconReceivedEventArgs e)
        {
            m_hUSBConnection.CallCheckUSBDevice(USB_Action1, USB_Action2, USB_Action3, null);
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
        /// Gives each job in m_listCWJobID a label equal to its 1-based position in that list, e.g.
        /// with the list [5, 2], job 5 gets "1" and job 2 gets "2". While fewer than 8 entries
        /// exist, every job's check box stays enabled; at 8, only the listed jobs keep it enabled.
        /// Jobs that lost their place have their label and check cleared. num is the row index, so
        /// the rows must be in the same order as m_App_ListJobParameter_All.
        /// </summary>
        private void LabelUpdate()
        {
            int num = 0;
            int num2 = 1;
            bool flag = false;
            flag = (m_hJobData.m_listCWJobID.Count < 8);
            foreach (ECToolJobParameter item in m_hJobData.m_App_ListJobParameter_All)
            {
                // IndexOf returns -1 when the job is absent, so num3 is 0 for unlisted jobs and
                // the 1-based position otherwise.
                int num3 = m_hJobData.m_listCWJobID.IndexOf(item.JobID) + 1;
                item.IsCWEnabled = flag;
                if (0 < num3)
                {
                    item.IsCWEnabled = true;
                    item.isActivateNormalRotation = true;
                    item.isLabelNumber = num3.ToString();
                    CommonUtil_UI.ListViewHack_SetCheck(lvList, 3, num, num2, item.isActivateNormalRotation, num3);
                }
                else if (item.isLabelNumber != "" && num3 == 0)
                {
                    item.isActivateNormalRotation = false;
                    item.isLabelNumber = null;
                    CommonUtil_UI.ListViewHack_SetCheck(lvList, 3, num, num2, item.isActivateNormalRotation, 0);
                }
                // A job disabled by CheckValueLimits or EnableControls never gets an enabled check
                // box, even when it is listed.
                item.IsCWEnabled &= item.IsEnabled;
                CommonUtil_UI.ListViewHack_SetEnable(lvList, 3, num, num2, item.IsCWEnabled);
                num++;
            }
        }

        /// <summary>
        /// Unchecking a job for writing also removes it from m_listCWJobID and drops it as the
        /// counter job, because Write only accepts activated jobs that are also written. Rows are
        /// matched by comparing the check box Tag with JobID.
        /// </summary>
        private void OnForWritingCheckClicked(object sender, RoutedEventArgs e)
        {
            m_hJobData.m_bJobParameterDataModified = true;
            CheckBox checkBox = (CheckBox)sender;
            // GetValueOrDefault turns an indeterminate (null) state into false, so that state is
            // handled like an unchecked box.
            if (!checkBox.IsChecked.GetValueOrDefault() == true)
            {
                int num = 0;
                foreach (ECToolJobParameter item in m_hJobData.m_App_ListJobParameter_All)
                {
                    if ((uint)checkBox.Tag != item.JobID)
                    {
                        num++;
                        continue;
                    }
                    if (item.isActivateNormalRotation)
                    {
                        m_hJobData.m_listCWJobID.Remove(item.JobID);
                        item.isActivateNormalRotation = false;
                        // Relabels the remaining jobs at once, because removing an entry shifts
                        // the positions of every later entry.
                        LabelUpdate();
                    }
                    if (!item.isActivateCounterRotation)
                    {
                        break;
                    }
                    item.isActivateCounterRotation = false;
                    m_hJobData.m_bActivatedJobIdSet_Counter = false;
                    m_hJobData.m_uActivatedJobID_Counter = 0u;
                    CommonUtil_UI.ListViewHack_SetCheck(lvList, 3, num, 2, isChecked: false);
                    break;
                }
            }
            // In the filtered view the job just unchecked must leave the list, so the filtered
            // list is rebuilt.
            if (toggleShowChecked.IsChecked.GetValueOrDefault())
            {
                toggleWhatToShow(IN_bShowAll: false);
            }
        }

        /// <summary>
        /// Checking adds the job at the end of m_listCWJobID, so it takes the next label number.
        /// The check is reverted when 8 jobs are already listed or when the job is not marked for
        /// writing; neither case counts as a change.
        /// </summary>
        private void OnActivationCheckClicked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            if (checkBox.IsChecked == false)
            {
                m_hJobData.m_listCWJobID.Remove((uint)checkBox.Tag);
                LabelUpdate();
                m_hJobData.m_bJobParameterDataModified = true;
                return;
            }
            // 8 is the same limit that LabelUpdate and Write use for this list.
            if (m_hJobData.m_listCWJobID.Count >= 8)
            {
                ((CheckBox)sender).IsChecked = false;
                return;
            }
            foreach (ECToolJobParameter item in m_hJobData.m_App_ListJobParameter_All)
            {
                if ((uint)checkBox.Tag == item.JobID)
                {
                    if (!item.isForWriting)
                    {
                        ((CheckBox)sender).IsChecked = false;
                        break;
                    }
                    m_hJobData.m_listCWJobID.Add((uint)checkBox.Tag);
                    LabelUpdate();
                    m_hJobData.m_bJobParameterDataModified = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Only one job can be the counter job. Checking a new one clears the previous job's flag
        /// and its check box, which is found by its index in m_App_ListJobParameter_All. A job that
        /// is not marked for writing cannot be chosen, and that case counts as no change.
        /// </summary>
        private void OnActivationCounterCheckClicked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            if (checkBox.IsChecked == false)
            {
                m_hJobData.m_bActivatedJobIdSet_Counter = false;
                m_hJobData.m_uActivatedJobID_Counter = 0u;
                m_hJobData.m_bJobParameterDataModified = true;
                return;
            }
            int num = 0;
            int num2 = 0;
            foreach (ECToolJobParameter item in m_hJobData.m_App_ListJobParameter_All)
            {
                if (item.JobID == (uint)checkBox.Tag && !item.isForWriting)
                {
                    ((CheckBox)sender).IsChecked = false;
                    return;
                }
                if (item.JobID == m_hJobData.m_uActivatedJobID_Counter)
                {
                    num2 = num;
                }
                num++;
            }
            // 0 means no counter job is set, so there is no previous row to clear.
            if (0 < m_hJobData.m_uActivatedJobID_Counter)
            {
                m_hJobData.m_App_ListJobParameter_All[num2].isActivateCounterRotation = false;
                CommonUtil_UI.ListViewHack_SetCheck(lvList, 3, num2, 2, isChecked: false);
            }
            m_hJobData.m_uActivatedJobID_Counter = (uint)checkBox.Tag;
            m_hJobData.m_bActivatedJobIdSet_Counter = true;
            m_hJobData.m_bJobParameterDataModified = true;
        }

        private void OnUSBConnected(object o, USBConnectionEventArgs e)
        {
        }

        private void OnLoadingScreenOn(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(IN_bVisible: true);
        }

        private void OnLoadingScreenOff(object sender, USBConnectionEventArgs e)
        {
            ShowLoadingScreen(IN_bVisible: false);
        }

        /// <summary>
        /// Hides the controller ID dialog first, if it is showing, then disables editing and clears
        /// the set of job IDs marked for writing. The list is redrawn so that every write check
        /// appears cleared.
        /// </summary>
        private async void OnUSBDisconnected(object o, USBConnectionEventArgs e)
        {
            if (m_Dialog != null)
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
                {
                    m_Dialog.Hide();
                });
            }
            EnableControls(IN_bEnabled: false);
            m_hJobData.m_setJobIDForWriting.Clear();
            m_hJobData.ReCheckActivation();
            PopulateData();
        }

        /// <summary>
        /// Asks about the controller ID: OK goes to AppSettingPage, Cancel to SettingSelectionPage.
        /// m_Dialog is kept while the dialog is open so a disconnect can close it.
        /// </summary>
        private async void USB_Action1()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
            {
                m_Dialog = DialogMaker.MakeDialog("[4]ControllerID情報確認ダイアログ", DialogType.DIALOG_OKCANCEL);
                ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(m_Dialog);
                if (contentDialogResult == ContentDialogResult.Primary)
                {
                    base.Frame.Navigate(typeof(AppSettingPage));
                }
                else if (contentDialogResult == ContentDialogResult.Secondary)
                {
                    base.Frame.Navigate(typeof(SettingSelectionPage));
                }
                m_Dialog = null;
            });
        }

        /// <summary>
        /// m_listQueries is cleared before InitialSetting runs on the UI thread, so that
        /// InitialSetting starts without queries left from an earlier run.
        /// </summary>
        private async void USB_Action2()
        {
            m_hSettingFlags.m_listQueries = null;
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
            {
                await m_hSettingFlags.InitialSetting();
            });
        }

        /// <summary>
        /// Loads settings through LoadSettings_NotCorrespond and then reloads the whole page from
        /// the database and the device.
        /// </summary>
        private void USB_Action3()
        {
            m_hUSBFunctions.LoadSettings_NotCorrespond();
            CallInitProcess();
        }

        /// <summary>
        /// Moves InitProcess off the UI thread. Only the part before its first await runs inside
        /// this Task, which covers the local database reads; after that, each UI step is posted to
        /// the Dispatcher.
        /// </summary>
        private async void CallInitProcess()
        {
            await Task.Run(delegate
            {
                InitProcess();
            });
        }

        /// <summary>
        /// Clears m_listCWJobID, then reads the local job and sequence lists and resets the view to
        /// show all jobs. With a usable USB link and matching app and device controller IDs, it
        /// reads the device's jobs and sequences and continues in _InitProcess. If the device jobs
        /// cannot be read, a [99] error dialog appears, and the loading screen is hidden once it is
        /// acknowledged. Without a usable link, editing is disabled and the overlay is hidden.
        /// </summary>
        private async void InitProcess()
        {
            ShowLoadingScreen(IN_bVisible: true);
            // Cleared first so that activation from an earlier load cannot carry over;
            // CheckSameData then keeps only IDs that are present on the device.
            m_hJobData.m_listCWJobID.Clear();
            m_hJobData.JobListReadQuery();
            m_hSequenceData.SequenceListReadQuery();
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
            {
                toggleShowChecked.IsChecked = false;
                toggleShowAll.IsChecked = true;
                toggleWhatToShow(IN_bShowAll: true);
            });
            if (m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.MLPCOMM_TYPE_USB) && m_hUSBConnection.IsUSBConnectProcessOK())
            {
                if (m_hSetupData.m_uApp_ControllerID == m_hSetupData.m_uDevice_ControllerID)
                {
                    if (m_hJobData.GetJobParameters())
                    {
                        // Emptied before the read so that the list built by
                        // CreateSequenceUseJobIDList reflects only the sequences currently on the
                        // device.
                        m_hSequenceData.m_Device_DicSequenceParameter.Clear();
                        m_hSequenceData.GetSequenceParameters();
                        CreateSequenceUseJobIDList();
                        _InitProcess();
                    }
                    else
                    {
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                        {
                            ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[99]システムエラー発生ダイアログ", DialogType.DIALOG_OK));
                            if (contentDialogResult == ContentDialogResult.Primary)
                            {
                                ShowLoadingScreen(IN_bVisible: false);
                            }
                        });
                    }
                }
            }
            else
            {
                ShowLoadingScreen(IN_bVisible: false);
                m_bInitProcessOK = false;
                EnableControls(m_bInitProcessOK);
            }
        }

        /// <summary>
        /// CheckSameData marks the jobs that exist on the device and returns true when they differ
        /// from the local copies. In that case the [63] dialog must be acknowledged before the
        /// device limits are fetched. Both paths then redraw and run CheckValueLimits, which hides
        /// the loading screen and enables controls. If GetDeviceAbilityInfo fails, the overlay is
        /// hidden and a [99] error dialog is shown instead.
        /// </summary>
        private async void _InitProcess()
        {
            if (CheckSameData())
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                {
                    ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[63]Job parameter差異通知ダイアログ", DialogType.DIALOG_OK));
                    if (contentDialogResult == ContentDialogResult.Primary)
                    {
                        if (m_hJobData.GetDeviceAbilityInfo())
                        {
                            PopulateData();
                            LabelUpdate();
                            CheckValueLimits();
                        }
                        else
                        {
                            ShowLoadingScreen(IN_bVisible: false);
                            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                            {
                                await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[99]システムエラー発生ダイアログ", DialogType.DIALOG_OK));
                            });
                        }
                    }
                });
            }
            else
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                {
                    if (m_hJobData.GetDeviceAbilityInfo())
                    {
                        PopulateData();
                        CheckValueLimits();
                    }
                    else
                    {
                        ShowLoadingScreen(IN_bVisible: false);
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                        {
                            await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[99]システムエラー発生ダイアログ", DialogType.DIALOG_OK));
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Collects each job ID referenced by any device sequence once, skipping 0, so Write can
        /// tell whether some sequence would lose a job it uses.
        /// </summary>
        private void CreateSequenceUseJobIDList()
        {
            m_listSequenceUseJobID.Clear();
            foreach (ECToolSequenceParameter value in m_hSequenceData.m_Device_DicSequenceParameter.Values)
            {
                for (int i = 0; i < value.m_listJobs.Count; i++)
                {
                    uint uJobID = value.m_listJobs[i].m_uJobID;
                    if (!m_listSequenceUseJobID.Contains(uJobID) && 0 < uJobID)
                    {
                        m_listSequenceUseJobID.Add(uJobID);
                    }
                }
            }
        }

        /// <summary>
        /// A job fails when any enabled transit step has a torque threshold above m_uMaxTorque or a
        /// speed outside m_uMinSpeed to m_uMaxSpeed. It also fails when it has more enabled steps
        /// than m_uAvailableStepCount: with an available count of 3, four enabled steps that are
        /// all in range give num2 = 4 and fail. A failing job loses every activation, its write
        /// mark and its enabled state. This method always ends by hiding the loading screen and
        /// enabling the Write button.
        /// </summary>
        private void CheckValueLimits(bool bShowDialog = false)
        {
            bool flag = false;
            int num = 0;
            foreach (ECToolJobParameter item in m_hJobData.m_App_ListJobParameter_All)
            {
                bool flag2 = true;
                int num2 = 0;
                for (int i = 0; i < ECToolJobData.m_iMaxTransitStep; i++)
                {
                    if (!item.m_arrTransit[i].m_bEnabled)
                    {
                        continue;
                    }
                    if (item.m_arrTransit[i].m_uTransit_Torque_Threshold > m_hSetupData.m_uMaxTorque)
                    {
                        flag2 = false;
                        break;
                    }
                    if (item.m_arrTransit[i].m_uTransit_Speed > m_hSetupData.m_uMaxSpeed)
                    {
                        flag2 = false;
                        break;
                    }
                    if (item.m_arrTransit[i].m_uTransit_Speed < m_hSetupData.m_uMinSpeed)
                    {
                        flag2 = false;
                        break;
                    }
                    // Counts enabled steps only up to the first out-of-range step; that step has
                    // already failed the job, so the count no longer matters.
                    num2++;
                }
                if (num2 > m_hSetupData.m_uAvailableStepCount)
                {
                    flag2 = false;
                }
                if (!flag2)
                {
                    if (m_hJobData.m_listCWJobID.Contains(item.JobID))
                    {
                        m_hJobData.m_listCWJobID.Remove(item.JobID);
                        // Relabels after each removal so the remaining jobs keep consecutive label
                        // numbers.
                        LabelUpdate();
                    }
                    if (item.JobID == m_hJobData.m_uActivatedJobID_Counter)
                    {
                        m_hJobData.m_uActivatedJobID_Counter = 0u;
                    }
                    item.isActivateNormalRotation = false;
                    item.isActivateCounterRotation = false;
                    item.IsEnabled = false;
                    item.IsCWEnabled = false;
                    item.isForWriting = false;
                    flag = true;
                }
                num++;
            }
            ShowLoadingScreen(IN_bVisible: false);
            m_bInitProcessOK = true;
            EnableControls(m_bInitProcessOK);
        }

        /// <summary>
        /// Returns true when any device job below ID 60000 has no local job with the same ID or
        /// differs from it by Equals; local jobs missing on the device do not set it. Each device
        /// job that is found gets marked for writing, and the counter job is flagged on its row.
        /// </summary>
        private bool CheckSameData()
        {
            bool result = false;
            bool flag = false;
            bool flag2 = false;
            int num = 0;
            foreach (KeyValuePair<uint, ECToolJobParameter> item in m_hJobData.m_Device_DicJobParameter)
            {
                bool flag3 = false;
                if (item.Value.JobID >= 60000)
                {
                    continue;
                }
                foreach (ECToolJobParameter item2 in m_hJobData.m_App_ListJobParameter_All)
                {
                    if (item2.JobID < 60000 && item.Value.JobID == item2.JobID)
                    {
                        flag3 = true;
                        item2.isForWriting = true;
                        if (m_hJobData.m_listCWJobID.Contains(item2.JobID))
                        {
                            num++;
                            // flag2 ends true only if every entry of m_listCWJobID belongs to a
                            // job found on the device. E.g. with the list [3, 7] and only job 3 on
                            // the device, num reaches 1 of 2, so flag2 stays false and the list is
                            // cleared.
                            flag2 = ((m_hJobData.m_listCWJobID.Count == num) ? true : false);
                        }
                        if (m_hJobData.m_uActivatedJobID_Counter == item2.JobID)
                        {
                            item2.isActivateCounterRotation = true;
                            flag = true;
                        }
                        if (!item.Value.Equals(item2))
                        {
                            result = true;
                        }
                        break;
                    }
                }
                if (!flag3)
                {
                    result = true;
                }
            }
            if (!flag2)
            {
                m_hJobData.m_listCWJobID.Clear();
            }
            // The counter job ID is dropped when it matched no device job, so a stale ID is not
            // written as active.
            if (!flag)
            {
                m_hJobData.m_uActivatedJobID_Counter = 0u;
            }
            return result;
        }

        /// <summary>
        /// Runs on the UI thread. Setting ItemsSource to null first makes the ListView bind the
        /// list again even when it is the same instance that was just re-sorted. The language table
        /// is looked up with the third dot-separated part of the page's type name, e.g.
        /// "JobParameterSettingPage" from "ECToolSetup.Pages.JobParameterSettingPage".
        /// </summary>
        private async void PopulateData()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
            {
                Dictionary<string, string[]> dictionary = m_hMultiLanguage.m_dicPages[this.ToString().Split(new char[1]
                {
                    '.'
                })[2]];
                lvList.ItemsSource = null;
                if (m_hJobData.m_bJobParameter_ShowAll)
                {
                    if (m_hJobData.m_App_ListJobParameter_All.Count > 0)
                    {
                        // JobIDs are uint, so for a < b the difference wraps, e.g. 2 - 5 gives
                        // 4294967293. In an unchecked context the cast to int turns that back into
                        // -3, which sorts ascending as long as IDs differ by less than 2^31.
                        m_hJobData.m_App_ListJobParameter_All.Sort((ECToolJobParameter a, ECToolJobParameter b) => (int)(a.JobID - b.JobID));
                        lvList.ItemsSource = m_hJobData.m_App_ListJobParameter_All;
                    }
                }
                else if (m_hJobData.m_App_ListJobParameter_Filtered.Count > 0)
                {
                    m_hJobData.m_App_ListJobParameter_Filtered.Sort((ECToolJobParameter a, ECToolJobParameter b) => (int)(a.JobID - b.JobID));
                    lvList.ItemsSource = m_hJobData.m_App_ListJobParameter_Filtered;
                }
                // Called after the items are bound so that the label and check state reach the
                // rows of the current ItemsSource.
                LabelUpdate();
                if (m_hJobData.m_bJobParameter_ShowAll)
                {
                    foreach (ECToolJobParameter item in m_hJobData.m_App_ListJobParameter_All)
                    {
                        // Key "0011" holds the text for the delete button, one entry per language,
                        // indexed by the current language.
                        item.isLabelDelete = dictionary["0011"][m_hMultiLanguage.m_iCurrentLanguage];
                        CommonUtil_UI.ListViewHack_SetDeleteText(lvList, item.isLabelDelete);
                    }
                }
                else
                {
                    foreach (ECToolJobParameter item2 in m_hJobData.m_App_ListJobParameter_Filtered)
                    {
                        item2.isLabelDelete = dictionary["0011"][m_hMultiLanguage.m_iCurrentLanguage];
                        CommonUtil_UI.ListViewHack_SetDeleteText(lvList, item2.isLabelDelete);
                    }
                }
            });
        }

        /// <summary>
        /// Disabling also clears IsEnabled and IsCWEnabled on every job. Enabling touches only the
        /// Write button, so jobs disabled by CheckValueLimits stay disabled.
        /// </summary>
        private async void EnableControls(bool IN_bEnabled)
        {
            if (!IN_bEnabled)
            {
                foreach (ECToolJobParameter item in m_hJobData.m_App_ListJobParameter_All)
                {
                    item.IsEnabled = IN_bEnabled;
                    item.IsCWEnabled = IN_bEnabled;
                }
            }
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
            {
                btnWrite.IsEnabled = IN_bEnabled;
            });
        }

        private async void ShowLoadingScreen(bool IN_bVisible)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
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

        /// <summary>
        /// The description has each single quote doubled before it goes into the SQL literal. Only
        /// JOB_ID and JOB_DESCRIPTION are inserted; the remaining columns keep their database
        /// defaults. After the insert the job lists are re-read, the new job's activation is
        /// checked, the device limits are applied when the USB link is usable, and the view returns
        /// to show all.
        /// </summary>
        private async void btnNew_Click(object sender, RoutedEventArgs e)
        {
            NewFileDialogResult newFileDialogResult = await DialogMaker.NewFileDialog("[31]新規Job追加ダイアログ");
            if (newFileDialogResult.m_Result == ContentDialogResult.Primary)
            {
                int iID = newFileDialogResult.m_iID;
                string strDescription = newFileDialogResult.m_strDescription?.Replace("'", "''");
                DBManager.DoQuery($"INSERT INTO `t_job_parameter` (`JOB_ID`, `JOB_DESCRIPTION`) VALUES ('{iID}', '{strDescription}');").QueryReader.Dispose();
                m_hJobData.m_bJobParameterDataModified = true;
                m_hJobData.GetJobIDsForWriting();
                m_hJobData.JobListReadQuery();
                m_hJobData.ReCheckActivationForNewJob((uint)iID);
                if (m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.MLPCOMM_TYPE_USB) && m_hUSBConnection.IsUSBConnectProcessOK())
                {
                    CheckValueLimits();
                }
                else
                {
                    EnableControls(IN_bEnabled: false);
                }
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
                {
                    toggleShowChecked.IsChecked = false;
                    toggleShowAll.IsChecked = true;
                    toggleWhatToShow(IN_bShowAll: true);
                });
            }
        }

        /// <summary>
        /// Reads the chosen .job file and takes its second row as the field list, then asks for a
        /// new ID and description. The job is built from the queries of GetSaveQueries; every query
        /// runs even after one fails, and success needs all of them to return true. Any exception,
        /// e.g. a short row or a boolean field that Convert.ToBoolean cannot parse, shows the [32]
        /// import-failure dialog.
        /// </summary>
        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            FileOpenPicker fileOpenPicker = new FileOpenPicker();
            fileOpenPicker.ViewMode = PickerViewMode.Thumbnail;
            fileOpenPicker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;
            fileOpenPicker.FileTypeFilter.Add(".job");
            StorageFile file = await fileOpenPicker.PickSingleFileAsync();
            if (file != null)
            {
                try
                {
                    string[] list = (await CSVManager.ReadFile(file))[1];
                    NewFileDialogResult result = await DialogMaker.NewFileDialog("[31]新規Job追加ダイアログ");
                    if (result.m_Result == ContentDialogResult.Primary)
                    {
                        int jobid = result.m_iID;
                        string strJobDescription = result.m_strDescription;
                        List<string> listSaveQueries = await GetSaveQueries(list, jobid, strJobDescription);
                        bool bSucceed = true;
                        foreach (string query in listSaveQueries)
                        {
                            bSucceed &= DBManager.DoNonQuery(query);
                        }
                        if (bSucceed)
                        {
                            m_hJobData.GetJobIDsForWriting();
                            m_hJobData.JobListReadQuery();
                            m_hJobData.ReCheckActivation();
                            if (m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.MLPCOMM_TYPE_USB) && m_hUSBConnection.IsUSBConnectProcessOK())
                            {
                                CheckValueLimits(bShowDialog: true);
                            }
                            else
                            {
                                EnableControls(IN_bEnabled: false);
                            }
                            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
                            {
                                toggleShowChecked.IsChecked = false;
                                toggleShowAll.IsChecked = true;
                                toggleWhatToShow(IN_bShowAll: true);
                            });
                        }
                        else
                        {
                            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                            {
                                await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[32]Job parameter Import失敗通知ダイアログ", DialogType.DIALOG_OK));
                            });
                        }
                    }
                }
                catch (Exception)
                {
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                    {
                        await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[32]Job parameter Import失敗通知ダイアログ", DialogType.DIALOG_OK));
                    });
                }
            }
        }

        /// <summary>
        /// Builds one INSERT, one UPDATE for the common fields in list[2] to list[10], and one
        /// UPDATE for each transit step, with single quotes doubled in every field. Each step uses
        /// 27 fields starting at index 11 + i * 27, and its first field decides whether that step
        /// is written or only switched off. For the second step (i = 1), list[38] is the enable
        /// flag and list[42] the speed, written to TRANSIT_STEP_CTRL2 and TRANSIT_SPEED2.
        /// </summary>
        public async Task<List<string>> GetSaveQueries(string[] list, int jobid, string strJobDescription)
        {
            List<string> listSaveQueries = new List<string>();
            Exception queryException = null;
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
            {
                try
                {
                list = Array.ConvertAll(list, value => value?.Replace("'", "''"));
                string strDescription = strJobDescription?.Replace("'", "''");
                string item = $"INSERT INTO `t_job_parameter` (`JOB_ID`, `JOB_DESCRIPTION`) VALUES ('{jobid}', '{strDescription}');";
                listSaveQueries.Add(item);
                // Upper and lower values sit in the field list as lower first, then upper: list[3]
                // is the lower error flag and list[4] the upper one, and list[5] and list[6]
                // follow the same order.
                string item2 = $"UPDATE `t_job_parameter` SET \r\n`STEPCMN_INTEGRATION_AGL_TRQ_THRESHOLD`='{list[2]}',\r\n`STEPCMN_INTEGRATION_AGL_UPPER_ERR`={Convert.ToByte(Convert.ToBoolean(list[4]))},\r\n`STEPCMN_INTEGRATION_AGL_LOWER_ERR`={Convert.ToByte(Convert.ToBoolean(list[3]))},\r\n`STEPCMN_INTEGRATION_AGL_UPPER`='{list[6]}',\r\n`STEPCMN_INTEGRATION_AGL_LOWER`='{list[5]}',\r\n`STEPCMN_INTEGRATION_TM_UPPER_ERR`={Convert.ToByte(Convert.ToBoolean(list[8]))},\r\n`STEPCMN_INTEGRATION_TM_LOWER_ERR`={Convert.ToByte(Convert.ToBoolean(list[7]))},\r\n`STEPCMN_INTEGRATION_TM_UPPER`='{list[10]}',\r\n`STEPCMN_INTEGRATION_TM_LOWER`='{list[9]}'\r\nWHERE `JOB_ID`={jobid};";
                listSaveQueries.Add(item2);
                for (int i = 0; i < ECToolJobData.m_iMaxTransitStep; i++)
                {
                    // The enable field is compared with "true" ignoring case. Any other text
                    // writes only TRANSIT_STEP_CTRL = 0 and leaves the other columns of that step
                    // untouched.
                    string text = (string.Compare(list[11 + i * 27], "true", ignoreCase: true) != 0) ? $"UPDATE `t_job_parameter` SET `TRANSIT_STEP_CTRL{(i + 1).ToString()}`= 0\r\nWHERE `JOB_ID`={jobid};" : $"UPDATE `t_job_parameter` SET `TRANSIT_STEP_CTRL{(i + 1).ToString()}`= 1,\r\n`TRANSIT_SOFT_START{(i + 1).ToString()}`= '{Convert.ToByte(Convert.ToBoolean(list[12 + i * 27]))}',\r\n`TRANSIT_SOFT_START_TIME{(i + 1).ToString()}`= '{list[13 + i * 27]}',\r\n`TRANSIT_MOTOR_DIRECTION{(i + 1).ToString()}`= '{list[14 + i * 27]}',\r\n`TRANSIT_SPEED{(i + 1).ToString()}`= '{list[15 + i * 27]}',\r\n`TRANSIT_SLOWDOWN_CTRL{(i + 1).ToString()}`= '{Convert.ToByte(Convert.ToBoolean(list[16 + i * 27]))}',\r\n`TRANSIT_SLOWDOWN_START_TRQ{(i + 1).ToString()}`= '{list[17 + i * 27]}',\r\n`TRANSIT_COMPLETION_CONDITION{(i + 1).ToString()}`= '{list[18 + i * 27]}', \r\n`TRANSIT_TORQUE_THRESHOLD{(i + 1).ToString()}`= '{list[19 + i * 27]}',\r\n`TRANSIT_ANGLE_THRESHOLD{(i + 1).ToString()}`= '{list[20 + i * 27]}',\r\n`TRANSIT_TIME_THRESHOLD{(i + 1).ToString()}`= '{list[21 + i * 27]}',\r\n`TRANSIT_TORQUE_UPPER_ERR{(i + 1).ToString()}`= '{Convert.ToByte(Convert.ToBoolean(list[23 + i * 27]))}',\r\n`TRANSIT_TORQUE_LOWER_ERR{(i + 1).ToString()}`= '{Convert.ToByte(Convert.ToBoolean(list[22 + i * 27]))}',\r\n`TRANSIT_TORQUE_UPPER_ERR_VAL{(i + 1).ToString()}`= '{list[25 + i * 27]}',\r\n`TRANSIT_TORQUE_LOWER_ERR_VAL{(i + 1).ToString()}`= '{list[24 + i * 27]}',\r\n`TRANSIT_ANGLE_UPPER_ERR{(i + 1).ToString()}`= '{Convert.ToByte(Convert.ToBoolean(list[27 + i * 27]))}',\r\n`TRANSIT_ANGLE_LOWER_ERR{(i + 1).ToString()}`= '{Convert.ToByte(Convert.ToBoolean(list[26 + i * 27]))}',\r\n`TRANSIT_ANGLE_UPPER_ERR_VAL{(i + 1).ToString()}`= '{list[29 + i * 27]}',\r\n`TRANSIT_ANGLE_LOWER_ERR_VAL{(i + 1).ToString()}`= '{list[28 + i * 27]}',\r\n`TRANSIT_TIME_UPPER_ERR{(i + 1).ToString()}`= '{Convert.ToByte(Convert.ToBoolean(list[31 + i * 27]))}',\r\n`TRANSIT_TIME_LOWER_ERR{(i + 1).ToString()}`= '{Convert.ToByte(Convert.ToBoolean(list[30 + i * 27]))}',\r\n`TRANSIT_TIME_UPPER_ERR_VAL{(i + 1).ToString()}`= '{list[33 + i * 27]}',\r\n`TRANSIT_TIME_LOWER_ERR_VAL{(i + 1).ToString()}`= '{list[32 + i * 27]}',\r\n`TRANSIT_STEP_SWITCHING{(i + 1).ToString()}`= '{list[34 + i * 27]}',\r\n`TRANSIT_STEP_WAIT{(i + 1).ToString()}`= '{Convert.ToByte(Convert.ToBoolean(list[35 + i * 27]))}',\r\n`TRANSIT_WAIT_CONDITION{(i + 1).ToString()}`= '{list[36 + i * 27]}',\r\n`TRANSIT_WAIT_TIME{(i + 1).ToString()}`= '{list[37 + i * 27]}'\r\nWHERE `JOB_ID`={jobid};";
                    listSaveQueries.Add(text);
                }
                }
                catch (Exception ex)
                {
                    // The exception is kept and rethrown after RunAsync returns, so it surfaces to
                    // btnImport_Click's catch.
                    queryException = ex;
                }
            });
            if (queryException != null)
            {
                throw queryException;
            }
            return listSaveQueries;
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            CallWrite();
        }

        /// <summary>
        /// Runs Write off the UI thread. IN_bExitCall is true only when coming from
        /// OnBackRequested, where a successful write also leaves the page.
        /// </summary>
        private async void CallWrite(bool IN_bExitCall = false)
        {
            await Task.Run(delegate
            {
                Write(IN_bExitCall);
            });
        }

        /// <summary>
        /// Checks before writing: at least one job marked for writing, no more than
        /// m_uMaxJobParameters of them, 1 to 8 entries in m_listCWJobID, and exactly one written
        /// job set as counter job. Then it deletes all jobs on the device, wipes the device
        /// sequences if needed, writes the jobs and sends both activation requests. Only when all
        /// five steps succeed is the modified flag cleared; any failure shows [34] and reloads from
        /// the device.
        /// </summary>
        private async void Write(bool IN_bExitCall = false)
        {
            ShowLoadingScreen(IN_bVisible: true);
            List<ECToolJobParameter> list = new List<ECToolJobParameter>();
            int num = 0;
            foreach (ECToolJobParameter item in m_hJobData.m_App_ListJobParameter_All)
            {
                if (item.isForWriting)
                {
                    list.Add(item);
                    if (item.isActivateCounterRotation)
                    {
                        num++;
                    }
                }
            }
            if (list.Count == 0)
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                {
                    ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[69]Job parameter書込み対象不足通知ダイアログ", DialogType.DIALOG_OK));
                    if (contentDialogResult == ContentDialogResult.Primary)
                    {
                        ShowLoadingScreen(IN_bVisible: false);
                    }
                });
            }
            else if (list.Count <= m_hSetupData.m_uMaxJobParameters)
            {
                if (0 < m_hJobData.m_listCWJobID.Count && m_hJobData.m_listCWJobID.Count <= 8 && num == 1)
                {
                    bool flag = m_hJobData.DeleteAllJobParameters();
                    // If the flag is already set (by DeleteJob or a failed wipe), the scan is
                    // skipped. Otherwise any job used by a device sequence but not being written
                    // sets it.
                    if (!m_bSequenceDeleteCheck)
                    {
                        List<uint> list2 = new List<uint>();
                        foreach (ECToolJobParameter item2 in m_hJobData.m_App_ListJobParameter_All)
                        {
                            if (item2.isForWriting)
                            {
                                list2.Add(item2.JobID);
                            }
                        }
                        foreach (uint item3 in m_listSequenceUseJobID)
                        {
                            if (m_bSequenceDeleteCheck)
                            {
                                break;
                            }
                            m_bSequenceDeleteCheck = !list2.Contains(item3);
                        }
                    }
                    bool flag2 = true;
                    if (m_bSequenceDeleteCheck)
                    {
                        await Dispatcher.RunAsync(CoreDispatcherPriority.High, async delegate
                        {
                            ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[72]Sequence data 初期化通知ダイアログ", DialogType.DIALOG_OK));
                        });
                        // The wipe is reported to the user in the [72] dialog before the sequences
                        // are deleted. The flag stays set if the wipe fails, so the next write
                        // tries again. On success, no device sequence uses any job any more.
                        flag2 = m_hSequenceData.DeleteAllSequenceParameters(65535u);
                        m_bSequenceDeleteCheck = !flag2;
                        if (!m_bSequenceDeleteCheck)
                        {
                            m_listSequenceUseJobID.Clear();
                        }
                    }
                    // Each of these calls runs even when an earlier step failed; their results are
                    // only combined afterwards.
                    bool flag3 = m_hJobData.WriteJobParameters();
                    bool flag4 = m_hJobData.CWJobParameterActivationRequest();
                    bool flag5 = m_hJobData.CCWJobParameterActivationRequest();
                    bool flag6 = flag && flag2 && flag3 && flag4 && flag5;
                    if (flag6)
                    {
                        m_hJobData.m_bJobParameterDataModified = false;
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                        {
                            ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[33]Job parameter書込み完了通知ダイアログ", DialogType.DIALOG_OK));
                            if (contentDialogResult == ContentDialogResult.Primary)
                            {
                                ShowLoadingScreen(IN_bVisible: false);
                                if (IN_bExitCall)
                                {
                                    UnregisterEvent();
                                    base.Frame.Navigate(typeof(SettingSelectionPage));
                                }
                            }
                        });
                    }
                    else if (!flag6)
                    {
                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                        {
                            ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[34]Job parameter書込み失敗通知ダイアログ", DialogType.DIALOG_OK));
                            if (contentDialogResult == ContentDialogResult.Primary)
                            {
                                ShowLoadingScreen(IN_bVisible: false);
                                // Reloads from the device so the list shows what the device
                                // actually holds after the partial write.
                                CallReadAgain();
                            }
                        });
                    }
                }
                else
                {
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                    {
                        ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[35]Activateチェック不足通知ダイアログ", DialogType.DIALOG_OK));
                        if (contentDialogResult == ContentDialogResult.Primary)
                        {
                            ShowLoadingScreen(IN_bVisible: false);
                        }
                    });
                }
            }
            else
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                {
                    ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[36]Job parameter書込み上限数オーバー通知ダイアログ", DialogType.DIALOG_OK));
                    if (contentDialogResult == ContentDialogResult.Primary)
                    {
                        ShowLoadingScreen(IN_bVisible: false);
                    }
                });
            }
        }

        private void btnReadAgain_Click(object sender, RoutedEventArgs e)
        {
            CallReadAgain();
        }

        /// <summary>
        /// Reloads exactly as on first load, including the device read, on the thread pool.
        /// </summary>
        private async void CallReadAgain()
        {
            await Task.Run(delegate
            {
                InitProcess();
            });
        }

        /// <summary>
        /// The modified flag is set at once, before the user answers the confirmation dialog, so it
        /// stays set even if the delete is cancelled.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            uint iN_uJobID = (uint)((Button)sender).Tag;
            DeleteJob(iN_uJobID);
            m_hJobData.m_bJobParameterDataModified = true;
        }

        /// <summary>
        /// Looks through the local sequence list for the job and picks the [37] dialog or, when a
        /// sequence uses it, the [62] dialog. Only after OK is the job deleted. With [62],
        /// m_bSequenceDeleteCheck is also set when a device sequence uses the job, so the next
        /// Write wipes the device sequences.
        /// </summary>
        private async void DeleteJob(uint IN_uJobID)
        {
            bool flag = false;
            foreach (ECToolSequenceParameter item in m_hSequenceData.m_App_ListSequenceParameter_All)
            {
                foreach (ECToolSequence_Job listJob in item.m_listJobs)
                {
                    if (IN_uJobID == listJob.m_uJobID)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            if (!flag)
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                {
                    ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[37]Job parameter削除確認ダイアログ", DialogType.DIALOG_OKCANCEL));
                    if (contentDialogResult == ContentDialogResult.Primary)
                    {
                        _DeleteJob(IN_uJobID);
                    }
                });
            }
            else
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async delegate
                {
                    ContentDialogResult contentDialogResult = await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[62]Job parameter削除確認(Sequence設定あり)ダイアログ", DialogType.DIALOG_OKCANCEL));
                    if (contentDialogResult == ContentDialogResult.Primary)
                    {
                        _DeleteJob(IN_uJobID);
                        if (m_listSequenceUseJobID.Contains(IN_uJobID))
                        {
                            m_bSequenceDeleteCheck = true;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Only when the DELETE succeeds does anything else happen. The job's sequence slots are
        /// emptied, the view resets to show all, the lists are re-read and the device limits are
        /// applied again. The job is then dropped from m_listCWJobID and as counter job, because
        /// those live in ECToolJobData and are not rebuilt by the re-read.
        /// </summary>
        private async void _DeleteJob(uint IN_uJobID)
        {
            ECToolLibrary.DBManager.QueryResult queryResult = DBManager.DoQuery($"DELETE FROM `t_job_parameter` WHERE `JOB_ID`='{IN_uJobID.ToString()}';");
            if (queryResult.IsSucceed)
            {
                queryResult.QueryReader.Dispose();
                DeleteJobInSequenceData(IN_uJobID);
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate
                {
                    toggleShowChecked.IsChecked = false;
                    toggleShowAll.IsChecked = true;
                    toggleWhatToShow(IN_bShowAll: true);
                });
                m_hJobData.GetJobIDsForWriting();
                m_hJobData.JobListReadQuery();
                m_hJobData.ReCheckActivation();
                PopulateData();
                if (m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.MLPCOMM_TYPE_USB) && m_hUSBConnection.IsUSBConnectProcessOK())
                {
                    CheckValueLimits();
                }
                else
                {
                    EnableControls(IN_bEnabled: false);
                }
                if (m_hJobData.m_listCWJobID.Contains(IN_uJobID))
                {
                    m_hJobData.m_listCWJobID.Remove(IN_uJobID);
                }
                if (m_hJobData.m_uActivatedJobID_Counter == IN_uJobID)
                {
                    m_hJobData.m_uActivatedJobID_Counter = 0u;
                    m_hJobData.m_bActivatedJobIdSet_Counter = false;
                }
            }
        }

        /// <summary>
        /// num is the job's 1-based slot in the sequence, matching the column suffix: a job in the
        /// third slot sets JOB_ID3 and JOB_REPEAT_COUNT3 to null. Every slot holding the job is
        /// cleared, then the local sequence list is re-read.
        /// </summary>
        private void DeleteJobInSequenceData(uint IN_uJobID)
        {
            foreach (ECToolSequenceParameter item in m_hSequenceData.m_App_ListSequenceParameter_All)
            {
                int num = 1;
                foreach (ECToolSequence_Job listJob in item.m_listJobs)
                {
                    if (listJob.m_uJobID == IN_uJobID)
                    {
                        DBManager.DoQuery($"UPDATE `t_sequence_data` SET `JOB_ID{num}`=null, `JOB_REPEAT_COUNT{num}`=null WHERE `SEQUENCE_ID`={item.SequenceID.ToString()}").QueryReader.Dispose();
                    }
                    num++;
                }
            }
            m_hSequenceData.SequenceListReadQuery();
        }

        /// <summary>
        /// The Tag holds the job ID. It and the selection flag are stored in ECToolJobData for
        /// JobParameterEditPage; OnFormLoaded clears the flag when this page loads again.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            m_hJobData.m_uSelectedJobID = (uint)((HyperlinkButton)sender).Tag;
            m_hJobData.m_bSelectedJobIDSet = true;
            m_hJobData.GetJobIDsForWriting();
            base.Frame.Navigate(typeof(JobParameterEditPage));
        }

        /// <summary>
        /// The filtered list is rebuilt from the isForWriting flags only when switching to it, so a
        /// stale copy is never displayed. Showing all just redraws the full list.
        /// </summary>
        private void toggleWhatToShow(bool IN_bShowAll)
        {
            m_hJobData.m_bJobParameter_ShowAll = IN_bShowAll;
            if (!m_hJobData.m_bJobParameter_ShowAll)
            {
                m_hJobData.m_App_ListJobParameter_Filtered.Clear();
                foreach (ECToolJobParameter item in m_hJobData.m_App_ListJobParameter_All)
                {
                    if (item.isForWriting)
                    {
                        m_hJobData.m_App_ListJobParameter_Filtered.Add(item);
                    }
                }
            }
            PopulateData();
        }

        /// <summary>
        /// Each toggle forces the other off, so exactly one view mode is active.
        /// </summary>
        private void toggleShowChecked_Checked(object sender, RoutedEventArgs e)
        {
            toggleShowChecked.IsChecked = true;
            toggleShowAll.IsChecked = false;
            toggleWhatToShow(IN_bShowAll: false);
        }

        private void toggleShowAll_Checked(object sender, RoutedEventArgs e)
        {
            toggleShowChecked.IsChecked = false;
            toggleShowAll.IsChecked = true;
            toggleWhatToShow(IN_bShowAll: true);
        }

        /// <summary>
        /// Passes the new page size to CheckPageScrollBarVisibility, which shows or hides the
        /// scroll bar for that size.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }
    }
}
