/*
 * Small parameterless helpers for this page, which navigate its frame to the setting selection
 * page, hide the page's dialog, disable the write button or reload the page's data.
 */
using Microsoft.Data.Sqlite;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;

namespace ECToolSetup.Pages
{
    public sealed partial class FunctionSettingPage : Page
    {
        private void btnWriteWorkAround()
        {
            // This uses the Frame that hosts the page, so it throws if the page has no hosting
            // Frame.
            base.Frame.Navigate(typeof(SettingSelectionPage));
        }
        private void okButtonClick()
        {
            m_Dialog.Hide();
        }
        private void AgreeButtonClick()
        {
            btnWrite.IsEnabled = false;
        }

        private void LoadDataWorkAround()
        {
            LoadData();
        }
    }

}
