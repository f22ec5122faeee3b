/*
 * Bundles a ContentDialogResult with an integer ID and a description string so that a new-file
 * dialog can hand back all three as one object.
 */
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;

namespace ECToolLibrary
{
    public class NewFileDialogResult
    {
        public ContentDialogResult m_Result;
        public int m_iID;
		public string m_strDescription;

        public NewFileDialogResult(ContentDialogResult IN_Result, int IN_iJobID, string IN_strJobDescription)
        {
            m_Result = IN_Result;
            m_iID = IN_iJobID;
            m_strDescription = IN_strJobDescription;
        }
    }
}
