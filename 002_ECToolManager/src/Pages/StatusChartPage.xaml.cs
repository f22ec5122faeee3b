/*
 * Draws a torque status chart for a window of jobs on a XAML grid. Each job gets a column with a
 * green dot for its final torque and, when its last-step target has completed, a blue target dot
 * and a salmon lower-to-upper limit bar. DispChart picks the jobs through GetTargetList, fills the
 * chart manager's three series and derives the torque range; createChart then clears ChartGrid and
 * draws gridlines, columns and marks from the same job selection. The drawing methods share layout
 * state through fields: drawHorizontalLine must run before the plotting methods, which read
 * tblkVal, chartValRange and dHeightPerData, and drawVerticalLine sets the column spacing. Two
 * views exist, a full view from zero (bEqual) and a zoomed window that Ctrl+wheel sets and the
 * scroll viewer pans, both held in dDrawMinMax.
 */
using ECToolLibrary;
using ECToolManager.Codes;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;

namespace ECToolManager.Pages
{
    public sealed partial class StatusChartPage : Page
    {
        /// <summary>
        /// Holds the target, last and limit series that DispChart rebuilds, and converts the
        /// computed torque bounds through ChangeMinMax; createLimitTorqueChart reads the limit
        /// series back by index.
        /// </summary>
        public TorqueStatusChartManager m_hChartManager;

        /// <summary>
        /// Job list and selected job, set together by DispChart(list, job); every selection in
        /// GetTargetList is made relative to the selected job.
        /// </summary>
        private List<lvJobData> m_JobList;
        private lvJobData m_SelectJob;

        private MultiLanguageSupporter m_hMultiLanguage = null;

        private bool m_bTrace = false;

        /// <summary>
        /// Chooses where the window size comes from and how jobs are picked: Job uses m_iJobCounter
        /// and a window around the selection, Sequence uses the selected job's progress counter
        /// total and its sequence members.
        /// </summary>
        private ECToolStatusChartType t_chartType;

        /// <summary>
        /// Number of jobs shown in Job mode, set by DispChart(jobCount, disp).
        /// </summary>
        private int m_iJobCounter;

        /// <summary>
        /// Plot height in pixels for the zoomed view; the full view draws in the 475-pixel height
        /// below it, and marginTop is added to every y.
        /// </summary>
        private double baseChartAreaHeight = 555;
        private double baseChartAreaHeightFromZero = 475;

        private double marginTop = 25;
        /// <summary>
        /// Visible torque range as [bottom, top]. DispChart copies the full range here in full
        /// view; the wheel and scroll handlers write zoomed ranges and redraw.
        /// </summary>
        private double[] dDrawMinMax = new double[2];
        private double[] dMomentMinMax = new double[2];
        /// <summary>
        /// Pixels per torque unit in the zoomed view, set by drawHorizontalLine as 555 / visible
        /// span; in full view the wheel handler overwrites it from the gridline scale before
        /// zooming.
        /// </summary>
        private double dHeightPerData;
        
        /// <summary>
        /// Value of the last axis label drawn, parsed back from its text.
        /// </summary>
        private double dDisPlayAtTopVal;

        /// <summary>
        /// True for the full view, which starts at zero and hides the scroll bar; false for a
        /// zoomed window whose frame is taller than the viewport so it can be scrolled.
        /// </summary>
        private bool bEqual = false;
        /// <summary>
        /// Torque span that the full view's 475 pixels cover, recomputed by the wheel handler;
        /// zooming out to a wider span returns to the full view, and the scroll handler measures
        /// offsets from it.
        /// </summary>
        private double dEqualDispRange = 475;
        /// <summary>
        /// Pixel offset the frame resize handler scrolls to; -1 means no scrolling, as set when
        /// returning to the full view.
        /// </summary>
        private double dScrollOffset = 0;

        /// <summary>
        /// Bounds returned by ChangeMinMax in DispChart; its top becomes the top of the view
        /// restored when zooming back out.
        /// </summary>
        private double[] dTorqueMinMax = new double[2];

        /// <summary>
        /// Value of the last labelled gridline; with chartValRange it gives the full-view scale,
        /// pixels per unit = (475 + marginTop - chartValRange) / tblkVal.
        /// </summary>
        private double tblkVal;
        /// <summary>
        /// Pixel gap between gridlines in the full view.
        /// </summary>
        private double horiDrawPerUnit;
        /// <summary>
        /// Column pitch and left inset computed by drawVerticalLine; every mark sits at marginX +
        /// widthYtoY * column + 110.
        /// </summary>
        private double widthYtoY;
        private double marginX;
        /// <summary>
        /// Y of the last gridline computed, read by the plotting methods to scale full-view marks.
        /// </summary>
        private double chartValRange;

        public StatusChartPage()
        {
            this.InitializeComponent();
            m_hChartManager = new TorqueStatusChartManager();
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
        }

        /// <summary>
        /// Every load resets the chart type to Job, replacing any type set earlier.
        /// </summary>
        private void OnFormLoaded(object Sender, RoutedEventArgs e)
        {
            t_chartType = ECToolStatusChartType.Job;
        }

        private void OnFormUnloaded(object Sender, RoutedEventArgs e)
        {
        }        

