/*
 * Shows one transit step of a tightening program as a read-only grid of label and value text
 * blocks, with wording taken from the shared multi-language table for this page. A caller runs
 * either BlankData, which writes the step number and the off text and empties every value, or
 * PopulateData, which reads an ECToolTransitData and writes each setting after a full-width colon.
 * Both first call ChangeFontColorBlack. PopulateData then grays the rows whose setting is switched
 * off or is not used by the chosen completion condition, so the same page can be refilled for
 * another step without keeping old colors.
 */
using ECToolLibrary;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using System.Collections.Generic;
using ECToolManager.Codes;
using System;

namespace ECToolManager.Pages
{
    public partial class TransitTighteningResultPage : Grid
    {
        /// <summary>
        /// Two brushes shared by every row: black marks a setting in effect, and light gray marks
        /// one that the step's flags or modes leave unused.
        /// </summary>
        private Brush m_BrushGray = new SolidColorBrush(Colors.LightGray);
        private Brush m_BrushBlack = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Step number passed to the last PopulateData call.
        /// </summary>
        private int m_iTransitStepIdx = 0;
        /// <summary>
        /// Data passed to the last PopulateData call; every value and gray rule in PopulateData
        /// reads from it.
        /// </summary>
        private ECToolTransitData m_pTranParam;
        /// <summary>
        /// Shared language helper; its m_dicPages table and its m_iCurrentLanguage index supply
        /// every localized string on this page.
        /// </summary>
        MultiLanguageSupporter m_hMultiLanguage = MultiLanguageSupporter.GetInstance();

        public TransitTighteningResultPage()
        {
            // InitializeComponent has to run first, because it creates the named text blocks that
            // the language data and the lines below write to. The page key is the third
            // dot-separated part of ToString(), which for the default type name
            // ECToolManager.Pages.TransitTighteningResultPage is TransitTighteningResultPage.
            this.InitializeComponent();

            // Multi-languageサポート
            m_hMultiLanguage.ApplyLangData_Page(this.ToString().Split('.')[2], this);

            // The slow-down control and slow-down start torque rows are collapsed here, and
            // nothing in this page shows them again, so the text and colors written to them later
            // stay hidden.
            TranSlowDownCtrl.Visibility = Visibility.Collapsed;
            TranSlowDownCtrlValue.Visibility = Visibility.Collapsed;
            TranSlowDownStartTrq.Visibility = Visibility.Collapsed;
            TranSlowDownStartTrqValue.Visibility = Visibility.Collapsed;
        }

        // 工程のデフォルト色設定
        // 工程に入る1:OFF 2:規定完了 3:規定エラー 共通色再設定
        public void ChangeFontColorBlack()
        {
            // Resets to black every label and value that PopulateData can gray, plus the
            // upper-limit labels, so a page refilled for another step starts with no gray left
            // over; the error on/off text blocks are not touched here, and nothing in this page
            // recolors them either.
            TranSoftStartTime.Foreground = m_BrushBlack;
            TranSoftStartTimeValue.Foreground = m_BrushBlack;
            TranSlowDownStartTrq.Foreground = m_BrushBlack;
            TranSlowDownStartTrqValue.Foreground = m_BrushBlack;
            TranTorqueThreshold.Foreground = m_BrushBlack;
            TranTorqueThresholdValue.Foreground = m_BrushBlack;
            TranDirectionThreshold.Foreground = m_BrushBlack;
            TranDirectionThresholdValue.Foreground = m_BrushBlack;
            TranTimeThreshold.Foreground = m_BrushBlack;
            TranTimeThresholdValue.Foreground = m_BrushBlack;
            TranTorqueUpper.Foreground = m_BrushBlack;
            TranTorqueUpperValue.Foreground = m_BrushBlack;
            TranTorqueLowerValue.Foreground = m_BrushBlack;
            TranDirectionTrqUpper.Foreground = m_BrushBlack;
            TranDirectionTrqUpperValue.Foreground = m_BrushBlack;
            TranDirectionTrqLowerValue.Foreground = m_BrushBlack;
            TranTimeThresholdUpper.Foreground = m_BrushBlack;
            TranTimeThresholdUpperValue.Foreground = m_BrushBlack;
            TranTimeThresholdLowerValue.Foreground = m_BrushBlack;
            TranWait.Foreground = m_BrushBlack;
            TranWaitValue.Foreground = m_BrushBlack;
            TranWaitTime.Foreground = m_BrushBlack;
            TranWaitTimeValue.Foreground = m_BrushBlack;
        }

