/*
 * Plain holder for one profile step; the constructor stores its four arguments as given, with no
 * checks, so nulls and negative values pass through.
 */
namespace ECToolSetup.Codes
{
    /// <summary>
    /// 速度プロファイル用のデータ点（1ステップ分）
    /// </summary>
    public class GraphData
    {
        // ステップ名
        public string Name { get; set; }
        // 速度（逆転は負の値）
        public double m_dValue;
        // 完了条件（ComboBox の表示文字列）
        public string CompCond { get; set; }
        // 完了条件の閾値
        public string Threshold { get; set; }

        /// <summary>
        /// データ点を作成する。
        /// </summary>
        public GraphData(string name, double value, string compCond, string threshold)
        {
            Name = name;
            // A public field, not a property, so property-based XAML bindings do not see it.
            m_dValue = value;
            CompCond = compCond;
            Threshold = threshold;
        }
    }
}
