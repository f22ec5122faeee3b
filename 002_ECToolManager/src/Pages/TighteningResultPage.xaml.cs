/*
 * Shows one tightening result: the common integration-angle and time limits with their error
 * flags, plus up to six per-step panels. The constructor pulls the static label texts and button
 * captions from this page's entry in the language dictionary, registers the six
 * TransitTighteningResultPage children in step order and blanks them. PopulateData later fills in
 * the values on the UI dispatcher. It resets label colors, writes the limits and flags, replaces
 * with a dash each limit whose flag is false, and then populates or blanks each step panel.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.Graphics.Imaging;
using Windows.UI.Xaml.Printing;

using Windows.Storage;
using Windows.Storage.AccessCache;
using Windows.Foundation.Metadata;
using Windows.UI;
using Windows.UI.Xaml.Shapes;
using ECToolManager.Codes;
using ECToolLibrary;
using System.Linq;

namespace ECToolManager.Pages
{
    public sealed partial class TighteningResultPage : Page
    {
        /// <summary>
        /// Step panels in display order. Index i is step i + 1, and PopulateData relies on this to
        /// match m_listTransitData[i].
        /// </summary>
        List<TransitTighteningResultPage> m_pTransitPageList = new List<TransitTighteningResultPage>();
        Brush m_BrushGray = new SolidColorBrush(Colors.LightGray);
        Brush m_BrushBlack = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Source of localized text: m_dicPages maps a page key to entry IDs, each holding one
        /// string per language, indexed by m_iCurrentLanguage.
        /// </summary>
        MultiLanguageSupporter m_hMultiLanguage = MultiLanguageSupporter.GetInstance();

        public TighteningResultPage()
        {
            InitializeComponent();

            // The page key is the third dot-separated part of the type's full name, e.g.
            // ECToolManager.Pages.TighteningResultPage gives TighteningResultPage; placing the
            // class at a different namespace depth would change the index needed.
            m_hMultiLanguage.ApplyLangData_Page(this.ToString().Split('.')[2], this);

            // Added in order so that a list index equals the step number minus one.
            m_pTransitPageList.Add(TransitStep1);
            m_pTransitPageList.Add(TransitStep2);
            m_pTransitPageList.Add(TransitStep3);
            m_pTransitPageList.Add(TransitStep4);
            m_pTransitPageList.Add(TransitStep5);
            m_pTransitPageList.Add(TransitStep6);
            // Blank panels are numbered 1 to 6, so the page shows empty steps until data arrives.
            for (int i = 0; i < m_pTransitPageList.Count; i++)
                m_pTransitPageList[i].BlankData(i + 1);

            // Entries 0000 to 0009 label the fixed texts; 0010 to 0016 become button captions
            // through DataContext.
            Dictionary<string, string[]> dicOperationTabData = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];
            txtCmnTrqThresholdValue.Text = dicOperationTabData["0000"][m_hMultiLanguage.m_iCurrentLanguage];
            txtErrCondition.Text = dicOperationTabData["0001"][m_hMultiLanguage.m_iCurrentLanguage];
            lblCmnAglUppErr.Text = dicOperationTabData["0002"][m_hMultiLanguage.m_iCurrentLanguage];
            lblCmnAglUpp.Text = dicOperationTabData["0003"][m_hMultiLanguage.m_iCurrentLanguage];
            lblCmnAglLowErr.Text = dicOperationTabData["0004"][m_hMultiLanguage.m_iCurrentLanguage];
            lblCmnAglLow.Text = dicOperationTabData["0005"][m_hMultiLanguage.m_iCurrentLanguage];
            lblCmnTmUppErr.Text = dicOperationTabData["0006"][m_hMultiLanguage.m_iCurrentLanguage];
            lblCmnTmUpp.Text = dicOperationTabData["0007"][m_hMultiLanguage.m_iCurrentLanguage];
            lblCmnTmLowErr.Text = dicOperationTabData["0008"][m_hMultiLanguage.m_iCurrentLanguage];
            lblCmnTmLow.Text = dicOperationTabData["0009"][m_hMultiLanguage.m_iCurrentLanguage];
            // An anonymous object serves as the binding source, so the XAML binds to these
            // m_strBtn names. Its values are set once here and carry no change notification.
            this.DataContext = new
            {
                m_strBtn001 = dicOperationTabData["0010"][m_hMultiLanguage.m_iCurrentLanguage],
                m_strBtn002 = dicOperationTabData["0011"][m_hMultiLanguage.m_iCurrentLanguage],
                m_strBtn003 = dicOperationTabData["0012"][m_hMultiLanguage.m_iCurrentLanguage],
                m_strBtn004 = dicOperationTabData["0013"][m_hMultiLanguage.m_iCurrentLanguage],
                m_strBtn005 = dicOperationTabData["0014"][m_hMultiLanguage.m_iCurrentLanguage],
                m_strBtn006 = dicOperationTabData["0015"][m_hMultiLanguage.m_iCurrentLanguage],
                m_strBtn007 = dicOperationTabData["0016"][m_hMultiLanguage.m_iCurrentLanguage]
            };
        }

        //##############################
        // グラフの全ラベルを黒色にする
        //##############################
        public void ChangeFontColorBlack()
        {
            // Only the four limit labels and their values are reset; the error-flag labels and the
            // threshold value keep their current brush.
            lblCmnAglUpp.Foreground = m_BrushBlack;
            lblCmnAglUppValue.Foreground = m_BrushBlack;
            lblCmnAglLow.Foreground = m_BrushBlack;
            lblCmnAglLowValue.Foreground = m_BrushBlack;
            lblCmnTmUpp.Foreground = m_BrushBlack;
            lblCmnTmUppValue.Foreground = m_BrushBlack;
            lblCmnTmLow.Foreground = m_BrushBlack;
            lblCmnTmLowValue.Foreground = m_BrushBlack;
        }

        /// <summary>
        /// Declared async void, so callers can't await completion; the labels change only when the
        /// queued delegate runs on the dispatcher.
        /// </summary>
        public async void PopulateData(ECToolTighteningData IN_pData)
        {
            // UI操作はUIスレッドで実行する
            await base.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
            () => {

                // Colors are reset first so each result starts from black limit labels.
                ChangeFontColorBlack();

                // Looked up on each call, so the flag texts use the language that is current when
                // the data arrives.
                Dictionary<string, string[]> dicOperationTabData = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];

                lblCmnTrqThresholdValue.Text = IN_pData.m_dStepCmnIntegAGLtrqThreshold.ToString();

                // The converted text is compared with the literal オン. On a match the label takes
                // entry 0018, otherwise entry 0017, so the shown wording comes from the language
                // data. The same pattern repeats for the other three flags.
                lblCmnAglUppErrValue.Text = CSVManager.TextConvertONOFF(IN_pData.m_bStepCmnIntegAGLupperErr);
                if (lblCmnAglUppErrValue.Text.Equals("オン"))
                    lblCmnAglUppErrValue.Text = dicOperationTabData["0018"][m_hMultiLanguage.m_iCurrentLanguage];
                else
                    lblCmnAglUppErrValue.Text = dicOperationTabData["0017"][m_hMultiLanguage.m_iCurrentLanguage];

                // This may be replaced by a dash below when the matching flag is false.
                lblCmnAglUppValue.Text = IN_pData.m_dStepCmnIntegAGLupper.ToString();

                lblCmnAglLowErrValue.Text = CSVManager.TextConvertONOFF(IN_pData.m_bStepCmnIntegAGLloewrErr);
                if (lblCmnAglLowErrValue.Text.Equals("オン"))
                    lblCmnAglLowErrValue.Text = dicOperationTabData["0018"][m_hMultiLanguage.m_iCurrentLanguage];
                else
                    lblCmnAglLowErrValue.Text = dicOperationTabData["0017"][m_hMultiLanguage.m_iCurrentLanguage];

                lblCmnAglLowValue.Text = IN_pData.m_dStepCmnIntegAGLlower.ToString();

                lblCmnTmUppErrValue.Text = CSVManager.TextConvertONOFF(IN_pData.m_bStepCmnIntegTMupperErr);
                if (lblCmnTmUppErrValue.Text.Equals("オン"))
                    lblCmnTmUppErrValue.Text = dicOperationTabData["0018"][m_hMultiLanguage.m_iCurrentLanguage];
                else
                    lblCmnTmUppErrValue.Text = dicOperationTabData["0017"][m_hMultiLanguage.m_iCurrentLanguage];

                lblCmnTmUppValue.Text = IN_pData.m_dStepCmnIntegTMupper.ToString();

                lblCmnTmLowErrValue.Text = CSVManager.TextConvertONOFF(IN_pData.m_bStepCmnIntegTMlowerErr);
                if (lblCmnTmLowErrValue.Text.Equals("オン"))
                    lblCmnTmLowErrValue.Text = dicOperationTabData["0018"][m_hMultiLanguage.m_iCurrentLanguage];
                else
                    lblCmnTmLowErrValue.Text = dicOperationTabData["0017"][m_hMultiLanguage.m_iCurrentLanguage];

                lblCmnTmLowValue.Text = IN_pData.m_dStepCmnIntegTMlower.ToString();

                // These run after all values are written, so a false flag always wins. For
                // example, m_bStepCmnIntegTMlowerErr false shows ― instead of
                // m_dStepCmnIntegTMlower.
                if (IN_pData.m_bStepCmnIntegAGLupperErr == false)
                    lblCmnAglUppValue.Text = "―";

                if (IN_pData.m_bStepCmnIntegAGLloewrErr == false)
                    lblCmnAglLowValue.Text = "―";

                if (IN_pData.m_bStepCmnIntegTMupperErr == false)
                    lblCmnTmUppValue.Text = "―";

                if (IN_pData.m_bStepCmnIntegTMlowerErr == false)
                    lblCmnTmLowValue.Text = "―";

                //##############################
                // ステップ１～６
                //##############################
                for (int i = 0; i < 6; i++)
                {
                    // Steps beyond the data count are blanked. A result with four transit entries
                    // fills steps 1 to 4 and clears 5 and 6, and entries past the sixth are not
                    // shown.
                    if (i < IN_pData.m_listTransitData.Count)
                        m_pTransitPageList[i].PopulateData(IN_pData.m_listTransitData[i], i + 1);
                    else
                        m_pTransitPageList[i].BlankData(i + 1);
                }
            });
        }
    }
}
