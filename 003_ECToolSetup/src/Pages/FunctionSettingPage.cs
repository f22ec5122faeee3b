using ECToolLibrary;
using System;

namespace ECToolSetup.Pages
{
    public sealed partial class FunctionSettingPage
    {
        /// <summary>
        /// エラーの種類と対応
        /// </summary>
        async private void ShowWriteFailedDlg(string strMessage)
        {
            // strMessage is ignored; only the fixed title reaches the dialog.
            var dialog = DialogMaker.MakeDialog("[30]機能設定Write失敗通知ダイアログ", DialogType.CONFIRM);
            await dialog.ShowAsync();
        }
    }
}
