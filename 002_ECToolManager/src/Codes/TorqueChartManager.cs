/*
 * Turns a data maximum into axis scaling for the torque charts and builds the numeric axis labels.
 * A caller passes the largest plotted value to GetSeparatorPosition. It picks a step from a 0.2,
 * 0.5, 1-2-5 series, rounds the maximum up to a whole number of steps, and works out pixels per
 * unit from m_dGraphWidth and m_dGraphHeight (1680 by 720 to start). TextLabelCreate turns that
 * result into TextBlocks and appends them to the static label list of the time or angle chart,
 * chosen by graphName.
 */
using System;
using ECToolLibrary;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;

namespace ECToolManager.Codes;

public class TorqueChartManager
{
    /// <summary>
    /// A single shared instance is created with the type. The chart classes read its width and
    /// height fields for clamping and gridlines.
    /// </summary>
    private static readonly TorqueChartManager m_hInstance = new();
    public double m_dGraphWidth = 1680;
    public double m_dGraphHeight = 720;

    public static TorqueChartManager GetInstance()
    {
        return m_hInstance;
    }

    public GraphElements GetSeparatorPosition(double baseVal, int type)
    {
        GraphElements position;
        position = new GraphElements();
        double separu = 0;
        double temp = 0;
        // temp picks the step. For values above 10, a temp in (1, 2] gives step 2, and so on up
        // the series. Because temp is at most the step, the maximum spans at most 24.45 steps, so
        // at most 25 after rounding up. For example, 100 gives temp ≈ 4.09 and step 5.
        temp = baseVal / 24.450000001;

        if (temp > 0)
        {
            if (baseVal <= 3)
                separu = 0.2;
            else if (baseVal <= 10)
                separu = 0.5;
            else if (0 < temp && temp <= 1)
                separu = 1;
            else if (1 < temp && temp <= 2)
                separu = 2;
            else if (2 < temp && temp <= 5)
                separu = 5;
            else if (5 < temp && temp <= 10)
                separu = 10;
            else if (10 < temp && temp <= 20)
                separu = 20;
            else if (20 < temp && temp <= 50)
                separu = 50;
            else if (50 < temp && temp <= 100)
                separu = 100;
            else if (100 < temp && temp <= 200)
                separu = 200;
            else if (200 < temp && temp <= 500)
                separu = 500;
            else if (500 < temp && temp <= 1000)
                separu = 1000;
            else if (1000 < temp && temp <= 2000)
                separu = 2000;
            else if (2000 < temp && temp <= 5000)
                separu = 5000;
            else if (5000 < temp && temp <= 10000)
                separu = 10000;
            else if (10000 < temp && temp <= 20000)
                separu = 20000;
            else if (20000 < temp && temp <= 50000)
                separu = 50000;
            else if (50000 < temp && temp <= 100000)
                separu = 100000;
            else if (100000 < temp && temp <= 200000)
                separu = 200000;
            else if (200000 < temp && temp <= 500000)
                separu = 500000;
            else if (500000 < temp && temp <= 1000000)
                separu = 1000000;
            else if (1000000 < temp && temp <= 2000000)
                separu = 2000000;
            else if (2000000 < temp && temp <= 5000000)
                separu = 5000000;
            else if (5000000 < temp && temp <= 10000000)
                separu = 10000000;
            else if (10000000 < temp && temp <= 20000000)
                separu = 20000000;
            else if (20000000 < temp && temp <= 50000000)
                separu = 50000000;
            else if (50000000 < temp && temp <= 100000000)
                separu = 100000000;
            else
                separu = 100000000;
        }
        else
        {
            // Zero and negative values land here. The step is still positive and is taken from the
            // magnitude; 0 itself gets 0.2.
            if (baseVal >= -3)
                separu = 0.2;
            else if (baseVal >= -10)
                separu = 0.5;
            else if (-1 < temp && temp <= 0)
                separu = 1;
            else if (-2 < temp && temp <= -1)
                separu = 2;
            else if (-5 < temp && temp <= -2)
                separu = 5;
            else if (-10 < temp && temp <= -5)
                separu = 10;
            else if (-20 < temp && temp <= -10)
                separu = 20;
            else if (-50 < temp && temp <= -20)
                separu = 50;
            else if (-100 < temp && temp <= -50)
                separu = 100;
            else if (-200 < temp && temp <= -100)
                separu = 200;
            else if (-500 < temp && temp <= -200)
                separu = 500;
            else if (-1000 < temp && temp <= -500)
                separu = 1000;
            else if (-2000 < temp && temp <= -1000)
                separu = 2000;
            else if (-5000 < temp && temp <= -2000)
                separu = 5000;
            else if (-10000 < temp && temp <= -5000)
                separu = 10000;
            else if (-20000 < temp && temp <= -10000)
                separu = 20000;
            else if (-50000 < temp && temp <= -20000)
                separu = 50000;
            else if (-100000 < temp && temp <= -50000)
                separu = 100000;
            else if (-200000 < temp && temp <= -100000)
                separu = 200000;
            else if (-500000 < temp && temp <= -200000)
                separu = 500000;
            else if (-1000000 < temp && temp <= -500000)
                separu = 1000000;
            else if (-2000000 < temp && temp <= -1000000)
                separu = 2000000;
            else if (-5000000 < temp && temp <= -2000000)
                separu = 5000000;
            else if (-10000000 < temp && temp <= -5000000)
                separu = 10000000;
            else if (-20000000 < temp && temp <= -10000000)
                separu = 20000000;
            else if (-50000000 < temp && temp <= -20000000)
                separu = 50000000;
            else
                separu = 100000000;
        }

        // Type 1 (the vertical axes) adds one step of headroom: 100 with step 5 becomes 5 × (20 +
        // 1) = 105. A zero maximum becomes 0.2 here, so only type 0 can reach the zero cases
        // below.
        if (type == 1) baseVal = separu * (Math.Ceiling(baseVal / separu) + 1);

        baseVal = separu * Math.Ceiling(baseVal / separu);
        // With a maximum of 105 and step 5, maxValue is 105, separator is 21 steps and spaceSize
        // is 5. A zero horizontal maximum is reported as maximum 1 with 5 divisions and 0 pixels
        // per unit.
        position.maxValue = baseVal == 0 ? 1 : baseVal;
        position.separator = baseVal == 0 ? 5 : Math.Truncate(baseVal / separu);
        position.spaceSize = separu;

        if (baseVal == 0)
            position.spacePixel = 0;
        else
            position.spacePixel = type == 0 ? m_dGraphWidth / baseVal : m_dGraphHeight / position.maxValue;

        return position;
    }