        /// <summary>
        /// Rebuilds the three series and the torque bounds for the current selection without
        /// drawing; callers that want a chart follow it with createChart, which picks the same jobs
        /// again and reads the limit series back by position. With no list, an empty list or no
        /// selected job it returns after clearing the series.
        /// </summary>
        public void DispChart()
        {
            m_hChartManager.m_listTargetTorque.Clear();
            m_hChartManager.m_listLastTorque.Clear();
            m_hChartManager.m_listLimitTorque.Clear();

            if (m_JobList == null || m_JobList.Count == 0 || m_SelectJob == null)
            {
                return;
            }

            // Both bounds start at 0, so the range always includes zero; each job with a completed
            // target can lower the minimum to its target, final or lower limit and raise the
            // maximum to its target, final or upper limit.
            double dMinTorque = 0.0;
            double dMaxTorque = 0.0;

            int i = 0;

            // Window size: the job counter in Job mode, or the selected job's progress counter
            // total in Sequence mode; createChart derives the same value, so both see the same job
            // list.
            uint uiCount = (uint)m_iJobCounter;

            if (t_chartType == ECToolStatusChartType.Sequence)
            {
                uiCount = m_SelectJob.Data.m_uProgressCounterTotal;
            }

            List<lvJobData> targetList = new List<lvJobData>();

            targetList = GetTargetList(uiCount);

            // Every job adds a final-torque point. Target and limit entries are added only when
            // the job has a last-step completion target, so those two series can be shorter than
            // the final-torque series, and createLimitTorqueChart counts only such jobs when
            // indexing.
            foreach (lvJobData data in targetList)
            {
                i++;
                m_hChartManager.m_listLastTorque.Add(new GraphStatusData(data.No.ToString(), data.Data.m_dFinalStatusTorque));
                ECToolTransitData comp = data.Data.getCompletionStsLastStepTarget();

                if (comp != null)
                {
                    // Completion status 0 gives real target and limit values that widen the
                    // bounds; any other status adds -1 placeholders that leave the bounds alone.
                    if (comp.getCompletionSts() == 0)
                    {
                        double trqTgt = comp.m_dTransitTRQthreshold;
                        double trqHigh = comp.m_dTransitTRQupper;
                        double trqLow = comp.m_dTransitTRQlower;

                        m_hChartManager.m_listTargetTorque.Add(new GraphStatusData(data.No.ToString(), trqTgt));
                        m_hChartManager.m_listLimitTorque.Add(new GraphBarData(data.No.ToString(), trqHigh, trqLow));

                        if (dMinTorque > trqTgt)
                        {
                            dMinTorque = trqTgt;
                        }
                        if (dMinTorque > data.Data.m_dFinalStatusTorque)
                        {
                            dMinTorque = data.Data.m_dFinalStatusTorque;
                        }
                        if (dMinTorque > trqLow)
                        {
                            dMinTorque = trqLow;
                        }
                        if (dMaxTorque < trqTgt)
                        {
                            dMaxTorque = trqTgt;
                        }
                        if (dMaxTorque < data.Data.m_dFinalStatusTorque)
                        {
                            dMaxTorque = data.Data.m_dFinalStatusTorque;
                        }
                        if (dMaxTorque < trqHigh)
                        {
                            dMaxTorque = trqHigh;
                        }
                    }
                    else
                    {
                        m_hChartManager.m_listTargetTorque.Add(new GraphStatusData(data.No.ToString(), -1));
                        m_hChartManager.m_listLimitTorque.Add(new GraphBarData(data.No.ToString(), -1, -1));
                    }
                }                
            }

            // Pads the range: spans over 20 grow by a twentieth on each side, smaller spans by 1.
            // The maximum uses the already lowered minimum, e.g. min 0, max 30 gives min -1.5 and
            // max 30 + 31.5 / 20 = 31.575; max 12 gives -1 and 13. Bounds at or beyond ±167772.15
            // are not moved.
            if (dMaxTorque - dMinTorque > 20)
            {
                dMinTorque -= ((dMaxTorque - dMinTorque) / 20);
                dMaxTorque += ((dMaxTorque - dMinTorque) / 20);
            }
            else
            {
                if (dMinTorque > -167772.15)
                {
                    dMinTorque -= 1;
                }

                if (dMaxTorque < 167772.15)
                {
                    dMaxTorque += 1;
                }
            }

            // The minimum starts at 0 and only moves down before this clamp, so the lower bound
            // passed on is always 0.
            if (dMinTorque < 0)
            {
                dMinTorque = 0;
            }

            // i counts the real entries above; the rest of the uiCount window is padded with
            // empty entries.
            if (i < uiCount)
            {
                for (; i < uiCount; i++)
                {
                    m_hChartManager.m_listTargetTorque.Add(new GraphStatusData("", null));
                    m_hChartManager.m_listLastTorque.Add(new GraphStatusData("", null));
                    m_hChartManager.m_listLimitTorque.Add(new GraphBarData("", null, null));
                }
            }

            // In full view the returned bounds become the visible range at once, while a zoomed
            // view keeps its own range until the next zoom or scroll.
            dTorqueMinMax = m_hChartManager.ChangeMinMax(0, dMinTorque, dMaxTorque);

            if (bEqual == true)
            {
                dDrawMinMax[0] = dTorqueMinMax[0];
                dDrawMinMax[1] = dTorqueMinMax[1];
            }
        }

        /// <summary>
        /// Stores the trace flag and rebuilds the series without drawing.
        /// </summary>
        public void DispChart(bool isTrace)
        {
            m_bTrace = isTrace;
            DispChart();
        }

        /// <summary>
        /// Switches the chart type, then rebuilds the series and redraws.
        /// </summary>
        public void DispChart(ECToolStatusChartType chartType)
        {
            t_chartType = chartType;
            DispChart();
            createChart();
        }

        /// <summary>
        /// Sets the Job-mode window size; with disp false only the counter changes, and the next
        /// rebuild picks it up.
        /// </summary>
        public void DispChart(int jobCount, bool disp)
        {
            m_iJobCounter = jobCount;
            if (disp == true)
            {
                DispChart();
                createChart();
            }
        }

        /// <summary>
        /// Entry point for new data: stores the list and the selection, rebuilds the series and
        /// draws.
        /// </summary>
        public void DispChart(List<lvJobData> data, lvJobData job)
        {
            m_JobList = data;
            m_SelectJob = job;
            DispChart();
            createChart();
        }

