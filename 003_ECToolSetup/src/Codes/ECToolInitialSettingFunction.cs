using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices;
using Windows.UI.Xaml.Controls;
using ECToolLibrary;
using ECToolSetup.Codes;
using System.Diagnostics;
using Windows.UI.Xaml;
using ECToolSetup.Pages;

namespace ECToolSetup.Codes
{
  public class ECToolInitialSettingFunction
  {
    // シングルトン用実体
    private static ECToolInitialSettingFunction m_hInstance = new ECToolInitialSettingFunction();

    // このインタフェースクラスでしか　MLP通信に使わないので、クラス内でシングルトンを保持
    private ZALVEVELComm m_hZALVEVELComm = ZALVEVELComm.GetInstance();
    private ECToolUSBConnection m_hUSBConnection = ECToolUSBConnection.GetInstance();
    private MultiLanguageSupporter m_hMultiLanguage = MultiLanguageSupporter.GetInstance();

    // 設定値もこのクラスでシングルトンを保持
    private ECToolSetupData m_hSetupData = ECToolSetupData.GetInstance();

    // 設定値以外で使う変数
    private uint m_uIsUnread = 0;
    private bool m_bTighteningDataRequest = false;
    private bool m_bTighteningDataResultOK = false;

    // インスタンス内での占有ロック用Object
    Object m_objLock_Transaction = new Object();

    // クエリを保持するリストを, 呼ぶたびに新規に作成する
    public List<string> m_listQueries;

    // 初期設定が呼ばれたかどうかのチェック用
    private bool m_bInitialSettingCalled = false;

    /// <summary>
    /// 外部から使うメソッド
    /// </summary>
    /// <returns></returns>
    public static ECToolInitialSettingFunction GetInstance()
    {
      return m_hInstance;
    }

    /// <summary>
    /// インスタンスの初期化を行う。
    /// </summary>
    public ECToolInitialSettingFunction()
    {
      // The handler is registered per instance, and the static instance is created on first use of
      // the class.
      m_hZALVEVELComm.ZALVEVELTransactionReceived += OnZALVEVELTransactionReceived;
    }

    /// <summary>
    /// 通信コールバックの登録を解除する。
    /// </summary>
    ~ECToolInitialSettingFunction()
    {
      m_hZALVEVELComm.ZALVEVELTransactionReceived -= OnZALVEVELTransactionReceived;
    }

    /// <summary>
    /// 通信コールバック
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="e"></param>
    void OnZALVEVELTransactionReceived(object obj, ZALVEVELEventArgs e)
    {
      // Set when any item in this event belongs to the tightening result upload response, whatever
      // its group.
      bool bIsTightenResultArrived = false;
      foreach (var result in e.m_listReadResult)
      {
        if (result.m_strCommandName == "(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Response")
        {
          if (result.m_strGroupName == "Result of Request")
          {
            if (result.m_strName == "結果コード" && result.m_uData == 0x0000)
            {
              // Only a result code of 0 marks success; this flag is never cleared here, so one
              // success stays true for later calls.
              m_bTighteningDataResultOK = true;
            }
          }
          else if (result.m_strGroupName == "Tightening ID")
          {
            if (result.m_strName == "ID値")
            {
              // The tightening ID value decides which dialog is shown: 0 means no unread results
              // are waiting.
              this.m_uIsUnread = result.m_uData;
            }
          }

          bIsTightenResultArrived = true;
        }
      }

      if (bIsTightenResultArrived == true)
      {
        // The waiting loop in InitialSetting reads this flag under the same lock.
        lock (m_objLock_Transaction)
        {
          m_bTighteningDataRequest = true;
        }
      }
    }

    /// <summary>
    /// 初期設定が呼ばれたかどうかを返す
    /// </summary>
    /// <returns></returns>
    public bool GetInitialSettingCalled()
    {
      return m_bInitialSettingCalled;
    }

    public void ResetInitialSettingCalled()
    {
      m_bInitialSettingCalled = false;
    }