        /// <summary>
        /// Shows a step number with no data: it writes the step number and the off text, sets every
        /// other value to an empty string and makes all colors black, while m_pTranParam and
        /// m_iTransitStepIdx are left as they were.
        /// </summary>
        public void BlankData(int IN_iTransitStepNum)
        {
            // Looks up this page's string table with the same page key used in the constructor;
            // each entry is an array indexed by m_iCurrentLanguage, and a missing key throws
            // KeyNotFoundException.
            Dictionary<string, string[]> pDicTargetPage = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];

            // 初期色設定
            ChangeFontColorBlack();
            

            // 工程番号
            // 工程番号表示位置修正
            if (m_hMultiLanguage.m_iCurrentLanguage == 9)
            {
                // For language index 9 the number goes before the "0041" text, and for every other
                // index it goes after it: step 3 with text T gives "3T" here and "T3" below.
                TransitStepNumber.Text = IN_iTransitStepNum + string.Format(pDicTargetPage["0041"][m_hMultiLanguage.m_iCurrentLanguage]); //"步";
            }
            else
            {
                TransitStepNumber.Text = string.Format(pDicTargetPage["0041"][m_hMultiLanguage.m_iCurrentLanguage] + IN_iTransitStepNum); //"STEP";
            }

            // 工程ON/OFF
            TransitStepOnOff.Text = pDicTargetPage["0030"][m_hMultiLanguage.m_iCurrentLanguage]; // オフ

            // ソフトスタート
            TranSoftStartValue.Text = ""; //オフ
            // Clearing both soft start values keeps text from an earlier PopulateData call from
            // showing for a blank step.
            TranSoftStartTimeValue.Text = ""; // ::

            // モータ回転方向
            TranMotorDirectionValue.Text = "";

            // 回転速度
            TranSpeedValue.Text = "";

            // Slow Down Ctrl
            TranSlowDownCtrlValue.Text = "";
            TranSlowDownStartTrqValue.Text = "";

            // 工程完了条件
            TranDoneValue.Text = "";
            // The three threshold values are emptied, but unlike in PopulateData none of their
            // rows is grayed.
            TranTorqueThresholdValue.Text = "";
            TranDirectionThresholdValue.Text = "";
            TranTimeThresholdValue.Text = "";

            // 第3、第2工程でツールが停止
            TranTorqueUpperErrValue.Text = "";
            // For each of the six error checks, both the on/off text and the limit value are
            // emptied.
            TranTorqueUpperValue.Text = "";
            TranTorqueLowerErrValue.Text = "";
            TranTorqueLowerValue.Text = "";
            TranAngleUpperErrValue.Text = "";
            TranDirectionTrqUpperValue.Text = "";
            TranAngleLoewrErrValue.Text = "";
            TranDirectionTrqLowerValue.Text = "";
            TranTimeUpperErrValue.Text = "";
            TranTimeThresholdUpperValue.Text = "";
            TranTimeLowerErrValue.Text = "";
            TranTimeThresholdLowerValue.Text = "";

            // 次工程への移行
            TranStepSwitchingValue.Text = "";

            // ステップの一時停止
            TranStepWaitValue.Text = "";
            // The wait rows stay black here even though the step-wait text is blank.
            TranWaitValue.Text = "";
            TranWaitTimeValue.Text = "";
        }

        /// <summary>
        /// Fills the page from one step's data. Switches are shown through the shared on/off
        /// strings and numbers through ToString after a full-width colon, then rows are grayed by
        /// the rules below; ChangeFontColorBlack must run before any graying, or a row grayed for
        /// an earlier step would stay gray.
        /// </summary>
        public void PopulateData(ECToolTransitData IN_pTransitParam, int IN_iTransitStepNum)
        {
            Dictionary<string, string[]> pDicTargetPage = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];

            m_pTranParam = IN_pTransitParam;
            m_iTransitStepIdx = IN_iTransitStepNum;

            // 初期色設定
            ChangeFontColorBlack();

            // 工程番号
            // 工程番号表示位置修正
            if (m_hMultiLanguage.m_iCurrentLanguage == 9)
            {
                // Same number placement by language index as in BlankData.
                TransitStepNumber.Text = IN_iTransitStepNum + string.Format(pDicTargetPage["0041"][m_hMultiLanguage.m_iCurrentLanguage]); //"步";
            }
            else
            {
                TransitStepNumber.Text = string.Format(pDicTargetPage["0041"][m_hMultiLanguage.m_iCurrentLanguage] + IN_iTransitStepNum); //"STEP";
            }

