/*
 * Builds the shapes for the angle chart: torque and speed curves, both plotted against angle, plus
 * gridlines, tick marks and labels. All four collections are static, so every instance and caller
 * shares them. Callers fill the torque and speed lists; constructing an instance or calling
 * MakeTimeChart_XAngle then rebuilds the polylines and labels from whatever those lists hold.
 * Scaling comes from the shared TorqueChartManager, which also appends the axis labels into
 * m_listGraphLabel_Xangle. Callers read the finished shapes through GetInstance and GetGraphlabel.
 */
using System.Collections.ObjectModel;
using ECToolLibrary;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;

namespace ECToolManager.Codes;

public class TorqueChartManager2_Angle
{
    /// <summary>
    /// Samples are (XValue, YValue) pairs. The horizontal range is taken from whichever list is
    /// longer, so both curves share one X axis.
    /// </summary>
    private static Collection<GraphData5> m_listTorque_XAngle = new();
    private static Collection<GraphData5> m_listSpeed_XAngle = new();
    public static Collection<TextBlock> m_listGraphLabel_Xangle = new();
    private static Collection<Polyline> m_listPolyLine_XAngle = new();

    private GraphElements m_graphX;
    private GraphElements m_graphYtorque;
    private GraphElements m_graphYspeed;
    private double m_dLinespace;

    private readonly TorqueChartManager graphManager = TorqueChartManager.GetInstance();
    private double x;
    private double y;

    public static Collection<GraphData5> GetSetListSpeed_XAngle
    {
        get => m_listSpeed_XAngle;
        set => m_listSpeed_XAngle = value;
    }

    public static Collection<GraphData5> GetSetListTorque_XAngle
    {
        get => m_listTorque_XAngle;
        set => m_listTorque_XAngle = value;
    }

    public TorqueChartManager2_Angle()
    {
        MakeTimeChart_XAngle();
    }

    public static Collection<Polyline> GetInstance()
    {
        return m_listPolyLine_XAngle;
    }

    public static Collection<TextBlock> GetGraphlabel()
    {
        return m_listGraphLabel_Xangle;
    }

    /// <summary>
    /// Clears only the drawn shapes and labels; the samples survive so the chart can be rebuilt.
    /// </summary>
    public void GraphPartsClear()
    {
        m_listPolyLine_XAngle.Clear();
        m_listGraphLabel_Xangle.Clear();
    }


    public void GraphDataClear()
    {
        m_listTorque_XAngle.Clear();
        m_listSpeed_XAngle.Clear();
    }

    /// <summary>
    /// Keeps points at least 2 pixels inside the plot width.
    /// </summary>
    private double outputX(double n)
    {
        if (n > graphManager.m_dGraphWidth - 2)
            return graphManager.m_dGraphWidth - 2;

        return n;
    }

    /// <summary>
    /// Keeps y at 1 or more, the same floor used by each curve's (2, 1) start point.
    /// </summary>
    private double outputY(double n)
    {
        if (n < 1)
            return 1;
        return n;
    }

