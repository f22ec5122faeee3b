/*
 * Keeps the torque and speed graph series in one instance built by a static initializer. The
 * constructor is private, so every caller of GetInstance shares the same two collections, and
 * their contents survive page changes.
 */
using System.Collections.ObjectModel;
using ECToolLibrary;
using ECToolSetup;
using ECToolSetup.Pages;
using ECToolSetup.Codes;
using Windows.Foundation;
using Windows.UI.Popups;
using Windows.Devices.HumanInterfaceDevice;

namespace ECToolSetup.Codes
{
  public class ECToolChartManager
  {
    // シングルトン用実体
    private static ECToolChartManager m_hInstance = new ECToolChartManager();

    // グラフデータは, 画面を遷移しても保持できるようにシングルトンで保持
    public ObservableCollection<GraphData> m_listTorque { set; get; } = new ObservableCollection<GraphData>();
    public ObservableCollection<GraphData> m_listSpeed { set; get; } = new ObservableCollection<GraphData>();


    /// <summary>
    /// 外部から読み出すためのメソッド
    /// </summary>
    public static ECToolChartManager GetInstance()
    {
      return m_hInstance;
    }

    /// <summary>
    /// インスタンスの初期化を行う。
    /// </summary>
    private ECToolChartManager()
    {
      
    }
  }
}
