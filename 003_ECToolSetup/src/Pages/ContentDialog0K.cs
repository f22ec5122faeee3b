/*
 * Notification dialog with a single OK button, whose body text is read and written through the
 * dialog's Content.
 */
using Windows.UI.Xaml.Controls;

namespace ECToolSetup.Pages
{
    /// <summary>
    /// OKボタンだけの通知ダイアログ（本文は Text01）
    /// </summary>
    public sealed class ContentDialog0K : ContentDialog
    {
        public ContentDialog0K()
        {
            PrimaryButtonText = "OK";
        }

        /// <summary>本文</summary>
        public string Text01
        {
            // Yields null when Content holds anything but a string.
            get { return Content as string; }
            set { Content = value; }
        }
    }
}