            // 工程ON/OFF
            if (CSVManager.TextConvertONOFF(m_pTranParam.m_bTransitStepCtrl).Equals("オン"))
            {
                // Each flag is turned into text by CSVManager.TextConvertONOFF; only a result
                // equal to "オン" selects the "0031" string, and any other result selects "0030".
                // The graying checks further down test the flags directly instead.
                TransitStepOnOff.Text = pDicTargetPage["0031"][m_hMultiLanguage.m_iCurrentLanguage]; // オン
            }
            else
            {
                TransitStepOnOff.Text = pDicTargetPage["0030"][m_hMultiLanguage.m_iCurrentLanguage]; // オフ
            }

            // ソフトスタート
            if (CSVManager.TextConvertONOFF(m_pTranParam.m_bTransitSoftStart).Equals("オン"))
            {
                TranSoftStartValue.Text = ("：" + pDicTargetPage["0031"][m_hMultiLanguage.m_iCurrentLanguage]); //オン
            }
            else
            {
                TranSoftStartValue.Text = ("：" + pDicTargetPage["0030"][m_hMultiLanguage.m_iCurrentLanguage]); //オフ
            }

            TranSoftStartTimeValue.Text = "：" + m_pTranParam.m_dTransitSoftStartTM.ToString(); // ::

            // モータ回転方向
            if (m_pTranParam.m_uTransitMotorDirection == 0)
            {
                // Direction 0 selects "0034" and 1 selects "0035"; any other value writes nothing,
                // so the control keeps whatever text it held before.
                TranMotorDirectionValue.Text = "：" + pDicTargetPage["0034"][m_hMultiLanguage.m_iCurrentLanguage]; // リバース
            }
            else if (m_pTranParam.m_uTransitMotorDirection == 1)
            {
                TranMotorDirectionValue.Text = "：" + pDicTargetPage["0035"][m_hMultiLanguage.m_iCurrentLanguage]; // フォワード
            }

            // 回転速度
            TranSpeedValue.Text = "：" + m_pTranParam.m_uTransitSpeed.ToString();

            // Slow Down Ctrl
            if (CSVManager.TextConvertONOFF(m_pTranParam.m_bTransitSlowDownCtrl).Equals("オン"))
            {
                TranSlowDownCtrlValue.Text = ("：" + pDicTargetPage["0031"][m_hMultiLanguage.m_iCurrentLanguage]); //オン
            }
            else
            {
                TranSlowDownCtrlValue.Text = ("：" + pDicTargetPage["0030"][m_hMultiLanguage.m_iCurrentLanguage]); //オフ
            }

            TranSlowDownStartTrqValue.Text = ("：" + m_pTranParam.m_dTransitSlowDownStartTRQ.ToString());


            // The soft start time was still written above; it is only grayed when soft start is
            // off, so the number stays readable as a setting not in use.
            if (m_pTranParam.m_bTransitSoftStart == false)
            {
                //ソフトスタート時間
                TranSoftStartTime.Foreground = m_BrushGray; // ソフトスタート時間
                TranSoftStartTimeValue.Foreground = m_BrushGray; // ::
            }

            if (m_pTranParam.m_bTransitSlowDownCtrl == false)
            {
                //Slow Down開始
                TranSlowDownStartTrq.Foreground = m_BrushGray; // Slow Down開始
                TranSlowDownStartTrqValue.Foreground = m_BrushGray; // ::
            }


