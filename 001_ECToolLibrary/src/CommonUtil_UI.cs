/*
 * Page UI helpers. One toggles ScrollViewer scroll bars on resize. The others reach into a
 * ListView's item containers to set check boxes and delete-button text by walking the visual tree.
 * Each list helper gets the container for a row index, collects descendants of one control type
 * depth-first, and picks one by position. They therefore act only on rows whose containers exist
 * and whose template gives the expected number of check boxes.
 */
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace ECToolLibrary
{
    /// <summary>
    /// 画面共通の UI 処理
    /// </summary>
    public static class CommonUtil_UI
    {
        /// <summary>
        /// ページが内容より小さいときだけスクロールバーを出す
        /// </summary>
        public static void CheckPageScrollBarVisibility(Size IN_NewSize, ScrollViewer IN_ScrollViewer)
        {
            // Only FrameworkElement content has MinWidth and MinHeight to compare with. Any other
            // content leaves the scroll bars as they are.
            FrameworkElement content = IN_ScrollViewer.Content as FrameworkElement;
            if (content == null)
            {
                return;
            }
            // Disabled rather than Hidden means that dimension is laid out at the viewport size
            // when the page is large enough. Example: a new width of 800 with content MinWidth
            // 1024 shows the horizontal bar.
            IN_ScrollViewer.HorizontalScrollBarVisibility = IN_NewSize.Width < content.MinWidth ? ScrollBarVisibility.Visible : ScrollBarVisibility.Disabled;
            IN_ScrollViewer.VerticalScrollBarVisibility = IN_NewSize.Height < content.MinHeight ? ScrollBarVisibility.Visible : ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// 表示中の行 IN_iRow の、IN_iCheckCount 個のチェックボックスのうち IN_iColumn 番目を設定する。
        /// IN_iLabel が 1 以上ならその番号を表示する
        /// </summary>
        public static void ListViewHack_SetCheck(ListView IN_ListView, int IN_iCheckCount, int IN_iRow, int IN_iColumn, bool isChecked, int IN_iLabel = 0)
        {
            // GetRowCheckBox returns null when the row has no container or a different number of
            // check boxes, and then this call does nothing.
            CheckBox checkBox = GetRowCheckBox(IN_ListView, IN_iCheckCount, IN_iRow, IN_iColumn);
            if (checkBox != null)
            {
                checkBox.IsChecked = isChecked;
                // A label of 0 or less clears Content, so calling again with 0 removes a number
                // shown earlier.
                checkBox.Content = IN_iLabel > 0 ? IN_iLabel.ToString() : "";
            }
        }

        public static void ListViewHack_SetEnable(ListView IN_ListView, int IN_iCheckCount, int IN_iRow, int IN_iColumn, bool IN_bEnabled)
        {
            CheckBox checkBox = GetRowCheckBox(IN_ListView, IN_iCheckCount, IN_iRow, IN_iColumn);
            if (checkBox != null)
            {
                checkBox.IsEnabled = IN_bEnabled;
            }
        }

        /// <summary>
        /// 表示中の全行の削除ボタンの文字を設定する
        /// </summary>
        public static void ListViewHack_SetDeleteText(ListView IN_ListView, string IN_strText)
        {
            // Rows without a realized container give FindChildren a null parent, which returns an
            // empty list, so those rows are skipped.
            for (int i = 0; i < IN_ListView.Items.Count; i++)
            {
                // Takes the last Button in depth-first order, so the delete button has to be the
                // last Button in the item template.
                Button button = FindChildren<Button>(IN_ListView.ContainerFromIndex(i)).LastOrDefault();
                if (button != null)
                {
                    button.Content = IN_strText;
                }
            }
        }

        private static CheckBox GetRowCheckBox(ListView IN_ListView, int IN_iCheckCount, int IN_iRow, int IN_iColumn)
        {
            List<CheckBox> listCheckBox = FindChildren<CheckBox>(IN_ListView.ContainerFromIndex(IN_iRow));
            // Requiring exactly IN_iCheckCount boxes keeps a template with a different layout from
            // being changed at the wrong box. A column at or beyond the count gives null.
            return listCheckBox.Count == IN_iCheckCount && IN_iColumn < IN_iCheckCount ? listCheckBox[IN_iColumn] : null;
        }

        /// <summary>
        /// Pre-order depth-first: a matching node is added before its own descendants, and matches
        /// nested inside another match are included too. A null parent gives an empty list.
        /// </summary>
        private static List<T> FindChildren<T>(DependencyObject IN_Parent) where T : DependencyObject
        {
            List<T> list = new List<T>();
            if (IN_Parent == null)
            {
                return list;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(IN_Parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(IN_Parent, i);
                if (child is T)
                {
                    list.Add((T)child);
                }
                list.AddRange(FindChildren<T>(child));
            }
            return list;
        }
    }
}