    /// <summary>
    /// 外部から呼ぶメソッド - 初期設定手順を実行
    /// </summary>
    /// <returns></returns>
    public async Task<bool> InitialSetting()
    {
      // 戻りメッセージ結果を初期化する為, ここで初期設定呼び出しフラグを立てておく
      m_bInitialSettingCalled = true;

      // Nothing runs, and true is still returned, unless USB is open and the USB connect process
      // succeeded.
      if (true == m_hZALVEVELComm.IsOpened(ZALVEVELComm_Type.ZALVEVELComm_Type_USB) &&
          true == m_hUSBConnection.IsUSBConnectProcessOK())
      {
        // 通信チェック用フラグの初期化
        m_bTighteningDataRequest = false;

        // ここがコネクションチェック
        new Task(delegate
        {
          // Index 1 of the request's parameter list is sent as the literal string "0000" rather
          // than a real value.
          m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Request"][1].m_strValue = "0000";
          m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Request"][1].m_bUseRealValue = false;
          m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL EC tool メッセージ仕様) Tightening Result Upload Request");
        }).Start();

        // レスポンス存在のチェックをし, 存在する場合は終了
        Stopwatch fwatch = new Stopwatch();
        fwatch.Start();
        // Polls every 1 ms until the response arrives or CommonUtil.g_iTimeoutCount seconds pass;
        // a timeout leaves the flag false and leads to the system error dialog.
        while (m_bTighteningDataRequest == false)
        {
          lock (m_objLock_Transaction)
          {
            if (m_bTighteningDataRequest == true)
            {
              break;
            }
          }

          TimeSpan ts = fwatch.Elapsed;
          if (ts.TotalSeconds >= CommonUtil.g_iTimeoutCount)
          {
            break;
          }

          await Task.Delay(1);
        }

        // 通信テストOK (通信エラーの場合は行われない)
        if (m_bTighteningDataRequest && m_bTighteningDataResultOK)
        {
          string strMsgDlg = "";
          if (m_uIsUnread == 0)
          {
            strMsgDlg = "InitialSettingDialog1"; //①伝達データはありません。初期設定でClearしますか?
          }
          else
          {
            strMsgDlg = "InitialSettingDialog2"; //②伝達データはあります。初期設定でClearしますか?
          }

          // Primary means Yes, Secondary means No; any other result does nothing.
          ContentDialogResult result = await DialogMaker.InitialSettingDialog(strMsgDlg);

          if (result == ContentDialogResult.Primary)
          {
            // クエリが有る場合
            if (m_listQueries != null)
            {
              // 本当にクエリが有る場合
              if (m_listQueries.Count > 0)
              {
                // A non-empty query list goes through a second confirmation; null and empty lists
                // are treated the same.
                SaveProcess_1();
              }
              // クエリは有るけど, 中身が無い場合
              else
              {
                SaveProcess_2();
              }
            }
            // クエリが無い場合
            else
            {
              SaveProcess_2();
            }
          }
          // NOボタンが押された場合 (ページ遷移の場合もこれ)
          else if (result == ContentDialogResult.Secondary)
          {
            // クエリが有る場合
            if (m_listQueries != null)
            {
              // 本当にクエリが有る場合
              if (m_listQueries.Count > 0)
              {
                SaveProcess_3();
              }
              // クエリは有るけど, 中身が無い場合
              else
              {
                SaveProcess_4();
              }
            }
            // クエリが無い場合
            else
            {
              SaveProcess_4();
            }
          }
        }
        // 通信エラーの場合
        else
        {
          await DialogMaker.ShowAwaitPreviousDialog(DialogMaker.MakeDialog("[99]システムエラー発生ダイアログ", DialogType.DialogType_Localizing));
        }
      }

      // Returns true in every path, including communication errors and when nothing ran, so
      // callers cannot use it as a success indicator.
      return true;
    }

