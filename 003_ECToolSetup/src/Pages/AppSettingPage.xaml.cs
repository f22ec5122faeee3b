/*
 * Runs the application settings page. It loads the controller ID, controller name and serial port
 * from shared setup data into the controls. Edited fields are highlighted and the ID is validated,
 * and Save writes the values back. Export writes every sequence and job to a .set CSV file, with
 * section markers and header rows. Import turns such a file back into INSERT statements, empties
 * both tables and runs the statements. Choosing a language writes ECToolLanguage.xml and reapplies
 * the page texts. State is shared through singletons taken in the constructor, and USB loading
 * events toggle a busy overlay while the page is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using ECToolLibrary;
using ECToolSetup.Codes;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Core;
using Windows.UI.Input.Inking;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Automation;
using Windows.UI.Xaml.Automation.Peers;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;
using static ECToolLibrary.Consts_UI;
using static ECToolSetup.Codes.Consts_Protocol;

// 空白ページの項目テンプレートについては、https://go.microsoft.com/fwlink/?LinkId=234238 を参照してください

namespace ECToolSetup.Pages
{
    /// <summary>
    /// それ自体で使用できる空白ページまたはフレーム内に移動できる空白ページ。
    /// </summary>
    public sealed partial class AppSettingPage : Page
    {
        private delegate void VoidDelegate();

        /// <summary>
        /// Shared setup singleton. Its controller ID, name and port are what the edit colours
        /// compare against and what Save overwrites.
        /// </summary>
        private ECToolSetupData m_hSetupData;
        private ECToolUSBCommonFunctions m_hUSBFunctions;
        private MultiLanguageSupporter m_hMultiLanguage;
        /// <summary>
        /// Raises the disconnect and loading-screen events, which this page subscribes to only
        /// between Loaded and Unloaded.
        /// </summary>
        private ECToolUSBConnection m_hUSBConnection;
        /// <summary>
        /// The job and sequence lists held by these two singletons are what Export writes out.
        /// </summary>
        private ECToolJobData m_hJobData;
        private ECToolSequenceData m_hSequenceData;
        /// <summary>
        /// Supplies the serial port names that GetPorts copies.
        /// </summary>
        private ZALVEVELComm m_hZALVEVELComm;

        public AppSettingPage()
        {
            // All handles come from process-wide GetInstance calls, so this page shares their
            // state with other pages. They are set before InitializeComponent, so any handler
            // raised while the XAML is built already sees non-null fields.
            m_hSetupData = ECToolSetupData.GetInstance();
            m_hUSBFunctions = ECToolUSBCommonFunctions.GetInstance();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            m_hUSBConnection = ECToolUSBConnection.GetInstance();
            m_hJobData = ECToolJobData.GetInstance();
            m_hSequenceData = ECToolSequenceData.GetInstance();
            m_hZALVEVELComm = ZALVEVELComm.GetInstance();

            InitializeComponent();
            // USB subscriptions are added on Loaded and dropped on Unloaded, tying them to the
            // page's time in the visual tree. A page that is loaded again subscribes again.
            Loaded += OnFormLoaded;
            Unloaded += (sender, e) => UnregisterEvent();
        }

        /// <summary>
        /// イベントを解除する
        /// </summary>
        private void UnregisterEvent()
        {
            // Each -= matches a += in OnFormLoaded. Removing a handler that was never added has no
            // effect.
            m_hUSBConnection.USBDisconnected -= OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn -= OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff -= OnLoadingScreenOff;
        }

        /// <summary>
        /// The steps run in order: page texts and language list, language selection, event
        /// subscriptions, stored settings, and last the awaited port scan. The text boxes are
        /// therefore filled while the port list is still loading.
        /// </summary>
        private async void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            // 言語リスト（combo_language の Tag）を埋めて現在の言語を選ぶ
            m_hMultiLanguage.ApplyLangData_Page(this.ToString().Split('.')[2], this);
            // Comes after ApplyLangData_Page so the index is chosen from a filled list.
            SelectComboBoxItem();
            // イベントを登録する
            m_hUSBConnection.USBDisconnected += OnUSBDisconnected;
            m_hUSBConnection.LoadingScreenOn += OnLoadingScreenOn;
            m_hUSBConnection.LoadingScreenOff += OnLoadingScreenOff;

            // Load data from inifile
            LoadData();

            // Read comboport
            await SetComportList();
        }

        /// <summary>
        /// Copies the stored ID and name into the text boxes, and shows an ID of 0 as an empty box.
        /// An empty box fails int.TryParse in txtControllerID_TextChanged, which keeps Save
        /// disabled until a number is typed.
        /// </summary>
        private void LoadData()
        {
            m_hSetupData.LoadControllerID();
            if (m_hSetupData.m_uApp_ControllerID != 0)
                txtControllerID.Text = m_hSetupData.m_uApp_ControllerID.ToString();
            else
                txtControllerID.Text = "";
            txtControllerName.Text = m_hSetupData.m_strApp_ControllerName.ToString();
        }

        /// <summary>
        /// Keeps the stored port only if it is among the detected ports. Example: stored COM3 with
        /// only COM1 present gives the list "", COM1 and selects the blank entry. The stored port
        /// is cleared in memory only; just btnSave_Click's SaveContollerID call persists it.
        /// </summary>
        private async Task SetComportList()
        {
            // Get port list
            List<string> listComports = await GetPorts();

            if (listComports.Contains(m_hSetupData.m_strComport))
            {
                ddlcomport.ItemsSource = listComports;
                // Assigning SelectedItem raises ddlcomport_SelectionChanged, which finds it equal
                // to the stored port and leaves the background white.
                ddlcomport.SelectedItem = m_hSetupData.m_strComport;
            }
            else
            {
                m_hSetupData.m_strComport = "";
                // The blank entry at index 0 shows that no port is chosen. An empty stored port
                // also lands here, unless the port list itself holds an empty string.
                listComports.Insert(0, "");
                ddlcomport.ItemsSource = listComports;
                ddlcomport.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Waits for the port scan to finish, then returns a new list. SetComportList can therefore
        /// insert its blank entry without changing m_hZALVEVELComm.SerialPorts.
        /// </summary>
        public async Task<List<string>> GetPorts()
        {
            await m_hZALVEVELComm.UpdatePortList();
            return new List<string>(m_hZALVEVELComm.SerialPorts);
        }

        /// <summary>
        /// Steps back only when the frame has history; otherwise nothing happens.
        /// </summary>
        private void OnBackRequested(object sender, BackRequestedEventArgs e)
        {
            if (Frame.CanGoBack)
                Frame.GoBack();
        }

        /// <summary>
        /// This is async void, so callers neither wait for the update nor receive its exceptions.
        /// The overlay and progress ring change through Dispatcher.RunAsync, so the change runs on
        /// the page's UI thread whichever thread raised the USB event.
        /// </summary>
        private async void ShowLoadingScreen(bool IN_bVisible)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {

                if (IN_bVisible)
                {
                    rectSemiTransparency.Visibility = Visibility.Visible;
                    progressring.IsActive = true;
                }
                else if (IN_bVisible == false)
                {
                    rectSemiTransparency.Visibility = Visibility.Collapsed;
                    progressring.IsActive = false;
                }
            });
        }

        /// <summary>
        /// Both loading handlers ignore their event arguments; only the on or off direction
        /// matters.
        /// </summary>
        private void OnLoadingScreenOn(object sender, USBConnectionEventArgs arg) { ShowLoadingScreen(true); }
        private void OnLoadingScreenOff(object sender, USBConnectionEventArgs arg) { ShowLoadingScreen(false); }

        /// <summary>
        /// Subscribed and unsubscribed together with the loading events, but takes no action on
        /// this page.
        /// </summary>
        private void OnUSBDisconnected(object o, USBConnectionEventArgs e)
        {
        }

        #region Button event

        /// <summary>
        /// Runs on every edit, and also with null arguments from btnSave_Click. Yellow marks text
        /// that differs from the stored ID and white marks a match. Save is enabled only for whole
        /// numbers 0 to 65534: 65534 passes, while 65535, -1, 12a and an empty box disable Save and
        /// turn the border red.
        /// </summary>
        private void txtControllerID_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 変更があった時
            if (txtControllerID.Text != m_hSetupData.m_uApp_ControllerID.ToString())
                txtControllerID.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            else
                txtControllerID.Background = new SolidColorBrush(Windows.UI.Colors.White);

            // 入力チェック
            int num;
            // This check accepts 0, but btnSave_Click requires 1 to 0xFFFE. An ID of 0 therefore
            // enables the button, yet the click stores nothing.
            if (int.TryParse(txtControllerID.Text, out num))
                if (num >= 0 && num < 65535)
                {
                    btnSave.IsEnabled = true;
                    txtControllerID.BorderBrush = new SolidColorBrush(Windows.UI.Colors.Gray);
                    return;
                }

            // 入力チェックにひっかかった
            btnSave.IsEnabled = false;
            txtControllerID.BorderBrush = new SolidColorBrush(Windows.UI.Colors.Red);
        }

        // Check UTF8 characters
        public void checkInputUtf8(object sender)
        {
            // btnSave_Click reaches here with a null sender through txtControllerName_TextChanged.
            // This check returns at once for that recolouring call.
            if (sender == null)
            {
                return;
            }

            TextBox textBox = (TextBox)sender;
            // Limits the box to 32 UTF-8 bytes by dropping the last character once per call and
            // moving the caret to the end. Example: 31 ASCII letters plus one 3-byte character is
            // 34 bytes, so that character is removed, leaving 31 bytes.
            int byteCount = Encoding.UTF8.GetByteCount(textBox.Text);
            if (byteCount > 32)
            {
                textBox.Text = textBox.Text.Substring(0, textBox.Text.Length - 1);
                textBox.Select(textBox.Text.Length, 0);
            }
        }

        // Change controller name text box
        private void txtControllerName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The byte limit is applied first, so the colour comparison below uses the trimmed
            // text.
            checkInputUtf8(sender);

            // Yellow while the name differs from the stored one. It turns white once they match,
            // such as right after Save stores it.
            if (txtControllerName.Text != m_hSetupData.m_strApp_ControllerName)
                txtControllerName.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            else
                txtControllerName.Background = new SolidColorBrush(Windows.UI.Colors.White);
        }

        // Change comport combo box
        private void ddlcomport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when the selection is cleared, including the null-argument call from
            // btnSave_Click when nothing is selected. Otherwise yellow marks a port that differs
            // from the stored one.
            if (ddlcomport.SelectedItem == null)
                return;

            if (ddlcomport.SelectedValue.ToString() != m_hSetupData.m_strComport)
                ddlcomport.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
            else
                ddlcomport.Background = new SolidColorBrush(Windows.UI.Colors.White);
        }

        // Save
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves only when all checks pass: the ID parses as uint in 1 to 0xFFFE (65534) and
            // the name is at most 32 UTF-8 bytes. Any failure returns silently, with no dialog.
            // Example: 0 or 65535 is rejected; 42 with a 10-byte name is stored.
            uint num;
            if (uint.TryParse(txtControllerID.Text, out num))
                if (num >= 1 && num <= 0xFFFE)
                    if (Encoding.UTF8.GetBytes(txtControllerName.Text).Count() <= 32)
                    {
                        // 値を変数にセットする
                        m_hSetupData.m_uApp_ControllerID = num;
                        m_hSetupData.m_strApp_ControllerName = txtControllerName.Text;
                        // No selection stores an empty port string, the same value SetComportList
                        // uses for a port that is no longer present.
                        if (ddlcomport.SelectedItem == null)
                            m_hSetupData.m_strComport = "";
                        else
                            m_hSetupData.m_strComport = ddlcomport.SelectedValue.ToString();

                        // INIファイルに保存
                        m_hSetupData.SaveContollerID();

                        // 色の復元
                        txtControllerID_TextChanged(null, null);
                        // These calls run after the stored values change, so each comparison now
                        // matches and the backgrounds turn white. Because the arguments are null,
                        // the handlers read the controls directly.
                        txtControllerName_TextChanged(null, null);
                        ddlcomport_SelectionChanged(null, null);

                        // The completion dialog appears only after SaveContollerID returns; its
                        // result is not checked.
                        await DialogMaker.ShowAwaitPreviousDialog(
                            DialogMaker.MakeDialog("アプリ設定保存完了", DialogType.OnlyOk));
                    }
        }

        private void USB_Action1()
        {
            // Nothing to do
        }

        private void USB_Action2()
        {
            // Read setting value
            m_hUSBFunctions.LoadSettings_NotCorrespond();
        }

        private void USB_Action3()
        {
            // Read setting value
            m_hUSBFunctions.LoadSettings_Correspond();
        }

        // Export
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Get file path
            FileSavePicker filePicker = new FileSavePicker();
            filePicker.SuggestedStartLocation = PickerLocationId.Desktop;
            filePicker.FileTypeChoices.Add("Export Files", new List<string>() { ".set" });
            // A cancelled picker returns null, and the method then ends without writing anything
            // or showing a dialog.
            StorageFile file = await filePicker.PickSaveFileAsync();

            // Every write is combined with non-short-circuit &. Later writes still run after a
            // failure, and the final dialog reports whether any one failed.
            bool bResult = true;
            if (file != null)
            {
                // DBから最新データを持ってくる
                m_hJobData.JobListReadQuery();
                m_hSequenceData.SequenceListReadQuery();

                // ファイルに書き込み
                await ((Func<Task>)(async () =>
                {
                    // FlushFile runs before the first line, and its result counts toward bResult
                    // like each write.
                    bResult = bResult & await CSVManager.FlushFile(file);
                    // Heder
                    bResult = bResult & await CSVManager.WriteLine(file, new string[] { "<Sequence Data>" });
                    // Sequence
                    bResult = bResult & await CSVManager.WriteLine(file,
                        new string[] {
                            "SEQUENCE_ID",
                            "SEQUENCE_DESCRIPTION",
                            "COUNT_TYPE",
                            "1ST_COMP_TIMEOUT",
                            "BATCH_COMP_TIMEOUT",
                            "JOB_ID1",
                            "JOB_REPEAT_COUNT1",
                            "JOB_ID2",
                            "JOB_REPEAT_COUNT2",
                            "JOB_ID3",
                            "JOB_REPEAT_COUNT3",
                            "JOB_ID4",
                            "JOB_REPEAT_COUNT4",
                            "JOB_ID5",
                            "JOB_REPEAT_COUNT5",
                            "JOB_ID6",
                            "JOB_REPEAT_COUNT6",
                            "JOB_ID7",
                            "JOB_REPEAT_COUNT7",
                            "JOB_ID8",
                            "JOB_REPEAT_COUNT8",
                            "JOB_ID9",
                            "JOB_REPEAT_COUNT9",
                            "JOB_ID10",
                            "JOB_REPEAT_COUNT10",
                            "JOB_ID11",
                            "JOB_REPEAT_COUNT11",
                            "JOB_ID12",
                            "JOB_REPEAT_COUNT12",
                            "JOB_ID13",
                            "JOB_REPEAT_COUNT13",
                            "JOB_ID14",
                            "JOB_REPEAT_COUNT14",
                            "JOB_ID15",
                            "JOB_REPEAT_COUNT15",
                            "JOB_ID16",
                            "JOB_REPEAT_COUNT16"
                        });

                    List<string> list_line = new List<string>();
                    // Each sequence becomes one row: five fixed fields, then an ID and a repeat
                    // count for each job slot. An unassigned slot writes Null twice, which
                    // btnImport_Click turns into SQL null. The header lists 16 slots, so rows line
                    // up with it when m_listJobs has 16 entries.
                    foreach (var item in m_hSequenceData.m_App_ListSequenceParameter_All)
                    {
                        list_line.Add(item.SequenceID.ToString());
                        list_line.Add(item.SequenceDescription.ToString());
                        list_line.Add(item.m_uCountType.ToString());
                        list_line.Add(item.m_u1stCompTimeout.ToString());
                        list_line.Add(item.m_uBatchCompTimeout.ToString());

                        foreach (var item2 in item.m_listJobs)
                        {
                            if (item2.m_bAssigned)
                            {
                                list_line.Add(item2.m_uJobID.ToString());
                                list_line.Add(item2.m_uRepeatCount.ToString());
                            }
                            else
                            {
                                list_line.Add("Null");
                                list_line.Add("Null");
                            }
                        }
                        bResult = bResult & await CSVManager.WriteLine(file, list_line.ToArray());
                        // The buffer is reused, so clearing it after each write keeps one row's
                        // fields out of the next.
                        list_line.Clear();
                    }

                    // Heder
                    bResult = bResult & await CSVManager.WriteLine(file, new string[] { "<Job Data>" });
                    // Job
                    bResult = bResult & await CSVManager.WriteLine(file,
                        new string[] {
                                "JOB_ID",
                                "JOB_DESCRIPTION",
                                "STEPCMN_INTEGRATION_AGL_TRQ_THRESHOLD",
                                "STEPCMN_INTEGRATION_AGL_UPPER_ERR",
                                "STEPCMN_INTEGRATION_AGL_LOWER_ERR",
                                "STEPCMN_INTEGRATION_AGL_UPPER",
                                "STEPCMN_INTEGRATION_AGL_LOWER",
                                "STEPCMN_INTEGRATION_TM_UPPER_ERR",
                                "STEPCMN_INTEGRATION_TM_LOWER_ERR",
                                "STEPCMN_INTEGRATION_TM_UPPER",
                                "STEPCMN_INTEGRATION_TM_LOWER",
                                "TRANSIT_STEP_CTRL1",
                                "TRANSIT_SOFT_START1",
                                "TRANSIT_SOFT_START_TIME1",
                                "TRANSIT_MOTOR_DIRECTION1",
                                "TRANSIT_SPEED1",
                                "TRANSIT_SLOWDOWN_CTRL1",
                                "TRANSIT_SLOWDOWN_START_TRQ1",
                                "TRANSIT_COMPLETION_CONDITION1",
                                "TRANSIT_TORQUE_THRESHOLD1",
                                "TRANSIT_ANGLE_THRESHOLD1",
                                "TRANSIT_TIME_THRESHOLD1",
                                "TRANSIT_TORQUE_UPPER_ERR1",
                                "TRANSIT_TORQUE_LOWER_ERR1",
                                "TRANSIT_TORQUE_UPPER_ERR_VAL1",
                                "TRANSIT_TORQUE_LOWER_ERR_VAL1",
                                "TRANSIT_ANGLE_UPPER_ERR1",
                                "TRANSIT_ANGLE_LOWER_ERR1",
                                "TRANSIT_ANGLE_UPPER_ERR_VAL1",
                                "TRANSIT_ANGLE_LOWER_ERR_VAL1",
                                "TRANSIT_TIME_UPPER_ERR1",
                                "TRANSIT_TIME_LOWER_ERR1",
                                "TRANSIT_TIME_UPPER_ERR_VAL1",
                                "TRANSIT_TIME_LOWER_ERR_VAL1",
                                "TRANSIT_STEP_SWITCHING1",
                                "TRANSIT_STEP_WAIT1",
                                "TRANSIT_WAIT_CONDITION1",
                                "TRANSIT_WAIT_TIME1",

                                "TRANSIT_STEP_CTRL2",
                                "TRANSIT_SOFT_START2",
                                "TRANSIT_SOFT_START_TIME2",
                                "TRANSIT_MOTOR_DIRECTION2",
                                "TRANSIT_SPEED2",
                                "TRANSIT_SLOWDOWN_CTRL2",
                                "TRANSIT_SLOWDOWN_START_TRQ2",
                                "TRANSIT_COMPLETION_CONDITION2",
                                "TRANSIT_TORQUE_THRESHOLD2",
                                "TRANSIT_ANGLE_THRESHOLD2",
                                "TRANSIT_TIME_THRESHOLD2",
                                "TRANSIT_TORQUE_UPPER_ERR2",
                                "TRANSIT_TORQUE_LOWER_ERR2",
                                "TRANSIT_TORQUE_UPPER_ERR_VAL2",
                                "TRANSIT_TORQUE_LOWER_ERR_VAL2",
                                "TRANSIT_ANGLE_UPPER_ERR2",
                                "TRANSIT_ANGLE_LOWER_ERR2",
                                "TRANSIT_ANGLE_UPPER_ERR_VAL2",
                                "TRANSIT_ANGLE_LOWER_ERR_VAL2",
                                "TRANSIT_TIME_UPPER_ERR2",
                                "TRANSIT_TIME_LOWER_ERR2",
                                "TRANSIT_TIME_UPPER_ERR_VAL2",
                                "TRANSIT_TIME_LOWER_ERR_VAL2",
                                "TRANSIT_STEP_SWITCHING2",
                                "TRANSIT_STEP_WAIT2",
                                "TRANSIT_WAIT_CONDITION2",
                                "TRANSIT_WAIT_TIME2",

                                "TRANSIT_STEP_CTRL3",
                                "TRANSIT_SOFT_START3",
                                "TRANSIT_SOFT_START_TIME3",
                                "TRANSIT_MOTOR_DIRECTION3",
                                "TRANSIT_SPEED3",
                                "TRANSIT_SLOWDOWN_CTRL3",
                                "TRANSIT_SLOWDOWN_START_TRQ3",
                                "TRANSIT_COMPLETION_CONDITION3",
                                "TRANSIT_TORQUE_THRESHOLD3",
                                "TRANSIT_ANGLE_THRESHOLD3",
                                "TRANSIT_TIME_THRESHOLD3",
                                "TRANSIT_TORQUE_UPPER_ERR3",
                                "TRANSIT_TORQUE_LOWER_ERR3",
                                "TRANSIT_TORQUE_UPPER_ERR_VAL3",
                                "TRANSIT_TORQUE_LOWER_ERR_VAL3",
                                "TRANSIT_ANGLE_UPPER_ERR3",
                                "TRANSIT_ANGLE_LOWER_ERR3",
                                "TRANSIT_ANGLE_UPPER_ERR_VAL3",
                                "TRANSIT_ANGLE_LOWER_ERR_VAL3",
                                "TRANSIT_TIME_UPPER_ERR3",
                                "TRANSIT_TIME_LOWER_ERR3",
                                "TRANSIT_TIME_UPPER_ERR_VAL3",
                                "TRANSIT_TIME_LOWER_ERR_VAL3",
                                "TRANSIT_STEP_SWITCHING3",
                                "TRANSIT_STEP_WAIT3",
                                "TRANSIT_WAIT_CONDITION3",
                                "TRANSIT_WAIT_TIME3",

                                "TRANSIT_STEP_CTRL4",
                                "TRANSIT_SOFT_START4",
                                "TRANSIT_SOFT_START_TIME4",
                                "TRANSIT_MOTOR_DIRECTION4",
                                "TRANSIT_SPEED4",
                                "TRANSIT_SLOWDOWN_CTRL4",
                                "TRANSIT_SLOWDOWN_START_TRQ4",
                                "TRANSIT_COMPLETION_CONDITION4",
                                "TRANSIT_TORQUE_THRESHOLD4",
                                "TRANSIT_ANGLE_THRESHOLD4",
                                "TRANSIT_TIME_THRESHOLD4",
                                "TRANSIT_TORQUE_UPPER_ERR4",
                                "TRANSIT_TORQUE_LOWER_ERR4",
                                "TRANSIT_TORQUE_UPPER_ERR_VAL4",
                                "TRANSIT_TORQUE_LOWER_ERR_VAL4",
                                "TRANSIT_ANGLE_UPPER_ERR4",
                                "TRANSIT_ANGLE_LOWER_ERR4",
                                "TRANSIT_ANGLE_UPPER_ERR_VAL4",
                                "TRANSIT_ANGLE_LOWER_ERR_VAL4",
                                "TRANSIT_TIME_UPPER_ERR4",
                                "TRANSIT_TIME_LOWER_ERR4",
                                "TRANSIT_TIME_UPPER_ERR_VAL4",
                                "TRANSIT_TIME_LOWER_ERR_VAL4",
                                "TRANSIT_STEP_SWITCHING4",
                                "TRANSIT_STEP_WAIT4",
                                "TRANSIT_WAIT_CONDITION4",
                                "TRANSIT_WAIT_TIME4",

                                "TRANSIT_STEP_CTRL5",
                                "TRANSIT_SOFT_START5",
                                "TRANSIT_SOFT_START_TIME5",
                                "TRANSIT_MOTOR_DIRECTION5",
                                "TRANSIT_SPEED5",
                                "TRANSIT_SLOWDOWN_CTRL5",
                                "TRANSIT_SLOWDOWN_START_TRQ5",
                                "TRANSIT_COMPLETION_CONDITION5",
                                "TRANSIT_TORQUE_THRESHOLD5",
                                "TRANSIT_ANGLE_THRESHOLD5",
                                "TRANSIT_TIME_THRESHOLD5",
                                "TRANSIT_TORQUE_UPPER_ERR5",
                                "TRANSIT_TORQUE_LOWER_ERR5",
                                "TRANSIT_TORQUE_UPPER_ERR_VAL5",
                                "TRANSIT_TORQUE_LOWER_ERR_VAL5",
                                "TRANSIT_ANGLE_UPPER_ERR5",
                                "TRANSIT_ANGLE_LOWER_ERR5",
                                "TRANSIT_ANGLE_UPPER_ERR_VAL5",
                                "TRANSIT_ANGLE_LOWER_ERR_VAL5",
                                "TRANSIT_TIME_UPPER_ERR5",
                                "TRANSIT_TIME_LOWER_ERR5",
                                "TRANSIT_TIME_UPPER_ERR_VAL5",
                                "TRANSIT_TIME_LOWER_ERR_VAL5",
                                "TRANSIT_STEP_SWITCHING5",
                                "TRANSIT_STEP_WAIT5",
                                "TRANSIT_WAIT_CONDITION5",
                                "TRANSIT_WAIT_TIME5",

                                "TRANSIT_STEP_CTRL6",
                                "TRANSIT_SOFT_START6",
                                "TRANSIT_SOFT_START_TIME6",
                                "TRANSIT_MOTOR_DIRECTION6",
                                "TRANSIT_SPEED6",
                                "TRANSIT_SLOWDOWN_CTRL6",
                                "TRANSIT_SLOWDOWN_START_TRQ6",
                                "TRANSIT_COMPLETION_CONDITION6",
                                "TRANSIT_TORQUE_THRESHOLD6",
                                "TRANSIT_ANGLE_THRESHOLD6",
                                "TRANSIT_TIME_THRESHOLD6",
                                "TRANSIT_TORQUE_UPPER_ERR6",
                                "TRANSIT_TORQUE_LOWER_ERR6",
                                "TRANSIT_TORQUE_UPPER_ERR_VAL6",
                                "TRANSIT_TORQUE_LOWER_ERR_VAL6",
                                "TRANSIT_ANGLE_UPPER_ERR6",
                                "TRANSIT_ANGLE_LOWER_ERR6",
                                "TRANSIT_ANGLE_UPPER_ERR_VAL6",
                                "TRANSIT_ANGLE_LOWER_ERR_VAL6",
                                "TRANSIT_TIME_UPPER_ERR6",
                                "TRANSIT_TIME_LOWER_ERR6",
                                "TRANSIT_TIME_UPPER_ERR_VAL6",
                                "TRANSIT_TIME_LOWER_ERR_VAL6",
                                "TRANSIT_STEP_SWITCHING6",
                                "TRANSIT_STEP_WAIT6",
                                "TRANSIT_WAIT_CONDITION6",
                                "TRANSIT_WAIT_TIME6",
                        });
                    List<string> list_line2 = new List<string>();
                    // Each job becomes one row: ID, description, nine integration limits, then 27
                    // fields per transit step in the header's order. The header names six steps.
                    foreach (ECToolJobParameter d in m_hJobData.m_App_ListJobParameter_All)
                    {
                        list_line2.Add(d.JobID.ToString());
                        list_line2.Add(d.JobDescription);
                        list_line2.Add(d.m_uStepcmn_Integration_Agl_Trq_Threshold.ToString());
                        list_line2.Add(d.m_uStepcmn_Integration_Agl_Upper_Err.ToString());
                        list_line2.Add(d.m_uStepcmn_Integration_Agl_Lower_Err.ToString());
                        list_line2.Add(d.m_uStepcmn_Integration_Agl_Upper.ToString());
                        list_line2.Add(d.m_uStepcmn_Integration_Agl_Lower.ToString());
                        list_line2.Add(d.m_uStepcmn_Integration_Tm_Upper_Err.ToString());
                        list_line2.Add(d.m_uStepcmn_Integration_Tm_Lower_Err.ToString());
                        list_line2.Add(d.m_uStepcmn_Integration_Tm_Upper.ToString());
                        list_line2.Add(d.m_uStepcmn_Integration_Tm_Lower.ToString());

                        foreach (JobParameter_Transit data in d.m_arrTransit)
                        {
                            // Each flag value becomes an 8-character binary string, most
                            // significant bit first, so index 0 is bit 7 and index 7 is bit 0.
                            // Example: 133 gives 10000101, so indexes 0, 5 and 7 read 1. These
                            // positions hold only for values below 256, because PadLeft adds zeros
                            // but never shortens a longer string.
                            string bit8 = Convert.ToString(data.m_uMotorControlFlags, 2).PadLeft(8, '0');
                            string bitCompeleteConditions = Convert.ToString(data.m_uStepCompleteConditionsFlags, 2).PadLeft(8, '0');
                            string bitErrorConditions = Convert.ToString(data.m_uStepErrorConditionsFlags, 2).PadLeft(8, '0');

                            // From the motor flags, bit 7 feeds STEP_CTRL, bit 2 SOFT_START, bit 0
                            // MOTOR_DIRECTION and bit 4 SLOWDOWN_CTRL. Bits 1 and 3 are read
                            // further down.
                            list_line2.Add(Convert.ToInt32(bit8.Substring(0, 1), 2).ToString());
                            list_line2.Add(Convert.ToInt32(bit8.Substring(5, 1), 2).ToString());
                            list_line2.Add(data.m_uTransit_Soft_Start_Time.ToString());
                            list_line2.Add(Convert.ToInt32(bit8.Substring(7, 1), 2).ToString());
                            list_line2.Add(data.m_uTransit_Speed.ToString());
                            list_line2.Add(Convert.ToInt32(bit8.Substring(3, 1), 2).ToString());
                            list_line2.Add(data.m_uTransit_Slowdown_Start_Trq.ToString());
                            // Two characters parsed together give a value from 0 to 3. Bits 1 and
                            // 0 of the completion flags form COMPLETION_CONDITION, so ...11 gives
                            // 3.
                            list_line2.Add(Convert.ToInt32(bitCompeleteConditions.Substring(6, 2), 2).ToString());
                            list_line2.Add(data.m_uTransit_Torque_Threshold.ToString());
                            list_line2.Add(data.m_uTransit_Angle_Threshold.ToString());
                            list_line2.Add(data.m_uTransit_Time_Threshold.ToString());
                            // The error flag bits pair up per measure. Bits 1 and 0 are the torque
                            // upper and lower switches here, bits 3 and 2 the angle pair, and bits
                            // 5 and 4 the time pair.
                            list_line2.Add(Convert.ToInt32(bitErrorConditions.Substring(6, 1), 2).ToString());
                            list_line2.Add(Convert.ToInt32(bitErrorConditions.Substring(7, 1), 2).ToString());
                            list_line2.Add(data.m_uTransit_Torque_Upper_Err_Val.ToString());
                            list_line2.Add(data.m_uTransit_Torque_Lower_Err_Val.ToString());
                            list_line2.Add(Convert.ToInt32(bitErrorConditions.Substring(4, 1), 2).ToString());
                            list_line2.Add(Convert.ToInt32(bitErrorConditions.Substring(5, 1), 2).ToString());
                            list_line2.Add(data.m_uTransit_Angle_Upper_Err_Val.ToString());
                            list_line2.Add(data.m_uTransit_Angle_Lower_Err_Val.ToString());
                            list_line2.Add(Convert.ToInt32(bitErrorConditions.Substring(2, 1), 2).ToString());
                            list_line2.Add(Convert.ToInt32(bitErrorConditions.Substring(3, 1), 2).ToString());
                            list_line2.Add(data.m_uTransit_Time_Upper_Err_Val.ToString());
                            list_line2.Add(data.m_uTransit_Time_Lower_Err_Val.ToString());
                            // Motor bit 1 goes to STEP_SWITCHING and motor bit 3 to STEP_WAIT.
                            // Bits 3 and 2 of the completion flags give WAIT_CONDITION, again a
                            // value from 0 to 3.
                            list_line2.Add(Convert.ToInt32(bit8.Substring(6, 1), 2).ToString());
                            list_line2.Add(Convert.ToInt32(bit8.Substring(4, 1), 2).ToString());
                            list_line2.Add(Convert.ToInt32(bitCompeleteConditions.Substring(4, 2), 2).ToString());
                            list_line2.Add(data.m_uTransit_Wait_Time.ToString());
                        }
                        bResult = bResult & await CSVManager.WriteLine(file, list_line2.ToArray());
                        list_line2.Clear();
                    }
                }))();

                // One dialog covers the whole export, so a partly written file shows the failure
                // dialog.
                if (bResult)
                {
                    await DialogMaker.ShowAwaitPreviousDialog(
                                DialogMaker.MakeDialog("[5]一括Export完了通知ダイアログ", DialogType.OnlyOk));
                }
                else
                {
                    await DialogMaker.ShowAwaitPreviousDialog(
                                DialogMaker.MakeDialog("[6]一括Export失敗通知ダイアログ", DialogType.OnlyOk));
                }
            }
        }

        // Import
        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            FileOpenPicker filePicker = new FileOpenPicker();
            filePicker.ViewMode = PickerViewMode.List;
            filePicker.SuggestedStartLocation = PickerLocationId.Desktop;
            filePicker.FileTypeFilter.Add(".set");
            // A cancelled picker returns null and nothing happens. Otherwise the user must confirm
            // with the primary button before the file is read or any table changes.
            StorageFile file = await filePicker.PickSingleFileAsync();

            if (file != null)
            {
                // Show Dialog
                ContentDialogResult dialogResult = await DialogMaker.ShowAwaitPreviousDialog(
                    DialogMaker.MakeDialog("[7]一括Import確認ダイアログ", DialogType.Cancancel));



                if (dialogResult == ContentDialogResult.Primary)
                {
                    // bSuccess gates the table deletes: parsing must succeed before anything is
                    // removed.
                    bool bSuccess = true;

                    // Read csv file
                    List<string[]> list = await CSVManager.ReadFile(file);

                    // Create query
                    List<string> listQuery = new List<string>();
                    // i and str are declared outside the try so the code after it can close the
                    // last statement.
                    int i = 0;
                    string str = "";
                    try
                    {
                        // Converts the rows into at most two INSERT statements. A marker row
                        // starts a statement, and i++ skips the next row, the column header. Then
                        // continue ends the one-cell marker row's inner loop, and the outer loop
                        // moves on to the first data row.
                        for (; i < list.Count; i++)
                            for (int j = 0, len = list[i].Count(); j < len; j++)
                            {
                                if (list[i][j] == "<Sequence Data>")
                                {
                                    str = "INSERT INTO t_sequence_data VALUES ";
                                    i++;
                                    continue;
                                }
                                else if (list[i][j] == "<Job Data>")
                                {
                                    // Closes the sequence statement: drop the trailing comma, add
                                    // a semicolon, and keep it only if a row was added. With no
                                    // sequence rows, str is the INSERT prefix with its trailing
                                    // space trimmed; it contains no ( and is dropped.
                                    str = str.Substring(0, str.Length - 1);
                                    str += ";";
                                    if (str.Contains("("))
                                        listQuery.Add(str);
                                    str = "INSERT INTO t_job_parameter VALUES ";
                                    i++;
                                    continue;
                                }

                                // Each data row becomes (v1,v2,...), with a comma after each value
                                // and ), after the last. Example: the cells 3, Desc, True, Null
                                // give ('3','Desc','1',null),.
                                if (j == 0)
                                    str += "(";
                                switch (list[i][j])
                                {
                                    case "True":
                                        str += "'1'";
                                        break;
                                    case "False":
                                        str += "'0'";
                                        break;
                                    case "Null":
                                        str += "null";
                                        break;
                                    default:
                                        // Any other cell is quoted, with each single quote doubled
                                        // so it stays inside the literal: it's becomes 'it''s'. A
                                        // null cell gives ''.
                                        str += String.Format("'{0}'", list[i][j]?.Replace("'", "''"));
                                        break;
                                }
                                str += j < len - 1 ? "," : "),";
                            }
                    }
                    catch
                    {
                        // Any exception while building the statements marks the import as failed,
                        // and the tables are then left untouched. A null list, for instance,
                        // throws at list.Count.
                        bSuccess = false;
                    }

                    // An empty or unreadable file leaves str empty; it fails, and nothing is deleted.
                    if (str.Length > 0)
                        str = str.Substring(0, str.Length - 1);
                    else
                        bSuccess = false;
                    // Closes the last statement the same way as at the job marker. In a file
                    // without <Job Data>, the statement closed here is the sequence one.
                    str += ";";
                    if (str.Contains("("))
                        listQuery.Add(str);

                    // Both tables are emptied and refilled: job rows are deleted first, then
                    // sequences. The statements then run in file order, sequences before jobs.
                    // With &, every statement still runs after a failed one, and the flag only
                    // records the failure.
                    if (bSuccess)
                    {
                        // Repack Job
                        var query_result = ECToolLibrary.DBManager.DoQuery(@"delete from `t_job_parameter`");
                        bSuccess = bSuccess & query_result.IsSucceed;
                        if (query_result.QueryReader != null)
                            query_result.QueryReader.Dispose();

                        // Repack sequence
                        query_result = ECToolLibrary.DBManager.DoQuery(@"delete from `t_sequence_data`");
                        bSuccess = bSuccess & query_result.IsSucceed;
                        if (query_result.QueryReader != null)
                            query_result.QueryReader.Dispose();

                        foreach (string query in listQuery)
                        {
                            query_result = ECToolLibrary.DBManager.DoQuery(query);
                            // Fail -> success = false
                            bSuccess = bSuccess & query_result.IsSucceed;
                        }

                        if (query_result.QueryReader != null)
                            query_result.QueryReader.Dispose();
                    }

                    // Update GUI
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                    {
                        // Show Result Dialog
                        if (bSuccess)
                        {
                            await DialogMaker.ShowAwaitPreviousDialog(
                                DialogMaker.MakeDialog("[8]一括Import完了通知ダイアログ", DialogType.OnlyOk));
                        }
                        else
                        {
                            await DialogMaker.ShowAwaitPreviousDialog(
                                DialogMaker.MakeDialog("[9]一括Import失敗通知ダイアログ", DialogType.OnlyOk));
                        }
                    });
                }
            }
        }

        #endregion

        #region CommonPage

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Passes the new page size to the shared helper that sets scrollbar visibility for
            // scrollViewer.
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }
        private void SelectComboBoxItem()
        {
            // The language index doubles as the combo box index, so the list order must match the
            // numbering of m_iCurrentLanguage.
            combo_language.SelectedIndex = m_hMultiLanguage.m_iCurrentLanguage;
        }

        private async void Combo_language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns on a null selection, which Items.Clear below produces. It also returns on
            // the current language, which SelectComboBoxItem re-selects at the end. Together these
            // checks stop this handler from reacting to its own changes.
            if (combo_language.SelectedItem == null)
                return;

            int iSelectIndex = combo_language.SelectedIndex;

            // If the same language, do not write
            if (m_hMultiLanguage.m_iCurrentLanguage == iSelectIndex)
            {
                return;
            }

            // UIファイルが変わったので保存しておきます。
            StorageFile f = await ApplicationData.Current.LocalFolder.CreateFileAsync("ECToolLanguage.xml", CreationCollisionOption.ReplaceExisting);
            using (var stream = await f.OpenAsync(FileAccessMode.ReadWrite))
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stream.AsStreamForWrite(),
                    new XmlWriterSettings() { Async = true }))
                {
                    xmlWriter.WriteStartElement("ECTool");
                    xmlWriter.WriteStartElement("Language");
                    xmlWriter.WriteAttributeString("value", iSelectIndex.ToString());
                    xmlWriter.Flush();
                }
            }

            // Cleared so that the refill below starts from an empty list. LoadSetting runs only
            // after the using blocks have closed the file.
            combo_language.Items.Clear();
            // Re-read multi language file
            m_hMultiLanguage.LoadSetting();

            // Apply new language
            m_hMultiLanguage.ApplyLangData_Page(this.ToString().Split('.')[2], this);

            // Re-selects the current index after the refill. The equality check at the top makes
            // the resulting SelectionChanged return early.
            SelectComboBoxItem();
        }

        #endregion
    }

}
