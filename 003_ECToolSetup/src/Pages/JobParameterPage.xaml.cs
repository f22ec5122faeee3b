/*
 * Code-behind for a job parameter editor page. It shows one job's common integration-error
 * settings and hosts six transit-step sub-pages (transitStep1 to transitStep6), kept in a
 * fixed-order list. A PopulateData overload loads the selected job, or rebuilds it from a
 * CSV-style row, into the shared ECToolJobParameter. It pushes the job into each step and, through
 * UpdateParam on the UI dispatcher, into the controls, then sets m_bPopulateCompleted and asks the
 * parent page to redraw its graph. Edits are tracked by comparing control text with the model,
 * which drives the yellow highlight and CheckModified. GetSaveQueries, SaveData and ExportData
 * read the values back from the controls, the common part first and then each step in list order.
 */
using ECToolLibrary;
using ECToolSetup.Codes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.System;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Shapes;

namespace ECToolSetup.Pages
{
    public sealed partial class JobParameterPage : Page
    {
        /// <summary>
        /// Singleton that supplies localized strings; each word entry is an array indexed by
        /// m_iCurrentLanguage.
        /// </summary>
        MultiLanguageSupporter m_hMultiLanguage;
        /// <summary>
        /// Singleton job store; the parameterless PopulateData reads the selected job ID and the
        /// full job list from it.
        /// </summary>
        ECToolJobData m_hJobData;

        /// <summary>
        /// Holds the object found in the job store's list, so changes made through it land on that
        /// same object; it is null until a PopulateData overload assigns it.
        /// </summary>
        ECToolJobParameter m_pJobParam;
        /// <summary>
        /// Owning editor page; it must be set before PopulateData runs or a step raises its graph
        /// event, because both paths call its PopulateGraph.
        /// </summary>
        public JobParameterEditPage m_pParentPage;
        /// <summary>
        /// Step sub-pages in step order; a position in this list is the step index passed to each
        /// step and received back in TransitStep_IsEnabledChanged.
        /// </summary>
        List<TransitStepParametersPage> m_pTransitStepParameterList;
        /// <summary>
        /// Lock object guarding m_bPopulateCompleted.
        /// </summary>
        Object m_Object;
        /// <summary>
        /// Set to true once a PopulateData overload has finished refreshing the controls; nothing
        /// in this class sets it back, and until it is set PopulateGraph ignores step requests.
        /// </summary>
        bool m_bPopulateCompleted;

        /// <summary>
        /// Returns true when any common control or any step differs from m_pJobParam. The
        /// comparison runs on the UI dispatcher because it reads control state, and awaiting
        /// RunAsync waits for the lambda to finish before bIsSame is read.
        /// </summary>
        public async Task<bool> CheckModified()
        {
            bool bIsSame = true;

            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // 共通設定
                bIsSame &= (lblJobID.Text == m_pJobParam.JobID.ToString("D5"));
                // Every common check uses string equality against the model's default ToString, so
                // text that is numerically equal but written differently, such as "12.50" against
                // 12.5, counts as a change; the job ID is compared in the same five-digit form
                // UpdateParam writes, e.g. 42 as "00042".
                bIsSame &= (lblJobDescription.Text == m_pJobParam.JobDescription);
                string strBinary = System.Convert.ToString(m_pJobParam.m_uStepcmn_Flags, 2).PadLeft(8, '0');
                bIsSame &= (tbx_stpcmn_integ_agl_trq_thshd.Text == m_pJobParam.m_uStepcmn_Integration_Agl_Trq_Threshold.ToString());
                bIsSame &= (tgl_stpcmn_integ_agl_low.IsOn == m_pJobParam.m_uStepcmn_Integration_Agl_Lower_Err);
                bIsSame &= (tbx_stpcmn_integ_agl_low.Text == m_pJobParam.m_uStepcmn_Integration_Agl_Lower.ToString());
                bIsSame &= (tgl_stpcmn_integ_agl_upp.IsOn == m_pJobParam.m_uStepcmn_Integration_Agl_Upper_Err);
                bIsSame &= (tbx_stpcmn_integ_agl_upp.Text == m_pJobParam.m_uStepcmn_Integration_Agl_Upper.ToString());
                bIsSame &= (tgl_stpcmn_integ_time_low.IsOn == m_pJobParam.m_uStepcmn_Integration_Tm_Lower_Err);
                bIsSame &= (tbx_stpcmn_integ_time_low.Text == m_pJobParam.m_uStepcmn_Integration_Tm_Lower.ToString());
                bIsSame &= (tgl_stpcmn_integ_time_upp.IsOn == m_pJobParam.m_uStepcmn_Integration_Tm_Upper_Err);
                bIsSame &= (tbx_stpcmn_integ_time_upp.Text == m_pJobParam.m_uStepcmn_Integration_Tm_Upper.ToString());

                // Steps are checked in list order; Step.CheckModified is ANDed into bIsSame, so it
                // reports true when unchanged, and the loop stops at the first difference without
                // examining later steps.
                foreach (TransitStepParametersPage Step in m_pTransitStepParameterList)
                {
                    if (!bIsSame) break;

                    bIsSame &= Step.CheckModified();
                }
            });