    public void MakeTimeChart_XAngle()
    {
        // Clearing first stops repeated rebuilds from piling old shapes and labels into the shared
        // lists.
        GraphPartsClear();

        var reference_graph = m_listTorque_XAngle.Count > m_listSpeed_XAngle.Count
            ? m_listTorque_XAngle
            : m_listSpeed_XAngle;

        // These lines only store the raw maxima as input. The next lines replace each
        // GraphElements with the scaled result: X uses type 0, and both Y axes use type 1 for one
        // step of headroom.
        m_graphX.maxValue = MaxValue(reference_graph, 0);
        m_graphYtorque.maxValue = MaxValue(m_listTorque_XAngle, 1);
        m_graphYspeed.maxValue = MaxValue(m_listSpeed_XAngle, 1);

        m_graphX = graphManager.GetSeparatorPosition(m_graphX.maxValue, 0);
        m_graphYtorque = graphManager.GetSeparatorPosition(m_graphYtorque.maxValue, 1);
        m_graphYspeed = graphManager.GetSeparatorPosition(m_graphYspeed.maxValue, 1);

        // The name routes TextLabelCreate output into this class's label list, so it has to be set
        // after the replacement above.
        m_graphX.graphName = "angle";
        m_graphYtorque.graphName = "angle";
        m_graphYspeed.graphName = "angle";

        var plTorque = new Polyline();
        plTorque = PolyTemp(plTorque, 0);
        plTorque.Points.Add(new Point(2, 1));

        for (var i = 0; i < m_listTorque_XAngle.Count; i++)
        {
            // A run of consecutive samples with X of 0 collapses to its last sample. The inner
            // loop stops on the first non-zero X or at the end, and i-- steps back onto the final
            // zero. X values 0, 0, 0, 5 plot index 2, then index 3.
            if (m_listTorque_XAngle[i].XValue == 0)
            {
                for (; i < m_listTorque_XAngle.Count && m_listTorque_XAngle[i].XValue == 0; i++)
                    ;
                i--;
            }

            // The same collapse then applies to a run with Y of 0, starting from the sample
            // reached above.
            if (m_listTorque_XAngle[i].YValue == 0)
            {
                for (; i < m_listTorque_XAngle.Count && m_listTorque_XAngle[i].YValue == 0; i++)
                    ;
                i--;
            }

            // Data values become pixels through each axis's spacePixel and are then clamped to the
            // plot.
            x = outputX(m_listTorque_XAngle[i].XValue * m_graphX.spacePixel);
            y = outputY(m_listTorque_XAngle[i].YValue * m_graphYtorque.spacePixel);

            plTorque.Points.Add(new Point(x, y));
        }

        var plSpeed = new Polyline();
        plSpeed = PolyTemp(plSpeed, 1);
        plSpeed.Points.Add(new Point(2, 1));

        // Same walk as the torque curve, scaled by the speed axis.
        for (var i = 0; i < m_listSpeed_XAngle.Count; i++)
        {
            if (m_listSpeed_XAngle[i].XValue == 0)
            {
                for (; i < m_listSpeed_XAngle.Count && m_listSpeed_XAngle[i].XValue == 0; i++)
                    ;
                i--;
            }

            if (m_listSpeed_XAngle[i].YValue == 0)
            {
                for (; i < m_listSpeed_XAngle.Count && m_listSpeed_XAngle[i].YValue == 0; i++)
                    ;
                i--;
            }

            x = outputX(m_listSpeed_XAngle[i].XValue * m_graphX.spacePixel);
            y = outputY(m_listSpeed_XAngle[i].YValue * m_graphYspeed.spacePixel);

            plSpeed.Points.Add(new Point(x, y));
        }

        // Gridlines. Indexes up to the X separator draw vertical lines every X step. The indexes
        // after that draw horizontal lines every torque step, with count starting at 1. The final
        // index draws a line at full height. With X separator 20 and torque separator 21, i runs
        // from 1 to 42: 20 vertical lines, 21 horizontal lines, then the full-height line.
        var lineCount = (int)(m_graphX.separator + m_graphYtorque.separator + 2);
        var count = 1;

        for (var i = 1; i < lineCount; i++)
        {
            var plLine = new Polyline();
            plLine = PolyTemp(plLine, 2);

            if (i <= m_graphX.separator)
                m_dLinespace = m_graphX.spaceSize * m_graphX.spacePixel;
            else
                m_dLinespace = m_graphYtorque.spaceSize * m_graphYtorque.spacePixel;

            if (i < (int)m_graphX.separator + 1)
            {
                plLine.Points.Add(new Point(m_dLinespace * i, 0));
                plLine.Points.Add(new Point(m_dLinespace * i, graphManager.m_dGraphHeight));
            }
            else if (i == lineCount - 1)
            {
                plLine.Points.Add(new Point(0, graphManager.m_dGraphHeight));
                plLine.Points.Add(new Point(graphManager.m_dGraphWidth, graphManager.m_dGraphHeight));
            }
            else
            {
                plLine.Points.Add(new Point(0, m_dLinespace * count));
                plLine.Points.Add(new Point(graphManager.m_dGraphWidth, m_dLinespace * count));
                count++;
            }

            m_listPolyLine_XAngle.Add(plLine);
        }

        // X tick marks are 5 pixels long, one per step plus an end mark. Their style has no left
        // margin, so the 59, 57 and 55 offsets shift them across toward the curves' 57-pixel
        // margin.
        double len = 5;

        for (var i = 0; i < m_graphX.separator + 2; i++)
        {
            var plSeparator = new Polyline();
            plSeparator = PolyTemp(plSeparator, 3);

            m_dLinespace = m_graphX.spaceSize * m_graphX.spacePixel;
            var addXvalue = i == 0 ? 59 : 57;
            addXvalue = i > m_graphX.separator ? 55 : addXvalue;

            // The end mark, or any mark that would fall past the plot width, is placed at the
            // right edge instead.
            if (i == m_graphX.separator + 1 || m_dLinespace * i > graphManager.m_dGraphWidth)
            {
                plSeparator.Points.Add(new Point(graphManager.m_dGraphWidth + addXvalue, 0));
                plSeparator.Points.Add(new Point(graphManager.m_dGraphWidth + addXvalue, len));
            }
            else
            {
                plSeparator.Points.Add(new Point(m_dLinespace * i + addXvalue, 0));
                plSeparator.Points.Add(new Point(m_dLinespace * i + addXvalue, len));
            }

            m_listPolyLine_XAngle.Add(plSeparator);
        }


        // Y ticks. Indexes 0 to torque separator + 1 go on the left at x 54, using the torque
        // step. Later indexes go on the right at x 1735, with count restarting at 0 under the
        // speed step. The last index marks full height on the right. The first tick on each side
        // is offset by 6 instead of 4.
        lineCount = (int)(m_graphYtorque.separator + m_graphYspeed.separator);
        count = 0;
        for (var i = 0; i < lineCount + 4; i++)
        {
            var plSeparator = new Polyline();
            plSeparator = PolyTemp(plSeparator, 3);

            var addYvalue = i == 0 || i == m_graphYtorque.separator + 2 ? 6 : 4;

            if (i <= m_graphYtorque.separator + 2)
                m_dLinespace = m_graphYtorque.spaceSize * m_graphYtorque.spacePixel;
            else
                m_dLinespace = m_graphYspeed.spaceSize * m_graphYspeed.spacePixel;


            if (i < m_graphYtorque.separator + 1 && graphManager.m_dGraphHeight > m_dLinespace * i)
            {
                double xValue = 54;
                plSeparator.Points.Add(new Point(xValue, m_dLinespace * i + addYvalue));
                plSeparator.Points.Add(new Point(xValue + len, m_dLinespace * i + addYvalue));
            }
            else if (i == m_graphYtorque.separator + 1)
            {
                double xValue = 54;
                plSeparator.Points.Add(new Point(xValue, graphManager.m_dGraphHeight + addYvalue));
                plSeparator.Points.Add(new Point(xValue + len, graphManager.m_dGraphHeight + addYvalue));
            }
            else if (m_graphYtorque.separator + 1 < i && i < lineCount + 3)
            {
                double xValue = 1735;
                plSeparator.Points.Add(new Point(xValue, m_dLinespace * count + addYvalue));
                plSeparator.Points.Add(new Point(xValue + len, m_dLinespace * count + addYvalue));
                count++;
            }
            else
            {
                double xValue = 1735;
                plSeparator.Points.Add(new Point(xValue, graphManager.m_dGraphHeight + addYvalue));
                plSeparator.Points.Add(new Point(xValue + len, graphManager.m_dGraphHeight + addYvalue));
            }

            m_listPolyLine_XAngle.Add(plSeparator);
        }

        // The two curves are appended after all grid and tick lines, with torque last.
        m_listPolyLine_XAngle.Add(plSpeed);
        m_listPolyLine_XAngle.Add(plTorque);

        // Labels go to the X axis (type 0), the left torque axis (type 1) and the right speed axis
        // (type 2).
        graphManager.TextLabelCreate(m_graphX, 0);
        graphManager.TextLabelCreate(m_graphYtorque, 1);
        graphManager.TextLabelCreate(m_graphYspeed, 2);
    }