    public void TextLabelCreate(GraphElements label, int type)
    {
        // Pixel distance between neighbouring labels, e.g. 5 × 16.8 = 84.
        var dLineSpace = label.spaceSize * label.spacePixel;
        double n = 0;
        // One pass per step mark plus one for the maximum, so separator 20 gives indexes 0 to 21.
        // n holds twice the pixel offset, and the margins are built from it.
        for (var i = 0; i < label.separator + 2; i++)
        {
            var tblock = new TextBlock();
            tblock = TextBlockTemp(tblock);
            switch (type)
            {
                case 0:

                    tblock.TextAlignment = TextAlignment.Center;
                    // For horizontal labels, the last index, or any mark past 40 pixels before the
                    // right edge, shows maxValue pinned at the right end. The extra increment
                    // skips the next index.
                    if (i == label.separator + 1 || dLineSpace * i > m_dGraphWidth - 40)
                    {
                        n = m_dGraphWidth * 2;
                        tblock.Text = label.maxValue + "";
                        i++;
                    }
                    else
                    {
                        n = dLineSpace * i * 2;
                        tblock.Text = label.spaceSize * i + "";
                    }

                    tblock.Margin = new Thickness(-1690 + n, -705, 0, 0);
                    // Once past the last step mark and within 75 pixels of the right edge (n is
                    // doubled), one more index is skipped.
                    if (i > label.separator && n > m_dGraphWidth * 2 - 150) i++;

                    break;
                case 1:
                    tblock.TextAlignment = TextAlignment.Right;
                    // Left vertical axis: labels are right-aligned. The last index, or any mark
                    // beyond the plot height, shows maxValue at full height.
                    if (i == label.separator + 1 || dLineSpace * i > m_dGraphHeight)
                    {
                        n = m_dGraphHeight * 2;
                        tblock.Text = label.maxValue + "";
                    }
                    else
                    {
                        n = dLineSpace * i * 2;
                        tblock.Text = label.spaceSize * i + "";
                    }

                    tblock.Margin = new Thickness(-1750, -670 + n, 0, 0);

                    break;
                case 2:
                    // Same placement rule as case 1, but with a positive left margin, which puts
                    // these labels on the opposite side.
                    if (i == label.separator + 1 || dLineSpace * i > m_dGraphHeight)
                    {
                        n = m_dGraphHeight * 2;
                        tblock.Text = label.maxValue + "";
                    }
                    else
                    {
                        n = dLineSpace * i * 2;
                        tblock.Text = label.spaceSize * i + "";
                    }

                    tblock.Margin = new Thickness(1740, -670 + n, 0, 0);
                    break;
            }

            // Labels reach a chart only through these static lists. With any other graphName the
            // created block is not stored.
            if (label.graphName == "time")
                TorqueChartManager2_Time.m_listGraphLabel_XTime.Add(tblock);
            else if (label.graphName == "angle")
                TorqueChartManager2_Angle.m_listGraphLabel_Xangle.Add(tblock);
        }
    }

    /// <summary>
    /// Gives every label the same 50 by 30 size and 11-point font, resets its margin, and mirrors
    /// it vertically with ScaleY = -1.
    /// </summary>
    public TextBlock TextBlockTemp(TextBlock t_TBlock)
    {
        var t_ScaleTransform = new ScaleTransform();
        t_ScaleTransform.ScaleY = -1;
        t_TBlock.Margin = new Thickness(0);
        t_TBlock.Height = 30;
        t_TBlock.Width = 50;
        t_TBlock.FontSize = 11;
        t_TBlock.RenderTransform = t_ScaleTransform;
        return t_TBlock;
    }
}