            // 変更されていたらTrue
            return !bIsSame;
        }

        /// <summary>
        /// Fetches the shared singletons, creates the controls, wires the LostFocus range checks,
        /// applies localized text, fills the step list and then assigns the labels that depend on
        /// the language tables.
        /// </summary>
        public JobParameterPage()
        {
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            m_hJobData = ECToolJobData.GetInstance();

            m_pTransitStepParameterList = new List<TransitStepParametersPage>();

            m_Object = new object();

            // Must run before any named control is touched; every line after it uses the
            // XAML-generated control fields.
            this.InitializeComponent();

            // Range checks run when a box loses focus, while format checks run on every text
            // change in the TextChanged handlers.
            tbx_stpcmn_integ_agl_trq_thshd.LostFocus += tbx_stpcmn_integ_agl_trq_thshd_LostFocus;
            tbx_stpcmn_integ_agl_low.LostFocus += tbx_stpcmn_integ_agl_low_LostFocus;
            tbx_stpcmn_integ_agl_upp.LostFocus += tbx_stpcmn_integ_agl_upp_LostFocus;
            tbx_stpcmn_integ_time_low.LostFocus += tbx_stpcmn_integ_time_low_LostFocus;
            tbx_stpcmn_integ_time_upp.LostFocus += tbx_stpcmn_integ_time_upp_LostFocus;

            // The key is the third dot-separated part of this.ToString(); the same key selects the
            // header words from m_dicPages below, so both lookups depend on it.
            m_hMultiLanguage.ApplyLangData_Page(this.ToString().Split('.')[2], this);

            // The order here fixes each step's index: transitStep1 is index 0 and transitStep6 is
            // index 5.
            m_pTransitStepParameterList.Add(transitStep1);
            m_pTransitStepParameterList.Add(transitStep2);
            m_pTransitStepParameterList.Add(transitStep3);
            m_pTransitStepParameterList.Add(transitStep4);
            m_pTransitStepParameterList.Add(transitStep5);
            m_pTransitStepParameterList.Add(transitStep6);

            // ページヘッダデータの設定
            Dictionary<string, string[]> dicHeroWords = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
            // Anonymous object that exposes the six step captions and the toggle caption for XAML
            // binding; each value is the current language's entry of a word array.
            this.DataContext = new
            {
                StepNo_1 = dicHeroWords["0002"][m_hMultiLanguage.m_iCurrentLanguage],
                StepNo_2 = dicHeroWords["0003"][m_hMultiLanguage.m_iCurrentLanguage],
                StepNo_3 = dicHeroWords["0004"][m_hMultiLanguage.m_iCurrentLanguage],
                StepNo_4 = dicHeroWords["0005"][m_hMultiLanguage.m_iCurrentLanguage],
                StepNo_5 = dicHeroWords["0006"][m_hMultiLanguage.m_iCurrentLanguage],
                StepNo_6 = dicHeroWords["0007"][m_hMultiLanguage.m_iCurrentLanguage],
                Toggle = dicHeroWords["0008"][m_hMultiLanguage.m_iCurrentLanguage]
            };

            // Labels and toggle captions come from the same table; the same off/on entries are
            // reused for all four error toggles.
            tblk_stpcmn_integ_agl_trq_thshd.Text = dicHeroWords["0009"][m_hMultiLanguage.m_iCurrentLanguage];
            tblk_stpcmn_integ_err_cnd.Text = dicHeroWords["0011"][m_hMultiLanguage.m_iCurrentLanguage];
            tblk_stpcmn_integ_agl_low_low.Text = dicHeroWords["0012"][m_hMultiLanguage.m_iCurrentLanguage];
            tgl_stpcmn_integ_agl_low.OffContent = dicHeroWords["0013"][m_hMultiLanguage.m_iCurrentLanguage];
            tgl_stpcmn_integ_agl_low.OnContent = dicHeroWords["0014"][m_hMultiLanguage.m_iCurrentLanguage];
            tgl_stpcmn_integ_agl_upp.OffContent = dicHeroWords["0013"][m_hMultiLanguage.m_iCurrentLanguage];
            tgl_stpcmn_integ_agl_upp.OnContent = dicHeroWords["0014"][m_hMultiLanguage.m_iCurrentLanguage];
            tblk_stpcmn_integ_time_low_low.Text = dicHeroWords["0016"][m_hMultiLanguage.m_iCurrentLanguage];
            tgl_stpcmn_integ_time_low.OffContent = dicHeroWords["0013"][m_hMultiLanguage.m_iCurrentLanguage];
            tgl_stpcmn_integ_time_low.OnContent = dicHeroWords["0014"][m_hMultiLanguage.m_iCurrentLanguage];
            tgl_stpcmn_integ_time_upp.OffContent = dicHeroWords["0013"][m_hMultiLanguage.m_iCurrentLanguage];
            tgl_stpcmn_integ_time_upp.OnContent = dicHeroWords["0014"][m_hMultiLanguage.m_iCurrentLanguage];
        }

        /// <summary>
        /// Loads the job whose ID matches the store's selected job ID and shows it; when no job ID
        /// is selected it does nothing. Being async void, it cannot be awaited by callers;
        /// completion shows up as m_bPopulateCompleted turning true and the parent's PopulateGraph
        /// being called.
        /// </summary>
        public async void PopulateData()
        {
            // UI反映前にページ内少し読み込んできます。
            if (m_hJobData.m_bSelectedJobIDSet)
            {
                // Scans the whole list without breaking, so if several entries share the ID the
                // last one wins; with no match m_pJobParam keeps whatever it held before, which is
                // null on a first call.
                foreach (ECToolJobParameter JobParam in m_hJobData.m_App_ListJobParameter_All)
                {
                    if (JobParam.JobID == m_hJobData.m_uSelectedJobID)
                    {
                        m_pJobParam = JobParam;
                    }
                }

                int iStepNo = 0;
                foreach (TransitStepParametersPage Step in m_pTransitStepParameterList)
                {
                    // Each step gets the shared job object and its zero-based index.
                    Step.PopulateData(m_pJobParam, iStepNo);
                    // Removing before adding keeps repeated calls, for example when another job is
                    // selected, from stacking duplicate handlers on the same step.
                    Step.PopulateGraphEvent -= TransitStep_PopulateGraphEvent;
                    Step.PopulateGraphEvent += TransitStep_PopulateGraphEvent;
                    Step.IsEnabledChanged -= TransitStep_IsEnabledChanged;
                    Step.IsEnabledChanged += TransitStep_IsEnabledChanged;

                    iStepNo++;
                }

                // Controls are refreshed before the completion flag is set, so on a first load any
                // graph requests that steps raise while being filled are dropped by PopulateGraph.
                await UpdateParam();

                lock (m_Object)
                {
                    m_bPopulateCompleted = true;
                }

                // One graph refresh is requested explicitly after loading, which covers the
                // requests dropped during filling.
                m_pParentPage.PopulateGraph();
            }
        }

        /// <summary>
        /// Step graph events are routed through PopulateGraph so they have no effect until loading
        /// has completed.
        /// </summary>
        private void TransitStep_PopulateGraphEvent()
        {
            PopulateGraph();
        }

        /// <summary>
        /// Disabling a step disables every step after it, while enabling a step enables only the
        /// next one. With six steps, disabling index 2 disables indices 3, 4 and 5; enabling index
        /// 2 enables index 3 only; enabling index 5 changes nothing because no step follows it.
        /// </summary>
        private void TransitStep_IsEnabledChanged(int IN_iStepIndex, bool IN_bEnabled)
        {
            // 無効へ変更する場合に、後続ステップを無効とします。
            if (!IN_bEnabled)
            {
                for (int index = IN_iStepIndex + 1; index < m_pTransitStepParameterList.Count; index++)
                {
                    m_pTransitStepParameterList[index].SetStepIsEnabled(false);
                }
            }
            else
            {
                // 有効へ変更する場合に、一つ次のステップを有効とします。
                if (IN_iStepIndex + 1 < m_pTransitStepParameterList.Count)
                {
                    m_pTransitStepParameterList[IN_iStepIndex + 1].SetStepIsEnabled(true);
                }
            }
        }

        /// <summary>
        /// Rebuilds the job from an imported table and refreshes the page. Only row list[1] is
        /// read, and its columns follow the data row that ExportData writes: job ID, description,
        /// nine common columns, then one block per step. Returns false when no job is loaded or
        /// when any column is missing or fails to parse.
        /// </summary>
        public async Task<bool> PopulateData(List<string[]> list)
        {
            if (m_pJobParam == null)
            {
                return false;
            }

            try
            {
                // The four toggle flags are cleared first, so any column other than exactly "True"
                // (case-sensitive) leaves its flag off.
                byte bFlags = 0;
                m_pJobParam.m_uStepcmn_Integration_Agl_Lower_Err = false;
                m_pJobParam.m_uStepcmn_Integration_Agl_Upper_Err = false;
                m_pJobParam.m_uStepcmn_Integration_Tm_Lower_Err = false;
                m_pJobParam.m_uStepcmn_Integration_Tm_Upper_Err = false;
                // Bit values are angle lower 1, angle upper 2, time lower 4 and time upper 8; for
                // example, only columns 3 and 8 being "True" gives 1 | 8 = 9.
                if (list[1][3] == "True")
                {
                    bFlags |= 1;
                    m_pJobParam.m_uStepcmn_Integration_Agl_Lower_Err = true;
                }
                if (list[1][4] == "True")
                {
                    bFlags |= 2;
                    m_pJobParam.m_uStepcmn_Integration_Agl_Upper_Err = true;
                }
                if (list[1][7] == "True")
                {
                    bFlags |= 4;
                    m_pJobParam.m_uStepcmn_Integration_Tm_Lower_Err = true;
                }
                if (list[1][8] == "True")
                {
                    bFlags |= 8;
                    m_pJobParam.m_uStepcmn_Integration_Tm_Upper_Err = true;
                }
                m_pJobParam.m_uStepcmn_Flags = bFlags;
                // double.Parse uses the current culture, so the row's decimal separator must match
                // the machine's; a failure here jumps to the catch after the flags above have
                // already been overwritten.
                m_pJobParam.m_uStepcmn_Integration_Agl_Trq_Threshold = double.Parse(list[1][2]);
                m_pJobParam.m_uStepcmn_Integration_Agl_Lower = double.Parse(list[1][5]);
                m_pJobParam.m_uStepcmn_Integration_Agl_Upper = double.Parse(list[1][6]);
                m_pJobParam.m_uStepcmn_Integration_Tm_Lower = double.Parse(list[1][9]);
                m_pJobParam.m_uStepcmn_Integration_Tm_Upper = double.Parse(list[1][10]);


                // 搬送ステップ
                for (int step = 0; step < ECToolJobData.m_iMaxTransitStep; ++step)
                {
                    // Each step occupies 27 columns starting at column 11, so step 0 uses columns
                    // 11 to 37 and step 1 starts at 38; for step 2 the block starts at 11 + 2 * 27
                    // = 65, and its offset-24 column is 89.
                    int iOffset = 11 + step * 27;
                    // A fresh transit object is built for every step and replaces the existing
                    // m_arrTransit entry at the end of the loop body.
                    JobParameter_Transit transitPrm = new JobParameter_Transit();
                    // 有効/無効設定
                    transitPrm.m_bEnabled = (string.Compare(list[1][iOffset].ToString(), "True", true) == 0) ? true : false;
                    // 搬送フラグ
                    transitPrm.m_uMotorControlFlags = 0;
                    // The enabled flag above is compared ignoring case, but bit 0x80 and the other
                    // "True" columns need an exact match. An enabled step with soft start and
                    // offset-3 column "1" gets 0x80 | 0x10 | 0x01 = 0x91.
                    if (list[1][iOffset] == "True") // 駆動状態
                    {
                        transitPrm.m_uMotorControlFlags |= 0x80;
                    }
                    if (list[1][iOffset + 5] == "True")  // ソフトスタート
                    {
                        transitPrm.m_uMotorControlFlags |= 0x10;
                    }
                    if (list[1][iOffset + 24] == "True")  // ソフトストップ
                    {
                        transitPrm.m_uMotorControlFlags |= 0x08;
                    }
                    if (list[1][iOffset + 1] == "True")   // 減速のみ
                    {
                        transitPrm.m_uMotorControlFlags |= 0x04;
                    }
                    // This column and the direction, completion and valve columns hold numeric
                    // codes such as "1" or "2" rather than "True"/"False".
                    if (list[1][iOffset + 23] == "1")   // 比例弁
                    {
                        transitPrm.m_uMotorControlFlags |= 0x02;
                    }
                    if (list[1][iOffset + 3] == "1")        // 回転方向
                    {
                        transitPrm.m_uMotorControlFlags |= 0x01;
                    }
                    // 完了条件
                    transitPrm.m_uStepCompleteConditionsFlags = 0;
                    if (list[1][iOffset + 25] == "1")   // エア切換弁
                    {
                        transitPrm.m_uStepCompleteConditionsFlags |= 0x04;
                    }
                    // A code other than "1" or "2" sets neither torque bit; 0x04 from the column
                    // above can combine with either of them, e.g. "1" plus valve gives 0x05.
                    if (list[1][iOffset + 7] == "1")    // 積算トルク
                    {
                        transitPrm.m_uStepCompleteConditionsFlags |= 0x01;
                    }
                    else if (list[1][iOffset + 7] == "2")
                    {
                        transitPrm.m_uStepCompleteConditionsFlags |= 0x02;
                    }
                    // エラー条件監視
                    transitPrm.m_uStepErrorConditionsFlags = 0;
                    // The error-watch bits run from 0x01 to 0x20 over block offsets 11, 12, 15,
                    // 16, 19 and 20; all six on gives 0x3F.
                    if (list[1][iOffset + 11] == "True")   // 積算角度(下限エラー検出)
                    {
                        transitPrm.m_uStepErrorConditionsFlags |= 0x01;
                    }
                    if (list[1][iOffset + 12] == "True")  // 積算角度(上限エラー検出)
                    {
                        transitPrm.m_uStepErrorConditionsFlags |= 0x02;
                    }
                    if (list[1][iOffset + 15] == "True")   // 積算時間(下限エラー検出)
                    {
                        transitPrm.m_uStepErrorConditionsFlags |= 0x04;
                    }
                    if (list[1][iOffset + 16] == "True")  // 積算時間(上限エラー検出)
                    {
                        transitPrm.m_uStepErrorConditionsFlags |= 0x08;
                    }
                    if (list[1][iOffset + 19] == "True")  // 搬送角度(上限エラー)
                    {
                        transitPrm.m_uStepErrorConditionsFlags |= 0x10;
                    }
                    if (list[1][iOffset + 20] == "True")  // 搬送時間(上限エラー)
                    {
                        transitPrm.m_uStepErrorConditionsFlags |= 0x20;
                    }
                    // 搬送スピード
                    transitPrm.m_uTransit_Speed = uint.Parse(list[1][iOffset + 4]);
                    // ソフトスタート時間
                    transitPrm.m_uTransit_Soft_Start_Time = double.Parse(list[1][iOffset + 2]);
                    // スローダウン開始トルク
                    transitPrm.m_uTransit_Slowdown_Start_Trq = double.Parse(list[1][iOffset + 6]);
                    // トルクThreshold
                    transitPrm.m_uTransit_Torque_Threshold = double.Parse(list[1][iOffset + 8]);
                    // 角度Threshold
                    transitPrm.m_uTransit_Angle_Threshold = double.Parse(list[1][iOffset + 9]);
                    // 時間Threshold
                    transitPrm.m_uTransit_Time_Threshold = double.Parse(list[1][iOffset + 10]);
                    // 静置時間
                    transitPrm.m_uTransit_Wait_Time = double.Parse(list[1][iOffset + 26]);
                    // 積算トルク下限エラー値
                    transitPrm.m_uTransit_Torque_Lower_Err_Val = double.Parse(list[1][iOffset + 13]);
                    // 積算トルク上限エラー値
                    transitPrm.m_uTransit_Torque_Upper_Err_Val = double.Parse(list[1][iOffset + 14]);
                    // 積算角度下限エラー値
                    transitPrm.m_uTransit_Angle_Lower_Err_Val = double.Parse(list[1][iOffset + 17]);
                    // 積算角度上限エラー値
                    transitPrm.m_uTransit_Angle_Upper_Err_Val = double.Parse(list[1][iOffset + 18]);
                    // 積算時間下限エラー値
                    transitPrm.m_uTransit_Time_Lower_Err_Val = double.Parse(list[1][iOffset + 21]);
                    // 積算時間上限エラー値
                    transitPrm.m_uTransit_Time_Upper_Err_Val = double.Parse(list[1][iOffset + 22]);

                    // If a later step fails to parse, the earlier steps have already been written
                    // into m_arrTransit, because the catch returns without restoring them.
                    m_pJobParam.m_arrTransit[step] = transitPrm;
                }

                // Steps are reloaded from the rebuilt object; this overload leaves the graph and
                // enable event subscriptions as they were.
                int iStepNo = 0;
                foreach (TransitStepParametersPage Step in m_pTransitStepParameterList)
                {
                    Step.PopulateData(m_pJobParam, iStepNo);
                    iStepNo++;
                }
            }
            catch
            {
                // Any exception, including an index past the end of a short row, is turned into
                // false; the controls are not refreshed on this path.
                return false;
            }

            // Same completion sequence as the parameterless overload: refresh the controls, set
            // the flag, then request one graph refresh.
            await UpdateParam();

            lock (m_Object)
            {
                m_bPopulateCompleted = true;
            }

            m_pParentPage.PopulateGraph();

            return true;
        }

        /// <summary>
        /// Copies m_pJobParam into the common controls on the UI dispatcher, then has each step
        /// refresh its own controls. It always returns true, and m_pJobParam must be set before the
        /// call.
        /// </summary>
        public async Task<bool> UpdateParam()
        {
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // 共通設定
                // Job No.
                lblJobID.Text = m_pJobParam.JobID.ToString("D5");
                // Jobコメント
                lblJobDescription.Text = m_pJobParam.JobDescription;
                // 積算角度トルク閾値
                byte bFlags = (byte)m_pJobParam.m_uStepcmn_Flags;
                string strBinary = System.Convert.ToString(bFlags, 2).PadLeft(8, '0');

                // Backgrounds are reset to white because the shown values now match the model,
                // which clears any yellow change marks.
                tbx_stpcmn_integ_agl_trq_thshd.Text = m_pJobParam.m_uStepcmn_Integration_Agl_Trq_Threshold.ToString();
                tbx_stpcmn_integ_agl_trq_thshd.Background = new SolidColorBrush(Colors.White);
                tgl_stpcmn_integ_agl_low.IsOn = m_pJobParam.m_uStepcmn_Integration_Agl_Lower_Err;
                // Each value box is editable only while its error toggle is on; a disabled box
                // keeps its previous background.
                tbx_stpcmn_integ_agl_low.IsEnabled = tgl_stpcmn_integ_agl_low.IsOn;
                if (tbx_stpcmn_integ_agl_low.IsEnabled)
                {
                    tbx_stpcmn_integ_agl_low.Background = new SolidColorBrush(Colors.White);
                }
                tbx_stpcmn_integ_agl_low.Text = m_pJobParam.m_uStepcmn_Integration_Agl_Lower.ToString();
                tgl_stpcmn_integ_agl_upp.IsOn = m_pJobParam.m_uStepcmn_Integration_Agl_Upper_Err;
                tbx_stpcmn_integ_agl_upp.IsEnabled = tgl_stpcmn_integ_agl_upp.IsOn;
                if (tbx_stpcmn_integ_agl_upp.IsEnabled)
                {
                    tbx_stpcmn_integ_agl_upp.Background = new SolidColorBrush(Colors.White);
                }
                tbx_stpcmn_integ_agl_upp.Text = m_pJobParam.m_uStepcmn_Integration_Agl_Upper.ToString();
                tgl_stpcmn_integ_time_low.IsOn = m_pJobParam.m_uStepcmn_Integration_Tm_Lower_Err;
                tbx_stpcmn_integ_time_low.IsEnabled = tgl_stpcmn_integ_time_low.IsOn;
                if (tbx_stpcmn_integ_time_low.IsEnabled)
                {
                    tbx_stpcmn_integ_time_low.Background = new SolidColorBrush(Colors.White);
                }
                tbx_stpcmn_integ_time_low.Text = m_pJobParam.m_uStepcmn_Integration_Tm_Lower.ToString();
                tgl_stpcmn_integ_time_upp.IsOn = m_pJobParam.m_uStepcmn_Integration_Tm_Upper_Err;
                tbx_stpcmn_integ_time_upp.IsEnabled = tgl_stpcmn_integ_time_upp.IsOn;
                if (tbx_stpcmn_integ_time_upp.IsEnabled)
                {
                    tbx_stpcmn_integ_time_upp.Background = new SolidColorBrush(Colors.White);
                }
                tbx_stpcmn_integ_time_upp.Text = m_pJobParam.m_uStepcmn_Integration_Tm_Upper.ToString();

                // Step refreshes run inside the same dispatcher call, after the common controls.
                foreach (TransitStepParametersPage Step in m_pTransitStepParameterList)
                {
                    Step.UpdateParam();
                }
            });

            return true;
        }

        /// <summary>
        /// Turns box text into a SQL numeric literal using the invariant culture: "12.5" stays
        /// "12.5" and "1e3" becomes "1000", while null, "1,000", "abc", NaN or infinity become
        /// NULL. The "R" format round-trips the double so no digits are lost.
        /// </summary>
        private static string ToSqlNumber(string strValue)
        {
            double dValue;
            if (strValue != null
                && double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue)
                && !double.IsNaN(dValue) && !double.IsInfinity(dValue))
            {
                return dValue.ToString("R", CultureInfo.InvariantCulture);
            }
            return "NULL";
        }

        /// <summary>
        /// Builds the save statements on the UI dispatcher: one UPDATE for the common columns of
        /// t_job_parameter keyed by the job ID, followed by one string from each step in list
        /// order. Values come from the controls, except the job ID, which comes from m_pJobParam.
        /// </summary>
        public async Task<List<string>> GetSaveQueries()
        {
            List<string> listSaveQueries = new List<string>();

            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                int iUpperErr = 0;
                int iLowerErr = 0;
                int iUpperTmErr = 0;
                int iLowerTmErr = 0;

                // Each toggle maps to 1 or 0 for its error-flag column.
                if (tgl_stpcmn_integ_agl_upp.IsOn) iUpperErr = 1; else iUpperErr = 0;
                if (tgl_stpcmn_integ_agl_low.IsOn) iLowerErr = 1; else iLowerErr = 0;
                if (tgl_stpcmn_integ_time_upp.IsOn) iUpperTmErr = 1; else iUpperTmErr = 0;
                if (tgl_stpcmn_integ_time_low.IsOn) iLowerTmErr = 1; else iLowerTmErr = 0;

                // Every box value passes through ToSqlNumber, so text that is not a plain
                // invariant-culture number is stored as NULL rather than spliced into the
                // statement; the arguments give upper before lower for both angle and time.
                string strQuery = string.Format("UPDATE `t_job_parameter` SET \r\n" +
                                                "`STEPCMN_INTEGRATION_AGL_TRQ_THRESHOLD`= {0}, \r\n" +
                                                "`STEPCMN_INTEGRATION_AGL_UPPER_ERR`= {1}, \r\n" +
                                                "`STEPCMN_INTEGRATION_AGL_LOWER_ERR`= {2},\r\n" +
                                                "`STEPCMN_INTEGRATION_AGL_UPPER`= {3},\r\n" +
                                                "`STEPCMN_INTEGRATION_AGL_LOWER` = {4}, \r\n" +
                                                "`STEPCMN_INTEGRATION_TM_UPPER_ERR`= {5},\r\n" +
                                                "`STEPCMN_INTEGRATION_TM_LOWER_ERR`= {6},\r\n" +
                                                "`STEPCMN_INTEGRATION_TM_UPPER`= {7}, \r\n" +
                                                "`STEPCMN_INTEGRATION_TM_LOWER`={8}\r\n" +
                                                "WHERE `JOB_ID`= {9};",
                                                ToSqlNumber(tbx_stpcmn_integ_agl_trq_thshd.Text),
                                                iUpperErr.ToString(),
                                                iLowerErr.ToString(),
                                                ToSqlNumber(tbx_stpcmn_integ_agl_upp.Text),
                                                ToSqlNumber(tbx_stpcmn_integ_agl_low.Text),
                                                iUpperTmErr.ToString(),
                                                iLowerTmErr.ToString(),
                                                ToSqlNumber(tbx_stpcmn_integ_time_upp.Text),
                                                ToSqlNumber(tbx_stpcmn_integ_time_low.Text),
                                                m_pJobParam.JobID.ToString());
                listSaveQueries.Add(strQuery);

                foreach (TransitStepParametersPage Step in m_pTransitStepParameterList)
                {
                    listSaveQueries.Add(Step.GetSaveQueries());
                }
            });

            return listSaveQueries;
        }

        /// <summary>
        /// Collects one message for each inverted pair, that is, when both toggles of a pair are on
        /// and lower exceeds upper; equal bounds pass. Step messages are appended after the common
        /// ones.
        /// </summary>
        private List<string> VerifyInputData()
        {
            List<string> listNgInfo = new List<string>();
            if (tgl_stpcmn_integ_agl_low.IsOn && tgl_stpcmn_integ_agl_upp.IsOn)
            {
                // Angle bounds are parsed as double, so lower 10.5 with upper 5.0 adds the angle
                // message; a box that does not parse throws FormatException out of this method.
                if (double.Parse(tbx_stpcmn_integ_agl_low.Text) > double.Parse(tbx_stpcmn_integ_agl_upp.Text))
                {
                    listNgInfo.Add("共通条件　積算エラー条件　積算角度　下限／上限");
                }
            }
            if (tgl_stpcmn_integ_time_low.IsOn && tgl_stpcmn_integ_time_upp.IsOn)
            {
                // Time bounds go through int.Parse, so text with a fractional part such as "1.5"
                // throws FormatException rather than being compared.
                if (int.Parse(tbx_stpcmn_integ_time_low.Text) > int.Parse(tbx_stpcmn_integ_time_upp.Text))
                {
                    listNgInfo.Add("共通条件　積算エラー条件　積算時間　下限／上限");
                }
            }

            foreach (var item in m_pTransitStepParameterList)
            {
                listNgInfo.AddRange(item.VerifyInputData());
            }

            return listNgInfo;
        }

        /// <summary>
        /// Runs every save query through DBManager.DoNonQuery. Because &amp; does not
        /// short-circuit, the remaining queries still run after one fails, and the result is true
        /// only if every call returned true.
        /// </summary>
        public async Task<bool> SaveData()
        {
            var bResult = await GetSaveQueries();

            bool result = true;
            foreach (var item in bResult)
            {
                result &= DBManager.DoNonQuery(item);
            }

            return result;
        }

        /// <summary>
        /// Asks each step for its strategy data. A negative return leaves the result unchanged, 0
        /// sets it to false and a positive value sets it to true, so the last non-negative step
        /// decides: returns 0, 1, -1 give true, while 1, 0, -1 give false. Any exception makes the
        /// whole call false.
        /// </summary>
        public bool GetStepStrategy()
        {
            bool bResult = true;

            try
            {
                foreach (TransitStepParametersPage Step in m_pTransitStepParameterList)
                {
                    int iRet = Step.GetStepStrategyData();
                    if (iRet >= 0)
                    {
                        if (iRet == 0)
                        {
                            bResult = false;
                        }
                        else
                        {
                            bResult = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return bResult;
        }

        /// <summary>
        /// Writes a two-row CSV of a heading row and a data row, each made of eleven common columns
        /// followed by every step's columns in list order. Common data comes from the controls,
        /// except the ID and description, which come from m_pJobParam. Toggles are written as
        /// "True"/"False", the text PopulateData(list) reads back.
        /// </summary>
        public async Task<bool> ExportData(StorageFile IN_pFile)
        {
            bool bResult = true;
            // UI Thread
            await ((Func<Task>)(async () =>
            {
                // 共通のヘッダ部分出力
                string[] strHeader =
                {
                    "JOB_ID",	        // (1)
                    "JOB_DESCRIPTION",	// (2)
                    "STEPCMN_INTEGRATION_AGL_TRQ_THRESHOLD",	// (4)
                    "STEPCMN_INTEGRATION_AGL_LOWER_ERR",	// (5)
                    "STEPCMN_INTEGRATION_AGL_UPPER_ERR",	// (6)
                    "STEPCMN_INTEGRATION_AGL_LOWER",	// (7)
                    "STEPCMN_INTEGRATION_AGL_UPPER",	// (8)
                    "STEPCMN_INTEGRATION_TM_LOWER_ERR",	// (9)
                    "STEPCMN_INTEGRATION_TM_UPPER_ERR",	// (10)
                    "STEPCMN_INTEGRATION_TM_LOWER",	// (11)
                    "STEPCMN_INTEGRATION_TM_UPPER",	// (12)
                };

                // The async lambda is invoked directly rather than dispatched, so it runs on the
                // caller's context, and ExportData must be called from the UI thread for the
                // control reads to work.
                List<string> listHeading = new List<string>();
                listHeading.AddRange(strHeader);
                // 各ステップの見出し出力
                foreach (TransitStepParametersPage Step in m_pTransitStepParameterList)
                {
                    // true asks each step for its heading columns and false, below, for its data
                    // columns; PopulateData(list) expects 27 data columns per step when reading
                    // the file back.
                    listHeading.AddRange(Step.GetExportData(true));
                }

                // The file is emptied first, then each line is appended. Each write result is ANDed,
                // so one failed write makes the whole export report false.
                bResult = bResult & await CSVManager.FlushFile(IN_pFile);
                bResult = bResult & await CSVManager.WriteLine(IN_pFile, listHeading.ToArray());

                // 共通のデータ部分出力
                string[] list = {
                                    m_pJobParam.JobID.ToString(),
                                    m_pJobParam.JobDescription,
                                    tbx_stpcmn_integ_agl_trq_thshd.Text,
                                    tgl_stpcmn_integ_agl_low.IsOn.ToString(),
                                    tgl_stpcmn_integ_agl_upp.IsOn.ToString(),
                                    tbx_stpcmn_integ_agl_low.Text,
                                    tbx_stpcmn_integ_agl_upp.Text,
                                    tgl_stpcmn_integ_time_low.IsOn.ToString(),
                                    tgl_stpcmn_integ_time_upp.IsOn.ToString(),
                                    tbx_stpcmn_integ_time_low.Text,
                                    tbx_stpcmn_integ_time_upp.Text,
                                    };

                // The job ID is written without padding here, unlike the five-digit form shown in
                // lblJobID.
                List<string> listData = new List<string>();
                listData.AddRange(list);
                // 各ステップのデータ出力
                foreach (TransitStepParametersPage Step in m_pTransitStepParameterList)
                {
                    listData.AddRange(Step.GetExportData(false));
                }

                // The data row is the second line of the file, which is the row PopulateData(list)
                // reads as list[1].
                bResult = bResult & await CSVManager.WriteLine(IN_pFile, listData.ToArray());
            }))();

            return bResult;
        }

        /// <summary>
        /// Collects one GraphData per step, in step order, skipping steps that return null. If any
        /// step throws, the caller gets null instead of a partial collection, so callers must
        /// handle null.
        /// </summary>
        public ObservableCollection<GraphData> GetSpeedData()
        {
            ObservableCollection<GraphData> Collection = new ObservableCollection<GraphData>();

            try
            {
                foreach (TransitStepParametersPage Step in m_pTransitStepParameterList)
                {
                    GraphData data = Step.GetSpeedData();
                    if (data != null)
                    {
                        Collection.Add(data);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return Collection;
        }

        /// <summary>
        /// Returns a new, empty collection on every call.
        /// </summary>
        public ObservableCollection<GraphData> GetTorqueData()
        {
            ObservableCollection<GraphData> Collection = new ObservableCollection<GraphData>();

            return Collection;
        }

        /// <summary>
        /// Requests a parent graph refresh only after loading has completed. The flag is copied
        /// under the lock and the parent is called outside it, so the lock is not held during the
        /// redraw.
        /// </summary>
        void PopulateGraph()
        {
            bool bPopulateCompleted = false;
            lock (m_Object)
            {
                bPopulateCompleted = m_bPopulateCompleted;
            }

            if (bPopulateCompleted)
            {
                m_pParentPage.PopulateGraph();
            }
        }

        /// <summary>
        /// Checks the text format, then marks the box yellow when its text differs from the model
        /// value's string form and white when it matches; the match is textual, so "5.0" against a
        /// stored 5 shows yellow.
        /// </summary>
        private void tbx_stpcmn_integ_agl_trq_thshd_TextChanged(object sender, TextChangedEventArgs e)
        {
            CommonUtil.CheckInputFormatOfDouble(sender, 3, 2);

            if (tbx_stpcmn_integ_agl_trq_thshd.Text == m_pJobParam.m_uStepcmn_Integration_Agl_Trq_Threshold.ToString())
            {
                tbx_stpcmn_integ_agl_trq_thshd.Background = new SolidColorBrush(Colors.White);
            }
            else
            {
                tbx_stpcmn_integ_agl_trq_thshd.Background = new SolidColorBrush(Colors.Yellow);
            }
        }

        /// <summary>
        /// Range check on leaving the box, with the bounds 0.01 and 655.35 passed to CommonUtil.
        /// </summary>
        private void tbx_stpcmn_integ_agl_trq_thshd_LostFocus(object sender, RoutedEventArgs e)
        {
            CommonUtil.CheckInputRangeOfDouble(sender, 0.01D, 655.35D, 0.01D);
        }

        /// <summary>
        /// Editing of the lower-angle box follows its toggle;
        /// tbx_stpcmn_integ_agl_low_IsEnabledChanged recolours the box only while it is enabled.
        /// </summary>
        private void tgl_stpcmn_integ_agl_low_Toggled(object sender, RoutedEventArgs e)
        {
            tbx_stpcmn_integ_agl_low.IsEnabled = tgl_stpcmn_integ_agl_low.IsOn;
        }

        /// <summary>
        /// Reuses the IsEnabledChanged handler for the yellow/white marking; that handler ignores
        /// its arguments, so passing null is harmless.
        /// </summary>
        private void tbx_stpcmn_integ_agl_low_TextChanged(object sender, TextChangedEventArgs e)
        {
            CommonUtil.CheckInputFormatOfDouble(sender, 9, 1);
            tbx_stpcmn_integ_agl_low_IsEnabledChanged(null, null);
        }

        /// <summary>
        /// Angle boxes are checked against 0.1 to 144000, a wider range than the threshold and time
        /// boxes use.
        /// </summary>
        private void tbx_stpcmn_integ_agl_low_LostFocus(object sender, RoutedEventArgs e)
        {
            CommonUtil.CheckInputRangeOfDouble(sender, 0.1D, 144000D, 0.1D);
        }

        /// <summary>
        /// Same pairing as the lower-angle toggle, applied to the upper-angle box.
        /// </summary>
        private void tgl_stpcmn_integ_agl_upp_Toggled(object sender, RoutedEventArgs e)
        {
            tbx_stpcmn_integ_agl_upp.IsEnabled = tgl_stpcmn_integ_agl_upp.IsOn;
        }

        /// <summary>
        /// Format check and change marking work as they do for the lower-angle box.
        /// </summary>
        private void tbx_stpcmn_integ_agl_upp_TextChanged(object sender, TextChangedEventArgs e)
        {
            CommonUtil.CheckInputFormatOfDouble(sender, 9, 1);
            tbx_stpcmn_integ_agl_upp_IsEnabledChanged(null, null);
        }

        /// <summary>
        /// Both angle boxes share one allowed range; their relative order is checked only in
        /// VerifyInputData.
        /// </summary>
        private void tbx_stpcmn_integ_agl_upp_LostFocus(object sender, RoutedEventArgs e)
        {
            CommonUtil.CheckInputRangeOfDouble(sender, 0.1D, 144000D, 0.1D);
        }

        /// <summary>
        /// Enables the lower-time box only while its toggle is on.
        /// </summary>
        private void tgl_stpcmn_integ_time_low_Toggled(object sender, RoutedEventArgs e)
        {
            tbx_stpcmn_integ_time_low.IsEnabled = tgl_stpcmn_integ_time_low.IsOn;
        }

        /// <summary>
        /// Time boxes use the same format arguments as the threshold box rather than the angle
        /// format.
        /// </summary>
        private void tbx_stpcmn_integ_time_low_TextChanged(object sender, TextChangedEventArgs e)
        {
            CommonUtil.CheckInputFormatOfDouble(sender, 3, 2);
            tbx_stpcmn_integ_time_low_IsEnabledChanged(null, null);
        }

        /// <summary>
        /// Same bounds as the threshold box.
        /// </summary>
        private void tbx_stpcmn_integ_time_low_LostFocus(object sender, RoutedEventArgs e)
        {
            CommonUtil.CheckInputRangeOfDouble(sender, 0.01D, 655.35D, 0.01D);
        }

        /// <summary>
        /// Enables the upper-time box only while its toggle is on.
        /// </summary>
        private void tgl_stpcmn_integ_time_upp_Toggled(object sender, RoutedEventArgs e)
        {
            tbx_stpcmn_integ_time_upp.IsEnabled = tgl_stpcmn_integ_time_upp.IsOn;
        }

        /// <summary>
        /// Format check, then change marking through the IsEnabledChanged handler.
        /// </summary>
        private void tbx_stpcmn_integ_time_upp_TextChanged(object sender, TextChangedEventArgs e)
        {
            CommonUtil.CheckInputFormatOfDouble(sender, 3, 2);
            tbx_stpcmn_integ_time_upp_IsEnabledChanged(null, null);
        }

        /// <summary>
        /// Range check on leaving the upper-time box, with the same bounds as the lower one.
        /// </summary>
        private void tbx_stpcmn_integ_time_upp_LostFocus(object sender, RoutedEventArgs e)
        {
            CommonUtil.CheckInputRangeOfDouble(sender, 0.01D, 655.35D, 0.01D);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Marks the lower-angle box yellow when its text differs from the model's string form and
        /// white when they are equal; while the box is disabled, its background is left as it is.
        /// </summary>
        private void tbx_stpcmn_integ_agl_low_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (tbx_stpcmn_integ_agl_low.IsEnabled)
            {
                if (tbx_stpcmn_integ_agl_low.Text == m_pJobParam.m_uStepcmn_Integration_Agl_Lower.ToString())
                {
                    tbx_stpcmn_integ_agl_low.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    tbx_stpcmn_integ_agl_low.Background = new SolidColorBrush(Colors.Yellow);
                }
            }
        }

        /// <summary>
        /// Same marking for the upper-angle box, compared against m_uStepcmn_Integration_Agl_Upper.
        /// </summary>
        private void tbx_stpcmn_integ_agl_upp_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (tbx_stpcmn_integ_agl_upp.IsEnabled)
            {
                if (tbx_stpcmn_integ_agl_upp.Text == m_pJobParam.m_uStepcmn_Integration_Agl_Upper.ToString())
                {
                    tbx_stpcmn_integ_agl_upp.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    tbx_stpcmn_integ_agl_upp.Background = new SolidColorBrush(Colors.Yellow);
                }
            }
        }

        /// <summary>
        /// Same marking for the lower-time box; a model value of 1.5 counts as unchanged only when
        /// the box reads exactly the model's string form, "1.5" in an invariant-style culture.
        /// </summary>
        private void tbx_stpcmn_integ_time_low_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (tbx_stpcmn_integ_time_low.IsEnabled)
            {
                if (tbx_stpcmn_integ_time_low.Text == m_pJobParam.m_uStepcmn_Integration_Tm_Lower.ToString())
                {
                    tbx_stpcmn_integ_time_low.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    tbx_stpcmn_integ_time_low.Background = new SolidColorBrush(Colors.Yellow);
                }
            }
        }

        /// <summary>
        /// Same marking for the upper-time box; like the others it reads m_pJobParam, so it relies
        /// on a job having been loaded.
        /// </summary>
        private void tbx_stpcmn_integ_time_upp_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (tbx_stpcmn_integ_time_upp.IsEnabled)
            {
                if (tbx_stpcmn_integ_time_upp.Text == m_pJobParam.m_uStepcmn_Integration_Tm_Upper.ToString())
                {
                    tbx_stpcmn_integ_time_upp.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    tbx_stpcmn_integ_time_upp.Background = new SolidColorBrush(Colors.Yellow);
                }
            }
        }
    }
}
