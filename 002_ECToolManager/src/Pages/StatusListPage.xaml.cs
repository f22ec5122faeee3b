/*
 * Shows up to eight tool panels side by side, each in a frame that hosts its own StatusPage, and
 * keeps them in step with the shared device manager. The device manager and serial comm singletons
 * raise events from outside the UI thread. The handlers queue their work on the page Dispatcher,
 * which reconnects and refreshes a panel's page, rebuilds the ID labels and disconnect buttons, or
 * shows a notice dialog. Dragging one frame onto another swaps the two panels' positions in
 * memory, in the t_panel_setting table and on screen. Double-tapping a connected panel opens the
 * detail page, and the event handlers added in the constructor are removed again on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

using ECToolManager.Codes;
using ECToolLibrary;
using System.Reflection;
using System.Runtime.Versioning;
using Windows.Foundation;
using Windows.UI.ViewManagement;

namespace ECToolManager.Pages
{
    public sealed partial class StatusListPage : Page
    {
        /// <summary>
        /// The three handles are process-wide singletons fetched in the constructor, so their
        /// events keep a reference to this page until UnregisterEvent runs.
        /// </summary>
        ECToolDeviceManager m_hDeviceManager = null;
        ZALVEVELComm m_hZALVEVELComm = null;
        MultiLanguageSupporter m_hMultiLanguage = null;
        /// <summary>
        /// Drag state: the drop target is stored by OnDragDrop and consumed and cleared by
        /// OnDropCompleted, and the source frame is the sender of OnDropCompleted.
        /// </summary>
        Frame m_pSrcFrame = null;
        Frame m_pDestFrame = null;

        public StatusListPage()
        {
            // Must run first, because the ElementFrame, label and button fields used below are
            // only set once the XAML is loaded.
            this.InitializeComponent();
            m_hDeviceManager = ECToolDeviceManager.GetInstance();
            m_hZALVEVELComm = ZALVEVELComm.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            Loaded += OnFormLoaded;
            Unloaded += OnFormUnloaded;
            // These subscriptions mirror the ones in UnregisterEvent, so any event added here must
            // also be removed there.
            m_hZALVEVELComm.ZALVEVELConnected += OnZALVEVELConnected;
            m_hDeviceManager.PanelPopulateEvent += OnPanelPopulate;
            m_hDeviceManager.PanelSemiAutoFailureEvent += OnPanelSemiAutoFailureEvent;
            m_hDeviceManager.PanelOverEvent += OnPanelOver;
            m_hDeviceManager.CIDMissmatchEvent += OnCIDMissmatch;
            m_hDeviceManager.PanelDisconnectedEvent += OnPanelDisconnected;

            // 8 枠に StatusPage を表示し、ドラッグで入替え・ダブルタップで詳細へ
            foreach (Frame pFrame in new[] { ElementFrame0, ElementFrame1, ElementFrame2, ElementFrame3, ElementFrame4, ElementFrame5, ElementFrame6, ElementFrame7 })
            {
                // Each frame gets its own StatusPage instance, and GetPanelStatusPage and
                // SwapFrame rely on Content being that page.
                pFrame.Navigate(typeof(StatusPage));
                pFrame.CanDrag = true;
                pFrame.AllowDrop = true;
                pFrame.DragEnter += OnDragEnter;
                pFrame.Drop += OnDragDrop;
                pFrame.DropCompleted += OnDropCompleted;
                pFrame.DoubleTapped += ElementFrame_DoubleTapped;
            }
        }

        // ウィンドウサイズ
        private void MaximizeWindowOnLoad()
        {
            // Converts the screen's raw pixel size into view pixels, for example 1920x1080 raw at
            // 1.5 raw pixels per view pixel gives 1280x720.
            var view = Windows.Graphics.Display.DisplayInformation.GetForCurrentView();
            Size displaySize = new Size(
                view.ScreenWidthInRawPixels,
                view.ScreenHeightInRawPixels);

            // When the resolution scale is Invalid a factor of 1 is used, so the raw size is taken
            // as is.
            var scale = view.ResolutionScale == Windows.Graphics.Display.ResolutionScale.Invalid
                ? 1
                : view.RawPixelsPerViewPixel;

            Size size = new Size(
                displaySize.Width / scale,
                displaySize.Height / scale);

            // These static ApplicationView settings set the preferred size used when the app's
            // view is launched.
            ApplicationView.PreferredLaunchViewSize = new Size(size.Width, size.Height);
            ApplicationView.PreferredLaunchWindowingMode = ApplicationViewWindowingMode.PreferredLaunchViewSize;
        }

        async void OnZALVEVELConnected(object obj, ZALVEVELEventArgs e)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
            });
        }
        void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            // CallLoadData returns at its first await, so the version label is usually set before
            // any panel data has been filled in.
            CallLoadData();
            lblAppVersion.Text = GetAppVersion();
        }
        public static string GetAppVersion()
        {
            // Reads the version of the assembly that contains App and prints all four parts, for
            // example 1.2.0.5.
            Version version = System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(App)).Assembly.GetName().Version;
            return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
        }
        void OnFormUnloaded(object sender, RoutedEventArgs e)
        {
            // Any exception from removing handlers is swallowed, so unloading the page never
            // throws from here.
            try
            {
                UnregisterEvent();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// DeviceManager に登録したパネルイベントを外す
        /// </summary>
        private void UnregisterEvent()
        {
            m_hZALVEVELComm.ZALVEVELConnected -= OnZALVEVELConnected;
            m_hDeviceManager.PanelPopulateEvent -= OnPanelPopulate;
            m_hDeviceManager.PanelSemiAutoFailureEvent -= OnPanelSemiAutoFailureEvent;
            m_hDeviceManager.PanelOverEvent -= OnPanelOver;
            m_hDeviceManager.CIDMissmatchEvent -= OnCIDMissmatch;
            m_hDeviceManager.PanelDisconnectedEvent -= OnPanelDisconnected;
        }

        /// <summary>
        /// StatusListPage.xaml の GotFocus。ウィンドウサイズを設定する
        /// </summary>
        private void Page_GotFocus(object sender, RoutedEventArgs e)
        {
            // Runs on every GotFocus of the page, not only the first, so the preferred launch size
            // is set again each time.
            MaximizeWindowOnLoad();
        }
        private void PopulateData()
        {
            // Each panel in the list gets its own call, and each call queues a separate dispatcher
            // job for its position.
            foreach (ECToolPanel tool in m_hDeviceManager.m_listPanelData)
            {
                PopulateData(tool.m_iPosition);
            }
        }

        private async void PopulateData(int IN_iPanelNum)
        {
            // Called from the Task.Run thread and from device manager events, so page and control
            // access is moved onto the UI thread.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // Gets the StatusPage in the frame whose number matches the panel position.
                StatusPage pPage = GetPanelStatusPage(IN_iPanelNum);

                foreach (ECToolPanel tool in m_hDeviceManager.m_listPanelData)
                {
                    if (tool.m_iPosition == IN_iPanelNum)
                    {
                        pPage.m_pPanel = tool;
                        // A panel with no device is still attached to the page, but it is not
                        // connected, enabled or populated.
                        if (pPage.m_pPanel.m_pDevice == null)
                        {
                            break;
                        }
                        // The port name is copied only when the panel's comm object lists at least
                        // one serial port, otherwise m_strPort keeps its old value.
                        if (tool.m_pDevice.m_hZALVEVELComm.SerialPorts.Count > 0)
                        {
                            pPage.m_pPanel.m_strPort = tool.m_pDevice.m_hZALVEVELComm.ConnectingPortName;
                        }
                        // Order matters here: the page is connected first, then its controls are
                        // enabled, then its data is filled.
                        pPage.ConnectPanel();
                        pPage.EnableControls(true, true);
                        pPage.PopulateData(false);
                        break;
                    }
                }
            });
        }

        private async void PopulatePanelTitles()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // All eight labels are cleared first, so a position that has no panel in the list
                // ends up blank.
                lblDeviceID0.Text = "";
                lblDeviceID1.Text = "";
                lblDeviceID2.Text = "";
                lblDeviceID3.Text = "";
                lblDeviceID4.Text = "";
                lblDeviceID5.Text = "";
                lblDeviceID6.Text = "";
                lblDeviceID7.Text = "";

                foreach (ECToolPanel tool in m_hDeviceManager.m_listPanelData)
                {
                    TextBlock pLabel = null;
                    Button pButton = null;
                    bool bVisible = false;
                    // The disconnect button is shown only for panels that are not connected, and
                    // it is collapsed for connected ones.
                    if (tool.m_bConnected)
                    {
                        bVisible = false;
                    }
                    else
                    {
                        bVisible = true;
                    }
                    // Only positions 0 to 7 are mapped, one label and one disconnect button per
                    // frame.
                    if (tool.m_iPosition == 0) { pLabel = lblDeviceID0; pButton = btnDisconnect0; }
                    else if (tool.m_iPosition == 1) { pLabel = lblDeviceID1; pButton = btnDisconnect1; }
                    else if (tool.m_iPosition == 2) { pLabel = lblDeviceID2; pButton = btnDisconnect2; }
                    else if (tool.m_iPosition == 3) { pLabel = lblDeviceID3; pButton = btnDisconnect3; }
                    else if (tool.m_iPosition == 4) { pLabel = lblDeviceID4; pButton = btnDisconnect4; }
                    else if (tool.m_iPosition == 5) { pLabel = lblDeviceID5; pButton = btnDisconnect5; }
                    else if (tool.m_iPosition == 6) { pLabel = lblDeviceID6; pButton = btnDisconnect6; }
                    else if (tool.m_iPosition == 7) { pLabel = lblDeviceID7; pButton = btnDisconnect7; }
                    // D5 pads the device ID to five digits, for example 42 becomes 00042.
                    pLabel.Text = tool.m_uDeviceID.ToString("D5");
                    if (bVisible)
                        pButton.Visibility = Visibility.Visible;
                    else
                        pButton.Visibility = Visibility.Collapsed;
                }
            });
        }
        /// <summary>
        /// Returns null for any panel number outside 0 to 7.
        /// </summary>
        private TextBlock GetPanelTitleTextBlock(int IN_iPanelNum)
        {
            TextBlock ret = null;
            if (IN_iPanelNum == 0) ret = lblDeviceID0;
            if (IN_iPanelNum == 1) ret = lblDeviceID1;
            if (IN_iPanelNum == 2) ret = lblDeviceID2;
            if (IN_iPanelNum == 3) ret = lblDeviceID3;
            if (IN_iPanelNum == 4) ret = lblDeviceID4;
            if (IN_iPanelNum == 5) ret = lblDeviceID5;
            if (IN_iPanelNum == 6) ret = lblDeviceID6;
            if (IN_iPanelNum == 7) ret = lblDeviceID7;
            return ret;
        }
        /// <summary>
        /// Returns null for numbers outside 0 to 7, or when a frame's Content is not a StatusPage.
        /// </summary>
        private StatusPage GetPanelStatusPage(int IN_iPanelNum)
        {
            StatusPage pRet = null;
            if (IN_iPanelNum == 0) pRet = ElementFrame0.Content as StatusPage;
            if (IN_iPanelNum == 1) pRet = ElementFrame1.Content as StatusPage;
            if (IN_iPanelNum == 2) pRet = ElementFrame2.Content as StatusPage;
            if (IN_iPanelNum == 3) pRet = ElementFrame3.Content as StatusPage;
            if (IN_iPanelNum == 4) pRet = ElementFrame4.Content as StatusPage;
            if (IN_iPanelNum == 5) pRet = ElementFrame5.Content as StatusPage;
            if (IN_iPanelNum == 6) pRet = ElementFrame6.Content as StatusPage;
            if (IN_iPanelNum == 7) pRet = ElementFrame7.Content as StatusPage;
            return pRet;
        }
        /// <summary>
        /// The named panel is refreshed, then every label and button is rebuilt, because the
        /// panel's connection state may have changed.
        /// </summary>
        void OnPanelPopulate(object obj, ECToolPopulatePanelEventArgs arg)
        {
            PopulateData(arg.m_iPanelNum);
            PopulatePanelTitles();
        }
        async void OnPanelSemiAutoFailureEvent(object sender)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[75]Semi Autoモード実行失敗通知ダイアログ", DialogType.CloseOnly));
            });
        }
        async void OnPanelOver(object obj, ECToolPanelOverEventArgs arg)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[65]EC Toolステータス一覧表示位置枠オーバー通知", DialogType.CloseOnly));
            });
        }
        async void OnCIDMissmatch(object obj, ECToolCIDMissmatchEventArgs arg)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                // this.ToString() gives the full type name, for example
                // ECToolManager.Pages.StatusListPage, and element 2 of the dot split
                // (StatusListPage) is the key for this page's text table.
                Dictionary<string, string[]> dicPage = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
                // Entries 0005 and 0006 are looked up in the current language column and followed
                // by the app's controller ID and the controller's reported ID, on two lines.
                string strMessage = dicPage["0005"][m_hMultiLanguage.m_iCurrentLanguage] + m_hDeviceManager.m_uApp_ControllerID.ToString() + "\n"
                     + dicPage["0006"][m_hMultiLanguage.m_iCurrentLanguage] + m_hDeviceManager.m_uControllerID.ToString();
                await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeMsgDialog("[101]コントローラID不一致ダイアログ", DialogType.CloseOnly, strMessage));
            });
        }
        async void OnPanelDisconnected(object obj, ECToolPanelDisconnectedEventArgs arg)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                StatusPage pPage = null;
                TextBlock pLabel = null;
                Button pButton = null;
                // Picks the frame page, label and disconnect button that belong to the
                // disconnected panel's position.
                if (arg.m_iPanelNum == 0) { pPage = ElementFrame0.Content as StatusPage; pLabel = lblDeviceID0; pButton = btnDisconnect0; }
                else if (arg.m_iPanelNum == 1) { pPage = ElementFrame1.Content as StatusPage; pLabel = lblDeviceID1; pButton = btnDisconnect1; }
                else if (arg.m_iPanelNum == 2) { pPage = ElementFrame2.Content as StatusPage; pLabel = lblDeviceID2; pButton = btnDisconnect2; }
                else if (arg.m_iPanelNum == 3) { pPage = ElementFrame3.Content as StatusPage; pLabel = lblDeviceID3; pButton = btnDisconnect3; }
                else if (arg.m_iPanelNum == 4) { pPage = ElementFrame4.Content as StatusPage; pLabel = lblDeviceID4; pButton = btnDisconnect4; }
                else if (arg.m_iPanelNum == 5) { pPage = ElementFrame5.Content as StatusPage; pLabel = lblDeviceID5; pButton = btnDisconnect5; }
                else if (arg.m_iPanelNum == 6) { pPage = ElementFrame6.Content as StatusPage; pLabel = lblDeviceID6; pButton = btnDisconnect6; }
                else if (arg.m_iPanelNum == 7) { pPage = ElementFrame7.Content as StatusPage; pLabel = lblDeviceID7; pButton = btnDisconnect7; }

                // The page is detached using both flags from the event before the label and button
                // are changed.
                pPage.DetachPanel(arg.m_bPanelDeleted, arg.m_bDeleteDeviceInfo);

                // A deleted panel loses its label and button, while a panel that is only
                // disconnected keeps its label and shows the button.
                if (arg.m_bPanelDeleted)
                {
                    pLabel.Text = "";
                    pButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    pButton.Visibility = Visibility.Visible;
                }

                // PopulatePanelTitles queues another dispatcher pass that rebuilds the labels and
                // buttons from m_listPanelData, so its result replaces what was set just above.
                PopulatePanelTitles();
            });
        }
        private async void CallLoadData()
        {
            // LoadData only queues dispatcher work, so the background task ends quickly and the UI
            // updates follow on the UI thread.
            await Task.Run(LoadData);
        }
        private void LoadData()
        {
            PopulateData();
            PopulatePanelTitles();
        }
        void OnDragEnter(object sender, DragEventArgs e)
        {
            // Accepting Move is what lets the frame take the drop, without it Drop never fires.
            e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
        }
        void OnDragDrop(object Sender, DragEventArgs e)
        {
            //OnDropCompleted()より先に呼ばれるので、Destinationを記録しておく
            m_pDestFrame = (Frame)Sender;
        }
        /// <summary>
        /// DraggedMoveの時
        /// </summary>
        void OnDropCompleted(object Sender, DropCompletedEventArgs e)
        {
            // DropCompleted fires on the frame the drag started from, so its sender is the source.
            m_pSrcFrame = (Frame)Sender;

            // A drop outside every frame never sets the target, so nothing moves, and the target
            // is cleared so a later drag cannot reuse a stale one.
            if (m_pDestFrame == null) return;
            Frame pDestFrame = m_pDestFrame;
            m_pDestFrame = null;

            //位置入れ替え
            int srcNum = int.Parse((string)m_pSrcFrame.Tag);
            // Frame Tags hold the position number as a string, from "0" to "7".
            int dstNum = int.Parse((string)pDestFrame.Tag);

            ECToolPanel src = null;
            foreach (ECToolPanel device in m_hDeviceManager.m_listPanelData)
            {
                if (device.m_iPosition == srcNum) { src = device; break; }
            }
            // Dragging a frame that has no panel in the list changes nothing.
            if (src == null) return;

            ECToolPanel dst = null;
            foreach (ECToolPanel device in m_hDeviceManager.m_listPanelData)
            {
                if (device.m_iPosition == dstNum) { dst = device; break; }
            }


            // Dropping on an empty slot just moves the source, and dropping on an occupied slot
            // swaps the two positions.
            if (dst == null)
            {
                src.m_iPosition = dstNum;
            }
            else
            {
                src.m_iPosition = dstNum;
                dst.m_iPosition = srcNum;
            }

            uint uApp_ControllerID = m_hDeviceManager.m_uApp_ControllerID;

            // Dropping a frame on itself leaves the positions as they were, so the table and the
            // frames are left alone.
            if (srcNum != dstNum)
            {
                // The table's POSITION is one-based, for example moving frame 2 onto an occupied
                // frame 5 deletes rows 3 and 6, then writes the target's device at 3 and the
                // source's device at 6.
                DBManager.DoNonQuery(string.Format("DELETE FROM t_panel_setting WHERE CONTROLLER_ID = {0} AND POSITION = {1};", uApp_ControllerID, srcNum + 1));
                DBManager.DoNonQuery(string.Format("DELETE FROM t_panel_setting WHERE CONTROLLER_ID = {0} AND POSITION = {1};", uApp_ControllerID, dstNum + 1));

                if (dst != null)
                {
                    DBManager.DoNonQuery(string.Format("INSERT INTO `t_panel_setting` (`CONTROLLER_ID`, `DEVICE_ID`, `POSITION`) VALUES ({0}, {1}, {2});", uApp_ControllerID, dst.m_uDeviceID, srcNum + 1));
                }
                if (src != null)
                {
                    DBManager.DoNonQuery(string.Format("INSERT INTO `t_panel_setting` (`CONTROLLER_ID`, `DEVICE_ID`, `POSITION`) VALUES ({0}, {1}, {2});", uApp_ControllerID, src.m_uDeviceID, dstNum + 1));
                }

                // The StatusPage instances are swapped so that each page stays with the panel it
                // shows, matching the new positions.
                SwapFrame(m_pSrcFrame, pDestFrame);

                PopulatePanelTitles();
            }
        }
        private void SwapFrame(Frame IN_pSrcFrame, Frame IN_pDestFrame)
        {
            StatusPage pTempPage = (StatusPage)IN_pSrcFrame.Content;
            StatusPage pDestPage = (StatusPage)IN_pDestFrame.Content;
            // Both frames are emptied first, because a XAML element can have only one parent and
            // each page is still the child of its old frame.
            IN_pSrcFrame.Content = null;
            IN_pDestFrame.Content = null;
            IN_pSrcFrame.Content = pDestPage;
            IN_pDestFrame.Content = pTempPage;
        }
        void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the panel position, the same numbering the frames use.
            int nIndex = int.Parse((string)((Button)sender).Tag);
            m_hDeviceManager.Disconnect(nIndex, false, true, true);
        }
        private void btnAppSetting_Click(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(AppSettingPage));
        }
        void ElementFrame_DoubleTapped(object sender, Windows.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
        {
            Frame ElementFrame = (Frame)sender;
            int num = int.Parse((string)ElementFrame.Tag);
            // The tapped position is stored on the shared manager even when no connected panel is
            // found there.
            m_hDeviceManager.m_iCurrentTappedPanelNum = num;
            for (int i = 0; i < m_hDeviceManager.m_listPanelData.Count; i++)
            {
                ECToolPanel device = m_hDeviceManager.m_listPanelData[i];
                // Opens the detail page only when a panel at that position is connected and its
                // m_bProcessRing flag is false.
                if (device.m_iPosition == m_hDeviceManager.m_iCurrentTappedPanelNum && device.m_bConnected == true && device.m_bProcessRing == false)
                {
                    Frame.Navigate(typeof(StatusDetailPage));
                    break;
                }
            }
        }
        void btnControlSetting_Click(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(ControlSettingListPage));
        }
        void btnECToolManagement_Click(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(ECToolManagementPage));
        }

        // ウィンドウサイズ変更時のスクロールバー設定
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Decides, from the new page size, whether the page's scroll viewer shows its scroll
            // bars.
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, this.scrollViewer);
        }
    }
}
