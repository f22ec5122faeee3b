/*
 * Shows the tool's main settings menu, with the app's and the connected device's controller
 * details, and enables menu buttons according to what the USB link has loaded. On load it creates
 * the local database tables, fills in the app-side labels and subscribes to events on the shared
 * singletons. It then runs the startup check on a background thread: it reads the app's controller
 * ID, requests settings from the device if a USB link is open, and picks one of four button
 * states. Later beacons, connections and disconnections go through callbacks that redo the same
 * check or reset the display. All control updates are queued onto the page's dispatcher, because
 * the checks and events arrive off the UI thread.
 */
using ECToolLibrary;
using ECToolSetup.Codes;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Devices.Usb;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Shapes;
using static ECToolLibrary.ZALVEVELComm;

namespace ECToolSetup.Pages
{
    public sealed partial class SettingSelectionPage : Page
    {
        /// <summary>
        /// Shared singletons fetched once in the constructor; the page subscribes to events on some
        /// of them and reads and writes their public fields, so values set here are seen by other
        /// pages.
        /// </summary>
        ZALVEVELComm m_hZALVEVELComm;
        ECToolSetupData m_hSetupData;
        ECToolUSBCommonFunctions m_hUSBFunctions;
        MultiLanguageSupporter m_hMultiLanguage;
        ECToolUSBConnection m_hUSBConnection;
        ECToolJobData m_hJobData;
        ECToolSequenceData m_hSequenceData;
        ECToolCommonCommFunctions m_hCommonCommFunctions;

        object m_objLock_USBCheck;
        object m_objLock;
        /// <summary>
        /// Controller-ID dialog while it is open, null otherwise; OnUSBDisconnected checks it so it
        /// can close the dialog when the device goes away.
        /// </summary>
        ContentDialog m_Dialog;
        /// <summary>
        /// Result of the last LoadSettings_NotCorrespond or LoadSettings_Correspond call;
        /// USB_Action_After reads it, and it stays false (the default) until one of them has run.
        /// </summary>
        bool m_bUSBCommResult;

        #region Init Functions
        /// <summary>
        /// Takes every helper through GetInstance, so this page and the rest of the app share one
        /// object of each kind instead of building its own.
        /// </summary>
        public SettingSelectionPage()
        {
            m_hZALVEVELComm = ZALVEVELComm.GetInstance();
            m_hSetupData = ECToolSetupData.GetInstance();
            m_hUSBFunctions = ECToolUSBCommonFunctions.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            m_hUSBConnection = ECToolUSBConnection.GetInstance();
            m_hJobData = ECToolJobData.GetInstance();
            m_hSequenceData = ECToolSequenceData.GetInstance();
            m_hCommonCommFunctions = ECToolCommonCommFunctions.GetInstance();
            m_objLock_USBCheck = new object();
            m_objLock = new object();

            // Must run before anything touches the named controls; the Loaded and Unloaded
            // handlers hooked next rely on them.
            InitializeComponent();
            Loaded += OnFormLoaded;
            Unloaded += OnFormUnloaded;
        }

        public static string GetAppVersion()
        {
            Version Ver = typeof(App).GetTypeInfo().Assembly.GetName().Version;
            String _DisplayableVersion = $"{Ver.Major}.{Ver.Minor}.{Ver.Build}.{Ver.Revision}";
            return _DisplayableVersion;
        }
        /// <summary>
        /// Runs each time the page is shown. The order matters: the database folder and tables are
        /// set up first, then the app-side labels, then the event subscriptions, and only then the
        /// startup check, so events raised during that check reach this page.
        /// </summary>
        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            // Done before any other work so that later queries find the folder and tables in
            // place.
            InitDB();
            PopulateData_AppSettings();

            // イベントを登録する
            m_hUSBConnection.USBConnected += OnUSBConnected;
            m_hUSBConnection.USBDisconnected += OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn += OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff += OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived += OnBeaconReceived;
            m_hZALVEVELComm.ZALVEVELConnected += OnZALVEVELConnected;

            // Returns at once; the check runs on a worker thread while this handler goes on to set
            // the version label.
            CallInitProcess();

            lblAppVersion.Text = GetAppVersion();
            // Stores the main view's ID in the shared setup data for other code to use.
            GetWindowHandle();
        }

        /// <summary>
        /// Unsubscribes on unload because the publishers are singletons that outlive the page; if
        /// the handlers stayed attached they would keep the page alive and keep updating controls
        /// no one sees.
        /// </summary>
        private void OnFormUnloaded(object sender, RoutedEventArgs e)
        {
            UnregisterEvent();
        }

        /// <summary>
        /// イベントを解除する
        /// </summary>
        private void UnregisterEvent()
        {
            // Each line matches a += in OnFormLoaded; add and remove them in pairs, or a page
            // loaded twice would get two calls per event.
            m_hUSBConnection.USBConnected -= OnUSBConnected;
            m_hUSBConnection.USBDisconnected -= OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn -= OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff -= OnLoadingScreenOff;
            m_hUSBFunctions.BeaconReceived -= OnBeaconReceived;
            m_hZALVEVELComm.ZALVEVELConnected -= OnZALVEVELConnected;
        }

        //-----------------------------------------------------------------------
        // Function   : GetWindowHandle
        // Description: Main Window Handling initialization 
        // Parameters : None
        // Return     : None
        //-----------------------------------------------------------------------
        void GetWindowHandle()
        {
            m_hSetupData.m_imainViewId = Windows.UI.ViewManagement.ApplicationView.GetApplicationViewIdForWindow(CoreApplication.MainView.CoreWindow);
        }