            // 工程完了条件
            switch (m_pTranParam.m_uTransitCompletionCondition)
            {
                // トルク規定
                case 0:
                    // Each condition keeps its own threshold row black and grays the other two:
                    // condition 0 (torque) grays direction and time, 1 grays torque and time, and
                    // 2 grays torque and direction.
                    TranDoneValue.Text = "：" + pDicTargetPage["0036"][m_hMultiLanguage.m_iCurrentLanguage]; //トルク規定
                    TranDirectionThreshold.Foreground = m_BrushGray; // ツール方向角
                    TranDirectionThresholdValue.Foreground = m_BrushGray; // ::
                    TranTimeThreshold.Foreground = m_BrushGray; // タイム
                    TranTimeThresholdValue.Foreground = m_BrushGray; // ::
                    break;
                // 方向角規定
                case 1:
                    TranDoneValue.Text = "：" + pDicTargetPage["0037"][m_hMultiLanguage.m_iCurrentLanguage]; //ツール方向角
                    TranTorqueThreshold.Foreground = m_BrushGray; // トルク
                    TranTorqueThresholdValue.Foreground = m_BrushGray; //::
                    TranTimeThreshold.Foreground = m_BrushGray; // タイム
                    TranTimeThresholdValue.Foreground = m_BrushGray; // ::
                        break;
                // タイム規定
                case 2:
                    TranDoneValue.Text = "：" + pDicTargetPage["0038"][m_hMultiLanguage.m_iCurrentLanguage]; //タイム
                    TranTorqueThreshold.Foreground = m_BrushGray; // トルク
                    TranTorqueThresholdValue.Foreground = m_BrushGray; // ::
                    TranDirectionThreshold.Foreground = m_BrushGray; // ツール方向角
                    TranDirectionThresholdValue.Foreground = m_BrushGray; // ::
                    break;

                // Any other condition value leaves the done text unchanged and grays no threshold
                // row.
                default:
                    break;
            }
            // All three thresholds are written whatever the condition, so gray rows still show
            // their stored numbers.
            TranTorqueThresholdValue.Text = "：" + m_pTranParam.m_dTransitTRQthreshold.ToString();
            TranDirectionThresholdValue.Text = "：" + m_pTranParam.m_dTransitAGLThreshold.ToString();
            TranTimeThresholdValue.Text = "：" + m_pTranParam.m_dTransitTMthreshold.ToString();

            // 第3、第2工程でツールが停止
            if (CSVManager.TextConvertONOFF(m_pTranParam.m_bTransitTRQupperErr).Equals("オン"))
            {
                // The six error on/off texts are written without the colon prefix, while their
                // limit values get it.
                TranTorqueUpperErrValue.Text = pDicTargetPage["0031"][m_hMultiLanguage.m_iCurrentLanguage]; //オン
            }
            else
            {
                TranTorqueUpperErrValue.Text = pDicTargetPage["0030"][m_hMultiLanguage.m_iCurrentLanguage]; //オフ
            }
            TranTorqueUpperValue.Text = "：" + m_pTranParam.m_dTransitTRQupper.ToString();

            if (CSVManager.TextConvertONOFF(m_pTranParam.m_bTransitTRQlowerErr).Equals("オン"))
            {
                TranTorqueLowerErrValue.Text = pDicTargetPage["0031"][m_hMultiLanguage.m_iCurrentLanguage]; //オン
            }
            else
            {
                TranTorqueLowerErrValue.Text = pDicTargetPage["0030"][m_hMultiLanguage.m_iCurrentLanguage]; //オフ
            }
            TranTorqueLowerValue.Text = "：" + m_pTranParam.m_dTransitTRQlower.ToString();

            if (CSVManager.TextConvertONOFF(m_pTranParam.m_bTransitAGLupperErr).Equals("オン"))
            {
                TranAngleUpperErrValue.Text = pDicTargetPage["0031"][m_hMultiLanguage.m_iCurrentLanguage]; //オン
            }
            else
            {
                TranAngleUpperErrValue.Text = pDicTargetPage["0030"][m_hMultiLanguage.m_iCurrentLanguage]; //オフ
            }
            TranDirectionTrqUpperValue.Text = "：" + m_pTranParam.m_dTransitAGLupper.ToString();

            if (CSVManager.TextConvertONOFF(m_pTranParam.m_bTransitAGLlowerErr).Equals("オン"))
            {
                TranAngleLoewrErrValue.Text = pDicTargetPage["0031"][m_hMultiLanguage.m_iCurrentLanguage]; //オン
            }
            else
            {
                TranAngleLoewrErrValue.Text = pDicTargetPage["0030"][m_hMultiLanguage.m_iCurrentLanguage]; //オフ
            }
            TranDirectionTrqLowerValue.Text = "：" + m_pTranParam.m_dTransitAGLlower.ToString();

            if (CSVManager.TextConvertONOFF(m_pTranParam.m_bTransitTMupperErr).Equals("オン"))
            {
                TranTimeUpperErrValue.Text = pDicTargetPage["0031"][m_hMultiLanguage.m_iCurrentLanguage]; //オン
            }
            else
            {
                TranTimeUpperErrValue.Text = pDicTargetPage["0030"][m_hMultiLanguage.m_iCurrentLanguage]; //オフ
            }
            TranTimeThresholdUpperValue.Text = "：" + m_pTranParam.m_dTransitTMupper.ToString();

