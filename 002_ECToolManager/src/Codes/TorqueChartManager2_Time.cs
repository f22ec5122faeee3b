/*
 * Builds a time-based torque and speed chart as XAML Path shapes. The torque and speed points
 * become two polylines, and the axis scales, grid lines and tick marks are derived from the
 * largest X and Y values. The data lives in static collections that every instance shares, so
 * callers fill them through GetSetListTorque_XTime and GetSetListSpeed_XTime and then construct an
 * instance or call MakeTimeChart_XTime; that rebuilds the shared path list read through
 * GetInstance. Axis scaling and label creation are handed to the singleton TorqueChartManager,
 * whose graph width and height bound the coordinates. Clearing parts and clearing data are
 * separate steps, so a rebuild keeps the data unless GraphDataClear runs first.
 */
namespace ECToolManager.Codes
{
    using System;
    using System.Collections.ObjectModel;
    using ECToolLibrary;
    using Windows.Foundation;
    using Windows.UI;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Media;
    using Windows.UI.Xaml.Shapes;

    // グラフの基本部品の作成 X軸:時間、Y軸:トルク、スピード
    public class TorqueChartManager2_Time
    {
        // コレクションにアクセス
        public static Collection<GraphData5> GetSetListSpeed_XTime
        {
            get => m_listSpeed_XTime;

            set => m_listSpeed_XTime = value;
        }

        public static Collection<GraphData5> GetSetListTorque_XTime
        {
            get => m_listTorque_XTime;

            set => m_listTorque_XTime = value;
        }

        /// <summary>
        /// Returns the shared list of built paths, not an instance of this class; after a build it
        /// holds either one empty Path or, in order, grid, speed line, torque line and ticks.
        /// </summary>
        public static Collection<Path> GetInstance()
        {
            return m_listPath_XTime;
        }

        /// <summary>
        /// Returns the shared label collection, which is emptied at the start of every rebuild.
        /// </summary>
        public static Collection<TextBlock> GetGraphlabel()
        {
            return m_listGraphLabel_XTime;
        }

        private static Collection<GraphData5> m_listTorque_XTime = new Collection<GraphData5>();
        private static Collection<GraphData5> m_listSpeed_XTime = new Collection<GraphData5>();
        public static Collection<TextBlock> m_listGraphLabel_XTime = new Collection<TextBlock>();
        private static Collection<Path> m_listPath_XTime = new Collection<Path>();

        /// <summary>
        /// Fetched once per instance; its m_dGraphWidth and m_dGraphHeight give the plot size used
        /// for clamping and for full-width or full-height lines.
        /// </summary>
        private TorqueChartManager graphManager = TorqueChartManager.GetInstance();
        /// <summary>
        /// Axis scales kept between builds; each build replaces them wholesale with what
        /// GetSeparatorPosition returns.
        /// </summary>
        private GraphElements m_graphX;
        private GraphElements m_graphYtorque;
        private GraphElements m_graphYspeed;
        /// <summary>
        /// Scratch pixel gap between grid lines or ticks, reassigned before each use.
        /// </summary>
        private double m_dLinespace;
        private double x;
        private double y;

        /// <summary>
        /// The constructor builds at once from the static data, so creating an instance also
        /// replaces the paths that other instances see.
        /// </summary>
        public TorqueChartManager2_Time()
        {
            // データが無ければ真っ白なグラフを作成
            MakeTimeChart_XTime();
        }

        // Graph部品の方をクリアする
        public void GraphPartsClear()
        {
            m_listPath_XTime.Clear();

            // ラベル文字を削除する。
            m_listGraphLabel_XTime.Clear();
        }

        // Graph部品のDataをクリアする
        public void GraphDataClear()
        {
            m_listTorque_XTime.Clear();
            m_listSpeed_XTime.Clear();
        }

        // 座標出力X軸のリミッター
        private double outputX(double n)
        {
            // Caps x at two pixels inside the right edge; smaller and negative values pass through
            // unchanged. Example: width 1600 and n 1700 give 1598.
            if (n > this.graphManager.m_dGraphWidth - 2)
            {
                return this.graphManager.m_dGraphWidth - 2;
            }
            else
            {
                return n;
            }
        }

