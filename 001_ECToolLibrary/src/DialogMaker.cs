/*
 * Builds and shows the application's ContentDialogs, with their texts taken from the shared
 * MultiLanguageSupporter instance. MakeDialog and MakeMsgDialog create dialogs whose texts are
 * placeholder keys "0000"–"0003", then pass the dialog and its tag to the language supporter.
 * ShowAwaitPreviousDialog uses a static flag so dialogs shown through it appear one at a time.
 * NewFileDialog and InitialSettingDialog build their layouts in code, reading every string from
 * the language table by dialog name and current language index. Their own buttons report the
 * choice through a captured local result, because these dialogs have no built-in buttons.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace ECToolLibrary
{
    public class DialogMaker
    {
        //メッセージダイアログのマルチランゲージ対応
        //"0000"   -> ダイアログのタイトル
        //"0001"   -> ダイアログのメッセージ
        //"0002"   -> ダイアログの一つ目のボタン名
        //"0003"   -> ダイアログの二つ目のボタン名

        private static MultiLanguageSupporter m_hMultiLanguage = MultiLanguageSupporter.GetInstance();        //ダイアログの多言語サポート変数

        /// <summary>
        /// True while no dialog is open through ShowAwaitPreviousDialog; it is static, so every
        /// caller in the process shares it.
        /// </summary>
        private static bool m_bDialogAwaiter = true;

        /// <summary>
        /// Only ShowAwaitPreviousDialog sets this, and nothing here clears it when the dialog
        /// closes, so it keeps the last dialog shown that way.
        /// </summary>
        public static ContentDialog m_ActiveDialog = null;           // 現在表示されているダイアログ

        /// <summary>
        /// The placeholder texts follow the key codes listed above, and the tag is what
        /// ApplyLangData_Dialog receives to select this dialog's language data.
        /// </summary>
        public static ContentDialog MakeDialog(string IN_Tag, DialogType IN_Type = DialogType.Notify)
        {
            ContentDialog NewDialog = null;

            // There is no default branch, so a DialogType other than these three leaves NewDialog
            // null, and reading its Tag below throws NullReferenceException.
            switch (IN_Type)
            {
                case (DialogType.OK):
                    NewDialog = new ContentDialog
                    {
                        Title = "0000",
                        Content = "0001",
                        PrimaryButtonText = "0002",
                        Tag = IN_Tag
                    };
                    break;
                case (DialogType.YesNo):
                    NewDialog = new ContentDialog
                    {
                        Title = "0000",
                        Content = "0001",
                        PrimaryButtonText = "0002",
                        SecondaryButtonText = "0003",
                        Tag = IN_Tag
                    };
                    break;
                case (DialogType.NoButton):
                    NewDialog = new ContentDialog
                    {
                        Title = "0000",
                        Content = "0001",
                        Tag = IN_Tag
                    };
                    break;
            }
            m_hMultiLanguage.ApplyLangData_Dialog((string)NewDialog.Tag, NewDialog);
            return NewDialog;
        }

        /// <summary>
        /// Same three layouts as MakeDialog, but IN_Message is passed with the tag and dialog to
        /// ApplyLangData_MessageDialog.
        /// </summary>
        public static ContentDialog MakeMsgDialog(string IN_Tag, DialogType IN_Type, string IN_Message)
        {
            ContentDialog NewDialog = null;

            switch (IN_Type)
            {
                case (DialogType.OK):
                    NewDialog = new ContentDialog
                    {
                        Title = "0000",
                        Content = "0001",
                        PrimaryButtonText = "0002",
                        Tag = IN_Tag
                    };
                    break;
                case (DialogType.YesNo):
                    NewDialog = new ContentDialog
                    {
                        Title = "0000",
                        Content = "0001",
                        PrimaryButtonText = "0002",
                        SecondaryButtonText = "0003",
                        Tag = IN_Tag
                    };
                    break;
                case (DialogType.NoButton):
                    NewDialog = new ContentDialog
                    {
                        Title = "0000",
                        Content = "0001",
                        Tag = IN_Tag
                    };
                    break;
            }
            m_hMultiLanguage.ApplyLangData_MessageDialog((string)NewDialog.Tag, NewDialog, IN_Message);
            return NewDialog;
        }

        public static async Task<ContentDialogResult> ShowAwaitPreviousDialog(ContentDialog IN_pDialog)
        {
            // Polls every 100 ms until the running dialog releases the flag. A caller arriving
            // while a dialog stays open for one second loops about ten times before showing its
            // own.
            while (!m_bDialogAwaiter)
            {
                await Task.Delay(100);
            }
            // The flag is cleared before ShowAsync and set again once it returns or throws.
            m_bDialogAwaiter = false;
            m_ActiveDialog = IN_pDialog;
            try
            {
                return await IN_pDialog.ShowAsync();
            }
            finally
            {
                m_bDialogAwaiter = true;
            }
        }

        /// <summary>
        /// Shows a form with a numeric ID box and a name box. It returns Primary with the parsed ID
        /// and name, or Secondary/None with 0 and "". The Dictionary indexer throws
        /// KeyNotFoundException if IN_strDialogName is not in m_dicDialogs.
        /// </summary>
        public static async Task<NewFileDialogResult> NewFileDialog(string IN_strDialogName)
        {
            Dictionary<string, string[]> pDic = m_hMultiLanguage.m_dicDialogs[IN_strDialogName];

            ContentDialog NewDialog = new ContentDialog
            {
                Title = pDic["0000"][m_hMultiLanguage.m_iCurrentLanguage]
            };
            ContentDialogResult result = ContentDialogResult.None;

            StackPanel panel = new StackPanel();

            StackPanel horizontal1 = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            StackPanel horizontal2 = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            StackPanel horizontal3 = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            Grid grid1 = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Right
            };

            Button OKButton = new Button
            {
                Margin = new Thickness(5)
            };
            Button CancelButton = new Button
            {
                Margin = new Thickness(5, 5, 45, 5)
            };

            int minWidth = 0;
            int margin = 0;
            // The value is stored in textBox.Tag, where textBox_TextChanged reads it to pick the
            // ID's upper limit: 1 gives 65000, 0 gives 65534.
            switch (IN_strDialogName)
            {
                case "[43]新規Sequence追加ダイアログ":
                    margin = 1;
                    break;
                default:
                    margin = 0;
                    break;
            }

            TextBox textBox = new TextBox
            {
                Margin = new Thickness(5),
                Width = 60,
                HorizontalAlignment = HorizontalAlignment.Left,
                Tag = margin
            };
            // MaxLength caps characters, while textBox2_TextChanged also caps the UTF-8 size at 32
            // bytes. So text made of three-byte characters is held to 10 characters.
            TextBox textBox2 = new TextBox
            {
                Margin = new Thickness(5),
                MaxLength = 32, //subject max input size
                Width = 470
            };

            // The label column width depends on the localized title. Below, MinWidth adds 580,
            // giving 690 for a title containing "Job" and 730 otherwise.
            if (((string)NewDialog.Title).Contains("Job"))
            {
                minWidth = 110;
            }
            else
            {
                minWidth = 150;
            }

            // Checks the ID before closing. Sequence dialogs are recognised by the localized title
            // and Job dialogs by "[31]" in the dialog name; any other dialog closes without a
            // check. On failure, a MessageDialog is shown and the form stays open for correction.
            OKButton.Click += async (sender, args) =>
            {
                InsertState isState = InsertState.OK;
                if (((string)NewDialog.Title).Contains("Sequence"))
                {
                    //Create new sequence
                    isState = GetInsertStateOfSequence(textBox.Text);
                }
                else if (IN_strDialogName.Contains("[31]"))
                {
                    //Add new Job
                    isState = GetInsertStateOfJob(textBox.Text);
                }

                if (isState == InsertState.OK)
                {
                    result = ContentDialogResult.Primary;
                    NewDialog.Hide();
                }
                else
                {
                    // Only Empty and Overlap come from the two checks, so this text is always
                    // replaced before it is shown.
                    string ErrorMessage = "";
                    if (isState == InsertState.Empty)
                    {
                        ErrorMessage = pDic["0006"][m_hMultiLanguage.m_iCurrentLanguage];
                    }
                    else if (isState == InsertState.Overlap)
                    {
                        ErrorMessage = pDic["0007"][m_hMultiLanguage.m_iCurrentLanguage];
                    }
                    await new MessageDialog(ErrorMessage).ShowAsync();
                }
            };

            CancelButton.Click += (sender, args) =>
            {
                result = ContentDialogResult.Secondary;
                NewDialog.Hide();
            };

            textBox.TextChanged += textBox_TextChanged;
            textBox2.TextChanged += textBox2_TextChanged;

            TextBlock text1 = new TextBlock
            {
                Text = pDic["0002"][m_hMultiLanguage.m_iCurrentLanguage],
                Margin = new Thickness(5),
                Tag = "",
                Width = minWidth
            };
            horizontal1.Children.Add(text1);

            horizontal1.Children.Add(textBox);

            TextBlock text2 = new TextBlock
            {
                Text = pDic["0003"][m_hMultiLanguage.m_iCurrentLanguage],
                Margin = new Thickness(5),
                Tag = "",
                Width = minWidth
            };
            horizontal2.Children.Add(text2);

            horizontal2.Children.Add(textBox2);

            panel.Children.Add(new TextBlock
            {
                Text = pDic["0001"][m_hMultiLanguage.m_iCurrentLanguage],
                Margin = new Thickness(5),
                Tag = "",

            });

            OKButton.Content = pDic["0004"][m_hMultiLanguage.m_iCurrentLanguage];
            CancelButton.Content = pDic["0005"][m_hMultiLanguage.m_iCurrentLanguage];

            horizontal3.Children.Add(OKButton);
            horizontal3.Children.Add(CancelButton);
            grid1.Children.Add(horizontal3);
            panel.Children.Add(horizontal1);
            panel.Children.Add(horizontal2);
            panel.Children.Add(grid1);
            NewDialog.Content = panel;
            NewDialog.MinWidth = minWidth + 580;

            // The ShowAsync return value is ignored, because the button handlers set result.
            // Closing the dialog any other way leaves result as None.
            await NewDialog.ShowAsync();
            if (result == ContentDialogResult.Secondary || result == ContentDialogResult.None)
            {
                return new NewFileDialogResult(result, 0, "");
            }
            // For Sequence and "[31]" dialogs, the OK check has already confirmed that the ID
            // parses as an integer.
            return new NewFileDialogResult(result, int.Parse(textBox.Text), textBox2.Text);
        }

        /// <summary>
        /// Any text int.TryParse rejects, including "", gives Empty. An integer already present as
        /// SEQUENCE_ID in t_sequence_data gives Overlap, and anything else gives OK. The reader is
        /// disposed after HasRows has been read.
        /// </summary>
        private static InsertState GetInsertStateOfSequence(string str)
        {
            InsertState result = InsertState.OK;
            if (IsNumeric(str))
            {
                DBManager.QueryResult isValueID = DBManager.DoQuery(String.Format("Select `SEQUENCE_ID` FROM `t_sequence_data` WHERE `SEQUENCE_ID` = '{0}';", str));
                if (isValueID.QueryReader.HasRows)
                {
                    result = InsertState.Overlap;
                }
                isValueID.QueryReader.Dispose();
            }
            else
            {
                result = InsertState.Empty;
            }
            return result;
        }

        /// <summary>
        /// Same decision as GetInsertStateOfSequence, checked against Job_ID in T_JOB_PARAMETER.
        /// </summary>
        private static InsertState GetInsertStateOfJob(string str)
        {
            InsertState result = InsertState.OK;
            if (IsNumeric(str))
            {
                DBManager.QueryResult isValueID = DBManager.DoQuery(String.Format("Select `Job_ID` FROM `T_JOB_PARAMETER` WHERE `Job_ID` = '{0}';", str));
                if (isValueID.QueryReader.HasRows)
                {
                    result = InsertState.Overlap;
                }
                isValueID.QueryReader.Dispose();
            }
            else
            {
                result = InsertState.Empty;
            }
            return result;
        }

        /// <summary>
        /// Removes the last character whenever the text is not an integer between 1 and the limit.
        /// With the limit 65000, typing "650001" is cut back to "65000". Empty text is allowed so
        /// the box can be cleared. Setting Text raises TextChanged again, so the shorter text is
        /// checked in turn, and the caret is moved to the end.
        /// </summary>
        private static void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text.Equals("")) return;
            int resultNum;
            // Tag is unboxed as int, so it must hold the int set from margin in NewFileDialog.
            int resultnum = ((int)textBox.Tag == 1) ? 65000 : 65534;
            if (!int.TryParse(textBox.Text, out resultNum) || resultNum > resultnum || resultNum < 1)
            {
                textBox.Text = textBox.Text.Substring(0, textBox.Text.Length - 1);
                textBox.Select(textBox.Text.Length, 0);
            }
        }

        /// <summary>
        /// Trims one character per event until the UTF-8 byte count is 32 or less. Each Text
        /// assignment raises this handler again: eleven three-byte characters (33 bytes) become ten
        /// (30 bytes).
        /// </summary>
        private static void textBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null) return;
            TextBox textBox = (TextBox)sender;
            if (Encoding.UTF8.GetByteCount(textBox.Text) > 32)
            {
                textBox.Text = textBox.Text.Substring(0, textBox.Text.Length - 1);
                textBox.Select(textBox.Text.Length, 0);
            }
        }

        /// <summary>
        /// int.TryParse also accepts a leading sign and surrounding whitespace, so "-5" counts as
        /// numeric here even though textBox_TextChanged rejects values below 1.
        /// </summary>
        private static bool IsNumeric(string stTarget)
        {
            int val;
            return int.TryParse(stTarget, out val);
        }

        /// <summary>
        /// Shows two wrapped message lines above OK and Cancel buttons. It returns Primary or
        /// Secondary from the buttons, or None if the dialog is closed another way.
        /// </summary>
        public static async Task<ContentDialogResult> InitialSettingDialog(string IN_strDialogName)
        {
            Dictionary<string, string[]> pDic = m_hMultiLanguage.m_dicDialogs[IN_strDialogName];

            ContentDialog NewDialog = new ContentDialog
            {
                Title = pDic["0000"][m_hMultiLanguage.m_iCurrentLanguage]
            };
            ContentDialogResult result = ContentDialogResult.None;

            StackPanel panel = new StackPanel();

            StackPanel horizontal1 = new StackPanel
            {
                Orientation = Orientation.Vertical
            };
            StackPanel horizontal2 = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            Grid grid1 = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Button OKButton = new Button
            {
                Margin = new Thickness(5)
            };
            Button CancelButton = new Button
            {
                Margin = new Thickness(5)
            };

            OKButton.Click += (sender, args) =>
            {
                result = ContentDialogResult.Primary;
                NewDialog.Hide();
            };

            CancelButton.Click += (sender, args) =>
            {
                result = ContentDialogResult.Secondary;
                NewDialog.Hide();
            };

            TextBlock text1 = new TextBlock
            {
                Text = pDic["0001"][m_hMultiLanguage.m_iCurrentLanguage],
                Margin = new Thickness(5),
                TextWrapping = TextWrapping.Wrap,
            };
            TextBlock text2 = new TextBlock
            {
                Text = pDic["0002"][m_hMultiLanguage.m_iCurrentLanguage],
                Margin = new Thickness(5),
                TextWrapping = TextWrapping.Wrap,
            };

            horizontal1.Children.Add(text1);
            horizontal1.Children.Add(text2);
            // The bottom margin of 30 separates the stacked messages from the button row below.
            horizontal1.Margin = new Thickness(0, 0, 0, 30);

            panel.Children.Add(horizontal1);

            OKButton.Content = pDic["0003"][m_hMultiLanguage.m_iCurrentLanguage];
            CancelButton.Content = pDic["0004"][m_hMultiLanguage.m_iCurrentLanguage];
            horizontal2.Children.Add(OKButton);
            horizontal2.Children.Add(CancelButton);
            grid1.Children.Add(horizontal2);
            panel.Children.Add(grid1);
            NewDialog.Content = panel;
            await NewDialog.ShowAsync();

            return result;
        }
    }
}