    /// <summary>
    /// マーカ類リセットコード (こちらは通信用)
    /// </summary>
    private void ResetIndication()
    {
      new Task(delegate
      {
        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Reset Indication"][1].m_strValue = "0001";
        m_hZALVEVELComm.ParameterDictionary["(ZALVEVEL システム仕様) Reset Indication"][1].m_bUseRealValue = false;
        m_hZALVEVELComm.SendProtocol_Serial("(ZALVEVEL システム仕様) Reset Indication");
      }).Start();
    }

    /// <summary>
    /// 保存呼び出しコード 初期設定が無効な状態で, 書き込みボタンが押されたとき
    /// </summary>
    private async void SaveProcess_1()
    {
      // async void: the caller returns before this dialog closes, and exceptions are not seen by
      // InitialSetting.
      ContentDialogResult result = await DialogMaker.MakeDialog("EC Tool 初期化", DialogType.DialogType_YesNo).ShowAsync();

      if (result == ContentDialogResult.Primary)
      {
        // YESが押された場合はまずDBにクエリを投げる
        foreach (string query in m_listQueries)
        {
          // Queries run in list order before the indicators are reset and the data is cleared.
          ECToolLibrary.DBManager.DoNonQuery(query);
        }

        // Both Yes and No reset the indicators and the setup data; only Yes also applies the
        // queries.
        ResetIndication();

        m_hSetupData.ResetData();

        Frame rootFrame = Window.Current.Content as Frame;
        rootFrame.Navigate(typeof(SettingSelectionPage));
      }
      // NOボタンが押された場合 (ページ遷移の場合もこれ)
      else if (result == ContentDialogResult.Secondary)
      {
        ResetIndication();

        m_hSetupData.ResetData();

        Frame rootFrame = Window.Current.Content as Frame;
        rootFrame.Navigate(typeof(SettingSelectionPage));
      }
    }

    /// <summary>
    /// 保存呼び出しコード 初期設定が有効な状態で, 書き込みボタンが押された場合
    /// </summary>
    private void SaveProcess_2()
    {
      ResetIndication();

      m_hSetupData.ResetData();

      // ダイアログを通ったので, 設定選択画面に飛ぶ
      Frame rootFrame = Window.Current.Content as Frame;
      rootFrame.Navigate(typeof(SettingSelectionPage));
    }

    /// <summary>
    /// 設定破棄を伴うページ遷移コード 初期設定が無効な状態で, ページ遷移が為された場合
    /// </summary>
    private async void SaveProcess_3()
    {
      // 初期設定が無効な状態で, なにかページ遷移を空けてシステムメニューにジャンプする際のダイアログ
      ContentDialogResult result = await DialogMaker.MakeDialog("EC Tool 初期化", DialogType.DialogType_YesNo).ShowAsync();

      // 初期設定への変更 OKボタンが押された
      if (result == ContentDialogResult.Primary)
      {
        foreach (string query in m_listQueries)
        {
          ECToolLibrary.DBManager.DoNonQuery(query);
        }

        // マーカを起こさないように乗っ取り = DBと通信の持つ設定量が異なるので, 無用な書き込みを抑止
        Frame rootFrame = Window.Current.Content as Frame;
        rootFrame.Navigate(typeof(SettingSelectionPage));
      }
      // 初期設定への変更 NOボタンが押された
      else if (result == ContentDialogResult.Secondary)
      {
        Frame rootFrame = Window.Current.Content as Frame;
        rootFrame.Navigate(typeof(SettingSelectionPage));
      }
    }

    /// <summary>
    /// 破壊を前提としたページ遷移コード 初期設定が無効な状態で, ページ遷移が為された場合
    /// Leftメニューを遷移することを指す
    /// </summary>
    private void SaveProcess_4()
    {
      // マーカを起こさないように乗っ取り = DBと通信の持つ設定量が異なるので, 無用な書き込みを抑止
      Frame rootFrame = Window.Current.Content as Frame;
      rootFrame.Navigate(typeof(SettingSelectionPage));
    }
  }
}
