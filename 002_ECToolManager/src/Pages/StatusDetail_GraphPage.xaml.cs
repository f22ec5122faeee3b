/*
 * Hosts a status chart inside chartFrame and keeps a show-count text box in step with it. Loading
 * the page navigates the frame to StatusChartPage. Once that navigation completes, the stored job
 * list is replayed into the chart. The two PopulateData overloads store the latest job list, and
 * optionally the selected job, then forward them to the chart if it already exists. Both toggle
 * buttons switch the chart between Job and Sequence mode. The count box and the equal button pass
 * a count, capped at 50, to the chart.
 */
using ECToolLibrary;
using System;
using System.Collections.Generic;
using Windows.ApplicationModel;
using Windows.System;
using Windows.System.Threading.Core;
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
    public sealed partial class StatusDetail_GraphPage : Page
    {  

        /// <summary>
        /// Last job list passed to either PopulateData overload. Its Count seeds the count box and
        /// the chart after the frame finishes navigating.
        /// </summary>
        private List<lvJobData> m_Device;
        /// <summary>
        /// Set only by the two-argument overload. The async overload reuses whatever selection was
        /// stored last.
        /// </summary>
        private lvJobData m_SelectJob;
        private MultiLanguageSupporter m_hMultiLanguage = null;

        public StatusDetail_GraphPage()
        {
            this.InitializeComponent();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
            Loaded += OnFormLoaded;
            Unloaded += OnFormUnloaded;
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        #region [ Event ]
        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
           
            // Until this navigation completes, chartFrame.Content is null, so the populate and
            // count handlers return early without drawing.
            chartFrame.Navigate(typeof(StatusChartPage));
        }

        private void OnFormUnloaded(object sender, RoutedEventArgs e)
        {
            // Any exception from unregistering is swallowed so that unloading the page never
            // throws from here.
            try
            {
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

        /// <summary>
        /// Shared by both toggle buttons, with the sender deciding the mode. Both toggles are set
        /// explicitly, so exactly one stays checked even if the user clicks the already checked
        /// one. Job mode shows the count label, box and counter, and Sequence mode collapses them.
        /// </summary>
        private void btnShowSequence_Click(object sender, RoutedEventArgs e)
        {
            Visibility nVisible;
            ECToolStatusChartType iType = ECToolStatusChartType.None;

            if (sender == this.toggleShowJob)
            {
                this.toggleShowSequence.IsChecked = false;
                this.toggleShowJob.IsChecked = true;
                nVisible = Visibility.Visible;
                iType = ECToolStatusChartType.Job;
            }
            else
            {
                this.toggleShowSequence.IsChecked = true;
                this.toggleShowJob.IsChecked = false;
                nVisible = Visibility.Collapsed;
                iType = ECToolStatusChartType.Sequence;
            }
            this.lblLabel_ShowCount.Visibility = nVisible;
            this.txtShowCount.Visibility = nVisible;
            this.lblCount.Visibility = nVisible;
            (this.chartFrame.Content as StatusChartPage).DispChart(iType);
        }
        #endregion

        public async void PopulateData(List<lvJobData> IN_pData)
        {
            this.m_Device = IN_pData;

            // An empty list leaves the previous count text unchanged.
            if (this.m_Device.Count != 0)
            {
                this.txtShowCount.Text = this.m_Device.Count.ToString();
            }

            if (chartFrame.Content == null)
            {
                return;
            }

            // (설명)차트 페이지를 표시한다
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                (this.chartFrame.Content as StatusChartPage).DispChart(IN_pData, this.m_SelectJob);
            });
            
        }

        /// <summary>
        /// Synchronous variant that also stores the selected job. The count box is refreshed only
        /// when nothing is selected. For example, 12 jobs with no selection shows "12", while with
        /// a selection the box keeps its old value.
        /// </summary>
        public void PopulateData(List<lvJobData> IN_pData, lvJobData IN_pSelectorJob)
        {
            this.m_Device = IN_pData;
            this.m_SelectJob = IN_pSelectorJob;

            if (this.m_Device.Count != 0 && IN_pSelectorJob == null)
            {
                this.txtShowCount.Text = this.m_Device.Count.ToString();
            }

            if (chartFrame.Content == null)
            {
                return;
            }
            (this.chartFrame.Content as StatusChartPage).DispChart(this.m_Device, this.m_SelectJob);

        }

        /// <summary>
        /// Runs once the chart page exists. It first sizes the chart to the stored job count with
        /// the flag false, then replays the stored list, so data that arrived before the chart
        /// loaded still gets drawn.
        /// </summary>
        private void chartFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // 화면을 로딩하여 처리
            (this.chartFrame.Content as StatusChartPage).DispChart(this.m_Device.Count, false);
            this.PopulateData(this.m_Device);
        }

        private void txtShowCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            int nCount = 0;
            // Empty or non-numeric text is ignored. A negative number passes through unchanged
            // because only the upper bound is checked.
            bool isNumber = Int32.TryParse(this.txtShowCount.Text, out nCount);
            if (!isNumber) { return; }

            if (chartFrame.Content == null)
            {
                return;
            }

            // Typing 75 rewrites the box to "50", and the chart receives 50, so the box always
            // shows the value actually used.
            if (nCount > 50)
            {
                nCount = 50;
                this.txtShowCount.Text = "50";
            }            

            (this.chartFrame.Content as StatusChartPage).DispChart(nCount, true);
        }

        private void chartFrame_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clicking into the chart hands keyboard focus back to the count box.
            this.txtShowCount.Focus(FocusState.Pointer);
        }

        /// <summary>
        /// Uses the same parsing and the same 50 cap as the count box, but passes the count to
        /// bEqualSet instead of DispChart.
        /// </summary>
        private void btnEqual_Click(object sender, RoutedEventArgs e)
        {
            int nCount = 0;
            bool isNumber = Int32.TryParse(this.txtShowCount.Text, out nCount);
            if (!isNumber) { return; }

            if (chartFrame.Content == null)
            {
                return;
            }

            if (nCount > 50)
            {
                nCount = 50;
                this.txtShowCount.Text = "50";
            }

            (this.chartFrame.Content as StatusChartPage).bEqualSet(nCount, true);
        }
    }
}