    /// <summary>
    /// Style presets by type. 0 is the torque curve and 1 the speed curve, both 5 wide with round
    /// joins. 2 is the light grey grid lines and 3 the black tick marks.
    /// </summary>
    public Polyline PolyTemp(Polyline plTemp, int type)
    {
        switch (type)
        {
            case 0:
                plTemp.Margin = new Thickness(57, 46, 63, 46);
                plTemp.Stroke = new SolidColorBrush(Color.FromArgb(255, 79, 129, 189));
                plTemp.StrokeLineJoin = PenLineJoin.Round;
                plTemp.StrokeMiterLimit = 1;
                plTemp.StrokeThickness = 5;
                break;
            case 1:
                plTemp.Margin = new Thickness(57, 46, 63, 46);
                plTemp.Stroke = new SolidColorBrush(Color.FromArgb(255, 192, 80, 77));
                plTemp.StrokeLineJoin = PenLineJoin.Round;
                plTemp.StrokeMiterLimit = 1;
                plTemp.StrokeThickness = 5;
                break;
            case 2:
                plTemp.Margin = new Thickness(57, 44, 63, 40);
                plTemp.Stroke = new SolidColorBrush(Color.FromArgb(255, 216, 216, 216));
                plTemp.StrokeThickness = 2;
                break;
            case 3:
                plTemp.Margin = new Thickness(0, 40, 0, 0);
                plTemp.Stroke = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                plTemp.StrokeThickness = 2;
                break;
        }

        return plTemp;
    }

    /// <summary>
    /// Scans for the largest X (type 0) or Y (type 1). Because it starts from 0, an empty list, a
    /// list with no positive value, or any other type gives 0.
    /// </summary>
    public double MaxValue(Collection<GraphData5> graph, int type)
    {
        double n = 0;

        for (var i = 0; i < graph.Count; i++)
        {
            if (type == 0 && n < graph[i].XValue) n = graph[i].XValue;

            if (type == 1 && n < graph[i].YValue) n = graph[i].YValue;
        }

        return n;
    }
}