        // 座標出力Y軸のリミッター
        private double outputY(double n)
        {
            // Raises y to at least 1 with no upper bound, so large values can extend past the plot
            // height.
            if (n < 1)
            {
                return 1;
            }
            else
            {
                return n;
            }
        }

        // Graph作成 時間Graph
        public void MakeTimeChart_XTime()
        {
            // Graph部品があるなら全部消す
            GraphPartsClear();

            // With no data the path list gets one empty Path, so consumers still find an element;
            // labels stay cleared and the scales keep their previous values.
            if (m_listTorque_XTime.Count == 0 && m_listSpeed_XTime.Count == 0)
            {
                Path tempPath = new Path();

                // データが空だったらから返す。
                m_listPath_XTime.Add(tempPath);
                return;
            }

            try
            {
                // XtallyベースGraphはXの個数が最大だったタイミングしかGraphに仕様する部分がない
                // 一旦XがMax、TorqueがMax、SpeedがMaxの桁数をだして以下のコードに挿入する。
                Collection<GraphData5> graph;

                // The longer series sets the X range; when the counts are equal the speed series
                // is used.
                if (m_listTorque_XTime.Count > m_listSpeed_XTime.Count)
                {
                    graph = m_listTorque_XTime;
                }
                else
                {
                    graph = m_listSpeed_XTime;
                }

                // MaxValue with type 0 reads XValue and with type 1 reads YValue.
                m_graphX.maxValue = MaxValue(graph, 0);
                m_graphYtorque.maxValue = MaxValue(m_listTorque_XTime, 1);
                m_graphYspeed.maxValue = MaxValue(m_listSpeed_XTime, 1);
                // GetSeparatorPosition returns a whole new GraphElements that replaces the
                // maxValue just stored, which is why the names are set only afterwards.
                m_graphX = this.graphManager.GetSeparatorPosition(m_graphX.maxValue, 0);
                m_graphYtorque = this.graphManager.GetSeparatorPosition(m_graphYtorque.maxValue, 1);
                m_graphYspeed = this.graphManager.GetSeparatorPosition(m_graphYspeed.maxValue, 1);

                // 各ラインの表示名称
                m_graphX.graphName = "time";
                m_graphYtorque.graphName = "time";
                m_graphYspeed.graphName = "time";

                // ここから折線部の描画
                // トルク用静的Path
                Path pathStaticTorque = new Path();
                PathGeometry pathGeoTorqueLine = new PathGeometry();
                PathFigure pathFigTorqueLine = new PathFigure();

                // PFTemp changes and returns the same Path; type 0 is the torque line style, 1
                // speed, 2 grid and 3 ticks.
                pathStaticTorque = PFTemp(pathStaticTorque, 0);

                if (m_listTorque_XTime.Count > 0)
                {
                    // Each point is its data value times the axis's pixels per unit, then clamped
                    // by outputX and outputY.
                    this.x = outputX(m_listTorque_XTime[0].XValue * m_graphX.spacePixel);
                    this.y = outputY(m_listTorque_XTime[0].YValue * m_graphYtorque.spacePixel);
                    pathFigTorqueLine.StartPoint = new Point(x, y);
                }

                // トルク値の折線用のPath
                for (int i = 1; i < m_listTorque_XTime.Count; i++)
                {
                    LineSegment tempLineSegment = new LineSegment();
                    // A run of points with X equal to 0 is jumped over. The while loop stops on
                    // the first non-zero entry or at the end, and i-- steps back to the last zero
                    // entry, so the whole run yields one segment to that entry and the for loop
                    // resumes after it. Example: X values 5,0,0,0,8 with i=1 land on i=3, then i=4
                    // plots 8.
                    if (m_listTorque_XTime[i].XValue == 0)
                    {
                        while ((i < m_listTorque_XTime.Count) && m_listTorque_XTime[i].XValue == 0)
                        {
                            i++;
                        }

                        i--;
                    }

                    // The same skipping for Y equal to 0, applied to the index that the X check
                    // left behind.
                    if (m_listTorque_XTime[i].YValue == 0)
                    {
                        while ((i < m_listTorque_XTime.Count) && m_listTorque_XTime[i].YValue == 0)
                        {
                            i++;
                        }

                        i--;
                    }

                    x = outputX(m_listTorque_XTime[i].XValue * m_graphX.spacePixel);
                    y = outputY(m_listTorque_XTime[i].YValue * m_graphYtorque.spacePixel);
                    tempLineSegment.Point = new Point(x, y);
                    pathFigTorqueLine.Segments.Add(tempLineSegment);
                }

                pathGeoTorqueLine.Figures.Add(pathFigTorqueLine);
                pathStaticTorque.Data = pathGeoTorqueLine;

                Path pathStaticSpeed = new Path();
                PathGeometry pathGeoSpeedLine = new PathGeometry();
                PathFigure pathFigSpeedLine = new PathFigure();

                pathStaticSpeed = PFTemp(pathStaticSpeed, 1); // スピード用静的Path

                if (m_listSpeed_XTime.Count > 0)
                {
                    // Same mapping as the torque line but scaled on the speed axis, so both lines
                    // share X while each has its own Y scale.
                    x = outputX(m_graphX.spacePixel * m_listSpeed_XTime[0].XValue);
                    y = outputY(m_graphYspeed.spacePixel * m_listSpeed_XTime[0].YValue);
                    pathFigSpeedLine.StartPoint = new Point(x, y);
                }

                // スピード値の線
                for (int i = 1; i < m_listSpeed_XTime.Count; i++)
                {
                    LineSegment tempLineSegment = new LineSegment();
                    if (m_listSpeed_XTime[i].XValue == 0)
                    {
                        while ((i < m_listSpeed_XTime.Count) && m_listSpeed_XTime[i].XValue == 0)
                        {
                            i++;
                        }

                        i--;
                    }

                    if (m_listSpeed_XTime[i].YValue == 0)
                    {
                        while ((i < m_listSpeed_XTime.Count) && m_listSpeed_XTime[i].YValue == 0)
                        {
                            i++;
                        }

                        i--;
                    }

                    x = outputX(m_graphX.spacePixel * m_listSpeed_XTime[i].XValue);
                    y = outputY(m_graphYspeed.spacePixel * m_listSpeed_XTime[i].YValue);
                    tempLineSegment.Point = new Point(x, y);
                    pathFigSpeedLine.Segments.Add(tempLineSegment);
                }

                pathGeoSpeedLine.Figures.Add(pathFigSpeedLine);
                pathStaticSpeed.Data = pathGeoSpeedLine;

                // ここから横線の作成
                Path pathStatic横線 = new Path();
                PathGeometry pathGeo横線 = new PathGeometry();
                pathStatic横線 = PFTemp(pathStatic横線, 2); // 横線Path

                // There is one pass per vertical division line, one per horizontal division line
                // and one for the bottom axis. Example: X separator 4 and torque separator 3 give
                // loopNum 9. Then i=1..4 draw vertical lines, i=5..7 draw horizontal lines at 1, 2
                // and 3 torque spacings through count4, and i=8 draws the bottom edge.
                int loopNum = (int)(m_graphX.separator + m_graphYtorque.separator + 2);
                int count4 = 1;

                for (int i = 1; i < loopNum; i++)
                {
                    PathFigure tempPathFigure = new PathFigure();

                    // Spacing switches from X to torque Y once the vertical lines are done; the
                    // speed scale gets no grid lines of its own.
                    if (i <= m_graphX.separator)
                    {
                        m_dLinespace = m_graphX.spaceSize * m_graphX.spacePixel;
                    }
                    else
                    {
                        m_dLinespace = m_graphYtorque.spaceSize * m_graphYtorque.spacePixel;
                    }

                    LineSegment tempLineSegment = new LineSegment();

                    // 上部軸の線
                    if (i < (int)m_graphX.separator + 1)
                    {
                        tempPathFigure.StartPoint = new Point((m_dLinespace * i), 0);
                        tempLineSegment.Point = new Point((m_dLinespace * i), this.graphManager.m_dGraphHeight);
                    }
                    else if (i == loopNum - 1)
                    {
                        // 下線軸線
                        tempPathFigure.StartPoint = new Point(0, this.graphManager.m_dGraphHeight);
                        tempLineSegment.Point = new Point(this.graphManager.m_dGraphWidth, this.graphManager.m_dGraphHeight);
                    }
                    else
                    {
                        tempPathFigure.StartPoint = new Point(0, (m_dLinespace * count4));
                        tempLineSegment.Point = new Point(this.graphManager.m_dGraphWidth, (m_dLinespace * count4));
                        count4++;
                    }

                    tempPathFigure.Segments.Add(tempLineSegment);
                    pathGeo横線.Figures.Add(tempPathFigure);
                }

                pathStatic横線.Data = pathGeo横線;

                // ここから目盛線の作成
                double lenghtOfMesh = 5;
                Path pathStatic目盛 = new Path();
                PathGeometry pathGeo目盛 = new PathGeometry();
                pathStatic目盛 = PFTemp(pathStatic目盛, 3); // 目盛線Path
                m_dLinespace = m_graphX.spaceSize * m_graphX.spacePixel;

                // X ticks run for i = 0 to separator+1, each shifted right by a per-index offset
                // that is added directly, since this path's margin has no left inset. The last
                // index, and any tick whose position would pass the graph width, is pinned at the
                // right edge.
                for (int i = 0; i < m_graphX.separator + 2; i++)
                {
                    PathFigure tempPathFigure = new PathFigure();
                    LineSegment tempLineSegment = new LineSegment();
                    int num = i == 0 ? 59 : 57;
                    num = i > m_graphX.separator ? 55 : num;

                    if (i == m_graphX.separator + 1 || m_dLinespace * i > this.graphManager.m_dGraphWidth)
                    {
                        tempPathFigure.StartPoint = new Point(this.graphManager.m_dGraphWidth + num, 0);
                        tempLineSegment.Point = new Point(this.graphManager.m_dGraphWidth + num, lenghtOfMesh);
                    }
                    else
                    {
                        tempPathFigure.StartPoint = new Point(m_dLinespace * i + num, 0);
                        tempLineSegment.Point = new Point(m_dLinespace * i + num, lenghtOfMesh);
                    }

                    tempPathFigure.Segments.Add(tempLineSegment);
                    pathGeo目盛.Figures.Add(tempPathFigure);
                }

                // Y ticks cover torque on the left at x 54 and speed on the right at x 1735.
                // Example: torque separator 3 and speed separator 2 give loopNum 5 and i=0..8.
                // Then i=0..3 are torque ticks, i=4 is the torque bottom tick, i=5..7 are speed
                // ticks with count5 0..2, and i=8 is the speed bottom tick.
                loopNum = (int)(m_graphYtorque.separator + m_graphYspeed.separator);
                int count5 = 0;

                for (int i = 0; i < loopNum + 4; i++)
                {
                    PathFigure tempPathFigure = new PathFigure();
                    LineSegment tempLineSegment = new LineSegment();
                    // Index 0 and the index torque separator + 2 use vertical offset 6; all others
                    // use 4.
                    int num2 = (i == 0 || i == m_graphYtorque.separator + 2) ? 6 : 4;

                    // At i = torque separator + 2 the torque spacing is still in use, but that
                    // index draws the first speed tick with count5 at 0, so the spacing has no
                    // effect there.
                    if (i <= m_graphYtorque.separator + 2)
                    {
                        m_dLinespace = m_graphYtorque.spaceSize * m_graphYtorque.spacePixel;
                    }
                    else
                    {
                        m_dLinespace = m_graphYspeed.spaceSize * m_graphYspeed.spacePixel;
                    }

                    // TorqueGraphを縦線でひながら膜姫リを作成
                    if (i < m_graphYtorque.separator + 1 && this.graphManager.m_dGraphHeight > m_dLinespace * i)
                    {
                        // トルク上部線左
                        double num3 = 54;
                        tempPathFigure.StartPoint = new Point(num3, (m_dLinespace * i) + num2);
                        tempLineSegment.Point = new Point(num3 + lenghtOfMesh, (m_dLinespace * i) + num2);
                    }
                    else if (i == m_graphYtorque.separator + 1)
                    {
                        // トルク下部線
                        double num3 = 54;
                        tempPathFigure.StartPoint = new Point(num3, this.graphManager.m_dGraphHeight + num2);
                        tempLineSegment.Point = new Point(num3 + lenghtOfMesh, this.graphManager.m_dGraphHeight + num2);
                    }
                    else if ((m_graphYtorque.separator + 1 < i) && (i < loopNum + 3))
                    {
                        // スピード上部線左
                        double num3 = 1735;
                        tempPathFigure.StartPoint = new Point(num3, m_dLinespace * count5 + num2);
                        tempLineSegment.Point = new Point(num3 + lenghtOfMesh, m_dLinespace * count5 + num2);
                        count5++;
                    }
                    else
                    {
                        // スピード下部線左
                        double num3 = 1735;
                        tempPathFigure.StartPoint = new Point(num3, this.graphManager.m_dGraphHeight + num2);
                        tempLineSegment.Point = new Point(num3 + lenghtOfMesh, this.graphManager.m_dGraphHeight + num2);
                    }

                    tempPathFigure.Segments.Add(tempLineSegment);
                    pathGeo目盛.Figures.Add(tempPathFigure);
                }

                pathStatic目盛.Data = pathGeo目盛;

                // Paths are added only after every part is built, so an exception thrown earlier
                // leaves the list empty after the clear at the start.
                m_listPath_XTime.Add(pathStatic横線);
                m_listPath_XTime.Add(pathStaticSpeed);
                m_listPath_XTime.Add(pathStaticTorque);
                m_listPath_XTime.Add(pathStatic目盛);

                // Labels are created by the shared manager with index 0 for X, 1 for torque and 2
                // for speed.
                this.graphManager.TextLabelCreate(m_graphX, 0);
                this.graphManager.TextLabelCreate(m_graphYtorque, 1);
                this.graphManager.TextLabelCreate(m_graphYspeed, 2);
            }
            catch (Exception)
            {
            }
        }

