/*
 * Draws the speed values from the shared chart manager as a step chart on MainGrid, using Line,
 * Polyline and TextBlock elements at fixed pixel coordinates. PopulateData refills the manager's
 * m_listSpeed, and createChart then reads that list to rebuild everything. createChart clears the
 * grid, adds the per-step and caption labels, and picks a round gridline interval from the value
 * range. It then draws the column lines, the horizontal gridlines with value labels and the top
 * frame, and adds the data polyline last. All geometry comes from the integer layout fields, so
 * changing one moves every element built from it.
 */
using ECToolLibrary;
using ECToolSetup.Codes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;

namespace ECToolSetup.Pages
{
    public sealed partial class JobGraphPage : Page
    {
        /// <summary>
        /// Shared chart manager whose m_listSpeed is the data source for drawing: PopulateData
        /// refills it, while createChart, the Get*ValSpd helpers and the axis label builders read
        /// it.
        /// </summary>
        public ECToolChartManager m_hChartManager = ECToolChartManager.GetInstance();

        public JobParameterEditPage m_pParentPage;
        /// <summary>
        /// Supplies per-page string tables in which each entry is an array indexed by
        /// m_iCurrentLanguage; it is used for the step condition labels and the axis caption.
        /// </summary>
        private MultiLanguageSupporter m_hMultiLanguage = MultiLanguageSupporter.GetInstance();

        /// <summary>
        /// Pixel Y of value zero, recomputed by every createChart call before the polyline is
        /// built.
        /// </summary>
        private double zeroPosition;

        /// <summary>
        /// Layout in pixels: values are scaled over graphHeight (600), while the plot bottom sits
        /// at graphVertiDrawMargin + graphAllHeight = 655 and the top at graphVertiDrawMargin = 50.
        /// </summary>
        private int graphHeight = 600;
        private int graphAllHeight = 605;
        /// <summary>
        /// Plot width shared by all items; createChart divides it with integer division, so with 3
        /// items each column is 219 px and the right border lands at X 807 rather than 808.
        /// </summary>
        private int baseOfBetweenVertical = 658;
        private int lineHoriCoverDrawStartMargin = 140;
        private int lineHoriCoverLeftSideLength = 135;
        private int lineHoriCoverVertiPstn = 40;
        /// <summary>
        /// Left edge X of the plot; lineVertiLeftSideLength lies 5 px further left, which gives the
        /// length of the tick beside each gridline.
        /// </summary>
        private int lineVertiDrawStartPstn = 150;
        private int lineVertiLeftSideLength = 145;
        /// <summary>
        /// Value labels are placed by left and bottom margins; each label's bottom margin grows by
        /// the same amount its gridline moves up, so label and line stay level.
        /// </summary>
        private int maxValLblVertiPstn = 181;
        private int valLblHoriPstn = 70;
        private int valLblVertiPstn = 176;
        private int graphVertiDrawMargin = 50;

