/*
 * Entry point of the manager app. OnLaunched first checks whether the window already has a Frame.
 * Only when it has none does it set up the app. Setup means setting the database folder, creating
 * the manager tables, opening the TCP server, reading ECTool.xml and the saved panels, and
 * requesting the USB connection singleton, then creating the Frame. StatusListPage is opened only
 * when the Frame is empty. The window is activated on every launch.
 */
using ECToolLibrary;
using ECToolManager.Codes;
using ECToolManager.Pages;
using Windows.ApplicationModel.Activation;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace ECToolManager
{
    /// <summary>
    /// マネージャーアプリの起動：データベース、LAN の TCP サーバー、コントローラID と USB 接続を一度だけ始め、
    /// Frame を作成してステータス一覧画面（StatusListPage）を表示する
    /// </summary>
    sealed partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        #region 起動
        /// <summary>
        /// 起動時：最初の一回だけ通信とデータベースを始め、StatusListPage へ遷移してウィンドウをアクティブにする
        /// </summary>
        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            Frame hRootFrame = Window.Current.Content as Frame;
            if (hRootFrame == null)
            {
                // Has to come before InitDB and every other DBManager call, because the static
                // queries build their file path from this folder.
                DBManager.m_strDBFolder = ApplicationData.Current.LocalFolder.Path;
                ECToolDeviceManager hDeviceManager = ECToolDeviceManager.GetInstance();
                hDeviceManager.InitDB();
                // 接続ごとの候補は TCP サーバーと同時に受け付け始める（USB のポーリングより先に）
                hDeviceManager.Open_TCP(ECToolDeviceManager.c_iTCPServerPort, ECToolDeviceManager.c_iTCPClients);
                // ECTool.xml の COM ポートを USB 接続に渡し、そのポーリングを始めさせる
                hDeviceManager.LoadControllerID();
                // 登録済みのパネル（オフラインの枠を含む）を、ツールの接続を待たずに表示・削除できるよう読み込む
                hDeviceManager.GetPanelData(hDeviceManager.m_uApp_ControllerID);
                // The instance is discarded here. Open_TCP and LoadControllerID above have already
                // requested it.
                ECToolManagerUSBConnection.GetInstance();

                hRootFrame = new Frame();
                Window.Current.Content = hRootFrame;
            }
            if (hRootFrame.Content == null)
            {
                hRootFrame.Navigate(typeof(StatusListPage), e.Arguments);
            }
            Window.Current.Activate();
        }
        #endregion
    }
}