        // PathFigureの共通項目を整理した
        public Path PFTemp(Path pathTemp, int type)
        {
            // Types other than 0 to 3 return the Path unchanged.
            switch (type)
            {
                case 0:
                    // Both data lines use the same margin so their coordinates line up; only the
                    // stroke color differs between types 0 and 1.
                    pathTemp.Margin = new Windows.UI.Xaml.Thickness(57, 46, 63, 46);
                    pathTemp.Stroke = new SolidColorBrush(Color.FromArgb(255, 79, 129, 189));
                    pathTemp.StrokeLineJoin = PenLineJoin.Round;
                    pathTemp.StrokeMiterLimit = 1;
                    pathTemp.StrokeThickness = 5;
                    break;

                case 1:
                    pathTemp.Margin = new Windows.UI.Xaml.Thickness(57, 46, 63, 46);
                    pathTemp.Stroke = new SolidColorBrush(Color.FromArgb(255, 192, 80, 77));
                    pathTemp.StrokeLineJoin = PenLineJoin.Round;
                    pathTemp.StrokeMiterLimit = 1;
                    pathTemp.StrokeThickness = 5;
                    break;

                case 2:
                    pathTemp.Margin = new Windows.UI.Xaml.Thickness(57, 44, 63, 40);
                    pathTemp.Stroke = new SolidColorBrush(Color.FromArgb(255, 216, 216, 216));
                    pathTemp.StrokeThickness = 2;
                    break;

                case 3:
                    pathTemp.Margin = new Windows.UI.Xaml.Thickness(0, 40, 0, 0);
                    pathTemp.Stroke = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                    pathTemp.StrokeThickness = 2;
                    break;
            }

            return pathTemp;
        }

        // 最大値計算する奴
        public double MaxValue(Collection<GraphData5> graph, int type)
        {
            // Starting at 0 means an empty list, or one holding only negative values, gives 0;
            // type 0 picks the largest XValue, type 1 the largest YValue, and any other type
            // returns 0.
            double max = 0;

            for (int i = 0; i < graph.Count; i++)
            {
                if (type == 0 && max < graph[i].XValue)
                {
                    max = graph[i].XValue;
                }

                if (type == 1 && max < graph[i].YValue)
                {
                    max = graph[i].YValue;
                }
            }

            return max;
        }
    }
}