        /// <summary>
        /// Picks at most count jobs and returns them sorted by job number. Sequence mode takes jobs
        /// of the selected job's sequence; Job mode takes the first or last count jobs when the
        /// selection is at an end of the list, otherwise a window of numbers around the selection.
        /// Unchanged fields give the same list on every call, which DispChart and createChart rely
        /// on.
        /// </summary>
        private List<lvJobData> GetTargetList(uint count)
        {
            List<lvJobData> targetList = new List<lvJobData>();

            // The sequence range runs from its first job number to its last, e.g. selected No 12
            // with JobOrder 3 and TotalJobCount 5 covers Nos 10 to 14. Other jobs sharing the
            // selection's JobOrder are left out; the scan stops once count jobs are found.
            if (t_chartType == ECToolStatusChartType.Sequence)
            {
                for (int i = 0; i < m_JobList.Count; i++)
                {
                    if (m_JobList[i].No == m_SelectJob.No)
                    {
                        targetList.Add(m_JobList[i]);
                    }
                    else if (m_JobList[i].SequenceID == m_SelectJob.SequenceID
                        && m_JobList[i].No >= m_SelectJob.No - m_SelectJob.JobOrder + 1
                        && m_JobList[i].No <= m_SelectJob.No + m_SelectJob.TotalJobCount - m_SelectJob.JobOrder
                        && m_JobList[i].JobOrder != m_SelectJob.JobOrder )
                    {
                        targetList.Add(m_JobList[i]);
                    }
                    if (targetList.Count() >= count)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Selection at the front of the list, or no selection: the first count jobs in
                // list order, fewer if the list is shorter.
                if (m_SelectJob == null || m_SelectJob.No == m_JobList[0].No)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (m_JobList.Count <= i)
                        {
                            break;
                        }
                        targetList.Add(m_JobList[i]);
                    }
                }
                else if (m_SelectJob.No == m_JobList[m_JobList.Count - 1].No)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (m_JobList.Count <= i)
                        {
                            break;
                        }
                        targetList.Add(m_JobList[m_JobList.Count - (i + 1)]);
                    }
                }
                else
                {
                    // Otherwise the selection goes in first, then other jobs numbered within count
                    // / 2 of it (integer division, so count 10 around No 20 allows Nos 15 to 25),
                    // in list order until count is reached.
                    targetList.Add(m_SelectJob);

                    uint uiNext = count / 2;

                    // When the list holds fewer jobs than the window's top number, jobs numbered
                    // up to that top are also accepted in this same pass.
                    for (int i = 0; i < m_JobList.Count; i++)
                    {
                        if (m_JobList[i].No != m_SelectJob.No)
                        {
                            if (targetList.Count == count)
                            {
                                break;
                            }
                            else if (m_JobList[i].No >= m_SelectJob.No - uiNext
                                && m_JobList[i].No <= m_SelectJob.No + uiNext)
                            {
                                targetList.Add(m_JobList[i]);
                            }
                            else if (m_JobList.Count < m_SelectJob.No + uiNext
                                && m_JobList[i].No <= m_SelectJob.No + uiNext)
                            {
                                targetList.Add(m_JobList[i]);
                            }
                        }
                    }

                    // When the selected number is at most count / 2 the window below it is short,
                    // so the list is scanned backwards and jobs numbered above the window fill the
                    // remaining places.
                    if (m_SelectJob.No <= uiNext)
                    {
                        for (int i = m_JobList.Count - 1; i >= 0; i--)
                        {
                            if (m_JobList[i].No != m_SelectJob.No)
                            {
                                if (targetList.Count == count)
                                {
                                    break;
                                }
                                else if (m_JobList[i].No > m_SelectJob.No + uiNext)
                                {
                                    targetList.Add(m_JobList[i]);
                                }
                            }
                        }
                    }

                }
            }

            // Sorting by number gives left-to-right column order; any excess is removed from the
            // front, dropping the lowest numbers.
            targetList.Sort((a, b) => a.No.CompareTo(b.No));
            while (targetList.Count > count)
            {
                targetList.RemoveAt(0);
            }

            return targetList;
        }

        /// <summary>
        /// Clears ChartGrid and redraws from the current fields. Order matters: drawHorizontalLine
        /// sets the vertical scale and drawVerticalLine the column spacing that the three plotting
        /// methods read, and the limit series must come from a DispChart run on the same job list.
        /// </summary>
        public void createChart()
        {
            if (m_JobList == null || m_JobList.Count == 0)
            {
                return;
            }
            
            ChartGrid.Children.Clear();

            uint uiCount = (uint)m_iJobCounter;

            if (t_chartType == ECToolStatusChartType.Sequence)
            {
                uiCount = m_SelectJob.Data.m_uProgressCounterTotal;
            }

            List<lvJobData> targetList = new List<lvJobData>();

            targetList = GetTargetList(uiCount);

            // Gridlines and labels are added first, then columns, then bars and dots, so later
            // marks lie on top.
            drawHorizontalLine(dDrawMinMax[1], dDrawMinMax[0]);
            drawVerticalLine(targetList);
            createLimitTorqueChart(targetList);
            createTargetTorqueChart(targetList);
            createLastTorqueChart(targetList);
        }
        
        /// <summary>
        /// Draws gridlines with value labels and sets the shared scale. Full view: lines from zero
        /// every step, spread evenly over 475 pixels; zoomed: pixel spacing follows dHeightPerData
        /// from the visible range. A zero top is treated as 1 so the spacing and divisions stay
        /// non-zero.
        /// </summary>
        public void drawHorizontalLine(double maxTrqData, double minTrqData)
        {
            maxTrqData = maxTrqData == 0 ? 1 : maxTrqData;
            double sprtrPstnTrq = GetSeparatorPosition(maxTrqData - minTrqData);

            // Trace with top 30: GetSeparatorPosition gives 5, so 6 steps and horiDrawPerUnit =
            // 475 / 7 ≈ 67.86. Lines run from y 500 (value 0) to y ≈ 92.86 (value 30), leaving
            // tblkVal 30 and chartValRange ≈ 92.86.
            if (bEqual == true)
            {
                double nSprtr = maxTrqData / sprtrPstnTrq;
                horiDrawPerUnit = (baseChartAreaHeightFromZero / (nSprtr+1));

                int i = 0;
                for (i = 0; i < (uint)nSprtr+ 1; i++)
                {
                    chartValRange = marginTop + baseChartAreaHeightFromZero - horiDrawPerUnit * i;
                    drawHorizontal(0.5, 940, 110, chartValRange, new SolidColorBrush(Colors.Gray), horiDrawPerUnit, sprtrPstnTrq, i, 1);
                    drawHorizontal(1, 110, 105, chartValRange, new SolidColorBrush(Colors.Black), horiDrawPerUnit, sprtrPstnTrq, i, 0);
                }

                // When the last labelled line is still below the top value, one more line is added
                // a step higher so the top value fits under the scale.
                if (tblkVal < maxTrqData)
                {
                    chartValRange = marginTop + baseChartAreaHeightFromZero - (horiDrawPerUnit * i);
                    drawHorizontal(0.5, 940, 110, chartValRange, new SolidColorBrush(Colors.Gray), horiDrawPerUnit, sprtrPstnTrq, i, 1);
                    drawHorizontal(1, 110, 105, chartValRange, new SolidColorBrush(Colors.Black), horiDrawPerUnit, sprtrPstnTrq, i, 0);
                    
                }
                // Tick at the very top of the plot, drawn without a label so tblkVal keeps the
                // last labelled value.
                drawHorizontal(1, 110, 105, marginTop, new SolidColorBrush(Colors.Black), 0, 0, 0, 0,0,0);
            }
            else
            {
                // With range 10 to 40, dHeightPerData = 555 / 30 = 18.5 pixels per unit.
                dHeightPerData = baseChartAreaHeight / (maxTrqData - minTrqData);

                //値の軸の基本線を描く
                double mnSprtrPstn = minTrqData;
                // The first gridline is the lowest step multiple above the bottom: bottom 12 with
                // step 5 gives 15, and modPos = 3 * dHeightPerData lifts every line by that gap.
                if (minTrqData % sprtrPstnTrq != 0)
                {
                    mnSprtrPstn = ((int)(minTrqData / sprtrPstnTrq + 1)) * sprtrPstnTrq;
                }
                int nSprtr = (int)((maxTrqData - minTrqData) / sprtrPstnTrq) + 1;
                double modPos = (mnSprtrPstn - minTrqData) * dHeightPerData;

                int i = 0;

                // Lines are spaced step * dHeightPerData pixels apart from the bottom; drawing
                // stops at the first line outside marginTop to marginTop + 555.
                for (i = 0; i < nSprtr; i++)
                {
                    chartValRange = marginTop + baseChartAreaHeight - modPos - dHeightPerData * sprtrPstnTrq * i;
                    if (chartValRange < marginTop || chartValRange > ((marginTop + baseChartAreaHeight)))
                    {
                        break;
                    }
                    drawHorizontal(0.5, 940, 110, chartValRange, new SolidColorBrush(Colors.Gray), dHeightPerData * sprtrPstnTrq, sprtrPstnTrq, i,2,mnSprtrPstn, modPos);
                    drawHorizontal(1, 110, 105, chartValRange, new SolidColorBrush(Colors.Black), dHeightPerData * sprtrPstnTrq, sprtrPstnTrq, i, 0);
                }
            }
        }
        
        /// <summary>
        /// Adds one horizontal line and, unless tblksw is 0, a right-aligned label anchored to the
        /// grid bottom. tblksw 1 labels idx * step from zero; other non-zero values add startvalue
        /// and shift the label by startPos. Each label overwrites tblkVal, which the plotting
        /// methods use as their scale.
        /// </summary>
        public void drawHorizontal(double tcknss, int x1, int x2, double y12, SolidColorBrush lineClr,
            double horiDrawPerUnit, double sprtrPstnTrq, int idx, int tblksw = 1,double startvalue = 0, double startPos = 0)
        {
            Line VHoriLine = new Line();
            TextBlock VTextBlock = new TextBlock();

            VHoriLine.StrokeThickness = tcknss;
            VHoriLine.Stroke = lineClr;
            VHoriLine.X1 = x1;
            VHoriLine.X2 = x2;
            VHoriLine.Y1 = y12;
            VHoriLine.Y2 = y12;

            ChartGrid.Children.Add(VHoriLine);

            if (tblksw != 0)
            {
                VTextBlock = createTextBlockForLabel(5, 2, 1, 68, 20, 1);
                if (tblksw == 1)
                {
                    tblkVal = sprtrPstnTrq * idx;
                    VTextBlock.Text = tblkVal.ToString();
                    // The label is placed by its bottom margin, one gridline spacing per index
                    // above a base offset.
                    VTextBlock.Margin = new Thickness(35, 0, 0, horiDrawPerUnit * idx + 52);
                }
                else
                {
                    tblkVal = sprtrPstnTrq * idx + startvalue;
                    VTextBlock.Text = tblkVal.ToString();
                    VTextBlock.Margin = new Thickness(35, 0, 0, horiDrawPerUnit * idx + startPos + 26);
                }
                ChartGrid.Children.Add(VTextBlock);
                // Records the label's value by parsing its text back to a number.
                dDisPlayAtTopVal = Convert.ToDouble(VTextBlock.Text);
            }
        }

        /// <summary>
        /// Like the brush overload but builds an opaque colour from r, g and b, labels only when
        /// tblksw is 1, places the label with a top margin and leaves dDisPlayAtTopVal unchanged.
        /// </summary>
        public void drawHorizontal(double tcknss, int x1, int x2, double y12, byte r, byte g, byte b,
            double horiDrawPerUnit, double sprtrPstnTrq, int idx, int tblksw = 1)
        {
            Line VHoriLine = new Line();
            TextBlock VTextBlock = new TextBlock();

            VHoriLine.StrokeThickness = tcknss;
            VHoriLine.Stroke = new SolidColorBrush(Color.FromArgb(255,r, g, b));
            VHoriLine.X1 = x1;
            VHoriLine.X2 = x2;
            VHoriLine.Y1 = y12;
            VHoriLine.Y2 = y12;

            ChartGrid.Children.Add(VHoriLine);

            if (tblksw == 1)
            {
                VTextBlock = createTextBlockForLabel(5, 2, 1, 68, 20, 1);
                tblkVal = sprtrPstnTrq * idx;
                VTextBlock.Text = tblkVal.ToString();
                VTextBlock.Margin = new Thickness(40, marginTop, 0, horiDrawPerUnit * idx + 55);
                ChartGrid.Children.Add(VTextBlock);
            }
        }

        /// <summary>
        /// Lays out one column per job across the grid width minus 170 pixels, drawing a gray line
        /// over the plot height and the job number below it, and stores marginX and widthYtoY for
        /// the plotting methods.
        /// </summary>
        public void drawVerticalLine(List<lvJobData> targetLis)
        {
            Line VVertLine = new Line();
            TextBlock TBX = new TextBlock();

            int width = (int)MainGrid.ActualWidth - 110 - 60;

            double maxWidthCount;

            // A single job sits in the middle. Otherwise the inset is a tenth of a column width
            // using integer division: width 830 and 10 jobs give marginX 8 and pitch (830 - 16) /
            // 9 ≈ 90.44.
            if (targetLis.Count() <= 1)
            {
                marginX = width / 2;
                maxWidthCount = 0;
                widthYtoY = 0;
            }
            else
            {
                marginX = width / targetLis.Count() / 10;
                maxWidthCount = width - (marginX * 2);
                widthYtoY = maxWidthCount / (targetLis.Count() - 1);
            }

            for (int iVert = 0; iVert < targetLis.Count(); iVert++)
            {
                //垂直線の作成

                VVertLine = new Line();

                VVertLine.StrokeThickness = 0.5;
                VVertLine.Stroke = new SolidColorBrush(Colors.Gray);
                VVertLine.X1 = marginX + widthYtoY * iVert + 110;
                VVertLine.X2 = marginX + widthYtoY * iVert + 110;
                VVertLine.Y1 = baseChartAreaHeight + marginTop;
                VVertLine.Y2 = marginTop;

                ChartGrid.Children.Add(VVertLine);

                VVertLine = new Line();

                VVertLine.StrokeThickness = 1;
                VVertLine.Stroke = new SolidColorBrush(Colors.Gray);
                VVertLine.X1 = marginX + widthYtoY * iVert + 110;
                VVertLine.X2 = marginX + widthYtoY * iVert + 110;
                VVertLine.Y1 = marginTop + 555;
                VVertLine.Y2 = marginTop + baseChartAreaHeight;

                ChartGrid.Children.Add(VVertLine);

                TBX = createTextBlockForLabel(1, 2, 1, 30, 20, 1);

                // Labels are named by 1-based column position and show the job number, centred by
                // the -15 offset on a 30-pixel width.
                TBX.Name = "tblk_XLabel" + (iVert + 1).ToString();
                TBX.Text = targetLis[iVert].No.ToString();

                TBX.Margin = new Thickness(marginX + widthYtoY * iVert + 110 - 15, marginTop * 2, 0, 18 - marginTop);

                ChartGrid.Children.Add(TBX);
            }
        }
        
        /// <summary>
        /// Draws a green 10-pixel dot at each job's final torque that lies inside the visible
        /// range; cnt advances for every job so dots stay in their columns.
        /// </summary>
        public void createLastTorqueChart(List<lvJobData> targetList)
        {
            Ellipse vLastTorque = new Ellipse();
            int cnt = 0;

            foreach (lvJobData data in targetList)
            {
                if (dDrawMinMax[0] <= data.Data.m_dFinalStatusTorque
                    && data.Data.m_dFinalStatusTorque <= dDrawMinMax[1])
                {
                    vLastTorque = new Ellipse();
                    vLastTorque.StrokeThickness = 10;
                    vLastTorque.Fill = new SolidColorBrush(Colors.Green);
                    vLastTorque.Width = 10;
                    vLastTorque.Height = 10;
                    vLastTorque.HorizontalAlignment = HorizontalAlignment.Left;
                    vLastTorque.VerticalAlignment = VerticalAlignment.Top;

                    // Full view: pixels per unit come from the last labelled gridline, (475 +
                    // marginTop - chartValRange) / tblkVal, and the dot rises from the zero line,
                    // -5 centring it. In the drawHorizontalLine trace that is 407.14 / 30 ≈ 13.57
                    // pixels per unit.
                    if (bEqual == true)
                    {
                        double marL = 110 - 5;
                        double dPos = baseChartAreaHeightFromZero - chartValRange + marginTop;
                        double marR = 0;
                        double marB = 0;
                        vLastTorque.Margin = new Thickness(marginX + (marL + widthYtoY * cnt), marginTop + baseChartAreaHeightFromZero - 5 - dPos / tblkVal * data.Data.m_dFinalStatusTorque, marR, marB);
                    }
                    else
                    {
                        // Zoomed: y is measured up from the plot bottom at the visible minimum.
                        double marL = 110 - 5;
                        double marT = marginTop + baseChartAreaHeight - dHeightPerData * (data.Data.m_dFinalStatusTorque  - dDrawMinMax[0])- 5;
                        double marR = 0;
                        double marB = 0;
                        vLastTorque.Margin = new Thickness(marginX + (marL + widthYtoY * cnt), marT, marR, marB);
                    }

                    ChartGrid.Children.Add(vLastTorque);
                }
                cnt++;
            }
        }

        /// <summary>
        /// Draws a blue dot at the target torque of each job whose last-step target has completion
        /// status 0, with the same column and scale rules as the final-torque dots.
        /// </summary>
        public void createTargetTorqueChart(List<lvJobData> targetList)
        {
            Ellipse vTargetTorque = new Ellipse();
            int cnt = 0;

            foreach (lvJobData data in targetList)
            {
                ECToolTransitData comp = data.Data.getCompletionStsLastStepTarget();
                if (comp != null)
                {
                    if (comp.getCompletionSts() == 0)
                    {
                        vTargetTorque = new Ellipse();
                        vTargetTorque.StrokeThickness = 10;
                        vTargetTorque.Fill = new SolidColorBrush(Colors.Blue);
                        vTargetTorque.Width = 10;
                        vTargetTorque.Height = 10;
                        vTargetTorque.HorizontalAlignment = HorizontalAlignment.Left;
                        vTargetTorque.VerticalAlignment = VerticalAlignment.Top;

                        if (bEqual == true)
                        {
                            // (int)Width / 2 is 5, centring the 10-pixel dot on the column and on
                            // the value.
                            double marL = 110 - (int)vTargetTorque.Width / 2;
                            double dPos = baseChartAreaHeightFromZero - chartValRange + marginTop;
                            double marR = 0;
                            double marB = 0;
                            vTargetTorque.Margin = new Thickness(marginX + (marL + widthYtoY * cnt), marginTop + baseChartAreaHeightFromZero - (int)vTargetTorque.Height / 2 - dPos / tblkVal * comp.m_dTransitTRQthreshold, marR, marB);
                        }
                        else
                        {
                            double marL = 110 - (int)vTargetTorque.Width / 2;
                            double marT = marginTop + baseChartAreaHeight - dHeightPerData * (comp.m_dTransitTRQthreshold - dDrawMinMax[0]) - (int)vTargetTorque.Height / 2;
                            double marR = 0;
                            double marB = 0;
                            vTargetTorque.Margin = new Thickness(marginX + (marL + widthYtoY * cnt), marT, marR, marB);
                        }

                        ChartGrid.Children.Add(vTargetTorque);
                    }
                }
                // cnt advances for every job so targets stay in their own columns.
                cnt++;
            }
        }

        /// <summary>
        /// Draws a salmon bar from lower to upper limit per job, clipped to the visible range, with
        /// 14-pixel caps at ends that lie inside it.
        /// </summary>
        public void createLimitTorqueChart(List<lvJobData> targetList)
        {
            Line vLimitTorque = new Line();
            // col follows every job for the x position, while cnt follows only jobs with a
            // completion target, matching how DispChart filled m_listLimitTorque; both must walk
            // the same job list in the same order.
            int cnt = 0;
            int col = 0;
            // Full-view pixel height between zero and the top labelled line, shared by every bar
            // in this pass.
            double pos = marginTop + baseChartAreaHeightFromZero - chartValRange;

            foreach (lvJobData data in targetList)
            {
                ECToolTransitData comp = data.Data.getCompletionStsLastStepTarget();
                if (comp != null)
                {
                    if (comp.getCompletionSts() == 0)
                    {

                        GraphBarData barData = m_hChartManager.m_listLimitTorque[cnt];
                        // Skips bars entirely above or below the visible range; a bar partly
                        // inside is clipped, e.g. limits 8 to 14 with range 10 to 40 give a bar
                        // from 10 to 14 with only the upper cap.
                        if (dDrawMinMax[0] <= barData.High 
                            && barData.Low <= dDrawMinMax[1])
                        {
                            vLimitTorque = new Line();
                            vLimitTorque.StrokeThickness = 3;
                            vLimitTorque.Stroke = new SolidColorBrush(Colors.Salmon);
                            vLimitTorque.X1 = marginX + widthYtoY * col + 110;
                            vLimitTorque.X2 = marginX + widthYtoY * col + 110;
                            
                            double High = (double)barData.High;
                            if(dDrawMinMax[1] < High)
                            {
                                High = dDrawMinMax[1];
                            }

                            double Low = (double)barData.Low;
                            if (Low < dDrawMinMax[0])
                            {
                                Low = dDrawMinMax[0];
                            }

                            if (bEqual == true)
                            {
                                // Full view scales Low and High by pixels per unit from the zero
                                // line; the zoomed view measures from the visible minimum.
                                vLimitTorque.Y1 = marginTop + baseChartAreaHeightFromZero - pos / tblkVal * Low;
                                vLimitTorque.Y2 = marginTop + baseChartAreaHeightFromZero - pos / tblkVal * High;
                            }
                            else
                            {
                                vLimitTorque.Y1 = marginTop + baseChartAreaHeight - dHeightPerData * (Low - dDrawMinMax[0]);
                                vLimitTorque.Y2 = marginTop + baseChartAreaHeight - dHeightPerData * (High - dDrawMinMax[0]);
                            }

                            ChartGrid.Children.Add(vLimitTorque);

                            // Caps are drawn only where the true limit is visible, so a clipped
                            // end shows no cap.
                            if (barData.High <= dDrawMinMax[1])
                            {
                                vLimitTorque = new Line();
                                vLimitTorque.StrokeThickness = 2;
                                vLimitTorque.Stroke = new SolidColorBrush(Colors.Salmon);
                                vLimitTorque.X1 = marginX + widthYtoY * col + 110 - 7;
                                vLimitTorque.X2 = marginX + widthYtoY * col + 110 + 7;
                                if (bEqual == true)
                                {
                                    vLimitTorque.Y1 = marginTop + baseChartAreaHeightFromZero - (pos / tblkVal * (double)barData.High);
                                }
                                else
                                {
                                    vLimitTorque.Y1 = marginTop + baseChartAreaHeight - dHeightPerData * ((double)barData.High - dDrawMinMax[0]);
                                }

                                vLimitTorque.Y2 = vLimitTorque.Y1;

                                ChartGrid.Children.Add(vLimitTorque);
                            }

                            if (barData.Low >= dDrawMinMax[0])
                            {
                                vLimitTorque = new Line();
                                vLimitTorque.StrokeThickness = 2;
                                vLimitTorque.Stroke = new SolidColorBrush(Colors.Salmon);
                                vLimitTorque.X1 = marginX + widthYtoY * col + 110 - 7;
                                vLimitTorque.X2 = marginX + widthYtoY * col + 110 + 7;
                                if (bEqual == true)
                                {
                                    vLimitTorque.Y1 = marginTop + baseChartAreaHeightFromZero - (pos / tblkVal * (double)barData.Low);
                                }
                                else
                                {
                                    vLimitTorque.Y1 = marginTop + baseChartAreaHeight - dHeightPerData * ((double)barData.Low - dDrawMinMax[0]);
                                }

                                vLimitTorque.Y2 = vLimitTorque.Y1;

                                ChartGrid.Children.Add(vLimitTorque);
                            }                            
                        }
                    }
                    cnt++;
                }
                col++;
            }
        }

        /// <summary>
        /// Picks the gridline step for a value span: the span is divided by 12.2250000005 and the
        /// quotient rounded up onto a 1-2-5 ladder, e.g. span 30 gives 2.45 and step 5. Quotients
        /// below 1 give 0.5, and quotients above 100000000 are capped at 100000000.
        /// </summary>
        public double GetSeparatorPosition(double baseVal)
        {
            double returnVal = 0;
            double uVal = 0;
            double getVal = 12.2250000005;

            uVal = baseVal / getVal;
            if (uVal < 1)
            {
                returnVal = 0.5;
            }
            else if (1 == uVal)
            {
                returnVal = 1;
            }
            else if (1 < uVal && uVal <= 2)
            {
                returnVal = 2;
            }
            else if (2 < uVal && uVal <= 5)
            {
                returnVal = 5;
            }
            else if (5 < uVal && uVal <= 10)
            {
                returnVal = 10;
            }
            else if (10 < uVal && uVal <= 20)
            {
                returnVal = 20;
            }
            else if (20 < uVal && uVal <= 50)
            {
                returnVal = 50;
            }
            else if (50 < uVal && uVal <= 100)
            {
                returnVal = 100;
            }

            else if (100 < uVal && uVal <= 200)
            {
                returnVal = 200;
            }
            else if (200 < uVal && uVal <= 500)
            {
                returnVal = 500;
            }

            else if (500 < uVal && uVal <= 1000)
            {
                returnVal = 1000;
            }
            else if (1000 < uVal && uVal <= 2000)
            {
                returnVal = 2000;
            }
            else if (2000 < uVal && uVal <= 5000)
            {
                returnVal = 5000;
            }
            else if (5000 < uVal && uVal <= 10000)
            {
                returnVal = 10000;
            }
            else if (10000 < uVal && uVal <= 20000)
            {
                returnVal = 20000;
            }
            else if (20000 < uVal && uVal <= 50000)
            {
                returnVal = 50000;
            }
            else if (50000 < uVal && uVal <= 100000)
            {
                returnVal = 100000;
            }

            else if (100000 < uVal && uVal <= 200000)
            {
                returnVal = 200000;
            }
            else if (200000 < uVal && uVal <= 500000)
            {
                returnVal = 500000;
            }

            else if (500000 < uVal && uVal <= 1000000)
            {
                returnVal = 1000000;
            }
            else if (1000000 < uVal && uVal <= 2000000)
            {
                returnVal = 2000000;
            }
            else if (2000000 < uVal && uVal <= 5000000)
            {
                returnVal = 5000000;
            }
            else if (5000000 < uVal && uVal <= 10000000)
            {
                returnVal = 10000000;
            }
            else if (10000000 < uVal && uVal <= 20000000)
            {
                returnVal = 20000000;
            }
            else if (20000000 < uVal && uVal <= 50000000)
            {
                returnVal = 50000000;
            }
            else if (50000000 < uVal && uVal <= 100000000)
            {
                returnVal = 100000000;
            }
            else
            {
                returnVal = 100000000;
            }

            return returnVal;
        }

        /// <summary>
        /// Rounds away from zero at the given number of decimals: RoundUp(1.231, 2) is 1.24 and
        /// RoundUp(-1.231, 2) is -1.24.
        /// </summary>
        private double RoundUp(double value, int decimals)
        {
            double mult = Math.Pow(10.0, decimals);

            if (0 > value)
                return Math.Floor(value * mult) / mult; // switch  Floor and Ceiling for correct output when value < 0
            else
                return Math.Ceiling(value * mult) / mult;
        }

        /// <summary>
        /// Builds an 11-point label of the given size; TA, HA and VA are numeric codes for text,
        /// horizontal and vertical alignment, and codes outside their cases fall back to Right,
        /// Right and Bottom.
        /// </summary>
        public TextBlock createTextBlockForLabel(int TA, int HA, int VA, int wd, int ht, int tickness = 0)
        {
            TextBlock tblkLabel = new TextBlock();
            tblkLabel.MinWidth = 0;
            tblkLabel.MinHeight = 0;
            tblkLabel.MaxWidth = 100;
            tblkLabel.MaxHeight = 100;
            tblkLabel.Width = wd;
            tblkLabel.Height = ht;
            tblkLabel.FontSize = 11;
            tblkLabel.FontFamily = new FontFamily("Bold");

            switch (TA)
            {
                case 1:
                    tblkLabel.TextAlignment = TextAlignment.Center;
                    break;
                case 2:
                    tblkLabel.TextAlignment = TextAlignment.DetectFromContent;
                    break;
                case 3:
                    tblkLabel.TextAlignment = TextAlignment.Justify;
                    break;
                case 4:
                    tblkLabel.TextAlignment = TextAlignment.Left;
                    break;
                case 5:
                    tblkLabel.TextAlignment = TextAlignment.Right;
                    break;
                default:
                    tblkLabel.TextAlignment = TextAlignment.Right;
                    break;
            }

            switch (HA)
            {
                case 1:
                    tblkLabel.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case 2:
                    tblkLabel.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case 3:
                    tblkLabel.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case 4:
                    tblkLabel.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
                default:
                    tblkLabel.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
            }

            switch (VA)
            {
                case 1:
                    tblkLabel.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case 2:
                    tblkLabel.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case 3:
                    tblkLabel.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case 4:
                    tblkLabel.VerticalAlignment = VerticalAlignment.Top;
                    break;
                default:
                    tblkLabel.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
            }

            return tblkLabel;
        }

        /// <summary>
        /// Ctrl+wheel zooms the value axis around the pointer: wheel up narrows the visible span
        /// one step, wheel down widens it. Outside the plot area, 110 to 940 across and marginTop
        /// to marginTop + 555 down, nothing changes, but the event is still marked handled while
        /// Ctrl is held.
        /// </summary>
        private void MainGrid_PointerWheelChanged(object sender, PointerRoutedEventArgs e)
        {
            bool updown = true;
            if (IsPressControlKey())
            {
                Windows.UI.Input.PointerPoint data = e.GetCurrentPoint(MainGrid);

                if (data.Properties.MouseWheelDelta > 0)
                {
                    updown = true;
                }
                else
                {
                    updown = false;
                }

                // The full view is already the widest, so zooming out there is ignored.
                if (bEqual == true && updown == false)
                {
                    return;
                }

                if (110 <= data.Position.X && data.Position.X <= 940)
                {
                    if (marginTop <= data.Position.Y && data.Position.Y <= baseChartAreaHeight + marginTop)
                    {
                        double dHeight = baseChartAreaHeight;
                        // In full view the scale is rebuilt from the gridlines, and
                        // dEqualDispRange becomes the span the 475 pixels cover; in the
                        // drawHorizontalLine trace that is 475 / 13.57 ≈ 35.
                        if (bEqual == true)
                        {
                            dHeightPerData = (baseChartAreaHeightFromZero - chartValRange + marginTop) / tblkVal;
                            dHeight = baseChartAreaHeightFromZero;
                            dEqualDispRange = dHeight / dHeightPerData;
                        }

                        // The value under the pointer keeps its relative height. With range 0 to
                        // 30 and the pointer halfway: dVal 17.5, new span GetDisplayAtTopVal(30,
                        // true) = 20, bottom 17.5 - 10 = 7.5, top 27.5.
                        double dPos = dHeight - (data.Position.Y - (marginTop + ChartGrid.Margin.Top));
                        double dRateOfHeight = dPos / dHeight;
                        double dVal = dDrawMinMax[0] + (dPos / dHeightPerData);
                        double dDisplayVal = GetDisplayAtTopVal(dDrawMinMax[1] - dDrawMinMax[0], updown);
                        double dDownVal = dVal - (dDisplayVal * dRateOfHeight); ;

                        // The bottom never goes below zero; the top is then bottom plus the new
                        // span, so near zero the window shifts up rather than shrinking.
                        if (dDownVal < 0)
                        {
                            dDownVal = 0;
                        }
                        
                        double dHeightOffset = -1;
                        double dTopVal = dDownVal + dDisplayVal;

                        // Zooming out past the full-view span returns to the full view, from zero
                        // to the top found by DispChart, with the frame back to 555 pixels and no
                        // scrolling.
                        if (updown == false && dEqualDispRange < dDisplayVal)
                        { 
                            bEqual = true;
                            dDownVal = 0;
                            dTopVal = dTorqueMinMax[1];
                            frameRealGraphArea.Height = baseChartAreaHeight;
                            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                        }
                        else
                        {
                            // Zoomed: the frame grows so the whole full-view span fits at this
                            // scale, e.g. 555 * 35 / 20 ≈ 971, and the offset puts the new top at
                            // the viewport top: (35 - 27.5) * 555 / 20 ≈ 208.
                            bEqual = false;
                            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                            frameRealGraphArea.Height = baseChartAreaHeight * (dEqualDispRange / dDisplayVal);
                            dHeightOffset = (dEqualDispRange - dTopVal) * (baseChartAreaHeight / dDisplayVal);
                        }

                        // Stored before the redraw so frameRealGraphArea_SizeChanged can apply it
                        // when the frame's new height takes effect.
                        dScrollOffset = dHeightOffset;
                        dDrawMinMax[0] = dDownVal;
                        dDrawMinMax[1] = dTopVal;
                        createChart();                        
                    }
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Reads the Ctrl state from the current window; true only while its Down flag is set.
        /// </summary>
        private bool IsPressControlKey()
        {
            bool isPress = false;
            var ctrlState = Window.Current.CoreWindow.GetKeyState(Windows.System.VirtualKey.Control);
            if ((ctrlState & Windows.UI.Core.CoreVirtualKeyStates.Down) == Windows.UI.Core.CoreVirtualKeyStates.Down)
            {
                isPress = true;
            }
            return isPress;
        }

        /// <summary>
        /// Gives the next visible span on a 1-2-5 ladder: zooming in returns the step just below
        /// the current span, e.g. 30 gives 20 and 1 or less gives 0.5; zooming out jumps higher,
        /// e.g. 30 gives 100 and 1 or less gives 2. Spans above 100000000 give 100000000 in and
        /// 500000000 out.
        /// </summary>
        public double GetDisplayAtTopVal(double baseVal, bool updown)
        {
            double returnVal = 0;
            if (updown == true)
            {
                if (1 >= baseVal)
                {
                    returnVal = 0.5;
                }
                else if (1 < baseVal && baseVal <= 2)
                {
                    returnVal = 1;
                }
                else if (2 < baseVal && baseVal <= 5)
                {
                    returnVal = 2;
                }
                else if (5 < baseVal && baseVal <= 10)
                {
                    returnVal = 5;
                }
                else if (10 < baseVal && baseVal <= 20)
                {
                    returnVal = 10;
                }
                else if (20 < baseVal && baseVal <= 50)
                {
                    returnVal = 20;
                }
                else if (50 < baseVal && baseVal <= 100)
                {
                    returnVal = 50;
                }
                else if (100 < baseVal && baseVal <= 200)
                {
                    returnVal = 100;
                }
                else if (200 < baseVal && baseVal <= 500)
                {
                    returnVal = 200;
                }
                else if (500 < baseVal && baseVal <= 1000)
                {
                    returnVal = 500;
                }
                else if (1000 < baseVal && baseVal <= 2000)
                {
                    returnVal = 1000;
                }
                else if (2000 < baseVal && baseVal <= 5000)
                {
                    returnVal = 2000;
                }
                else if (5000 < baseVal && baseVal <= 10000)
                {
                    returnVal = 5000;
                }
                else if (10000 < baseVal && baseVal <= 20000)
                {
                    returnVal = 10000;
                }
                else if (20000 < baseVal && baseVal <= 50000)
                {
                    returnVal = 20000;
                }
                else if (50000 < baseVal && baseVal <= 100000)
                {
                    returnVal = 50000;
                }
                else if (100000 < baseVal && baseVal <= 200000)
                {
                    returnVal = 100000;
                }
                else if (200000 < baseVal && baseVal <= 500000)
                {
                    returnVal = 200000;
                }
                else if (500000 < baseVal && baseVal <= 1000000)
                {
                    returnVal = 500000;
                }
                else if (1000000 < baseVal && baseVal <= 2000000)
                {
                    returnVal = 1000000;
                }
                else if (2000000 < baseVal && baseVal <= 5000000)
                {
                    returnVal = 2000000;
                }
                else if (5000000 < baseVal && baseVal <= 10000000)
                {
                    returnVal = 5000000;
                }
                else if (10000000 < baseVal && baseVal <= 20000000)
                {
                    returnVal = 10000000;
                }
                else if (20000000 < baseVal && baseVal <= 50000000)
                {
                    returnVal = 20000000;
                }
                else if (50000000 < baseVal && baseVal <= 100000000)
                {
                    returnVal = 50000000;
                }
                else
                {
                    returnVal = 100000000;
                }
            }
            else
            {
                if (1 >= baseVal)
                {
                    returnVal = 2;
                }
                else if (1 < baseVal && baseVal <= 2)
                {
                    returnVal = 5;
                }
                else if (2 < baseVal && baseVal <= 5)
                {
                    returnVal = 10;
                }
                else if (5 < baseVal && baseVal <= 10)
                {
                    returnVal = 20;
                }
                else if (10 < baseVal && baseVal <= 20)
                {
                    returnVal = 50;
                }
                else if (20 < baseVal && baseVal <= 50)
                {
                    returnVal = 100;
                }
                else if (50 < baseVal && baseVal <= 100)
                {
                    returnVal = 200;
                }
                else if (100 < baseVal && baseVal <= 200)
                {
                    returnVal = 500;
                }
                else if (200 < baseVal && baseVal <= 500)
                {
                    returnVal = 1000;
                }
                else if (500 < baseVal && baseVal <= 1000)
                {
                    returnVal = 2000;
                }
                else if (1000 < baseVal && baseVal <= 2000)
                {
                    returnVal = 5000;
                }
                else if (2000 < baseVal && baseVal <= 5000)
                {
                    returnVal = 10000;
                }
                else if (5000 < baseVal && baseVal <= 10000)
                {
                    returnVal = 20000;
                }
                else if (10000 < baseVal && baseVal <= 20000)
                {
                    returnVal = 50000;
                }
                else if (20000 < baseVal && baseVal <= 50000)
                {
                    returnVal = 100000;
                }                
                else if (50000 < baseVal && baseVal <= 100000)
                {
                    returnVal = 200000;
                }
                else if (100000 < baseVal && baseVal <= 200000)
                {
                    returnVal = 500000;
                }
                else if (200000 < baseVal && baseVal <= 500000)
                {
                    returnVal = 1000000;
                }
                else if (500000 < baseVal && baseVal <= 1000000)
                {
                    returnVal = 2000000;
                }
                else if (1000000 < baseVal && baseVal <= 2000000)
                {
                    returnVal = 5000000;
                }
                else if (2000000 < baseVal && baseVal <= 5000000)
                {
                    returnVal = 10000000;
                }
                else if (5000000 < baseVal && baseVal <= 10000000)
                {
                    returnVal = 20000000;
                }
                else if (10000000 < baseVal && baseVal <= 20000000)
                {
                    returnVal = 50000000;
                }
                else if (20000000 < baseVal && baseVal <= 50000000)
                {
                    returnVal = 100000000;
                }
                else if (50000000 < baseVal && baseVal <= 100000000)
                {
                    returnVal = 200000000;
                }
                else
                {
                    returnVal = 500000000;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Forces the full view before setting the window size, so a following rebuild copies the
        /// full torque range into the visible range; the frame and scroll bar are reset as in the
        /// wheel handler's zoom-out.
        /// </summary>
        public void bEqualSet(int value, bool disp)
        {
            bEqual = true;
            frameRealGraphArea.Height = baseChartAreaHeight;
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            DispChart(value, disp);
        }

        /// <summary>
        /// In a zoomed view, scrolling pans the window while its span stays fixed. Changes made
        /// while Ctrl is held are left to the wheel handler.
        /// </summary>
        private void scrollViewer_ViewChanging(object sender, ScrollViewerViewChangingEventArgs e)
        {
            if (bEqual == false && IsPressControlKey() == false)
            {
                double topVal = dDrawMinMax[1] - dDrawMinMax[0];
                double downVal = 0;

                // At the end of the scroll range the window starts at zero. Elsewhere the top is
                // dEqualDispRange minus the offset in units at the zoomed 555 / span scale,
                // inverting the wheel handler's offset: 208.125 / 27.75 = 7.5 gives top 27.5 and
                // bottom 7.5.
                if (e.NextView.VerticalOffset != scrollViewer.ScrollableHeight)
                {
                    topVal = dEqualDispRange - (e.NextView.VerticalOffset / dHeightPerData);
                    downVal = topVal - (dDrawMinMax[1] - dDrawMinMax[0]);
                }
                dDrawMinMax[0] = downVal;
                dDrawMinMax[1] = topVal;
                createChart();
            }
        }

        /// <summary>
        /// Applies the offset stored by the wheel handler once the frame has its new height; a
        /// negative offset, used for the full view, leaves the scroll position alone.
        /// </summary>
        private void frameRealGraphArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (dScrollOffset >= 0)
            {
                scrollViewer.ChangeView(null, dScrollOffset, null);
            }
        }
    }
}
