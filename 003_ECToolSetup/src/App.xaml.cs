/*
 * Starts the setup app by putting a Frame in the window and showing the settings selection page,
 * and forwards the system back button to the page being shown. OnLaunched registers the back
 * handler only when it creates the Frame, so a later launch does not attach it twice.
 */
using System.Reflection;
using ECToolSetup.Pages;
using Windows.ApplicationModel.Activation;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace ECToolSetup
{
    /// <summary>
    /// セットアップアプリの起動：Frame を作成してユーザー設定選択画面（SettingSelectionPage）を表示する
    /// </summary>
    sealed partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        #region 起動
        /// <summary>
        /// 起動時：Frame を作成し、SettingSelectionPage へ遷移してウィンドウをアクティブにする
        /// </summary>
        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            Frame hRootFrame = Window.Current.Content as Frame;
            if (hRootFrame == null)
            {
                hRootFrame = new Frame();
                Window.Current.Content = hRootFrame;
                SystemNavigationManager.GetForCurrentView().AppViewBackButtonVisibility = AppViewBackButtonVisibility.Visible;
                SystemNavigationManager.GetForCurrentView().BackRequested += OnBackRequested;
            }
            // Navigates only when the Frame is empty, so a launch onto an existing page keeps that
            // page and its state.
            if (hRootFrame.Content == null)
            {
                hRootFrame.Navigate(typeof(SettingSelectionPage), e.Arguments);
            }
            Window.Current.Activate();
        }

        /// <summary>
        /// 戻る要求を表示中のページの OnBackRequested（public / private のどちらも）へ渡す
        /// </summary>
        private void OnBackRequested(object sender, BackRequestedEventArgs e)
        {
            object hPage = (Window.Current.Content as Frame)?.Content;
            // The method is found by name through reflection; if there is no Frame, no page, or no
            // such method, the null-conditional calls skip the invoke silently.
            hPage?.GetType().GetMethod("OnBackRequested", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(hPage, new object[] { sender, e });
        }
        #endregion
    }
}
