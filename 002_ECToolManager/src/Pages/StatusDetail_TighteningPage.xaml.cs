/*
 * Shows the summary of one tightening result and forwards the full result to a
 * TighteningResultPage hosted in TransitFrame. Loading the page navigates that frame.
 * PopulateTighteningData fills the labels on the UI thread and stores the data. If the result page
 * finishes loading only after data has arrived, TransitFrame_Navigated replays the stored data
 * into it.
 */
using System;
using System.Collections.Generic;
using Windows.ApplicationModel;
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
// 빈 페이지 항목 템플릿에 대한 설명은 https://go.microsoft.com/fwlink/?LinkId=234238에 나와 있습니다.

namespace ECToolManager.Pages
{
    /// <summary>
    /// 자체적으로 사용하거나 프레임 내에서 탐색할 수 있는 빈 페이지입니다.
    /// </summary>
    public sealed partial class StatusDetail_TighteningPage : Page
    {
        ECToolLibrary.MultiLanguageSupporter m_hMultiLanguage = null;
        /// <summary>
        /// Latest tightening result, kept so it can be replayed into the result page once
        /// TransitFrame finishes navigating.
        /// </summary>
        Codes.ECToolTighteningData m_pData = null;

        public StatusDetail_TighteningPage()
        {
            this.InitializeComponent();
            m_hMultiLanguage = ECToolLibrary.MultiLanguageSupporter.GetInstance();
            Loaded += OnFormLoaded;
            Unloaded += OnFormUnloaded;
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        #region [ Event ]
        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            // Until this navigation completes, TransitFrame.Content is not a TighteningResultPage,
            // and the populate method skips forwarding.
            TransitFrame.Navigate(typeof(Pages.TighteningResultPage));
        }

        private void OnFormUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from unregistering is swallowed so that unloading never throws
                // from here.
                UnregisterEvent();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// このページが登録するイベントは無い
        /// </summary>
        private void UnregisterEvent()
        {
        }
        #endregion

        // 상태창에서 툴 스테이터스 결과
        public async void PopulateTighteningData(Codes.ECToolTighteningData IN_pData)
        {
            // The work is marshalled to the UI thread because the method updates labels and may be
            // called from another thread.
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // Takes the third dot-separated part of the type name as the message table key.
                // For example, "ECToolManager.Pages.StatusDetail_TighteningPage" yields
                // "StatusDetail_TighteningPage".
                Dictionary<string, string[]> hMessage = m_hMultiLanguage.m_dicPages[this.ToString().Split('.')[2]];

                this.m_pData = IN_pData;
                this.lblTighteningID.Text = IN_pData.m_uTighteningID.ToString();

                this.lblJobID.Text = IN_pData.m_uJobID.ToString();
                this.lblJobDescription.Text = IN_pData.m_strJobDescription.ToString();
                // A final status of 0 shows message "0002" in green, and any other value shows
                // "0003" in red. In both cases the text comes from the column at the current
                // language index.
                if (IN_pData.m_uFinalStatusResult == 0)
                {
                    this.lblFinalResultCode.Text = hMessage["0002"][m_hMultiLanguage.m_iCurrentLanguage];
                    this.lblFinalResultCode.Foreground = new SolidColorBrush(Windows.UI.Colors.Green);
                }
                else
                {
                    this.lblFinalResultCode.Text = hMessage["0003"][m_hMultiLanguage.m_iCurrentLanguage];
                    this.lblFinalResultCode.Foreground = new SolidColorBrush(Windows.UI.Colors.Red);
                }
                this.lblFinalTorqueValue.Text = IN_pData.m_dFinalStatusTorque.ToString();
                this.lblFinalAngleValue.Text = IN_pData.m_dFinalStatusAngle.ToString();
                this.lblResultAllTime.Text = IN_pData.m_dFinalStatusAllTM.ToString();

                // The data is forwarded only when the result page has already loaded. Otherwise
                // TransitFrame_Navigated delivers it later.
                if (TransitFrame.Content is Pages.TighteningResultPage)
                {
                    (TransitFrame.Content as Pages.TighteningResultPage).PopulateData(IN_pData);
                }
            });
        }

        private void TransitFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // Nothing is replayed if no data has arrived yet.
            if (this.m_pData != null)
            {
                (TransitFrame.Content as Pages.TighteningResultPage).PopulateData(this.m_pData);
            }
        }


    }
}
