/*
 * Holds the observable series for a torque status bar chart, plus a helper that keeps the chart's
 * upper bound from dropping below 20.
 */
namespace ECToolManager.Codes
{
    using System.Collections.ObjectModel;
    using ECToolLibrary;

    public class TorqueStatusChartManager
    {
        /// <summary>
        /// Starts as an empty collection; the public setter lets callers swap in a new instance.
        /// </summary>
        public ObservableCollection<GraphStatusData> m_listTargetTorque
        {
            get;
            set;
        } = new ObservableCollection<GraphStatusData>();

        public ObservableCollection<GraphStatusData> m_listLastTorque
        {
            get;
            set;
        } = new ObservableCollection<GraphStatusData>();

        public ObservableCollection<GraphBarData> m_listLimitTorque
        {
            get;
            set;
        } = new ObservableCollection<GraphBarData>();

        public TorqueStatusChartManager()
        {
        }

        // 棒グラフのMINMAXを調整するメソッド
        public double[] ChangeMinMax(int IN_iSeriesNum, double IN_dMin, double IN_dMax)
        {
            // Returns {min, max}: index 0 is IN_dMin unchanged and index 1 is the larger of
            // IN_dMax and 20. Example: (3, 15) gives {3, 20}, while (3, 35) gives {3, 35}.
            double[] dRtn = new double[2];

            // 最小値は実測値をそのまま使用する
            dRtn[0] = IN_dMin;

            // 最大値が20以下の時は20を最大値とする
            if (IN_dMax <= 20)
            {
                dRtn[1] = 20;
            }
            else
            {
                dRtn[1] = IN_dMax;
            }

            return dRtn;
        }
    }
}
