/*
 * Settings page for editing a controller ID and name, choosing a serial port and switching the
 * display language. On load it applies the language strings, selects the current language, fills
 * the ID and name boxes from the shared device manager, and then refreshes the port list. The text
 * and selection handlers trim input that is over the limit and paint a field yellow while it
 * differs from the stored value. Saving validates the input, writes it into the shared objects,
 * calls SaveContollerID and then re-runs those handlers so the highlights return to white.
 */
using ECToolLibrary;
using ECToolManager.Codes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace ECToolManager.Pages
{
  public sealed partial class AppSettingPage : Page
  {
    /// <summary>
    /// 多言語管理フレームワーク。
    /// </summary>
    private MultiLanguageSupporter m_hMultiLanguage;

    /// <summary>
    /// USB通訊管理オブジェクト
    /// </summary>
    private ECToolManagerUSBConnection m_hUSBConnection = null;

    /// <summary>
    /// MLP通訊オブジェクトの作成
    /// </summary>
    private ZALVEVELComm m_hZALVEVELComm;

    /// <summary>
    /// ECTool共用データ作成
    /// </summary>
    private ECToolDeviceManager m_hECToolDeviceManager = null;

    public AppSettingPage()
    {
      // This must run first, because every handler below reads the named controls it creates.
      this.InitializeComponent();
      // Each field holds the instance returned by GetInstance, so changes written here go into
      // objects that other callers of GetInstance also receive.
      m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
      m_hUSBConnection = ECToolManagerUSBConnection.GetInstance();
      m_hZALVEVELComm = ZALVEVELComm.GetInstance();
      m_hECToolDeviceManager = ECToolDeviceManager.GetInstance();
      Loaded += OnFormLoaded;
      SystemNavigationManager.GetForCurrentView().BackRequested += OnBackRequested;
      // Detaches the back handler when the page unloads, so a page that is no longer shown stops
      // navigating on back requests.
      Unloaded += (sender, e) => SystemNavigationManager.GetForCurrentView().BackRequested -= OnBackRequested;
    }

    #region ローディング・バインド

    /// <summary>
    /// Loading画面の表示・非表示のアニメーション処理を行う。
    /// </summary>
    /// <param name="IN_bVisible">true:表示 false:非表示</param>
    private async void ShowLoadingScreen(bool IN_bVisible)
    {
      // RunAsync moves the change onto the UI thread, and callers cannot await it because the
      // method is async void.
      await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
     () =>
     {
       if (IN_bVisible == true)
       {
         // オブジェクトの表示
         rectSemiTransparency.Visibility = Visibility.Visible;
         progressring.IsActive = true;
       }
       else if (IN_bVisible == false)
       {
         // オブジェクトの非表示
         rectSemiTransparency.Visibility = Visibility.Collapsed;
         progressring.IsActive = false;
       }
     });
    }

    #endregion ローディング・バインド
    #region ロード

    private async void OnFormLoaded(object sender, RoutedEventArgs e)
    {
      // 言語リスト（combo_language の Tag）を埋めて現在の言語を選ぶ
      m_hMultiLanguage.ApplyLangData_Page(this.ToString().Split('.')[2] + "_Manager", this);
      // Runs after ApplyLangData_Page, because that call fills combo_language before an index is
      // selected.
      SelectComboBoxItem();
      LoadData();
      // Runs last, after the ID and name boxes are filled, because it awaits a refresh of the port
      // list.
      await SetComportList();
    }

    /// <summary>
    /// ユーザー情報データを画面へ設定。
    /// </summary>
    private void LoadData()
    {
      m_hECToolDeviceManager.LoadControllerID();

      // An ID below 1 counts as unset, so the box is shown empty instead of showing "0".
      if (m_hECToolDeviceManager.m_uApp_ControllerID < 1)
      {
        txtControllerID.Text = "";
      }
      else
      {
        // テキストボックスに設定
        txtControllerID.Text = m_hECToolDeviceManager.m_uApp_ControllerID.ToString();
      }
      txtControllerName.Text = m_hECToolDeviceManager.m_strApp_ControllerName.ToString();

      // Moves the caret to the end of each box without selecting any text.
      txtControllerID.Select(txtControllerID.Text.Length, 0);
      txtControllerName.Select(txtControllerName.Text.Length, 0);
    }

    /// <summary>
    /// 利用可能なコムポートリストをドロップダウンリストに設定する
    /// </summary>
    /// <returns></returns>
    private async Task SetComportList()
    {
      // 利用可能なコムポートリスト取得
      List<string> lstPorts = await GetPorts();

      // 保存されている機器が利用可能かチェック
      if (lstPorts.Contains(m_hUSBConnection.m_strComport))
      {
        // The saved port is still present, so the list is used unchanged and that port is
        // selected.
        ddlcomport.ItemsSource = lstPorts;
        ddlcomport.SelectedItem = m_hUSBConnection.m_strComport;
      }
      else
      {
        // 利用不可の場合は未接続状態で保存しているために
        // ドロップダウンリストに「未接続」オプションで追加する
        m_hUSBConnection.m_strComport = "";
        // An empty entry at index 0 stands for "not connected", and the saved port is cleared to
        // match; for example, a saved "COM3" with ports ["COM4"] gives ["", "COM4"] with ""
        // selected.
        lstPorts.Insert(0, "");

        ddlcomport.ItemsSource = lstPorts;
        ddlcomport.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// 利用できるシリアルポートのリストを取得。
    /// </summary>
    /// <returns></returns>
    public async Task<List<string>> GetPorts()
    {
      // 利用可能なポートリストを更新
      await m_hZALVEVELComm.UpdatePortList();
      // Copies the ports into a new list, so the Insert in SetComportList does not change
      // SerialPorts itself.
      return new List<string>(m_hZALVEVELComm.SerialPorts);
    }

    /// <summary>
    /// 戻るボタンが押された場合は戻る
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnBackRequested(object sender, BackRequestedEventArgs e)
    {
      // Navigates back only when the frame has history.
      if (Frame.CanGoBack)
      {
        Frame.GoBack();
      }
    }

    #endregion ロード
    #region 設定保存

    private async void btnSave_Click(object sender, RoutedEventArgs e)
    {
      // 一時保存用変数生成
      uint CtrlID = 0;
      // Parsing fails for empty text, a minus sign or a value above the uint maximum, and any
      // failure stops the save without a message.
      bool bIDresult = uint.TryParse(txtControllerID.Text, out CtrlID);

      // IDチェック
      if (!bIDresult || CtrlID < 1 || CtrlID > 65534)
      {
        // 強制終了
        return;
      }

      // 名称チェック
      byte[] byte_ControllerName = Encoding.UTF8.GetBytes(txtControllerName.Text);
      // The limit is 32 UTF-8 bytes, not 32 characters; for example, 11 characters that take 3
      // bytes each make 33 bytes and are rejected.
      if (byte_ControllerName.Count() > 32)
      {
        // 強制終了
        return;
      }

      // 共用データにユーザー設定を保存
      m_hECToolDeviceManager.m_uApp_ControllerID = CtrlID;
      m_hECToolDeviceManager.m_strApp_ControllerName = txtControllerName.Text;

      // デバイスが未選択の場合は未選択状態（空の文字列）で保存
      if(ddlcomport.SelectedItem == null)
      {
        m_hUSBConnection.m_strComport = "";
      }
      else
      {
        // An empty string selected here is saved as "not connected", the same as no selection.
        m_hUSBConnection.m_strComport = ddlcomport.SelectedValue.ToString();
      }

      // 設定保存
      m_hECToolDeviceManager.SaveContollerID();

      // 画面を表示されている値に更新
      ddlcomport_SelectionChanged(null, null);
      // These are called with null arguments and now compare against the values just saved, so the
      // yellow highlights clear.
      txtControllerID_TextChanged(null, null);
      txtControllerName_TextChanged(null, null);

      // アプリ設定更新完了ポップアップを表示する。
      await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("アプリ設定保存完了", DialogType.ShortMeg));
    }
    #endregion 設定保存
    #region USBコムポートDDL操作

    /// <summary>
    /// USBコムポート未選択時、選択変更時に呼び出される
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ddlcomport_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // With nothing selected, the current color stays as it is.
      if (ddlcomport.SelectedItem == null)
      {
        return;
      }

      // 既存の情報から変更があったらイロ変える。
      if (ddlcomport.SelectedValue.ToString() != m_hUSBConnection.m_strComport)
      {
        // Yellow marks a port that differs from the saved one.
        ddlcomport.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
      }
      else
      {
        ddlcomport.Background = new SolidColorBrush(Windows.UI.Colors.White);
      }
    }

    #endregion USBコムポートDDL操作

    /// <summary>
    /// Removes the last character when the text is not an int or is above 65534; for example,
    /// "65535" becomes "6553". On an empty box Substring throws, and the empty catch swallows the
    /// exception.
    /// </summary>
    public void CheckInputID(object sender)
    {
      try
      {
        // ここで入力内容チェック
        var tb = (TextBox)sender;

        // 数値取得
        if (int.TryParse(tb.Text, out var num))
        {
          // Negative numbers pass here, and the range check in txtControllerID_TextChanged
          // disables saving for them.
          if (num <= 65534) return; // 数値
        }

        // 文字列、65534以上なのでバックスペース
        tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
        tb.Select(tb.Text.Length, 0);
      }
      catch (Exception) { }
    }

    #region テキストボックス操作

    private void txtControllerID_TextChanged(object sender, TextChangedEventArgs e)
    {
      CheckInputID(sender);

      // Only 1 to 65534 enables saving, which is the same range btnSave_Click checks.
      if (int.TryParse(txtControllerID.Text, out int num)
          && num > 0 && num < 65535)
      {
        btnSave.IsEnabled = true;
        txtControllerID.BorderBrush = new SolidColorBrush(Windows.UI.Colors.Gray);
      }
      else
      {
        btnSave.IsEnabled = false;
        txtControllerID.BorderBrush = new SolidColorBrush(Windows.UI.Colors.Red);
      }

      // Compares text with the stored number; a stored 0 shows "" in the box, and "" differs from
      // "0", so the box turns yellow.
      if (txtControllerID.Text != m_hECToolDeviceManager.m_uApp_ControllerID.ToString())
      {
        txtControllerID.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
      }
      else
      {
        txtControllerID.Background = new SolidColorBrush(Windows.UI.Colors.White);
      }
    }

    public void checkInputUtf8(object sender)
    {
      if (sender == null) return;

      var tb = (TextBox)sender;

      // バイトデータ取得
      byte[] byteData = Encoding.UTF8.GetBytes(tb.Text);

      // 32文字以上ならバックスペース
      if (byteData.Count() > 32)
      {
        // Only the final character is removed on each change.
        tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
        tb.Select(tb.Text.Length, 0);
      }
    }

    private void txtControllerName_TextChanged(object sender, TextChangedEventArgs e)
    {
      checkInputUtf8(sender);

      // Yellow marks a name that differs from the stored one.
      if (txtControllerName.Text != m_hECToolDeviceManager.m_strApp_ControllerName)
      {
        txtControllerName.Background = new SolidColorBrush(Windows.UI.Colors.Yellow);
      }
      else
      {
        txtControllerName.Background = new SolidColorBrush(Windows.UI.Colors.White);
      }
    }

    #endregion テキストボックス操作
    #region 画面保管管理

    private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Updates the scrollbar visibility for the new page size.
      CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
    }
    #endregion 画面保管管理

    #region 多言語対応

    private void SelectComboBoxItem()
    {
      // デフォルトの言語をセレクトしておく
      combo_language.SelectedIndex = m_hMultiLanguage.m_iCurrentLanguage;
    }

    /// <summary>
    /// コンボボックス言語変更ボタンを押下
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void Combo_language_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Returns when nothing is selected, for example while the items are being cleared.
      if (combo_language.SelectedItem == null) return;

      int iSelectedLanguage = combo_language.SelectedIndex;

      // 選択した言語を記録
      if (m_hMultiLanguage.m_iCurrentLanguage != iSelectedLanguage)
      {
        // ReplaceExisting overwrites any earlier language file.
        StorageFile ecdWriteFile = await ApplicationData.Current.LocalFolder.CreateFileAsync("ECToolLanguage.xml", CreationCollisionOption.ReplaceExisting);

        // 言語設定情報を書き込み
        using (var Stream = await ecdWriteFile.OpenAsync(FileAccessMode.ReadWrite))
        using (var Writer = System.Xml.XmlWriter.Create(Stream.AsStreamForWrite(),
                                        new System.Xml.XmlWriterSettings() { Async = true }))
        {
          Writer.WriteStartElement("ECTool");

          // 一件分の言語設定を書き込む
          Writer.WriteStartElement("Language");
          Writer.WriteAttributeString("value", iSelectedLanguage.ToString());

          // Flushes the buffered XML into the file stream before the writer and the stream are
          // disposed.
          Writer.Flush();
        }

        // リセットして再読込
        combo_language.Items.Clear();
        // The reload runs after the using block has closed the file that was just written.
        m_hMultiLanguage.LoadSetting();

        // 表示の更新
        string strCLassName = this.ToString().Split('.')[2] + "_Manager";
        m_hMultiLanguage.ApplyLangData_Page(strCLassName, this);

        SelectComboBoxItem();
      }
    }

    #endregion 多言語対応
  }
}