        public JobGraphPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false for a null list and leaves the previous contents untouched; otherwise it
        /// returns true after the shared list has been refilled.
        /// </summary>
        public bool PopulateData(ObservableCollection<GraphData> IN_pListSpeed, ObservableCollection<GraphData> IN_pListTorque)
        {
            if (IN_pListSpeed == null)
            {
                return false;
            }

            // Cleared before the loop, so an empty but non-null input leaves the manager empty,
            // and createChart will then return null.
            m_hChartManager.m_listSpeed.Clear();
            double maxSpd = 0;
            double minSpd = 0;
            foreach (GraphData gdatas in IN_pListSpeed)
            {
                if (gdatas.m_dValue <= minSpd)
                {
                    minSpd = gdatas.m_dValue;
                }
                if (gdatas.m_dValue > maxSpd)
                {
                    maxSpd = gdatas.m_dValue;
                }
                m_hChartManager.m_listSpeed.Add(gdatas);
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the whole chart from m_listSpeed and returns the CompCond and Threshold of the
        /// last item. When the list is empty it returns null before clearing MainGrid, so the
        /// previous drawing stays on screen.
        /// </summary>
        public string[] createChart()
        {
            Line strokeHoriLineCover = new Line();
            Line strokeHoriLineLeftSide = new Line();
            Line strokeVertiLine = new Line();

            if (m_hChartManager.m_listSpeed.Count <= 0)
            {
                return null;
            }
            MainGrid.Children.Clear();

            int gdataCount = 0;
            gdataCount = m_hChartManager.m_listSpeed.Count;
            // The step name and condition labels are added first, then the caption, all as
            // children of MainGrid next to the lines added below.
            createXTextBlock();
            MainGrid.Children.Add(createTextBlockForXAxis3());

            double maxValSpd = GetMaxValSpd();
            // The unpadded maximum is kept for the closing decision on whether an extra top label
            // is needed.
            double maxValSpdTemp = maxValSpd;
            double minValSpd = GetMinValSpd();

            // The axis always includes zero: a non-negative minimum becomes 0, so minValSpd is
            // nonzero only when some value is negative.
            if (minValSpd >= 0)
            {
                minValSpd = 0;
            }

            // Adds about 5% headroom, truncated to a whole number: max 100 with min 0 gives 100 +
            // 5 = 105, and max 103 gives 108. GetMaxValSpd never returns below 0 and minValSpd is
            // at most 0, so the difference cast to uint is never negative.
            maxValSpd += (uint)((maxValSpd - minValSpd) / 20);
            // A floor of 20 keeps small or all-zero data from producing a zero range, which the
            // scaling below divides by.
            if (maxValSpd <= 20)
            {
                maxValSpd = 20;
            }

            // 区切りの値を求める
            int separatorPosition = GetSeparatorPosition(maxValSpd - minValSpd);
            // separatorPosition is the gridline interval. The interval count may be fractional:
            // range 108 with interval 5 gives 21.6.
            double separatorCount = (maxValSpd - minValSpd) / separatorPosition;

            // The minimum is rounded toward zero to a multiple of the interval, since integer
            // division truncates: min -13 with interval 5 gives -13 / 5 = -2, times 5 = -10. It
            // stays 0 when no value is negative.
            int wrkMinValSpd = 0;
            if (minValSpd < 0)
            {
                wrkMinValSpd = (int)minValSpd / separatorPosition * separatorPosition;
            }

            int prevBlockVal = 0;
            // Pixel height of one interval: range 105 with interval 5 gives 600 / 21, about 28.6
            // px.
            double unitLength = graphHeight / separatorCount;
            // Pixel gap between the true minimum at the plot bottom and the first labelled
            // gridline at wrkMinValSpd. For example, min -13 labelled as -10 with range 118 gives
            // 600 / 118 * 3, about 15 px. The gap is 0 when the minimum is 0.
            double x_axisMargin = (graphHeight / (maxValSpd - minValSpd)) * (wrkMinValSpd - minValSpd);

            // 縦の区切り線
            int loopAdd;
            // One vertical line per column boundary, so n items give n + 1 lines. The outer two
            // are dark 1 px borders and the inner ones are thin gray, and each also gets a 5 px
            // tick below the plot bottom (Y 655 to 660).
            for (loopAdd = 0; loopAdd < gdataCount + 1; loopAdd++)
            {
                Line lineVertiDraw = new Line();
                Line lineVertiPoints = new Line();

                lineVertiPoints.StrokeThickness = 1;
                if (loopAdd == 0 || loopAdd == gdataCount)
                {
                    lineVertiDraw.StrokeThickness = 1;
                    lineVertiDraw.Stroke = new SolidColorBrush(Color.FromArgb(255, 38, 38, 38));
                }
                else
                {
                    lineVertiDraw.StrokeThickness = 0.5;
                    lineVertiDraw.Stroke = new SolidColorBrush(Color.FromArgb(255, 120, 120, 120));
                }
                // X of boundary loopAdd. The integer column width is the same one the step labels
                // and the polyline use, so all three stay aligned.
                lineVertiDraw.X1 = (baseOfBetweenVertical / gdataCount) * loopAdd + lineVertiDrawStartPstn;
                lineVertiDraw.X2 = (baseOfBetweenVertical / gdataCount) * loopAdd + lineVertiDrawStartPstn;
                // The line runs from the plot bottom (50 + 605 = 655) up to the top margin (50).
                lineVertiDraw.Y1 = graphVertiDrawMargin + graphAllHeight;
                lineVertiDraw.Y2 = graphVertiDrawMargin;

                // 描画
                MainGrid.Children.Add(lineVertiDraw);

                lineVertiPoints.Stroke = new SolidColorBrush(Color.FromArgb(255, 38, 38, 38));

                lineVertiPoints.X1 = (baseOfBetweenVertical / gdataCount) * loopAdd + lineVertiDrawStartPstn;
                lineVertiPoints.X2 = (baseOfBetweenVertical / gdataCount) * loopAdd + lineVertiDrawStartPstn;
                lineVertiPoints.Y1 = graphVertiDrawMargin + graphAllHeight + 5;
                lineVertiPoints.Y2 = graphVertiDrawMargin + graphAllHeight;
                // 描画 
                MainGrid.Children.Add(lineVertiPoints);
            }

            // 横の区切り線
            for (int i = 0; i < (uint)separatorCount + 1; i++)
            {
                // i runs from 0 to the truncated interval count inclusive, so 21.6 intervals give
                // 22 gridlines. Each gridline pairs a full-width line with a 5 px tick left of the
                // plot.
                Line lineHoriDraw = new Line();
                Line lineHoriLeftSidePoints = new Line();

                // The first line is styled dark as the plot's bottom border.
                if (i == 0)
                {
                    lineHoriDraw.StrokeThickness = 1;
                    lineHoriDraw.Stroke = new SolidColorBrush(Color.FromArgb(255, 38, 38, 38));

                    lineHoriLeftSidePoints.StrokeThickness = 1;
                    lineHoriLeftSidePoints.Stroke = new SolidColorBrush(Color.FromArgb(255, 38, 38, 38));
                }
                else if (i == (uint)separatorCount + 1)
                {
                    lineHoriDraw.StrokeThickness = 1;
                    lineHoriDraw.Stroke = new SolidColorBrush(Color.FromArgb(255, 60, 60, 60));

                    lineHoriLeftSidePoints.StrokeThickness = 1;
                    lineHoriLeftSidePoints.Stroke = new SolidColorBrush(Color.FromArgb(255, 38, 38, 38));
                }
                else
                {
                    lineHoriDraw.StrokeThickness = 0.5;
                    lineHoriDraw.Stroke = new SolidColorBrush(Color.FromArgb(255, 120, 120, 120));

                    lineHoriLeftSidePoints.StrokeThickness = 1;
                    lineHoriLeftSidePoints.Stroke = new SolidColorBrush(Color.FromArgb(255, 38, 38, 38));
                }
                lineHoriDraw.X1 = baseOfBetweenVertical + lineVertiDrawStartPstn;
                lineHoriDraw.X2 = lineVertiDrawStartPstn;
                lineHoriLeftSidePoints.X1 = lineVertiDrawStartPstn;
                lineHoriLeftSidePoints.X2 = lineVertiLeftSideLength;

                // At i == 0 the dark border is drawn at the plot bottom without the x_axisMargin
                // offset. lineHoriDraw is then replaced by a thin gray line for the first labelled
                // gridline, which sits x_axisMargin higher; with no negative values the two
                // coincide at Y 655.
                if (i == 0)
                {
                    lineHoriDraw.Y1 = (graphAllHeight - unitLength * i) + graphVertiDrawMargin;
                    lineHoriDraw.Y2 = (graphAllHeight - unitLength * i) + graphVertiDrawMargin;
                    lineHoriLeftSidePoints.Y1 = (graphAllHeight - unitLength * i) + graphVertiDrawMargin;
                    lineHoriLeftSidePoints.Y2 = (graphAllHeight - unitLength * i) + graphVertiDrawMargin;
                    MainGrid.Children.Add(lineHoriDraw);

                    lineHoriDraw = new Line();
                    lineHoriDraw.X1 = baseOfBetweenVertical + lineVertiDrawStartPstn;
                    lineHoriDraw.X2 = lineVertiDrawStartPstn;
                    lineHoriDraw.StrokeThickness = 0.5;
                    lineHoriDraw.Stroke = new SolidColorBrush(Color.FromArgb(255, 120, 120, 120));
                }
                // Gridline Y is 655, minus i intervals, minus the offset up to the first labelled
                // value.
                lineHoriDraw.Y1 = (graphAllHeight - unitLength * i) + (graphVertiDrawMargin - x_axisMargin);
                lineHoriDraw.Y2 = (graphAllHeight - unitLength * i) + (graphVertiDrawMargin - x_axisMargin);
                lineHoriLeftSidePoints.Y1 = (graphAllHeight - unitLength * i) + (graphVertiDrawMargin - x_axisMargin);
                lineHoriLeftSidePoints.Y2 = (graphAllHeight - unitLength * i) + (graphVertiDrawMargin - x_axisMargin);
                // Lines above the plot top (Y below 50) are skipped together with their labels and
                // ticks.
                if (lineHoriLeftSidePoints.Y1 >= graphVertiDrawMargin)
                {
                    MainGrid.Children.Add(lineHoriDraw);         // 描画
                    MainGrid.Children.Add(lineHoriLeftSidePoints);

                    TextBlock lineHoriLabel = createTextBlockForLabel(5, 2, 1);
                    lineHoriLabel.Name = "tblk_lineHoriLeftSide" + i.ToString();
                    // Labels count up from the rounded minimum when there are negatives (-10, -5,
                    // 0, ...), and otherwise from 0.
                    if (minValSpd != 0)
                    {
                        lineHoriLabel.Text = (wrkMinValSpd + separatorPosition * i).ToString();
                    }
                    else
                    {
                        lineHoriLabel.Text = (separatorPosition * i).ToString();
                    }
                    // The bottom margin rises by the same unitLength * i + x_axisMargin as the
                    // line, which keeps this label beside its gridline.
                    lineHoriLabel.Margin = new Thickness(valLblHoriPstn, 0, 0, (unitLength * i) + valLblVertiPstn + x_axisMargin);
                    MainGrid.Children.Add(lineHoriLabel);

                    // Remembers the highest label drawn, parsed back from its text.
                    prevBlockVal = Convert.ToInt32(lineHoriLabel.Text);
                }
            }

            // Adds a top label showing the padded maximum when the highest gridline label is at
            // most 0.4 intervals above the true maximum. With max 103 (padded 108, interval 5),
            // the last label 105 <= 103 + 2, so 108 is added; with max 100, the last label 105
            // exceeds 102 and nothing is added.
            if (prevBlockVal <= (maxValSpdTemp + separatorPosition * 0.4))
            {
                TextBlock lastVal1 = createTextBlockForLabel(5, 2, 1);
                lastVal1.Name = "tblk_lineHoriLeftSideLast";
                lastVal1.Text = maxValSpd.ToString();
                // Placed a full graph height above the bottom, 5 px higher than a gridline label
                // at that height would be (181 versus 176).
                lastVal1.Margin = new Thickness(valLblHoriPstn, 0, 0, graphHeight + maxValLblVertiPstn);
                MainGrid.Children.Add(lastVal1);
            }

            // Top frame line and its short left tick are drawn at Y 40 from X 140. The Margin of
            // 10 shifts both by 10 px, so they meet the plot's top-left corner at X 150, Y 50.
            strokeHoriLineLeftSide.Margin = new Thickness(10);
            strokeHoriLineLeftSide.StrokeThickness = 1;
            strokeHoriLineLeftSide.Stroke = new SolidColorBrush(Color.FromArgb(255, 120, 120, 120));
            strokeHoriLineLeftSide.X1 = baseOfBetweenVertical + lineHoriCoverDrawStartMargin;
            strokeHoriLineLeftSide.X2 = lineHoriCoverDrawStartMargin;
            strokeHoriLineLeftSide.Y1 = lineHoriCoverVertiPstn;
            strokeHoriLineLeftSide.Y2 = lineHoriCoverVertiPstn;

            strokeHoriLineCover.Margin = new Thickness(10);
            strokeHoriLineCover.StrokeThickness = 1;
            strokeHoriLineCover.Stroke = new SolidColorBrush(Color.FromArgb(255, 38, 38, 38));
            strokeHoriLineCover.X1 = lineHoriCoverDrawStartMargin;
            strokeHoriLineCover.X2 = lineHoriCoverLeftSideLength;
            strokeHoriLineCover.Y1 = lineHoriCoverVertiPstn;
            strokeHoriLineCover.Y2 = lineHoriCoverVertiPstn;

            MainGrid.Children.Add(strokeHoriLineLeftSide);
            MainGrid.Children.Add(strokeHoriLineCover);

            // Column width in whole pixels, from the same integer division used for the vertical
            // lines.
            int perOneStepLength = baseOfBetweenVertical / gdataCount;
            // The data line is a 5 px polyline in the ARGB color passed here.
            Polyline pl = createPolyLine(255, 192, 80, 77, 5);
            PointCollection plp = new PointCollection();

            string compCond = "";
            string thValue = "";

            // Pixel Y of value 0: the share of the 600 px span that lies below zero, measured up
            // from the bottom at 655. With max 108 and min -12, 600 / 120 * 12 = 60 puts zero at
            // 595; with no negatives zero stays at 655.
            zeroPosition = graphHeight / (Math.Abs(maxValSpd) + Math.Abs(minValSpd));
            zeroPosition *= Math.Abs(minValSpd);
            zeroPosition = (graphAllHeight) - zeroPosition + graphVertiDrawMargin;

            // The line starts at the left edge on the zero level, before the first step.
            pl.Points.Add(new Point(lineVertiDrawStartPstn, zeroPosition));

            // Each item adds two points at the same height, from the left to the right edge of its
            // column. Consecutive items are therefore joined by vertical jumps, and the polyline
            // forms a step chart.
            for (int y = 0; y < m_hChartManager.m_listSpeed.Count; y++)
            {
                GraphData gdata = m_hChartManager.m_listSpeed[y];

                // With negatives, each value is placed above or below the zero level by its
                // magnitude times 600 / range. Without negatives, values rise from the bottom
                // using 600 / maxValSpd, which the floor of 20 keeps nonzero.
                if (minValSpd < 0)
                {
                    if (gdata.m_dValue < 0)
                    {
                        pl.Points.Add(new Point(lineVertiDrawStartPstn + perOneStepLength * y, zeroPosition + ((graphHeight / (maxValSpd - minValSpd)) * Math.Abs(gdata.m_dValue))));
                        pl.Points.Add(new Point(lineVertiDrawStartPstn + perOneStepLength * (y + 1), zeroPosition + ((graphHeight / (maxValSpd - minValSpd)) * Math.Abs(gdata.m_dValue))));
                    }
                    else
                    {
                        pl.Points.Add(new Point(lineVertiDrawStartPstn + perOneStepLength * y, zeroPosition - ((graphHeight / (maxValSpd - minValSpd)) * Math.Abs(gdata.m_dValue))));
                        pl.Points.Add(new Point(lineVertiDrawStartPstn + perOneStepLength * (y + 1), zeroPosition - ((graphHeight / (maxValSpd - minValSpd)) * Math.Abs(gdata.m_dValue))));
                    }
                }
                else
                {
                    pl.Points.Add(new Point(lineVertiDrawStartPstn + perOneStepLength * y, graphAllHeight + graphVertiDrawMargin - ((graphHeight / maxValSpd) * gdata.m_dValue)));
                    pl.Points.Add(new Point(lineVertiDrawStartPstn + perOneStepLength * (y + 1), graphAllHeight + graphVertiDrawMargin - ((graphHeight / maxValSpd) * gdata.m_dValue)));
                }

                // Overwritten on each pass, so the returned pair comes from the last item.
                compCond = gdata.CompCond;
                thValue = gdata.Threshold;
            }
            MainGrid.Children.Add(pl);

            return new[] { compCond, thValue };
        }

        /// <summary>
        /// Largest value, but never below 0 because rtn starts at 0; an empty list gives 0.
        /// </summary>
        public double GetMaxValSpd()
        {
            double rtn = 0;
            for (int y = 0; y < m_hChartManager.m_listSpeed.Count; y++)
            {
                GraphData gdata = m_hChartManager.m_listSpeed[y];
                if (rtn < gdata.m_dValue)
                {
                    rtn = gdata.m_dValue;
                }
            }
            return rtn;
        }

        /// <summary>
        /// Smallest value, seeded with the first item, so it needs a non-empty list; indexing an
        /// empty List throws ArgumentOutOfRangeException, and createChart checks the count before
        /// calling.
        /// </summary>
        public double GetMinValSpd()
        {
            double rtn = m_hChartManager.m_listSpeed[0].m_dValue;
            for (int y = 1; y < m_hChartManager.m_listSpeed.Count; y++)
            {
                GraphData gdata = m_hChartManager.m_listSpeed[y];
                if (rtn > gdata.m_dValue)
                {
                    rtn = gdata.m_dValue;
                }
            }
            return rtn;
        }

        /// <summary>
        /// Picks the gridline interval as the first of 1, 2, 5, 10, 20, 50, ... up to 5,000,000
        /// that is at least range / 24.45, so the axis gets at most about 24 intervals. Range 105
        /// gives 4.29 and hence 5, and range 20 gives 0.82 and hence 1; beyond 5,000,000 it falls
        /// back to 100,000,000.
        /// </summary>
        public int GetSeparatorPosition(double baseVal)
        {
            double base_prm = 0;
            double base_div = 24.450000001;        // 何分割して表示するか　丸め込むために少し大きい値で除算する

            base_prm = baseVal / base_div;

            int[] base_coeffArray = { 1, 2, 5 };  // 係数配列
            int base_num = 0;

            // The outer loop walks the powers of ten from 10^0 to 10^6; base_coeff serves only as
            // the loop bound.
            for (int base_coeff = 7, base_max = 0; base_max < base_coeff; base_max++)
            {
                for (int arrayIndex = 0; arrayIndex < base_coeffArray.Length; arrayIndex++)
                {
                    base_num = base_coeffArray[arrayIndex] * (int)Math.Pow(10, base_max);
                    if (base_prm <= base_num)
                    {
                        return base_num;
                    }
                }
            }
            return 100000000;
        }

        /// <summary>
        /// Adds two labels per item, its name and its condition with threshold, both one column
        /// wide and starting at that column's left boundary.
        /// </summary>
        public void createXTextBlock()
        {
            for (int i = 0; i < m_hChartManager.m_listSpeed.Count; i++)
            {
                GraphData gdata = m_hChartManager.m_listSpeed[i];
                MainGrid.Children.Add(createTextBlockForXAxis(gdata, i));
                MainGrid.Children.Add(createTextBlockForXAxis2(gdata, i));
            }
        }

        /// <summary>
        /// Step name label. Its width and left margin use the integer column width, so label idx
        /// starts at vertical boundary idx, and its vertical placement comes only from the negative
        /// bottom margin.
        /// </summary>
        public TextBlock createTextBlockForXAxis(GraphData gdata, int idx)
        {
            var result = new TextBlock();
            result.Text = gdata.Name;
            result.Height = 20;
            if (m_hChartManager.m_listSpeed.Count <= 0)
            {
                result.Width = 0;
            }
            else
            {
                result.Width = (baseOfBetweenVertical / (m_hChartManager.m_listSpeed.Count));
            }
            result.Name = "tblk_XAxis" + idx.ToString();
            result.FontSize = 16;
            result.FontFamily = new FontFamily("Bold");
            result.TextAlignment = TextAlignment.Center;
            result.HorizontalAlignment = HorizontalAlignment.Left;
            result.Margin = new Thickness(lineVertiDrawStartPstn + (result.Width * idx), 0, 0, -500);

            return result;
        }

        /// <summary>
        /// CompCond is matched against the current-language strings of entries 0020 and 0019 in the
        /// TransitStepParametersPage table; a match is shown as another table entry, otherwise the
        /// raw CompCond is shown. The threshold follows on a second line with a suffix chosen by
        /// the same match, or entry 0048 when neither matches, and a missing page or key makes the
        /// dictionary lookup throw KeyNotFoundException.
        /// </summary>
        public TextBlock createTextBlockForXAxis2(GraphData gdata, int idx)
        {
            Dictionary<string, string[]> dic = m_hMultiLanguage.m_dicPages["TransitStepParametersPage"];

            var result = new TextBlock();

            if (gdata.CompCond == dic["0020"][m_hMultiLanguage.m_iCurrentLanguage])
            {
                result.Text = dic["0044"][m_hMultiLanguage.m_iCurrentLanguage];
            }
            else if (gdata.CompCond == dic["0019"][m_hMultiLanguage.m_iCurrentLanguage])
            {
                result.Text = dic["0043"][m_hMultiLanguage.m_iCurrentLanguage];
            }
            else
            {
                result.Text = gdata.CompCond;
            }
            result.Text += "\r\n";
            result.Text += gdata.Threshold;

            if (gdata.CompCond == dic["0019"][m_hMultiLanguage.m_iCurrentLanguage])
            {
                result.Text += dic["0046"][m_hMultiLanguage.m_iCurrentLanguage];
            }
            else if (gdata.CompCond == dic["0020"][m_hMultiLanguage.m_iCurrentLanguage])
            {
                result.Text += dic["0047"][m_hMultiLanguage.m_iCurrentLanguage];
            }
            else
            {
                result.Text += dic["0048"][m_hMultiLanguage.m_iCurrentLanguage];
            }

            result.Height = 50;
            if (m_hChartManager.m_listSpeed.Count <= 0)
            {
                result.Width = 0;
            }
            else
            {
                result.Width = (baseOfBetweenVertical / (m_hChartManager.m_listSpeed.Count));
            }
            result.Name = "tblk_LastStep" + idx.ToString();
            result.FontSize = 15;
            result.FontFamily = new FontFamily("Bold");
            result.TextAlignment = TextAlignment.Center;
            result.HorizontalAlignment = HorizontalAlignment.Left;
            result.Margin = new Thickness(lineVertiDrawStartPstn + (result.Width * idx), 0, 0, -600);

            return result;
        }

        /// <summary>
        /// 「X軸」テキストブロック生成
        /// </summary>
        /// <returns></returns>
        public TextBlock createTextBlockForXAxis3()
        {
            // Caption from entry 0042 of the same table, fixed at left margin 30, left of the step
            // labels that start at X 150.
            Dictionary<string, string[]> dic = m_hMultiLanguage.m_dicPages["TransitStepParametersPage"];

            var result = new TextBlock();
            result.Text = dic["0042"][m_hMultiLanguage.m_iCurrentLanguage];
            result.Height = 60;
            result.Width = 110;
            result.Name = "tblk_StepChange";
            result.FontSize = 15;
            result.FontFamily = new FontFamily("Bold");
            result.TextAlignment = TextAlignment.Left;
            result.HorizontalAlignment = HorizontalAlignment.Left;
            result.Margin = new Thickness(30, 0, 0, -620);

            return result;
        }

        /// <summary>
        /// Builds an empty polyline with the given ARGB stroke and thickness; the caller adds the
        /// points.
        /// </summary>
        public Polyline createPolyLine(byte aa, byte rr, byte gg, byte bb, int tickness)
        {
            Polyline pl = new Polyline();
            pl.Stroke = new SolidColorBrush(Color.FromArgb(aa, rr, gg, bb));
            pl.StrokeThickness = tickness;

            return pl;
        }

        /// <summary>
        /// Builds a fixed 68 x 20, size-11 label whose alignment is chosen by code: TA 1-5 gives
        /// Center, DetectFromContent, Justify, Left or Right; HA 1-4 gives Center, Left, Right or
        /// Stretch; VA 1-4 gives Bottom, Center, Stretch or Top. Unknown codes give Right, Right
        /// and Bottom, and createChart passes 5, 2, 1 so its labels sit by their left and bottom
        /// margins.
        /// </summary>
        public TextBlock createTextBlockForLabel(int TA, int HA, int VA, int tickness = 0)
        {
            var result = new TextBlock();
            result.MinWidth = 0;
            result.MinHeight = 0;
            result.MaxWidth = 100;
            result.MaxHeight = 100;
            result.Width = 68;
            result.Height = 20;
            result.FontSize = 11;
            result.FontFamily = new FontFamily("Bold");
            switch (TA)
            {
                case 1: result.TextAlignment = TextAlignment.Center; break;
                case 2: result.TextAlignment = TextAlignment.DetectFromContent; break;
                case 3: result.TextAlignment = TextAlignment.Justify; break;
                case 4: result.TextAlignment = TextAlignment.Left; break;
                case 5: result.TextAlignment = TextAlignment.Right; break;
                default: result.TextAlignment = TextAlignment.Right; break;
            }
            switch (HA)
            {
                case 1: result.HorizontalAlignment = HorizontalAlignment.Center; break;
                case 2: result.HorizontalAlignment = HorizontalAlignment.Left; break;
                case 3: result.HorizontalAlignment = HorizontalAlignment.Right; break;
                case 4: result.HorizontalAlignment = HorizontalAlignment.Stretch; break;
                default: result.HorizontalAlignment = HorizontalAlignment.Right; break;
            }
            switch (VA)
            {
                case 1: result.VerticalAlignment = VerticalAlignment.Bottom; break;
                case 2: result.VerticalAlignment = VerticalAlignment.Center; break;
                case 3: result.VerticalAlignment = VerticalAlignment.Stretch; break;
                case 4: result.VerticalAlignment = VerticalAlignment.Top; break;
                default: result.VerticalAlignment = VerticalAlignment.Bottom; break;
            }
            return result;
        }
        /// <summary>
        /// Uses the same TA and HA codes as createTextBlockForLabel, with caller-supplied text,
        /// size and font size; vertical alignment keeps its default.
        /// </summary>
        public TextBlock createTextBlockForLegend(string text, int height, int width, int fontsize, int TA, int HA, int tickness = 0)
        {
            var result = new TextBlock();
            result.Width = width;
            result.Height = height;
            result.Text = text;
            result.FontSize = fontsize;
            result.FontFamily = new FontFamily("Bold");
            switch (TA)
            {
                case 1: result.TextAlignment = TextAlignment.Center; break;
                case 2: result.TextAlignment = TextAlignment.DetectFromContent; break;
                case 3: result.TextAlignment = TextAlignment.Justify; break;
                case 4: result.TextAlignment = TextAlignment.Left; break;
                case 5: result.TextAlignment = TextAlignment.Right; break;
                default: result.TextAlignment = TextAlignment.Right; break;
            }
            switch (HA)
            {
                case 1: result.HorizontalAlignment = HorizontalAlignment.Center; break;
                case 2: result.HorizontalAlignment = HorizontalAlignment.Left; break;
                case 3: result.HorizontalAlignment = HorizontalAlignment.Right; break;
                case 4: result.HorizontalAlignment = HorizontalAlignment.Stretch; break;
                default: result.HorizontalAlignment = HorizontalAlignment.Right; break;
            }
            return result;
        }

        /// <summary>
        /// Adds eight 100 px segments in one fixed color that form L-shaped corner marks at (0,0),
        /// (890,0), (0,867) and (890,867), outlining an 890 x 867 area. They stay until MainGrid is
        /// next cleared.
        /// </summary>
        public void drawDebugLine()
        {
            Line strokeHoriLineLeftSide = new Line();
            strokeHoriLineLeftSide.Margin = new Thickness(0);
            strokeHoriLineLeftSide.StrokeThickness = 1;
            strokeHoriLineLeftSide.Stroke = new SolidColorBrush(Color.FromArgb(255, 0xE5, 0x45, 0x00));
            strokeHoriLineLeftSide.X1 = 0;
            strokeHoriLineLeftSide.X2 = 0;
            strokeHoriLineLeftSide.Y1 = 100;
            strokeHoriLineLeftSide.Y2 = 0;
            MainGrid.Children.Add(strokeHoriLineLeftSide);

            strokeHoriLineLeftSide = new Line();
            strokeHoriLineLeftSide.Margin = new Thickness(0);
            strokeHoriLineLeftSide.StrokeThickness = 1;
            strokeHoriLineLeftSide.Stroke = new SolidColorBrush(Color.FromArgb(255, 0xE5, 0x45, 0x00));
            strokeHoriLineLeftSide.X1 = 100;
            strokeHoriLineLeftSide.X2 = 0;
            strokeHoriLineLeftSide.Y1 = 0;
            strokeHoriLineLeftSide.Y2 = 0;
            MainGrid.Children.Add(strokeHoriLineLeftSide);

            strokeHoriLineLeftSide = new Line();
            strokeHoriLineLeftSide.Margin = new Thickness(0);
            strokeHoriLineLeftSide.StrokeThickness = 1;
            strokeHoriLineLeftSide.Stroke = new SolidColorBrush(Color.FromArgb(255, 0xE5, 0x45, 0x00));
            strokeHoriLineLeftSide.X1 = 890;
            strokeHoriLineLeftSide.X2 = 890;
            strokeHoriLineLeftSide.Y1 = 100;
            strokeHoriLineLeftSide.Y2 = 0;
            MainGrid.Children.Add(strokeHoriLineLeftSide);

            strokeHoriLineLeftSide = new Line();
            strokeHoriLineLeftSide.Margin = new Thickness(0);
            strokeHoriLineLeftSide.StrokeThickness = 1;
            strokeHoriLineLeftSide.Stroke = new SolidColorBrush(Color.FromArgb(255, 0xE5, 0x45, 0x00));
            strokeHoriLineLeftSide.X1 = 790;
            strokeHoriLineLeftSide.X2 = 890;
            strokeHoriLineLeftSide.Y1 = 0;
            strokeHoriLineLeftSide.Y2 = 0;
            MainGrid.Children.Add(strokeHoriLineLeftSide);

            strokeHoriLineLeftSide = new Line();
            strokeHoriLineLeftSide.Margin = new Thickness(0);
            strokeHoriLineLeftSide.StrokeThickness = 1;
            strokeHoriLineLeftSide.Stroke = new SolidColorBrush(Color.FromArgb(255, 0xE5, 0x45, 0x00));
            strokeHoriLineLeftSide.X1 = 0;
            strokeHoriLineLeftSide.X2 = 0;
            strokeHoriLineLeftSide.Y1 = 767;
            strokeHoriLineLeftSide.Y2 = 867;
            MainGrid.Children.Add(strokeHoriLineLeftSide);

            strokeHoriLineLeftSide = new Line();
            strokeHoriLineLeftSide.Margin = new Thickness(0);
            strokeHoriLineLeftSide.StrokeThickness = 1;
            strokeHoriLineLeftSide.Stroke = new SolidColorBrush(Color.FromArgb(255, 0xE5, 0x45, 0x00));
            strokeHoriLineLeftSide.X1 = 100;
            strokeHoriLineLeftSide.X2 = 0;
            strokeHoriLineLeftSide.Y1 = 867;
            strokeHoriLineLeftSide.Y2 = 867;
            MainGrid.Children.Add(strokeHoriLineLeftSide);

            strokeHoriLineLeftSide = new Line();
            strokeHoriLineLeftSide.Margin = new Thickness(0);
            strokeHoriLineLeftSide.StrokeThickness = 1;
            strokeHoriLineLeftSide.Stroke = new SolidColorBrush(Color.FromArgb(255, 0xE5, 0x45, 0x00));
            strokeHoriLineLeftSide.X1 = 890;
            strokeHoriLineLeftSide.X2 = 890;
            strokeHoriLineLeftSide.Y1 = 767;
            strokeHoriLineLeftSide.Y2 = 867;
            MainGrid.Children.Add(strokeHoriLineLeftSide);

            strokeHoriLineLeftSide = new Line();
            strokeHoriLineLeftSide.Margin = new Thickness(0);
            strokeHoriLineLeftSide.StrokeThickness = 1;
            strokeHoriLineLeftSide.Stroke = new SolidColorBrush(Color.FromArgb(255, 0xE5, 0x45, 0x00));
            strokeHoriLineLeftSide.X1 = 790;
            strokeHoriLineLeftSide.X2 = 890;
            strokeHoriLineLeftSide.Y1 = 867;
            strokeHoriLineLeftSide.Y2 = 867;
            MainGrid.Children.Add(strokeHoriLineLeftSide);
        }
    }
}
