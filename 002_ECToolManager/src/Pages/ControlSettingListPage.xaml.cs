/*
 * Shows up to eight slots, each a Frame that hosts a ControlSettingPage bound to one connected
 * panel from the device manager's panel list. On load the page applies language data, hides the
 * loading overlay, and starts filling every slot from a background task; each slot update is sent
 * back to the UI dispatcher. It also subscribes to back navigation and to the device manager's
 * populate and disconnect events, and the Unloaded handler removes those subscriptions again. A
 * populate event refills the slot whose position matches the event's panel number, and a
 * disconnect event re-navigates that slot, clears its panel and hides it. A button opens a batch
 * execution page in a separate standalone window.
 */
using ECToolLibrary;
using ECToolManager.Codes;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace ECToolManager.Pages
{
    public sealed partial class ControlSettingListPage : Page
    {
        // 쩝뒦찌
        private ECToolDeviceManager m_hDeviceManager;

        // 얰줱쮓
        private MultiLanguageSupporter m_hMultiLanguage;

        /// <summary>
        /// Shared common data object; the batch button stores the main window's view id in it.
        /// </summary>
        private ECToolManagerCommonData m_hCommonData = null;

        public ControlSettingListPage()
        {
            this.InitializeComponent();
            // All three helpers come from GetInstance calls, so this page works on the objects
            // those calls return rather than creating its own.
            m_hDeviceManager = ECToolDeviceManager.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            m_hCommonData = ECToolManagerCommonData.GetInstance();
            Loaded += OnFormLoaded;
            // Removes the same three handlers that OnFormLoaded adds. Without this, the device
            // manager and the navigation manager would still hold delegates to this page after it
            // leaves the screen, and their events would keep reaching it.
            Unloaded += (sender, e) =>
            {
                SystemNavigationManager.GetForCurrentView().BackRequested -= OnBackRequested;
                m_hDeviceManager.PanelPopulateEvent -= OnPanelPopulate;
                m_hDeviceManager.PanelDisconnectedEvent -= OnPanelDisconnected;
            };
        }

        /// <summary>
        /// Creates a second application view, puts a new PLCBatchExecutionPage in its window, and
        /// then shows that view as a standalone window next to the main one.
        /// </summary>
        private async void btnBatchControl_Click(object sender, RoutedEventArgs e)
        {
            // 1 쐜 훵 쓆웒 쟞
            CoreApplicationView newView = CoreApplication.CreateNewView();
            // Starts as null and is filled inside the new view's dispatcher call, because
            // GetForCurrentView returns the view that belongs to the calling thread.
            ApplicationView newAppView = null;
            // The main window's view id is the anchor that TryShowAsStandaloneAsync uses to place
            // the new window.
            m_hCommonData.m_imainViewId = ApplicationView.GetApplicationViewIdForWindow(CoreApplication.MainView.CoreWindow);

            PLCBatchExecutionPage pTemp = null;
            // Runs on the new view's own thread, so Window.Current here is the new window and not
            // the main one.
            await newView.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                newAppView = ApplicationView.GetForCurrentView();

                //2. Window.Current 촜 뱉 쐜 휩
                Window.Current.Content = new PLCBatchExecutionPage();
                pTemp = (PLCBatchExecutionPage)Window.Current.Content;
                Window.Current.Activate();
            });

            // By this point the awaited dispatcher call has finished, so newAppView is set and its
            // Id can be passed in.
            await ApplicationViewSwitcher.TryShowAsStandaloneAsync(
              newAppView.Id,
              ViewSizePreference.Default,
              m_hCommonData.m_imainViewId,
              ViewSizePreference.Default);
        }

        /// <summary>
        /// The page name for the language data is taken from the type's full name. For example,
        /// "ECToolManager.Pages.ControlSettingListPage" split on '.' gives "ControlSettingListPage"
        /// at index 2. Neither ShowLoadingScreen nor CallLoadData is awaited, so this handler
        /// returns before the slots are filled.
        /// </summary>
        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            // 얰줱쮓 썂첕
            m_hMultiLanguage.ApplyLangData_Page(this.ToString().Split('.')[2], this);

            // 1. 痣 쵗 샢
            ShowLoadingScreen(false);

            // 2. 전 쥃첎 
            CallLoadData();

            // 3. Backtrack Navigate  썲
            SystemNavigationManager.GetForCurrentView().AppViewBackButtonVisibility =
                       AppViewBackButtonVisibility.Visible;
            // These handlers are added on every load and removed when the page unloads.
            SystemNavigationManager.GetForCurrentView().BackRequested +=
                       OnBackRequested;

            // The panel events are subscribed after the initial load has started. An event can
            // therefore arrive while that load is still running, and both paths end in
            // PopulateData on the dispatcher.
            m_hDeviceManager.PanelPopulateEvent += OnPanelPopulate;
            m_hDeviceManager.PanelDisconnectedEvent += OnPanelDisconnected;
        }

        /// <summary>
        /// Goes back only when the frame has history; otherwise the request is left alone.
        /// </summary>
        private void OnBackRequested(object sender, Windows.UI.Core.BackRequestedEventArgs e)
        {
            if (this.Frame.CanGoBack)
            {
                this.Frame.GoBack();
            }
        }

        /// <summary>
        /// Switches the overlay rectangle and the progress ring together on the UI thread, so it
        /// can be awaited from any thread. It returns true once the dispatcher has run the change.
        /// </summary>
        public async Task<bool> ShowLoadingScreen(bool IN_bVisible)
        {
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                // 1. 痣 쵗쨠
                if (IN_bVisible)
                {
                    // Shows the semi-transparent rectangle and starts the ring while work is in
                    // progress.
                    this.rectSemiTransparency.Visibility = Visibility.Visible;
                    this.progressring.IsActive = true;
                }
                else if (!IN_bVisible)
                {
                    // Hides the rectangle and stops the ring.
                    this.rectSemiTransparency.Visibility = Visibility.Collapsed;
                    this.progressring.IsActive = false;
                }
            });

            return true;
        }

        /// <summary>
        /// Scans the whole panel list and refills each panel whose position equals the event's
        /// panel number. If no panel matches, nothing changes; if several match, each one is
        /// populated in list order. The handler may run on the device manager's thread, which is
        /// why PopulateData marshals to the dispatcher.
        /// </summary>
        private void OnPanelPopulate(object obj, ECToolPopulatePanelEventArgs arg)
        {
            //Panel 핖 줮 PopulateData
            foreach (ECToolPanel tempPanel in m_hDeviceManager.m_listPanelData)
            {
                if (arg.m_iPanelNum == tempPanel.m_iPosition)
                {
                    PopulateData(tempPanel);
                }
            }
        }

        /// <summary>
        /// Maps panel numbers 0 to 7 to ElementFrame0 to ElementFrame7; any other number is
        /// ignored. The slot frame is navigated to ControlSettingPage again, and then the resulting
        /// page has its panel cleared and is collapsed.
        /// </summary>
        private async void OnPanelDisconnected(object obj, ECToolPanelDisconnectedEventArgs arg)
        {
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                // Example: a disconnect for panel number 3 falls through to the ElementFrame3
                // branch and hides only that slot.
                if (arg.m_iPanelNum == 0)
                {
                    this.ElementFrame0.Navigate(typeof(ControlSettingPage));

                    // 쵔첰쾅 PanelNull
                    ((ControlSettingPage)this.ElementFrame0.Content).m_pPanel = null;
                    ((ControlSettingPage)this.ElementFrame0.Content).Visibility = Visibility.Collapsed;
                }
                else if (arg.m_iPanelNum == 1)
                {
                    this.ElementFrame1.Navigate(typeof(ControlSettingPage));

                    // 쵔첰쾅 PanelNull
                    ((ControlSettingPage)this.ElementFrame1.Content).m_pPanel = null;
                    ((ControlSettingPage)this.ElementFrame1.Content).Visibility = Visibility.Collapsed;
                }
                else if (arg.m_iPanelNum == 2)
                {
                    this.ElementFrame2.Navigate(typeof(ControlSettingPage));

                    // 쵔첰쾅 PanelNull
                    ((ControlSettingPage)this.ElementFrame2.Content).m_pPanel = null;
                    ((ControlSettingPage)this.ElementFrame2.Content).Visibility = Visibility.Collapsed;
                }
                else if (arg.m_iPanelNum == 3)
                {
                    this.ElementFrame3.Navigate(typeof(ControlSettingPage));

                    // 쵔첰쾅 PanelNull
                    ((ControlSettingPage)this.ElementFrame3.Content).m_pPanel = null;
                    ((ControlSettingPage)this.ElementFrame3.Content).Visibility = Visibility.Collapsed;
                }
                else if (arg.m_iPanelNum == 4)
                {
                    this.ElementFrame4.Navigate(typeof(ControlSettingPage));

                    // 쵔첰쾅 PanelNull
                    ((ControlSettingPage)this.ElementFrame4.Content).m_pPanel = null;
                    ((ControlSettingPage)this.ElementFrame4.Content).Visibility = Visibility.Collapsed;
                }
                else if (arg.m_iPanelNum == 5)
                {
                    this.ElementFrame5.Navigate(typeof(ControlSettingPage));

                    // 쵔첰쾅 PanelNull
                    ((ControlSettingPage)this.ElementFrame5.Content).m_pPanel = null;
                    ((ControlSettingPage)this.ElementFrame5.Content).Visibility = Visibility.Collapsed;
                }
                else if (arg.m_iPanelNum == 6)
                {
                    this.ElementFrame6.Navigate(typeof(ControlSettingPage));

                    // 쵔첰쾅 PanelNull
                    ((ControlSettingPage)this.ElementFrame6.Content).m_pPanel = null;
                    ((ControlSettingPage)this.ElementFrame6.Content).Visibility = Visibility.Collapsed;
                }
                else if (arg.m_iPanelNum == 7)
                {
                    this.ElementFrame7.Navigate(typeof(ControlSettingPage));

                    // 쵔첰쾅 PanelNull
                    ((ControlSettingPage)this.ElementFrame7.Content).m_pPanel = null;
                    ((ControlSettingPage)this.ElementFrame7.Content).Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Task.Run moves the walk over the panel list off the UI thread. Because this method is
        /// async void, the caller cannot wait for it to finish.
        /// </summary>
        private async void CallLoadData()
        {
            await Task.Run(() => LoadData());
        }

        // 쩝뒦짆 Panel 舞 얯웨 하벍
        private void LoadData()
        {
            // Loading consists only of populating every slot from the device manager's current
            // panel list.
            PopulateData();
        }

        /// <summary>
        /// Each panel in the list queues its own dispatcher work item, so slots fill one at a time
        /// and not in a single UI update.
        /// </summary>
        private void PopulateData()
        {
            //Panel 핖 줮 PopulateData
            foreach (ECToolPanel tempPanel in m_hDeviceManager.m_listPanelData)
            {
                // Passes the panel through whether or not it is connected; the connection check
                // happens inside the overload.
                PopulateData(tempPanel);
            }
        }

        /// <summary>
        /// Panels that are not connected are skipped, which leaves their slot as it was. For a
        /// connected panel, positions 0 to 7 select ElementFrame0 to ElementFrame7, and other
        /// positions are ignored. The frame is navigated first so that its Content is the
        /// ControlSettingPage being configured. The panel and the back reference to this list page
        /// are assigned before that page's PopulateData call.
        /// </summary>
        private async void PopulateData(ECToolPanel IN_oPanel)
        {
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                if (IN_oPanel.m_bConnected)
                {
                    if (IN_oPanel.m_iPosition == 0)
                    {
                        // Example: a connected panel with position 5 skips this branch and is
                        // shown in ElementFrame5.
                        this.ElementFrame0.Navigate(typeof(ControlSettingPage));
                        ((ControlSettingPage)this.ElementFrame0.Content).Visibility = Visibility.Visible;
                        ((ControlSettingPage)this.ElementFrame0.Content).m_pPanel = IN_oPanel;
                        ((ControlSettingPage)this.ElementFrame0.Content).m_pSettingListPage = this;
                        ((ControlSettingPage)this.ElementFrame0.Content).PopulateData();
                    }
                    else if (IN_oPanel.m_iPosition == 1)
                    {
                        this.ElementFrame1.Navigate(typeof(ControlSettingPage));
                        ((ControlSettingPage)this.ElementFrame1.Content).Visibility = Visibility.Visible;
                        ((ControlSettingPage)this.ElementFrame1.Content).m_pPanel = IN_oPanel;
                        ((ControlSettingPage)this.ElementFrame1.Content).m_pSettingListPage = this;
                        ((ControlSettingPage)this.ElementFrame1.Content).PopulateData();
                    }
                    else if (IN_oPanel.m_iPosition == 2)
                    {
                        this.ElementFrame2.Navigate(typeof(ControlSettingPage));
                        ((ControlSettingPage)this.ElementFrame2.Content).Visibility = Visibility.Visible;
                        ((ControlSettingPage)this.ElementFrame2.Content).m_pPanel = IN_oPanel;
                        ((ControlSettingPage)this.ElementFrame2.Content).m_pSettingListPage = this;
                        ((ControlSettingPage)this.ElementFrame2.Content).PopulateData();
                    }
                    else if (IN_oPanel.m_iPosition == 3)
                    {
                        this.ElementFrame3.Navigate(typeof(ControlSettingPage));
                        ((ControlSettingPage)this.ElementFrame3.Content).Visibility = Visibility.Visible;
                        ((ControlSettingPage)this.ElementFrame3.Content).m_pPanel = IN_oPanel;
                        ((ControlSettingPage)this.ElementFrame3.Content).m_pSettingListPage = this;
                        ((ControlSettingPage)this.ElementFrame3.Content).PopulateData();
                    }
                    else if (IN_oPanel.m_iPosition == 4)
                    {
                        this.ElementFrame4.Navigate(typeof(ControlSettingPage));
                        ((ControlSettingPage)this.ElementFrame4.Content).Visibility = Visibility.Visible;
                        ((ControlSettingPage)this.ElementFrame4.Content).m_pPanel = IN_oPanel;
                        ((ControlSettingPage)this.ElementFrame4.Content).m_pSettingListPage = this;
                        ((ControlSettingPage)this.ElementFrame4.Content).PopulateData();
                    }
                    else if (IN_oPanel.m_iPosition == 5)
                    {
                        this.ElementFrame5.Navigate(typeof(ControlSettingPage));
                        ((ControlSettingPage)this.ElementFrame5.Content).Visibility = Visibility.Visible;
                        ((ControlSettingPage)this.ElementFrame5.Content).m_pPanel = IN_oPanel;
                        ((ControlSettingPage)this.ElementFrame5.Content).m_pSettingListPage = this;
                        ((ControlSettingPage)this.ElementFrame5.Content).PopulateData();
                    }
                    else if (IN_oPanel.m_iPosition == 6)
                    {
                        this.ElementFrame6.Navigate(typeof(ControlSettingPage));
                        ((ControlSettingPage)this.ElementFrame6.Content).Visibility = Visibility.Visible;
                        ((ControlSettingPage)this.ElementFrame6.Content).m_pPanel = IN_oPanel;
                        ((ControlSettingPage)this.ElementFrame6.Content).m_pSettingListPage = this;
                        ((ControlSettingPage)this.ElementFrame6.Content).PopulateData();
                    }
                    else if (IN_oPanel.m_iPosition == 7)
                    {
                        this.ElementFrame7.Navigate(typeof(ControlSettingPage));
                        ((ControlSettingPage)this.ElementFrame7.Content).Visibility = Visibility.Visible;
                        ((ControlSettingPage)this.ElementFrame7.Content).m_pPanel = IN_oPanel;
                        ((ControlSettingPage)this.ElementFrame7.Content).m_pSettingListPage = this;
                        ((ControlSettingPage)this.ElementFrame7.Content).PopulateData();
                    }
                }
            });
        }

        /// <summary>
        /// Passes the new page size and the scroll viewer to a shared utility that sets the scroll
        /// bar visibility for that size.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }
    }
}
