/*
 * Shows the live status of one tool device attached to a panel. The page shows the device identity
 * and connection label, the torque, angle and OK/NG result of the latest tightening, a localized
 * warning text and the last update time, and it colors the background by result and operating
 * state. The host sets m_pPanel and calls ConnectPanel, which subscribes the handlers below to the
 * device's events. Each handler writes shared fields on m_pPanel.m_pDevice, such as warning bits,
 * operating state and the current tightening record, and then queues control updates through
 * Dispatcher.RunAsync so they run on the UI thread. EnableControls, SetEditMode and DetachPanel
 * let the host show, highlight or release the panel, and a processing overlay appears while the
 * panel's processing flag is set.
 */
using ECToolLibrary;
using ECToolManager.Codes;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.UI;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace ECToolManager.Pages
{
    /// <summary>
    /// それ自体で使用できる空白ページまたはナビゲーションできるフレーム内に移動できる空白ページ。
    /// </summary>
    public sealed partial class StatusPage : Page
    {
        public ECToolDeviceManager m_pDeviceManager = null;
        /// <summary>
        /// Panel this page displays; it is public and assigned from outside, and almost every
        /// method below reads m_pPanel.m_pDevice, so it must be set before ConnectPanel or any
        /// Populate call.
        /// </summary>
        public ECToolPanel m_pPanel = null;

        /// <summary>
        /// Source of localized text: m_dicPages is indexed by page name, each key such as "0031"
        /// maps to an array of strings, and m_iCurrentLanguage picks the element for the active
        /// language.
        /// </summary>
        MultiLanguageSupporter m_hMultiLanguage;

        public StatusPage()
        {
            // Named controls exist only after InitializeComponent, so it must run before anything
            // touches them.
            this.InitializeComponent();
            m_pDeviceManager = ECToolDeviceManager.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            // OnFormLoaded runs on every Loaded event, so the back-button setting is reapplied
            // each time the page enters the visual tree.
            Loaded += OnFormLoaded;
        }

        public void ConnectPanel()
        {
            // Does nothing when no panel or device is attached yet. Each call adds the handlers
            // again without removing earlier ones, so calling it twice for the same device makes
            // every event run its handler twice.
            if (m_pPanel != null && m_pPanel.m_pDevice != null)
            {
                m_pPanel.m_pDevice.WarningStateReceivedEvent += new ECToolDevice.WarningStateEventHandler(OnWarningStateReceivedEvent);
                m_pPanel.m_pDevice.OperatingStateReceivedEvent += new ECToolDevice.OperatingStateEventHandler(OnOperatingStateReceivedEvent);
                m_pPanel.m_pDevice.TighteningDataReceivedEvent += new ECToolDevice.ECToolManagerTighteningDataReceivedEventHandler(OnTighteningResultReceivedEvent);
                m_pPanel.m_pDevice.PLCExcuteStatusEvent += new ECToolDevice.PLCExcuteStatusEventHandler(OnPLCExcuteStatusEvent);
                m_pPanel.m_pDevice.JobShiftRecievedEvent += new ECToolDevice.JobShiftEventHandler(OnJobShiftRecievedEvent);
                m_pPanel.m_pDevice.ProcessPanelStatusEvent += new ECToolDevice.ProcessPanelStatusEventHandler(RaiseProcessPanelStatusChangeEvent);
            }
        }


        private void OnPLCExcuteStatusEvent(object sender, PLCExcuteStatusEventArgs e)
        {
            // Clears the screen when the PLC reports execution or the app runs in semi-auto mode.
            // Dropping m_pCurrentTighteningData first matters because updatePanelColor and
            // PopulateData show results and colors only while it is non-null.
            if (e.m_bPLCExcuteStatus == true || m_pPanel.m_pDevice.m_uAppOperationMode == Codes.ECToolManager.c_uOperatinModeValueSemiAuto)
            {
                // Reads m_pPanel without a null check, so it relies on the panel still being
                // attached when the event fires.
                m_pPanel.m_pDevice.m_pCurrentTighteningData = null;
                Resetdisplay();
                PopulateNowTime();
                PopulateWarningState();
            }
        }

        private void OnFormLoaded(Object sender, RoutedEventArgs e)
        {
            // Windows 11 の場合はタイトルバーに戻るボタンがないので要らない
            Windows.UI.Core.SystemNavigationManager.GetForCurrentView().AppViewBackButtonVisibility = Windows.UI.Core.AppViewBackButtonVisibility.Collapsed;
        }

        private void OnWarningStateReceivedEvent(object obj, WarningStateEventArgs e)
        {
            if (m_pPanel.m_pDevice != null)
            {
                // A zero report clears every stored warning bit. A nonzero report is ORed in, so
                // bits build up until a zero report arrives. Example: receiving 4 and then 16
                // leaves 20 stored, and the label shows the text for bit 16 because higher bits
                // are checked first.
                if (e.m_uWarningState == 0)
                {
                    m_pPanel.m_pDevice.m_uWarningState = e.m_uWarningState;
                }
                else
                {
                    m_pPanel.m_pDevice.m_uWarningState |= e.m_uWarningState;
                }
                PopulateWarningState();
                PopulateNowTime();
            }
        }

        private void OnOperatingStateReceivedEvent(object obj, OperatingStateEventArgs e)
        {
            if (m_pPanel.m_pDevice != null)
            {
                // Stores the numeric state on the device, which PopulateData later compares
                // against 8, and passes the enum form of the same report to updatePanelColor.
                m_pPanel.m_pDevice.m_uOperatingState = e.m_uOperationState;
                updatePanelColor(e.m_OperatingState);
                PopulateWarningState();
                PopulateNowTime();
            }

        }

        private async void OnJobShiftRecievedEvent(object obj, JobShiftEventArgs e)
        {
            if (m_pPanel.m_pDevice != null)
            {
                // Runs at High priority, so on a job change this clearing runs ahead of other
                // queued Normal-priority updates. Nulling the current tightening record inside the
                // lambda makes later color and result logic treat the screen as having no current
                // result.
                await Dispatcher.RunAsync(
                     Windows.UI.Core.CoreDispatcherPriority.High,
                    () =>
                    {
                        MainGrid.Background = new SolidColorBrush(Colors.White);
                        lblResult.Text = "";
                        lblMaxTorqueValue.Text = "";
                        lblFinalAngleValue.Text = "";
                        DateTime now = DateTime.Now;
                        // Uses the default DateTime string for the current culture, the same
                        // format as PopulateNowTime.
                        lblUpdateDTime.Text = now.ToString();
                        m_pPanel.m_pDevice.m_pCurrentTighteningData = null;
                    });
            }
        }

        /// <summary>
        /// Sets the background from an operating-state report. Emergency stop gives LemonChiffon
        /// and Job実行中 gives White. In any other state the color comes from the last element of
        /// m_listTighteningData. This is async void, so callers return before the color changes.
        /// </summary>
        public async void updatePanelColor(OperatingStateEnum state)
        {
            await Dispatcher.RunAsync(
                Windows.UI.Core.CoreDispatcherPriority.Normal,
                 () =>
                 {
                     if (state == OperatingStateEnum.動作抑止中_EmergencyStop)
                     {
                         MainGrid.Background = new SolidColorBrush(Colors.LemonChiffon);
                     }
                     else if (state == OperatingStateEnum.Job実行中)
                     {
                         MainGrid.Background = new SolidColorBrush(Colors.White);
                     }
                     else
                     {
                         bool bNGColourFlg = false;
                         // An empty tightening list leaves bNGColourFlg false and falls through to
                         // White below.
                         if (m_pPanel.m_pDevice.m_listTighteningData.Count > 0)
                         {
                             var element = m_pPanel.m_pDevice.m_listTighteningData[m_pPanel.m_pDevice.m_listTighteningData.Count - 1];
                             // A result of 0 counts as OK. With no current record the background
                             // is White. When the progress counter has reached the total it is
                             // PaleGreen, and otherwise Honeydew. Example: now 3 of total 5 gives
                             // Honeydew, and 5 of 5 gives PaleGreen.
                             if (element.m_uFinalStatusResult == 0)
                             {
                                 if (m_pPanel.m_pDevice.m_pCurrentTighteningData == null)
                                 {
                                     MainGrid.Background = new SolidColorBrush(Colors.White);
                                 }
                                 else if (element.m_uProgressCounterNow >= element.m_uProgressCounterTotal)
                                 {
                                     MainGrid.Background = new SolidColorBrush(Colors.PaleGreen);
                                 }
                                 else
                                 {
                                     MainGrid.Background = new SolidColorBrush(Colors.Honeydew);
                                 }
                                 bNGColourFlg = true;
                             }
                             else
                             {
                                 // Any nonzero result gives Pink, whatever the progress counters
                                 // are.
                                 MainGrid.Background = new SolidColorBrush(Colors.Pink);
                                 bNGColourFlg = true;
                             }
                         }
                         if (bNGColourFlg == false)
                         {
                             MainGrid.Background = new SolidColorBrush(Colors.White);
                         }
                     }
                 });
        }

        private void OnTighteningResultReceivedEvent(object obj, ECToolTighteningDataResultEventArgs e)
        {
            // Any new tightening result triggers a full redraw of labels, warning text, time and
            // background through PopulateData.
            PopulateData(true);
        }

        /// <summary>
        /// Writes one warning text in the language stored in m_iCurrentLanguage. The checks run
        /// from bit 15 (32768) down to bit 0 (1), so the highest set bit wins. Bits 15 to 0 map to
        /// keys "0030" down to "0015", and a state of 0 gives key "0014".
        /// </summary>
        public async void PopulateWarningState()
        {
            // Captured by the lambda and set only in the no-warning branch, so it is read on the
            // UI thread after the checks finish.
            bool bWarningStateOK = false;
            await Dispatcher.RunAsync(
                Windows.UI.Core.CoreDispatcherPriority.Normal,
                 () =>
                 {
                     // The page key comes from the type name. ToString on the page returns its
                     // full type name, so splitting "ECToolManager.Pages.StatusPage" on '.' and
                     // taking index 2 gives "StatusPage". Moving the class into a namespace with a
                     // different depth changes the index needed.
                     Dictionary<string, string[]> dicMultiLanguage = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
                     // Example: a state of 0x0005, where bits 0 and 2 are set, fails every check
                     // above 4 and matches the 4u branch, so it shows key "0017" rather than
                     // "0015".
                     if ((m_pPanel.m_pDevice.m_uWarningState & 32768u) == 32768u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0030"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 16384u) == 16384u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0029"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 8192u) == 8192u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0028"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 4096u) == 4096u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0027"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 2048u) == 2048u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0026"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 1024u) == 1024u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0025"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 512u) == 512u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0024"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 256u) == 256u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0023"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 128u) == 128u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0022"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 64u) == 64u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0021"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 32u) == 32u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0020"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 16u) == 16u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0019"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 8u) == 8u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0018"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 4u) == 4u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0017"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 2u) == 2u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0016"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if ((m_pPanel.m_pDevice.m_uWarningState & 1u) == 1u)
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0015"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else
                     {
                         lblWarningStatus.Text = dicMultiLanguage["0014"][m_hMultiLanguage.m_iCurrentLanguage];
                         bWarningStateOK = true;
                     }
                     // Black means no warning bits are set, and any set bit gives red text.
                     if (bWarningStateOK)
                     {
                         lblWarningStatus.Foreground = new SolidColorBrush(Colors.Black);
                     }
                     else
                     {
                         lblWarningStatus.Foreground = new SolidColorBrush(Colors.Red);
                     }
                 });
        }
        /// <summary>
        /// Restores the idle layout. The background turns White, device texts are refilled and the
        /// torque, angle and result labels are emptied. It is called from the PLC handler after the
        /// current tightening record has been dropped.
        /// </summary>
        private async void Resetdisplay()
        {
            await Dispatcher.RunAsync(
                Windows.UI.Core.CoreDispatcherPriority.Normal,
                 () =>
                 {
                     MainGrid.Background = new SolidColorBrush(Colors.White);
                     lblDeviceDescription1.Text = m_pPanel.m_pDevice.m_strDescription1;
                     lblDeviceDescription2.Text = m_pPanel.m_pDevice.m_strDescription2;
                     lblDeviceID.Text = m_pPanel.m_pDevice.m_strModelName;
                     lblDeviceDescription1.Text = m_pPanel.m_pDevice.m_strDescription1.ToString();
                     lblDeviceDescription2.Text = m_pPanel.m_pDevice.m_strDescription2.ToString();
                     Dictionary<string, string[]> dicMultiLanguage = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
                     // The connection label shows "USB(<port>) " plus localized text for USB with
                     // a known port, for example "USB(COM3) ...". LAN shows "LAN " plus the same
                     // text only while connected and is empty otherwise. USB with a null port and
                     // any other type leave the previous text unchanged.
                     if (m_pPanel.m_pDevice.m_CommType == ECToolLibrary.ZALVEVELComm_Type.USB && m_pPanel.m_strPort != null)
                     {
                         lblComPort.Text ="USB(" + m_pPanel.m_strPort + ") " + dicMultiLanguage["0035"][m_hMultiLanguage.m_iCurrentLanguage];
                     }
                     else if (m_pPanel.m_pDevice.m_CommType == ECToolLibrary.ZALVEVELComm_Type.LAN)
                     {
                         if (m_pPanel.m_bConnected == true)
                         {
                             lblComPort.Text = "LAN " + dicMultiLanguage["0035"][m_hMultiLanguage.m_iCurrentLanguage];
                         }
                         else
                         {
                             lblComPort.Text = "";
                         }
                     }
                     lblMaxTorqueValue.Text = "";
                     lblFinalAngleValue.Text = "";
                     lblResult.Text = "";
                 });
        }

        /// <summary>
        /// データの表示
        /// </summary>
        public async void PopulateData(bool IN_bNewResult = false)
        {
            if (m_pPanel != null && m_pPanel.m_pDevice != null)
            {
                // The null check runs before queuing, but the lambda runs later and reads m_pPanel
                // again, so a panel detached in between can still raise a NullReferenceException
                // inside the lambda.
                await Dispatcher.RunAsync(
                    Windows.UI.Core.CoreDispatcherPriority.Normal,
                     () =>
                     {
                         // Reapplies the page's localized static texts before the dynamic labels
                         // are written, so a language change shows up on every redraw.
                         m_hMultiLanguage.ApplyLangData_Page(this.ToString().Split('.')[2], this);
                         // A NullReferenceException anywhere in this block is caught and ignored,
                         // which can leave some labels updated and others unchanged.
                         try
                         {

                             lblDeviceDescription1.Text = m_pPanel.m_pDevice.m_strDescription1;
                             lblDeviceDescription2.Text = m_pPanel.m_pDevice.m_strDescription2;
                             lblDeviceID.Text = m_pPanel.m_pDevice.m_strModelName;
                             lblDeviceDescription1.Text = m_pPanel.m_pDevice.m_strDescription1.ToString();
                             lblDeviceDescription2.Text = m_pPanel.m_pDevice.m_strDescription2.ToString();
                             Dictionary<string, string[]> dicMultiLanguage = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
                             if (m_pPanel.m_pDevice.m_CommType == ECToolLibrary.ZALVEVELComm_Type.USB && m_pPanel.m_strPort != null)
                             {
                                 lblComPort.Text = "USB(" + m_pPanel.m_strPort + ") " + dicMultiLanguage["0035"][m_hMultiLanguage.m_iCurrentLanguage];
                             }
                             else if (m_pPanel.m_pDevice.m_CommType == ECToolLibrary.ZALVEVELComm_Type.LAN)
                             {
                                 if (m_pPanel.m_bConnected == true)
                                 {
                                     lblComPort.Text = "LAN " + dicMultiLanguage["0035"][m_hMultiLanguage.m_iCurrentLanguage];
                                 }
                                 else
                                 {
                                     lblComPort.Text = "";
                                 }
                             }
                             // Records whether a rule below has already chosen a background, and
                             // White is applied at the end only if none did.
                             bool bFlgColorFlg = false;

                             // Results are shown only when the list has entries and a current
                             // record exists. After a job shift or PLC reset nulls the current
                             // record, the old values stay cleared until the next result arrives.
                             if (m_pPanel.m_pDevice.m_listTighteningData.Count > 0 && m_pPanel.m_pDevice.m_pCurrentTighteningData != null)
                             {
                                 //トルク値の表示
                                 ECToolTighteningData tighteningData = m_pPanel.m_pDevice.m_listTighteningData[m_pPanel.m_pDevice.m_listTighteningData.Count - 1];
                                 lblMaxTorqueValue.Text = tighteningData.m_dFinalStatusTorque.ToString();

                                 //最終角度の表示
                                 lblFinalAngleValue.Text = tighteningData.m_dFinalStatusAngle.ToString();
                                 //作業結果（OK/NG）
                                 if (tighteningData.m_uFinalStatusResult == 0)
                                 {
                                     // OKの場合の背景色はそのまま
                                     lblResult.Text = dicMultiLanguage["0031"][m_hMultiLanguage.m_iCurrentLanguage];
                                     // Progress colors apply only when the operation mode and the
                                     // progress total are both above zero. An OK result without
                                     // them sets no flag, so the background ends White.
                                     if (m_pPanel.m_pDevice.m_uAppOperationMode > 0 && tighteningData.m_uProgressCounterTotal > 0)
                                     {
                                         if (tighteningData.m_uProgressCounterNow < tighteningData.m_uProgressCounterTotal)
                                         {
                                             MainGrid.Background = new SolidColorBrush(Colors.Honeydew);
                                         }
                                         else if(tighteningData.m_uProgressCounterNow >= tighteningData.m_uProgressCounterTotal)
                                         {
                                             MainGrid.Background = new SolidColorBrush(Colors.PaleGreen);
                                         }
                                         bFlgColorFlg = true;
                                     }
                                 }
                                 else
                                 {
                                     lblResult.Text = dicMultiLanguage["0032"][m_hMultiLanguage.m_iCurrentLanguage];
                                     //以下の背景色をNGとする
                                     MainGrid.Background = new SolidColorBrush(Colors.Pink);
                                     bFlgColorFlg = true;
                                 }
                             }
                             // This call and the next queue further dispatcher work from inside
                             // this lambda, so the warning text and time update after this redraw
                             // finishes, not during it.
                             PopulateWarningState();

                             PopulateNowTime();
                             //ワーニング状態等を画面色替えして表示

                             if (m_pPanel.m_pDevice.m_uOperatingState == 8)
                             {
                                 // Operating state 8 is checked after the result colors and
                                 // overrides them, including Pink and PaleGreen.
                                 MainGrid.Background = new SolidColorBrush(Colors.LemonChiffon);
                                 bFlgColorFlg = true;
                             }

                             if (bFlgColorFlg == false)
                             {
                                 MainGrid.Background = new SolidColorBrush(Colors.White);
                             }
                         }
                         catch (NullReferenceException)
                         {
                         }
                     });
            }
        }
        public async void PopulateNowTime()
        {
            // The time is taken before dispatching, so the label shows when the update was
            // requested, not when the UI thread got to it.
            DateTime now = DateTime.Now;
            string strNow = now.ToString();
            await Dispatcher.RunAsync(
                Windows.UI.Core.CoreDispatcherPriority.Normal,
                () =>
                {
                    lblUpdateDTime.Text = strNow;
                });
        }

        /// <summary>
        /// パネル番号の色替え
        /// </summary>
        /// <param name="IN_bEnable"></param>
        public async void SetEditMode(bool IN_bEnable)
        {
            await Dispatcher.RunAsync(
                Windows.UI.Core.CoreDispatcherPriority.Normal,
                () =>
                {
                    if (IN_bEnable)
                    {
                        PanelNumBackground.Fill = new SolidColorBrush(Colors.Aqua);
                        PanelNumBackground.Stroke = new SolidColorBrush(Colors.Black);
                        PanelNumBackground.StrokeThickness = 1;
                    }
                    else
                    {
                        PanelNumBackground.Fill = null;
                        PanelNumBackground.Stroke = null;
                    }
                });
        }

        /// <summary>
        /// OFFDAY含むPLC情報取得以外の表示の有無
        /// </summary>
        /// <param name="IN_bEnable"></param>
        /// <param name="IN_bEnableDeviceInfo"></param>
        public async void EnableControls(bool IN_bEnable, bool IN_bEnableDeviceInfo = true)
        {
            await SetOverlapVisibility();
            Visibility visible;
            if (IN_bEnable)
            {
                visible = Visibility.Visible;
            }
            else
            {
                visible = Visibility.Collapsed;
            }
            await Dispatcher.RunAsync(
                Windows.UI.Core.CoreDispatcherPriority.Normal, 
                () =>
                {
                    if (IN_bEnableDeviceInfo)
                    {
                        lblLabel_DeviceID.Visibility = visible;
                        lblDeviceID.Visibility = visible;
                        lblLabel_DeviceDescription1.Visibility = visible;
                        lblDeviceDescription1.Visibility = visible;
                        lblLabel_DeviceDescription2.Visibility = visible;
                        lblDeviceDescription2.Visibility = visible;
                        lblResult.Visibility = visible;
                        lblLabel_MaxTorqueValue.Visibility = visible;
                        lblMaxTorqueValue.Visibility = visible;
                        lblLabel_FinalAngleValue.Visibility = visible;
                        lblFinalAngleValue.Visibility = visible;
                        lblWarningStatus.Visibility = visible;
                        lblLabel_UpdateDTime.Visibility = visible;
                        lblUpdateDTime.Visibility = visible;
                    }
                    lblComPort.Visibility = visible;
                });
        }
        
        /// <summary>
        /// Releases the panel from this page. The processing flag is cleared and the overlay kind
        /// set to 2 before EnableControls runs, so SetOverlapVisibility sees processing off and
        /// collapses the overlay. Kind 2 falls to the switch default in SetOverlapVisibility and
        /// gives empty text.
        /// </summary>
        public async void DetachPanel(bool IN_bDeletePanel, bool IN_bDeleteDeviceInfo = true){

            if (m_pPanel != null)
            {
                m_pPanel.m_bProcessRing = false;
                m_pPanel.m_iOverlapKind = 2;
                m_pPanel.m_bConnected = false;
                // Not awaited because EnableControls is async void, so its label changes may run
                // after the background change below.
                EnableControls(false, IN_bDeleteDeviceInfo);
                if (IN_bDeleteDeviceInfo)
                {
                    await Dispatcher.RunAsync(
                    Windows.UI.Core.CoreDispatcherPriority.Normal,
                        () =>
                        {
                            // Paints a fixed light idle color in place of the result colors
                            // whenever device info is removed.
                            MainGrid.Background = new SolidColorBrush(Windows.UI.ColorHelper.FromArgb(255, 219, 238, 244));
                        });
                }
                if (IN_bDeletePanel)
                {
                    // Clearing m_pPanel happens only after EnableControls has started.
                    // SetOverlapVisibility copies the reference before its first await, so it
                    // still reaches the panel.
                    m_pPanel = null;
                }
            }
        }
        private async Task SetOverlapVisibility()
        {
            // The local copy keeps the lambda working on the panel it started with, even if
            // DetachPanel sets m_pPanel to null before the dispatched code runs.
            ECToolPanel pPanel = m_pPanel;
            if (pPanel != null)
            {
                await Dispatcher.RunAsync(
                    Windows.UI.Core.CoreDispatcherPriority.High,
                       () =>
                       {
                           // While processing is flagged, the overlay covers the panel. Kind 0
                           // shows key "0033", kind 1 shows key "0034", and any other kind shows
                           // empty text.
                           if (pPanel.m_bProcessRing)
                           {
                               gdOverlap.Visibility = Visibility.Visible;
                               Dictionary<string, string[]> dicMultiLanguage = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
                               switch (pPanel.m_iOverlapKind)
                               {
                                   case 0:
                                       //ネットワーク待ち
                                       tbOverlapText.Text = dicMultiLanguage["0033"][m_hMultiLanguage.m_iCurrentLanguage];
                                       break;
                                   case 1:
                                       //データ送受信中
                                       tbOverlapText.Text = dicMultiLanguage["0034"][m_hMultiLanguage.m_iCurrentLanguage];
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
        }
        /// <summary>
        /// Handler for the device's ProcessPanelStatusEvent. It ignores the event arguments and
        /// redraws the overlay from the panel's current m_bProcessRing and m_iOverlapKind.
        /// </summary>
        public async void RaiseProcessPanelStatusChangeEvent(object sender, ProcessPanelStatusEventArgs e)
        {//処理中状態変更呼出
            await SetOverlapVisibility();
        }

    }
}
