/*
 * Hosts one torque chart that toggles between a time-based and an angle-based view. Both chart
 * manager fields must be set before the page loads, because loading calls SwitchToTime, which uses
 * m_ChartManager_Time. Each switch rebuilds MainGrid: it clears it, adds a label grid, has the
 * manager build its chart, and then takes the shapes and labels from the manager types' static
 * accessors. m_iCurrentChart records which view is shown, and unloading empties the grid.
 */
using System;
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

using System.Collections.ObjectModel;
using Windows.Storage;
using Windows.Storage.AccessCache;
using Windows.Foundation.Metadata;
using Windows.UI;
using Windows.UI.Xaml.Shapes;
using ECToolManager.Codes;
using ECToolLibrary;

namespace ECToolManager.Pages
{
    public sealed partial class TorqueChartPage : Page
    {
        /// <summary>
        /// Both managers are public fields set by StatusDetail2Page right after it navigates here,
        /// before the page loads.
        /// </summary>
        public TorqueChartManager2_Angle m_ChartManager_Angle;
        public TorqueChartManager2_Time m_ChartManager_Time;

        public Collection<Path> m_pathTimeGraph;
        public Collection<Polyline> m_polyAngleGraph;
        public Collection<TextBlock> m_listGraphLabel;
        /// <summary>
        /// 0 while the time chart is shown, 1 while the angle chart is. Each switch acts only from
        /// the other value, so calling the switch for the view already shown does nothing.
        /// </summary>
        int m_iCurrentChart;

        public TorqueChartPage()
        {
            this.InitializeComponent();
            Loaded += OnFormLoaded;
            Unloaded += OnFormUnloaded;
        }

        //##############################
        // フォーム読み込み時
        //##############################
        void OnFormLoaded(object Sender, RoutedEventArgs e)
        {
            // Set to 1 so that SwitchToTime passes its guard and the time chart is the first view
            // shown.
            m_iCurrentChart = 1;
            SwitchToTime();
        }

        void OnFormUnloaded(object Sender, RoutedEventArgs e)
        {
            // Exceptions from clearing are swallowed so they can't escape the unload handler.
            try { Clear(); }
            catch (Exception) { }
        }

        //##############################
        // グラフをクリア
        //##############################
        public void Clear()
        {
            MainGrid.Children.Clear();
        }

        public void SwitchToTime()
        {
            if (m_iCurrentChart == 1)
            {
                // Clearing first removes the previous chart and label grid, so the two views never
                // stack.
                MainGrid.Children.Clear();

                Grid graphGrid = new Grid();
                graphGrid.Name = "LabelXY";
                MainGrid.Children.Add(graphGrid);

                //##############################
                // 時間-トルク
                //##############################
                m_ChartManager_Time.MakeTimeChart_XTime();
                // Read after MakeTimeChart_XTime, through static accessors on the manager type
                // rather than the instance field.
                m_pathTimeGraph = TorqueChartManager2_Time.GetInstance();
                m_listGraphLabel = TorqueChartManager2_Time.GetGraphlabel();

                // Chart paths go straight into MainGrid, after the label grid added above; the
                // labels go into that nested grid.
                for (int i = 0; i < m_pathTimeGraph.Count; i++)
                    MainGrid.Children.Add(m_pathTimeGraph[i]);

                // Label追加.
                for (int i = 0; i < m_listGraphLabel.Count; i++)
                    graphGrid.Children.Add(m_listGraphLabel[i]);

                m_iCurrentChart = 0;
            }
        }

        public void SwitchToAngle()
        {
            if (m_iCurrentChart == 0)
            {
                MainGrid.Children.Clear();

                Grid graphGrid = new Grid();
                graphGrid.Name = "LabelXY";
                MainGrid.Children.Add(graphGrid);

                //##############################
                // 角度-トルク
                //##############################
                m_ChartManager_Angle.MakeTimeChart_XAngle();
                // Angle shapes are Polyline objects kept in m_polyAngleGraph, while
                // m_listGraphLabel is shared with the time view and overwritten here.
                m_polyAngleGraph = TorqueChartManager2_Angle.GetInstance();
                m_listGraphLabel = TorqueChartManager2_Angle.GetGraphlabel();

                for (int i = 0; i < m_polyAngleGraph.Count; i++)
                    MainGrid.Children.Add(m_polyAngleGraph[i]);

                // Label追加.
                for (int i = 0; i < m_listGraphLabel.Count; i++)
                    graphGrid.Children.Add(m_listGraphLabel[i]);

                m_iCurrentChart = 1;
            }
        }
    }
}