            if (CSVManager.TextConvertONOFF(m_pTranParam.m_bTransitTMlowerErr).Equals("オン"))
            {
                TranTimeLowerErrValue.Text = pDicTargetPage["0031"][m_hMultiLanguage.m_iCurrentLanguage]; //オン
            }
            else
            {
                TranTimeLowerErrValue.Text = pDicTargetPage["0030"][m_hMultiLanguage.m_iCurrentLanguage]; //オフ
            }
            TranTimeThresholdLowerValue.Text = "：" + m_pTranParam.m_dTransitTMlower.ToString();

            // Only the limit values are grayed when their error check is off; their labels stay
            // black. For example, with the torque upper check off and the lower check on,
            // TranTorqueUpperValue is gray and TranTorqueLowerValue is black.
            if (m_pTranParam.m_bTransitTRQupperErr == false)
            {
                // エラー条件 3番目の工程　トルク上限
                TranTorqueUpperValue.Foreground = m_BrushGray;
            }

            if (m_pTranParam.m_bTransitTRQlowerErr == false)
            {
                // エラー条件 2番目の工程　トルク下限
                TranTorqueLowerValue.Foreground = m_BrushGray;
            }

            if (m_pTranParam.m_bTransitAGLupperErr == false)
            {
                //エラー条件 3番目の工程　角度上限
                TranDirectionTrqUpperValue.Foreground = m_BrushGray;
            }

            if (m_pTranParam.m_bTransitAGLlowerErr == false)
            {
                // エラー条件 2番目の工程　角度下限
                TranDirectionTrqLowerValue.Foreground = m_BrushGray;
            }

            if (m_pTranParam.m_bTransitTMupperErr == false)
            {
                // エラー条件 3番目の工程　タイム上限
                TranTimeThresholdUpperValue.Foreground = m_BrushGray;
            }

            if (m_pTranParam.m_bTransitTMlowerErr == false)
            {
                // エラー条件 2番目の工程　タイム下限
                TranTimeThresholdLowerValue.Foreground = m_BrushGray;
            }

            // 次工程への移行
            if (m_pTranParam.m_uTransitStepSwitching == 0)
            {
                // Switching mode 0 selects "0032" and 1 selects "0033"; any other value leaves the
                // previous text in place.
                TranStepSwitchingValue.Text = pDicTargetPage["0032"][m_hMultiLanguage.m_iCurrentLanguage]; // 次工程へ行く
            }
            else if (m_pTranParam.m_uTransitStepSwitching == 1)
            {
                TranStepSwitchingValue.Text = pDicTargetPage["0033"][m_hMultiLanguage.m_iCurrentLanguage]; // 前工程へ戻る
            }

            // ステップの一時停止
            if (CSVManager.TextConvertONOFF(m_pTranParam.m_bTransitStepWait).Equals("オン"))
            {
                TranStepWaitValue.Text = pDicTargetPage["0031"][m_hMultiLanguage.m_iCurrentLanguage]; //オン
            }
            else
            {
                TranStepWaitValue.Text = pDicTargetPage["0030"][m_hMultiLanguage.m_iCurrentLanguage]; //オフ
            }
            if (m_pTranParam.m_uTransitWait == 0)
            {
                // Wait mode 0 selects "0039" and 1 selects "0040"; any other value leaves the
                // previous text. The wait time below is written in every case.
                TranWaitValue.Text = "：" + pDicTargetPage["0039"][m_hMultiLanguage.m_iCurrentLanguage]; //=先に検出される条件へ
            }
            else if (m_pTranParam.m_uTransitWait == 1)
            {
                TranWaitValue.Text = "：" + pDicTargetPage["0040"][m_hMultiLanguage.m_iCurrentLanguage]; //=時間で
            }
            TranWaitTimeValue.Text= "：" + m_pTranParam.m_dTransitWaitTM.ToString();

            // With step wait off, the whole wait group is grayed: label, mode, time label and time
            // value.
            if (m_pTranParam.m_bTransitStepWait == false)
            {
                // ステップの一時停止
                TranWait.Foreground = m_BrushGray; // ステップの一時停止
                TranWaitValue.Foreground = m_BrushGray; //   ＝先に検出される条件へ
                TranWaitTime.Foreground = m_BrushGray; // 時間で
                TranWaitTimeValue.Foreground = m_BrushGray; //    ::
            }
            else
            {
                // With step wait on, mode 0 grays only the wait time row, while mode 1 or any
                // other value leaves all four wait rows black.
                if (m_pTranParam.m_uTransitWait == 0)
                {
                    //時間で
                    TranWaitTime.Foreground = m_BrushGray; //時間で
                    TranWaitTimeValue.Foreground = m_BrushGray; //   ::
                }
            }

        }
    }
}
