/*
 * Defines immutable data points for the graphs. Each class sets its get-only properties once in
 * its constructor, so a point cannot change after it is built.
 */
namespace ECToolManager.Codes
{
    /// <summary>
    /// 波形グラフの 1 点（X: 時間または角度、Y: トルクまたは回転数）
    /// </summary>
    public class GraphData5
    {
        public double XValue { get; }
        public double YValue { get; }

        public GraphData5(double IN_dX, double IN_dY)
        {
            XValue = IN_dX;
            YValue = IN_dY;
        }
    }

    /// <summary>
    /// トルク推移グラフの 1 点（null は空き）
    /// </summary>
    public class GraphStatusData
    {
        public string Label { get; }
        public double? Value { get; }

        public GraphStatusData(string IN_strLabel, double? IN_dValue)
        {
            Label = IN_strLabel;
            Value = IN_dValue;
        }
    }

    /// <summary>
    /// トルク推移グラフの上下限バー（null は空き）
    /// </summary>
    public class GraphBarData
    {
        public string Label { get; }
        /// <summary>
        /// High and Low are stored as given; the constructor does not check that High is at least
        /// Low, or that both are set together.
        /// </summary>
        public double? High { get; }
        public double? Low { get; }

        public GraphBarData(string IN_strLabel, double? IN_dHigh, double? IN_dLow)
        {
            Label = IN_strLabel;
            High = IN_dHigh;
            Low = IN_dLow;
        }
    }
}
