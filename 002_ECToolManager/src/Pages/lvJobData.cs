/*
 * Turns one ECToolTighteningData record into display-ready values for a list row: its number, time
 * stamp, sequence and job texts, localized result and transit-state texts, and their colours. The
 * constructor computes everything once. Afterwards StatusDetailPage.OnTransitDataReadEvent only
 * changes isTrqGraphOpenCheck and rewrites the row's status TextBlock directly, leaving
 * isGraphOpenStatus as it was.
 */
namespace ECToolManager.Pages
{
    #region Header files...

    using ECToolManager.Codes;
    using ECToolLibrary;

    using System;

    using Windows.UI.Popups;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Navigation;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Media;
    #endregion

    //Defines an item in a collection of type 'ECToolTighteningData'
    public class lvJobData
    {
        /// <summary>
        /// Position number given by StatusDetailPage.PopulateData, 1 for the oldest record.
        /// ToString returns it, and the page compares it to find the selected row.
        /// </summary>
        public int No { get; private set; }
        public string JobEndTimeText { get; private set; }

        public string SequenceID { get; private set; }
        public UInt32 JobID { get; private set; }
        public UInt32 JobOrder { get; private set; }
        public UInt32 TotalJobCount { get; private set; }
        public string TighteningResult { get; private set; }
        public string JobOrderTotal { get; private set; }

        /// <summary>
        /// Set to red only for a failed result; for a pass it stays null.
        /// </summary>
        public Brush ForeColor { get; private set; }
        public ECToolTighteningData Data { get; private set; }

        private bool m_bTrqGraphOpenCheck;
        /// <summary>
        /// True only for transit state 1. The page enables the torque-graph button from it and
        /// updates it when transit data is read.
        /// </summary>
        public bool isTrqGraphOpenCheck
        {
            get { return m_bTrqGraphOpenCheck; }
            set
            {
                m_bTrqGraphOpenCheck = value;
            }
        }

        private string m_strGraphOpenStatus;
        public string isGraphOpenStatus
        {
            get { return m_strGraphOpenStatus; }
            set
            {
                m_strGraphOpenStatus = value;
            }
        }

        /// <summary>
        /// Starts as an empty brush and is replaced in every branch of the constructor's switch.
        /// </summary>
        private Brush m_brushGraphOpenStatusColor = new SolidColorBrush();
        public Brush isGraphOpenStatusColor
        {
            get { return m_brushGraphOpenStatusColor; }
            set
            {
                m_brushGraphOpenStatusColor = value;
            }
        }

        MultiLanguageSupporter m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
        /** Constructor
         * @param no The index of this item.
         * @param data The data containing the contents to be shown by this object.
         * @warning This constructor works exclusively for objects of type 'ECToolTighteningData'. All related functions need
         * to be changed in order to offer support to some other types of data.
         */
        public lvJobData(int no, ECToolTighteningData data)
        {
            // Texts come from the StatusDetailPage dictionary by fixed name. Its keys 0035 and
            // 0036 are also used by the CSV export, so the list and the export show the same
            // result words.
            var page_index = m_hMultiLanguage.m_dicPages["StatusDetailPage"];
            (No, Data) = (no, data);
            this.JobEndTimeText = data.m_strTimeStamp;


            // The semi-auto ID is tested first. Then 1 to 65534 is shown as a number, and 0 or
            // 65535 and above become empty.
            if (data.m_uSequenceID == ECToolDevice.c_uSemiAutoID) SequenceID = "semi";
            else if (data.m_uSequenceID > 0 && data.m_uSequenceID < 65535u) SequenceID = $"{data.m_uSequenceID}";
            else SequenceID = "";

            (JobID, JobOrder, TotalJobCount) =
                (data.m_uJobID, data.m_uProgressCounterNow, data.m_uProgressCounterTotal);

            // For progress 3 of 5 this gives "3/5".
            JobOrderTotal = $"{JobOrder}/{TotalJobCount}";
            uint iTighteningResult = data.m_uFinalStatusResult;
            if (iTighteningResult == 0x0000)
            {
                TighteningResult = page_index["0035"][m_hMultiLanguage.m_iCurrentLanguage];
            }
            else
            {
                TighteningResult = page_index["0036"][m_hMultiLanguage.m_iCurrentLanguage];
                ForeColor = new SolidColorBrush(Windows.UI.Colors.Red);
            }

            // States 0 to 3 pick text keys 0037 to 0040, in black for 0 and 1 and in red for 2 and
            // 3; any other value gives empty black text.
            switch (data.m_iTransitDataStatus)
            {
                case 0:
                    isGraphOpenStatus = page_index["0037"][m_hMultiLanguage.m_iCurrentLanguage];
                    isGraphOpenStatusColor = new SolidColorBrush(Windows.UI.Colors.Black);
                    isTrqGraphOpenCheck = false;
                    break;
                case 1:
                    isGraphOpenStatus = page_index["0038"][m_hMultiLanguage.m_iCurrentLanguage];
                    isGraphOpenStatusColor = new SolidColorBrush(Windows.UI.Colors.Black);
                    isTrqGraphOpenCheck = true;
                    break;
                case 2:
                    isGraphOpenStatus = page_index["0039"][m_hMultiLanguage.m_iCurrentLanguage];
                    isGraphOpenStatusColor = new SolidColorBrush(Windows.UI.Colors.Red);
                    isTrqGraphOpenCheck = false;
                    break;
                case 3:
                    isGraphOpenStatus = page_index["0040"][m_hMultiLanguage.m_iCurrentLanguage];
                    isGraphOpenStatusColor = new SolidColorBrush(Windows.UI.Colors.Red);
                    isTrqGraphOpenCheck = false;
                    break;
                default:
                    isGraphOpenStatus = "";
                    isGraphOpenStatusColor = new SolidColorBrush(Windows.UI.Colors.Black);
                    isTrqGraphOpenCheck = false;
                    break;
            }

        }

        ///
        /// Returns a string representation of the object (No).
        ///
        public override string ToString()
        {
            return $"{No}";
        }
    }
}