        //---------------------------------------------------------------------------
        // Function    : OnZALVEVELConnected
        // Description : USB Connection Event function
        // Parameters  : object obj, ZALVEVELEventArgs e
        // Return      : None 
        //---------------------------------------------------------------------------
        async void OnZALVEVELConnected(object obj, ZALVEVELEventArgs e)
        {
            // The event may be raised off the UI thread, so the label and marker updates are
            // queued onto the dispatcher.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // Gets this page's text table. ToString on the page returns its full type name,
                // e.g. "ECToolSetup.Pages.SettingSelectionPage", and element 2 after splitting on
                // dots is "SettingSelectionPage". Moving the class to a namespace with a different
                // number of dots would change which key is looked up.
                Dictionary<string, string[]> m_dicItemNames = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
                // Writes the port from the event args and then the "0012" text in the current
                // language, e.g. "USB(<port>) " followed by that text.
                lblTest.Text = "USB(" + e.m_strPort + ") " + m_dicItemNames["0012"][m_hMultiLanguage.m_iCurrentLanguage];
                rectcom.Visibility = Visibility.Visible;
            });
        }

        //---------------------------------------------------------------------------
        // Function    : InitDB
        // Description : Initializing Database Files related with Contactibility
        // Parameters  : None 
        // Return      : None 
        //---------------------------------------------------------------------------
        void InitDB()
        {
            // Points the database at the app's local data folder; every later DoQuery relies on it
            // being set first.
            DBManager.m_strDBFolder = Windows.Storage.ApplicationData.Current.LocalFolder.Path;

            // CREATE TABLE IF NOT EXISTS leaves existing tables and their rows alone, so this is
            // safe to repeat on every load. The reader returned for a statement with no result
            // rows is disposed right away.
            DBManager.DoQuery("CREATE TABLE IF NOT EXISTS `t_deviceid_mng` (`DEVICE_ID` int(11) NOT NULL); ").QueryReader.Dispose();
            // Device management table keyed by DEVICE_ID, so inserting the same ID twice fails.
            DBManager.DoQuery("CREATE TABLE IF NOT EXISTS `t_ectool_mng` (`DEVICE_ID` int(11) NOT NULL,`DEVICE_DESCRIPTION1` text,`DEVICE_DESCRIPTION2` text,`MAC_ADDRESS` text,`T_ECTOOL_MNGcol` varchar(45) DEFAULT NULL,PRIMARY KEY(`DEVICE_ID`));").QueryReader.Dispose();
            // Job parameters keyed by JOB_ID, with one set of step columns for each of steps 1 to
            // 6 under matching suffixes. The defaults are the same for every step except
            // TRANSIT_STEP_CTRL, which is 1 for step 1 and 0 for steps 2 to 6.
            DBManager.DoQuery("CREATE TABLE IF NOT EXISTS `t_job_parameter` (`JOB_ID` int(11) NOT NULL,`JOB_DESCRIPTION` text,`STEPCMN_INTEGRATION_AGL_TRQ_THRESHOLD` real DEFAULT '0.01',`STEPCMN_INTEGRATION_AGL_UPPER_ERR` int(11) DEFAULT '0',`STEPCMN_INTEGRATION_AGL_LOWER_ERR` int(11) DEFAULT '0',`STEPCMN_INTEGRATION_AGL_UPPER` real DEFAULT '0.1',`STEPCMN_INTEGRATION_AGL_LOWER` real DEFAULT '0.1',`STEPCMN_INTEGRATION_TM_UPPER_ERR` int(11) DEFAULT '0',`STEPCMN_INTEGRATION_TM_LOWER_ERR` int(11) DEFAULT '0',`STEPCMN_INTEGRATION_TM_UPPER` int(11) DEFAULT '1',`STEPCMN_INTEGRATION_TM_LOWER` int(11) DEFAULT '1',`TRANSIT_STEP_CTRL1` int(11) DEFAULT '1',`TRANSIT_SOFT_START1` int(11) DEFAULT '1',`TRANSIT_SOFT_START_TIME1` real DEFAULT '0.1',`TRANSIT_MOTOR_DIRECTION1` int(11) DEFAULT '0',`TRANSIT_SPEED1` real DEFAULT '1',`TRANSIT_SLOWDOWN_CTRL1` int(11) DEFAULT '0',`TRANSIT_SLOWDOWN_START_TRQ1` real DEFAULT '0.01',`TRANSIT_COMPLETION_CONDITION1` int(11) DEFAULT '0',`TRANSIT_TORQUE_THRESHOLD1` real DEFAULT '0.01',`TRANSIT_ANGLE_THRESHOLD1` real DEFAULT '0.1',`TRANSIT_TIME_THRESHOLD1` int(11) DEFAULT '1',`TRANSIT_TORQUE_UPPER_ERR1` int(11) DEFAULT '0',`TRANSIT_TORQUE_LOWER_ERR1` int(11) DEFAULT '0',`TRANSIT_TORQUE_UPPER_ERR_VAL1` real DEFAULT '0.01',`TRANSIT_TORQUE_LOWER_ERR_VAL1` real DEFAULT '0.01',`TRANSIT_ANGLE_UPPER_ERR1` int(11) DEFAULT '0',`TRANSIT_ANGLE_LOWER_ERR1` int(11) DEFAULT '0',`TRANSIT_ANGLE_UPPER_ERR_VAL1` real DEFAULT '0.1',`TRANSIT_ANGLE_LOWER_ERR_VAL1` real DEFAULT '0.1',`TRANSIT_TIME_UPPER_ERR1` int(11) DEFAULT '0',`TRANSIT_TIME_LOWER_ERR1` int(11) DEFAULT '0',`TRANSIT_TIME_UPPER_ERR_VAL1` int(11) DEFAULT '1',`TRANSIT_TIME_LOWER_ERR_VAL1` int(11) DEFAULT '1',`TRANSIT_STEP_SWITCHING1` int(11) DEFAULT '1',`TRANSIT_STEP_WAIT1` int(11) DEFAULT '0',`TRANSIT_WAIT_CONDITION1` int(11) DEFAULT '1',`TRANSIT_WAIT_TIME1` int(11) DEFAULT '1',`TRANSIT_STEP_CTRL2` int(11) DEFAULT '0',`TRANSIT_SOFT_START2` int(11) DEFAULT '1',`TRANSIT_SOFT_START_TIME2` real DEFAULT '0.1',`TRANSIT_MOTOR_DIRECTION2` int(11) DEFAULT '0',`TRANSIT_SPEED2` real DEFAULT '1',`TRANSIT_SLOWDOWN_CTRL2` int(11) DEFAULT '0',`TRANSIT_SLOWDOWN_START_TRQ2` real DEFAULT '0.01',`TRANSIT_COMPLETION_CONDITION2` int(11) DEFAULT '0',`TRANSIT_TORQUE_THRESHOLD2` real DEFAULT '0.01',`TRANSIT_ANGLE_THRESHOLD2` real DEFAULT '0.1',`TRANSIT_TIME_THRESHOLD2` int(11) DEFAULT '1',`TRANSIT_TORQUE_UPPER_ERR2` int(11) DEFAULT '0',`TRANSIT_TORQUE_LOWER_ERR2` int(11) DEFAULT '0',`TRANSIT_TORQUE_UPPER_ERR_VAL2` real DEFAULT '0.01',`TRANSIT_TORQUE_LOWER_ERR_VAL2` real DEFAULT '0.01',`TRANSIT_ANGLE_UPPER_ERR2` int(11) DEFAULT '0',`TRANSIT_ANGLE_LOWER_ERR2` int(11) DEFAULT '0',`TRANSIT_ANGLE_UPPER_ERR_VAL2` real DEFAULT '0.1',`TRANSIT_ANGLE_LOWER_ERR_VAL2` real DEFAULT '0.1',`TRANSIT_TIME_UPPER_ERR2` int(11) DEFAULT '0',`TRANSIT_TIME_LOWER_ERR2` int(11) DEFAULT '0',`TRANSIT_TIME_UPPER_ERR_VAL2` int(11) DEFAULT '1',`TRANSIT_TIME_LOWER_ERR_VAL2` int(11) DEFAULT '1',`TRANSIT_STEP_SWITCHING2` int(11) DEFAULT '1',`TRANSIT_STEP_WAIT2` int(11) DEFAULT '0',`TRANSIT_WAIT_CONDITION2` int(11) DEFAULT '1',`TRANSIT_WAIT_TIME2` int(11) DEFAULT '1',`TRANSIT_STEP_CTRL3` int(11) DEFAULT '0',`TRANSIT_SOFT_START3` int(11) DEFAULT '1',`TRANSIT_SOFT_START_TIME3` real DEFAULT '0.1',`TRANSIT_MOTOR_DIRECTION3` int(11) DEFAULT '0',`TRANSIT_SPEED3` real DEFAULT '1',`TRANSIT_SLOWDOWN_CTRL3` int(11) DEFAULT '0',`TRANSIT_SLOWDOWN_START_TRQ3` real DEFAULT '0.01',`TRANSIT_COMPLETION_CONDITION3` int(11) DEFAULT '0',`TRANSIT_TORQUE_THRESHOLD3` real DEFAULT '0.01',`TRANSIT_ANGLE_THRESHOLD3` real DEFAULT '0.1',`TRANSIT_TIME_THRESHOLD3` int(11) DEFAULT '1',`TRANSIT_TORQUE_UPPER_ERR3` int(11) DEFAULT '0',`TRANSIT_TORQUE_LOWER_ERR3` int(11) DEFAULT '0',`TRANSIT_TORQUE_UPPER_ERR_VAL3` real DEFAULT '0.01',`TRANSIT_TORQUE_LOWER_ERR_VAL3` real DEFAULT '0.01',`TRANSIT_ANGLE_UPPER_ERR3` int(11) DEFAULT '0',`TRANSIT_ANGLE_LOWER_ERR3` int(11) DEFAULT '0',`TRANSIT_ANGLE_UPPER_ERR_VAL3` real DEFAULT '0.1',`TRANSIT_ANGLE_LOWER_ERR_VAL3` real DEFAULT '0.1',`TRANSIT_TIME_UPPER_ERR3` int(11) DEFAULT '0',`TRANSIT_TIME_LOWER_ERR3` int(11) DEFAULT '0',`TRANSIT_TIME_UPPER_ERR_VAL3` int(11) DEFAULT '1',`TRANSIT_TIME_LOWER_ERR_VAL3` int(11) DEFAULT '1',`TRANSIT_STEP_SWITCHING3` int(11) DEFAULT '1',`TRANSIT_STEP_WAIT3` int(11) DEFAULT '0',`TRANSIT_WAIT_CONDITION3` int(11) DEFAULT '1',`TRANSIT_WAIT_TIME3` int(11) DEFAULT '1',`TRANSIT_STEP_CTRL4` int(11) DEFAULT '0',`TRANSIT_SOFT_START4` int(11) DEFAULT '1',`TRANSIT_SOFT_START_TIME4` real DEFAULT '0.1',`TRANSIT_MOTOR_DIRECTION4` int(11) DEFAULT '0',`TRANSIT_SPEED4` real DEFAULT '1',`TRANSIT_SLOWDOWN_CTRL4` int(11) DEFAULT '0',`TRANSIT_SLOWDOWN_START_TRQ4` real DEFAULT '0.01',`TRANSIT_COMPLETION_CONDITION4` int(11) DEFAULT '0',`TRANSIT_TORQUE_THRESHOLD4` real DEFAULT '0.01',`TRANSIT_ANGLE_THRESHOLD4` real DEFAULT '0.1',`TRANSIT_TIME_THRESHOLD4` int(11) DEFAULT '1',`TRANSIT_TORQUE_UPPER_ERR4` int(11) DEFAULT '0',`TRANSIT_TORQUE_LOWER_ERR4` int(11) DEFAULT '0',`TRANSIT_TORQUE_UPPER_ERR_VAL4` real DEFAULT '0.01',`TRANSIT_TORQUE_LOWER_ERR_VAL4` real DEFAULT '0.01',`TRANSIT_ANGLE_UPPER_ERR4` int(11) DEFAULT '0',`TRANSIT_ANGLE_LOWER_ERR4` int(11) DEFAULT '0',`TRANSIT_ANGLE_UPPER_ERR_VAL4` real DEFAULT '0.1',`TRANSIT_ANGLE_LOWER_ERR_VAL4` real DEFAULT '0.1',`TRANSIT_TIME_UPPER_ERR4` int(11) DEFAULT '0',`TRANSIT_TIME_LOWER_ERR4` int(11) DEFAULT '0',`TRANSIT_TIME_UPPER_ERR_VAL4` int(11) DEFAULT '1',`TRANSIT_TIME_LOWER_ERR_VAL4` int(11) DEFAULT '1',`TRANSIT_STEP_SWITCHING4` int(11) DEFAULT '1',`TRANSIT_STEP_WAIT4` int(11) DEFAULT '0',`TRANSIT_WAIT_CONDITION4` int(11) DEFAULT '1',`TRANSIT_WAIT_TIME4` int(11) DEFAULT '1',`TRANSIT_STEP_CTRL5` int(11) DEFAULT '0',`TRANSIT_SOFT_START5` int(11) DEFAULT '1',`TRANSIT_SOFT_START_TIME5` real DEFAULT '0.1',`TRANSIT_MOTOR_DIRECTION5` int(11) DEFAULT '0',`TRANSIT_SPEED5` real DEFAULT '1',`TRANSIT_SLOWDOWN_CTRL5` int(11) DEFAULT '0',`TRANSIT_SLOWDOWN_START_TRQ5` real DEFAULT '0.01',`TRANSIT_COMPLETION_CONDITION5` int(11) DEFAULT '0',`TRANSIT_TORQUE_THRESHOLD5` real DEFAULT '0.01',`TRANSIT_ANGLE_THRESHOLD5` real DEFAULT '0.1',`TRANSIT_TIME_THRESHOLD5` int(11) DEFAULT '1',`TRANSIT_TORQUE_UPPER_ERR5` int(11) DEFAULT '0',`TRANSIT_TORQUE_LOWER_ERR5` int(11) DEFAULT '0',`TRANSIT_TORQUE_UPPER_ERR_VAL5` real DEFAULT '0.01',`TRANSIT_TORQUE_LOWER_ERR_VAL5` real DEFAULT '0.01',`TRANSIT_ANGLE_UPPER_ERR5` int(11) DEFAULT '0',`TRANSIT_ANGLE_LOWER_ERR5` int(11) DEFAULT '0',`TRANSIT_ANGLE_UPPER_ERR_VAL5` real DEFAULT '0.1',`TRANSIT_ANGLE_LOWER_ERR_VAL5` real DEFAULT '0.1',`TRANSIT_TIME_UPPER_ERR5` int(11) DEFAULT '0',`TRANSIT_TIME_LOWER_ERR5` int(11) DEFAULT '0',`TRANSIT_TIME_UPPER_ERR_VAL5` int(11) DEFAULT '1',`TRANSIT_TIME_LOWER_ERR_VAL5` int(11) DEFAULT '1',`TRANSIT_STEP_SWITCHING5` int(11) DEFAULT '1',`TRANSIT_STEP_WAIT5` int(11) DEFAULT '0',`TRANSIT_WAIT_CONDITION5` int(11) DEFAULT '1',`TRANSIT_WAIT_TIME5` int(11) DEFAULT '1',`TRANSIT_STEP_CTRL6` int(11) DEFAULT '0',`TRANSIT_SOFT_START6` int(11) DEFAULT '1',`TRANSIT_SOFT_START_TIME6` real DEFAULT '0.1',`TRANSIT_MOTOR_DIRECTION6` int(11) DEFAULT '0',`TRANSIT_SPEED6` real DEFAULT '1',`TRANSIT_SLOWDOWN_CTRL6` int(11) DEFAULT '0',`TRANSIT_SLOWDOWN_START_TRQ6` real DEFAULT '0.01',`TRANSIT_COMPLETION_CONDITION6` int(11) DEFAULT '0',`TRANSIT_TORQUE_THRESHOLD6` real DEFAULT '0.01',`TRANSIT_ANGLE_THRESHOLD6` real DEFAULT '0.1',`TRANSIT_TIME_THRESHOLD6` int(11) DEFAULT '1',`TRANSIT_TORQUE_UPPER_ERR6` int(11) DEFAULT '0',`TRANSIT_TORQUE_LOWER_ERR6` int(11) DEFAULT '0',`TRANSIT_TORQUE_UPPER_ERR_VAL6` real DEFAULT '0.01',`TRANSIT_TORQUE_LOWER_ERR_VAL6` real DEFAULT '0.01',`TRANSIT_ANGLE_UPPER_ERR6` int(11) DEFAULT '0',`TRANSIT_ANGLE_LOWER_ERR6` int(11) DEFAULT '0',`TRANSIT_ANGLE_UPPER_ERR_VAL6` real DEFAULT '0.1',`TRANSIT_ANGLE_LOWER_ERR_VAL6` real DEFAULT '0.1',`TRANSIT_TIME_UPPER_ERR6` int(11) DEFAULT '0',`TRANSIT_TIME_LOWER_ERR6` int(11) DEFAULT '0',`TRANSIT_TIME_UPPER_ERR_VAL6` int(11) DEFAULT '1',`TRANSIT_TIME_LOWER_ERR_VAL6` int(11) DEFAULT '1',`TRANSIT_STEP_SWITCHING6` int(11) DEFAULT '1',`TRANSIT_STEP_WAIT6` int(11) DEFAULT '0',`TRANSIT_WAIT_CONDITION6` int(11) DEFAULT '1',`TRANSIT_WAIT_TIME6` int(11) DEFAULT '1',PRIMARY KEY(`JOB_ID`));").QueryReader.Dispose();
            // Sequence table keyed by SEQUENCE_ID with sixteen JOB_ID/JOB_REPEAT_COUNT column
            // pairs, all nullable with no default.
            DBManager.DoQuery("CREATE TABLE IF NOT EXISTS `t_sequence_data` (`SEQUENCE_ID` int(11) NOT NULL,`SEQUENCE_DESCRIPTION` text,`COUNT_TYPE` int(11) DEFAULT NULL,`1ST_COMP_TIMEOUT` int(11) DEFAULT NULL,`BATCH_COMP_TIMEOUT` int(11) DEFAULT NULL,`JOB_ID1` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT1` int(11) DEFAULT NULL,`JOB_ID2` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT2` int(11) DEFAULT NULL,`JOB_ID3` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT3` int(11) DEFAULT NULL,`JOB_ID4` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT4` int(11) DEFAULT NULL,`JOB_ID5` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT5` int(11) DEFAULT NULL,`JOB_ID6` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT6` int(11) DEFAULT NULL,`JOB_ID7` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT7` int(11) DEFAULT NULL,`JOB_ID8` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT8` int(11) DEFAULT NULL,`JOB_ID9` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT9` int(11) DEFAULT NULL,`JOB_ID10` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT10` int(11) DEFAULT NULL,`JOB_ID11` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT11` int(11) DEFAULT NULL,`JOB_ID12` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT12` int(11) DEFAULT NULL,`JOB_ID13` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT13` int(11) DEFAULT NULL,`JOB_ID14` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT14` int(11) DEFAULT NULL,`JOB_ID15` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT15` int(11) DEFAULT NULL,`JOB_ID16` int(11) DEFAULT NULL,`JOB_REPEAT_COUNT16` int(11) DEFAULT NULL,PRIMARY KEY(`SEQUENCE_ID`));").QueryReader.Dispose();

        }
        #endregion

        #region USB Device Action
        //---------------------------------------------------------------------------
        // Function    : OnBeaconReceived
        // Description : USB Beacon Event function
        // Parameters  : object sender, BeaconReceivedEventArgs e
        // Return      : None 
        //---------------------------------------------------------------------------
        private void OnBeaconReceived(object sender, BeaconReceivedEventArgs e)
        {
            // Clears the shared beacon flag before the check begins.
            m_hUSBConnection.m_bNeedBeaconReturn = false;
            // Gives the USB connection the three actions and the closing step as callbacks;
            // CallCheckUSBDevice decides which of them run and in what order.
            m_hUSBConnection.CallCheckUSBDevice(USB_Action1, USB_Action2, USB_Action3, USB_Action_After);
        }

        //---------------------------------------------------------------------------
        // Function    : OnUSBConnected
        // Description : USB Connection Event function
        // Parameters  : object sender, USBConnectionEventArgs e
        // Return      : None 
        //---------------------------------------------------------------------------
        private void OnUSBConnected(object sender, USBConnectionEventArgs e)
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

        //---------------------------------------------------------------------------
        // Function    : OnUSBDisconnected
        // Description : USB Disonnection Event function
        // Parameters  : object o, USBConnectionEventArgs e
        // Return      : None 
        //---------------------------------------------------------------------------
        private async void OnUSBDisconnected(object o, USBConnectionEventArgs e)
        {
            // Closes the controller-ID dialog if it is still open, so it does not hang around for
            // a device that is gone. The Hide call runs on the UI thread.
            if (m_Dialog != null)
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => m_Dialog.Hide());
            // Clears the device values in the shared setup data; PopulateData(true) then blanks
            // the matching labels.
            m_hSetupData.ResetData();
            PopulateData(true);

            // Removes the port text and marker, then drops to the state that enables only the app,
            // job and sequence buttons.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                lblTest.Text = "";
                rectcom.Visibility = Visibility.Collapsed;
                UI_Set_Status2();
            });
        }
        #endregion

        #region USB_Actions
        //---------------------------------------------------------------------------
        // Function    : USB_Action1
        // Description : USB 액션 함수 1
        // Parameters  : None
        // Return      : None 
        //---------------------------------------------------------------------------
        async void USB_Action1()
        {
            // The dialog has to be created and shown on the UI thread, so it is queued onto the
            // dispatcher. This method returns without waiting for the user's answer.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => ShowControllerIDCheckDialog());
        }

        //---------------------------------------------------------------------------
        // Function    : USB_Action2
        // Description : USB 액션 함수 2
        // Parameters  : None
        // Return      : None 
        //---------------------------------------------------------------------------
        void USB_Action2()
        {
            //Controller 확인 로직
            m_bUSBCommResult = m_hUSBFunctions.LoadSettings_NotCorrespond();
            // Keeps the result in m_bUSBCommResult for USB_Action_After. The device labels are
            // filled only on success; on failure they keep their current text.
            if (m_bUSBCommResult)
            {
                System.Diagnostics.Debug.WriteLine("All OK!");
                PopulateData(false);
            }
        }

        void USB_Action3()
        {
            // Same as USB_Action2, but calls LoadSettings_Correspond.
            m_bUSBCommResult = m_hUSBFunctions.LoadSettings_Correspond();
            if (m_bUSBCommResult)
            {
                System.Diagnostics.Debug.WriteLine("All OK!");
                PopulateData(false);
            }
        }
        /// <summary>
        /// Picks the button state once the USB callbacks have run. Without an app controller ID,
        /// only App Setting stays enabled. If the ID is found but the last load failed, the state
        /// that enables the app, job and sequence buttons is used. Otherwise, matching app and
        /// device IDs (e.g. 12 and 12) enable everything, and different IDs (e.g. 12 and 34) enable
        /// all but Job Parameter and Sequence Data.
        /// </summary>
        void USB_Action_After()
        {
            if (!m_hSetupData.LoadControllerID())
            {
                UI_Set_Status1();
                return;
            }

            if (!m_bUSBCommResult)
            {
                UI_Set_Status2();
                return;
            }

            // Compares the ID read by LoadControllerID with the device ID filled in by the earlier
            // load.
            if (m_hSetupData.m_uApp_ControllerID == m_hSetupData.m_uDevice_ControllerID)
                UI_Set_Status4();
            else
                UI_Set_Status3();
        }
        #endregion
        /// <summary>
        /// Moves InitProcess to the thread pool so the USB requests do not block the UI thread.
        /// </summary>
        async void CallInitProcess()
        {
            await Task.Run(() => InitProcess());
        }
        /// <summary>
        /// Runs off the UI thread, so every control change below goes through a method that queues
        /// its work on the dispatcher. It checks the same things as USB_Action_After, but loads
        /// settings itself through LoadSettings, which also sets the status 3 or 4 state on
        /// success.
        /// </summary>
        void InitProcess()
        {
            // Without an app controller ID it stops here, before any USB traffic.
            if (!m_hSetupData.LoadControllerID())
            {
                UI_Set_Status1();
                return;
            }
            
            // Talks to the device only when the USB port is open and the connection process
            // reports OK; otherwise no device data is loaded.
            if (m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.USB) && m_hUSBConnection.IsUSBConnectProcessOK())
            {
                lock (m_objLock_USBCheck)
                {
                }

                // Hides the page behind the overlay and progress ring while the two device
                // requests run.
                ShowLoadingScreen(true);

                // On success the device labels are filled; on failure the job and sequence state
                // is used.
                if (LoadSettings())
                {
                    PopulateData(false);
                }
                else
                {
                    UI_Set_Status2();
                }
                // Queues the overlay's removal after the status and label updates queued above.
                ShowLoadingScreen(false);
            }
            else
            {
                UI_Set_Status2();
            }
        }


        /// <summary>
        /// State 1: only App Setting is enabled. ButtonImageView then gives each button its image
        /// and may still override the sequence button.
        /// </summary>
        async void UI_Set_Status1()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                btnAppSetting.IsEnabled = true;
                btnSystemSetting.IsEnabled = false;
                btnMentenance.IsEnabled = false;
                btnFunction.IsEnabled = false;
                btnJobParameter.IsEnabled = false;
                btnSequenceData.IsEnabled = false;
                ButtonImageView();
            });
        }

        /// <summary>
        /// State 2: App Setting, Job Parameter and Sequence Data are enabled; the three buttons
        /// that need a device are disabled.
        /// </summary>
        async void UI_Set_Status2()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                btnAppSetting.IsEnabled = true;
                btnSystemSetting.IsEnabled = false;
                btnMentenance.IsEnabled = false;
                btnFunction.IsEnabled = false;
                btnJobParameter.IsEnabled = true;
                btnSequenceData.IsEnabled = true;
                ButtonImageView();
            });
        }

        /// <summary>
        /// State 3: the device buttons (System, Maintenance, Function) and App Setting are enabled;
        /// Job Parameter and Sequence Data are disabled.
        /// </summary>
        async void UI_Set_Status3()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                btnAppSetting.IsEnabled = true;
                btnSystemSetting.IsEnabled = true;
                btnMentenance.IsEnabled = true;
                btnFunction.IsEnabled = true;
                btnJobParameter.IsEnabled = false;
                btnSequenceData.IsEnabled = false;
                ButtonImageView();
            });
        }
        /// <summary>
        /// State 4: all six buttons are enabled. ButtonImageView can still disable Sequence Data
        /// afterwards, depending on m_uWLANPlan.
        /// </summary>
        async void UI_Set_Status4()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                btnAppSetting.IsEnabled = true;
                btnSystemSetting.IsEnabled = true;
                btnMentenance.IsEnabled = true;
                btnFunction.IsEnabled = true;
                btnJobParameter.IsEnabled = true;
                btnSequenceData.IsEnabled = true;
                ButtonImageView();
            });
        }

        /// <summary>
        /// Requests the system configuration and the product information from the device and
        /// returns true only if both succeed.
        /// </summary>
        bool LoadSettings()
        {
            // Both requests are always sent: each result is stored before they are combined, so a
            // failed first request does not skip the second.
            bool bRet1 = m_hUSBFunctions.SystemConfigurationUploadRequest();
            bool bRet2 = m_hUSBFunctions.ProductInformationUploadRequest();

            bool bRet = bRet1 && bRet2;

            if (bRet)
            {
                System.Diagnostics.Debug.WriteLine("All OK!");

                // On success the button state comes from comparing the two controller IDs; on
                // failure the caller picks the state.
                if (m_hSetupData.m_uApp_ControllerID == m_hSetupData.m_uDevice_ControllerID)
                    UI_Set_Status4();
                else
                    UI_Set_Status3();

            }
            return bRet;
        }

        /// <summary>
        /// Fills the app-side labels and, if any serial port is listed, the port text and marker.
        /// It runs on load, before the startup check reads the device.
        /// </summary>
        async private void PopulateData_AppSettings()
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // An ID of 0 shows as blank. Any other ID is padded to at least five digits, e.g.
                // 42 gives "00042" and 123456 stays "123456".
                if (m_hSetupData.m_uApp_ControllerID != 0)
                    lblControllerID_App.Text = m_hSetupData.m_uApp_ControllerID.ToString("D5");
                else
                    lblControllerID_App.Text = "";
                lblControllerName_App.Text = m_hSetupData.m_strApp_ControllerName.ToString();
                // Uses the comm object's current port name, because no connect event args exist at
                // load time.
                if (m_hZALVEVELComm.SerialPorts.Count > 0)
                {
                    Dictionary<string, string[]> m_dicItemNames = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
                    lblTest.Text = "USB("+ m_hZALVEVELComm.ConnectingPortName + ") " + m_dicItemNames["0012"][m_hMultiLanguage.m_iCurrentLanguage];
                    rectcom.Visibility = Visibility.Visible;
                }
                ButtonImageView();
            });
        }

        /// <summary>
        /// Called with true after a disconnect to blank every device label, and with false after a
        /// successful load to copy the device values from the shared setup data.
        /// </summary>
        async void PopulateData(bool IN_bInit = false)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                if (IN_bInit)
                {
                    lblControllerID_ECTool.Text = "";
                    lblControllerName_ECTool.Text = "";
                    lblDeviceID.Text = "";
                    lblDeviceDescription1.Text = "";
                    lblDeviceDescription2.Text = "";

                    lblModelName.Text = "";
                }
                else
                {
                    // As with the app ID, 0 shows as blank and other values are padded with zeros
                    // to five digits, e.g. 7 gives "00007".
                    if (m_hSetupData.m_uDevice_ControllerID != 0)
                        lblControllerID_ECTool.Text = m_hSetupData.m_uDevice_ControllerID.ToString("D5");
                    else
                        lblControllerID_ECTool.Text = "";

                    if (m_hSetupData.m_uDevice_DeviceID != 0)
                        lblDeviceID.Text = m_hSetupData.m_uDevice_DeviceID.ToString("D5");
                    else
                        lblDeviceID.Text = "";


                    // The names and descriptions are copied as they are, with no check for empty
                    // values.
                    lblControllerName_ECTool.Text = m_hSetupData.m_strDevice_ControllerName.ToString();
                    lblDeviceDescription1.Text = m_hSetupData.m_strDevice_DeviceDescription1.ToString();
                    lblDeviceDescription2.Text = m_hSetupData.m_strDevice_DeviceDescription2.ToString();

                    lblModelName.Text = m_hSetupData.m_strModelName;
                }

            });
        }
        /// <summary>
        /// Shows or hides the overlay and the progress ring together. Callers do not wait, so it
        /// can be called from any thread.
        /// </summary>
        async void ShowLoadingScreen(bool IN_bVisible)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                if (IN_bVisible)
                {
                    rectSemiTransparency.Visibility = Visibility.Visible;
                    progressring.IsActive = true;
                }
                else
                {
                    rectSemiTransparency.Visibility = Visibility.Collapsed;
                    progressring.IsActive = false;
                }
            }) ;
        }
        #region Events

        /// <summary>
        /// Each menu handler only navigates; whether it can be reached is decided by the IsEnabled
        /// state set by the status methods.
        /// </summary>
        private void btnAppSetting_Click(object sender, RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(Pages.AppSettingPage));
        }

        private void btnSystemSetting_Click(object sender, RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(Pages.SystemSettingSelectionPage));
        }


        private void btnFunction_Click(object sender, RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(Pages.FunctionSettingPage));
        }

        /// <summary>
        /// Clears both shared job flags before navigating, so the job parameter page starts with
        /// them false.
        /// </summary>
        private void btnJobParameter_Click(object sender, RoutedEventArgs e)
        {
            m_hJobData.m_bJobParameterDataModified = false;
            m_hJobData.m_bFromJobParamEditPage = false;

            this.Frame.Navigate(typeof(Pages.JobParameterSettingPage));
        }

        private void btnSequenceData_Click(object sender, RoutedEventArgs e)
        {
            // Clears the shared sequence flag before navigating, for the same reason as the job
            // parameter button.
            m_hSequenceData.m_bSequenceDataModified = false;

            this.Frame.Navigate(typeof(Pages.SequenceDataSettingPage));
        }

        private void btnMentenance_Click(object sender, RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(Pages.DeviceMaintenanceSettingPage));
        }

        /// <summary>
        /// Lets the shared helper choose whether the scroll viewer's scroll bar is shown for the
        /// new page size.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }
        #endregion
        /// <summary>
        /// Keeps the open dialog in m_Dialog so a disconnect can close it. A primary answer goes to
        /// App Setting; any other answer, including one caused by Hide, only closes the dialog.
        /// </summary>
        async void ShowControllerIDCheckDialog()
        {
            m_Dialog = DialogMaker.MakeDialog("[4]ControllerID情報確認ダイアログ", DialogType.YesNo);
            var result = await m_Dialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                // Calls the click handler directly; it ignores its arguments, so passing null is
                // fine.
                btnAppSetting_Click(null, null);
            }
            // Cleared after the dialog closes, so OnUSBDisconnected no longer tries to hide it.
            m_Dialog = null;
        }
        /// <summary>
        /// Gives each menu button an image based on its IsEnabled state. It must run on the UI
        /// thread after the status method has set that state, and every caller here calls it from
        /// inside a dispatcher callback.
        /// </summary>
        void ButtonImageView()
        {
            // Looks up this page's text table the same way as OnZALVEVELConnected; the result is
            // not used below.
            Dictionary<string, string[]> m_dicItemNames = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
            // One disabled-image brush is shared by every disabled button; each enabled button
            // gets its own brush with its own icon.
            ImageBrush DisableImage = new ImageBrush() { Stretch = Stretch.Fill, ImageSource = new BitmapImage(new Uri("ms-appx:///Assets/Buttons/Enable_False.png")) };
            if (!btnAppSetting.IsEnabled)
                btnAppSetting.Background = DisableImage;
            else
            {
                ImageBrush BackgroundActive = new ImageBrush() { Stretch = Stretch.Fill, ImageSource = new BitmapImage(new Uri("ms-appx:///Assets/icon/priset.png")) };
                btnAppSetting.Background = BackgroundActive;
            }
            if (!btnSystemSetting.IsEnabled)
                btnSystemSetting.Background = DisableImage;
            else
            {
                ImageBrush BackgroundActive = new ImageBrush() { Stretch = Stretch.Fill, ImageSource = new BitmapImage(new Uri("ms-appx:///Assets/icon/network.png")) };
                btnSystemSetting.Background = BackgroundActive;
            }
            if (!btnMentenance.IsEnabled)
                btnMentenance.Background = DisableImage;
            else
            {
                ImageBrush BackgroundActive = new ImageBrush() { Stretch = Stretch.Fill, ImageSource = new BitmapImage(new Uri("ms-appx:///Assets/icon/mentenance.png")) };
                btnMentenance.Background = BackgroundActive;
            }
            if (!btnFunction.IsEnabled)
                btnFunction.Background = DisableImage;
            else
            {
                ImageBrush BackgroundActive = new ImageBrush() { Stretch = Stretch.Fill, ImageSource = new BitmapImage(new Uri("ms-appx:///Assets/icon/system.png")) };
                btnFunction.Background = BackgroundActive;
            }
            if (!btnJobParameter.IsEnabled)
                btnJobParameter.Background = DisableImage;
            else
            {
                ImageBrush BackgroundActive = new ImageBrush() { Stretch = Stretch.Fill, ImageSource = new BitmapImage(new Uri("ms-appx:///Assets/icon/Job_parameter.png")) };
                btnJobParameter.Background = BackgroundActive;
            }
            // A m_uWLANPlan of 0 disables the sequence button and hides its label; any other value
            // shows the label and keeps the state the status methods set. This check must come
            // before the sequence button's image is chosen below.
            if (m_hSetupData.m_uWLANPlan == 0)
            {
                btnSequenceData.IsEnabled = false;
                lblSequenceData_Button.Visibility = Visibility.Collapsed;
            } 
            else
            {
                lblSequenceData_Button.Visibility = Visibility.Visible;
            }
            // The sequence button's image reflects both its status state and the m_uWLANPlan
            // override above.
            if (!btnSequenceData.IsEnabled)
                btnSequenceData.Background = DisableImage;
            else
            {
                ImageBrush BackgroundActive = new ImageBrush() { Stretch = Stretch.Fill, ImageSource = new BitmapImage(new Uri("ms-appx:///Assets/icon/sequence.png")) };
                btnSequenceData.Background = BackgroundActive;
            }
        }
    }
}
