/*
 * Code-behind for a page that shows and edits one PLC data record: a vehicle ID, a process ID and
 * a sequence list bound to a list view. BackupData copies the sequence entries so RestoreData can
 * roll them back and the sequence cell handlers can compare against them, which means it must run
 * before those cells are edited. PopulateData pushes the record into the controls on the UI
 * dispatcher, and SaveData copies the two text boxes back the same way. Each text-change handler
 * first trims input that breaks a length or range limit, then paints the box yellow when it
 * differs from the stored or backed-up value and white when it matches.
 */
using ECToolLibrary;
using ECToolManager.Codes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace ECToolManager.Pages
{
    public sealed partial class PLCDetailPage : Page
    {
        public ECToolPLCData m_pPLCData;
        public String PanelIndex = "";
        private MultiLanguageSupporter m_hMultiLanguage = MultiLanguageSupporter.GetInstance();
        /// <summary>
        /// Holds separate copies of the sequence entries, so editing the bound items leaves these
        /// values unchanged.
        /// </summary>
        List<ECToolPLC_Sequence> m_listSequence_forBackup= new List<ECToolPLC_Sequence>();

        public PLCDetailPage()
        {
            this.InitializeComponent();

            // The default ToString gives the full type name, so segment 2 of
            // "ECToolManager.Pages.PLCDetailPage" is "PLCDetailPage", the key used for language
            // data.
            this.m_hMultiLanguage.ApplyLangData_Page(this.ToString().Split('.')[2], this);
        }

        public void BackupData()
        {
            if (m_pPLCData != null)
            {
                m_listSequence_forBackup.Clear();
                foreach (var item in m_pPLCData.m_listSequence)
                {
                    // New objects are built from the field values so the snapshot is detached from
                    // the live list.
                    m_listSequence_forBackup.Add(new ECToolPLC_Sequence(item.m_strNo, item.m_strDeviceID, item.m_strSequenceID));
                }
            }
        }
        public void RestoreData()
        {
            // Copies back the first eight entries field by field, so both lists are expected to
            // hold at least eight items.
            for (int i = 0; i < 8; i++)
            {
                m_pPLCData.m_listSequence[i].m_strNo = m_listSequence_forBackup[i].m_strNo;
                m_pPLCData.m_listSequence[i].m_strDeviceID = m_listSequence_forBackup[i].m_strDeviceID;
                m_pPLCData.m_listSequence[i].m_strSequenceID = m_listSequence_forBackup[i].m_strSequenceID;
            }
        }
        public async void PopulateData()
        {
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
           {
               tbVehicleID.Text = this.m_pPLCData.m_strVehicleID;
               tbProcessID.Text = this.m_pPLCData.m_strProcessID;
               // Clearing the source first makes the list view rebind even when the same list
               // instance is assigned again.
               lvList.ItemsSource = null;
               lvList.ItemsSource = this.m_pPLCData.m_listSequence;
               lblIndex.Text = "Panel " + PanelIndex;
           }
          );
        }
        public async Task<bool> SaveData()
        {
            bool result = false;
            try
            {
                await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                {
                    this.m_pPLCData.m_strVehicleID = tbVehicleID.Text;
                    this.m_pPLCData.m_strProcessID = tbProcessID.Text;
                }
                );
                // Reached only when the dispatcher call finished without throwing; any exception
                // leaves the result false.
                result = true;
            }
            catch (Exception)
            {

            }

            return result;
        }

        private void tbVehicleID_TextChanged(object sender, Windows.UI.Xaml.Controls.TextChangedEventArgs e)
        {
            checkInputASCII(sender);
            TextBox tb = (TextBox)sender;
            // Compares with the stored record, so yellow marks a value not yet saved.
            if (tb.Text == this.m_pPLCData.m_strVehicleID)
                tb.Background = new SolidColorBrush(Colors.White);
            else
                tb.Background = new SolidColorBrush(Colors.Yellow);
        }

        private void tbProcessID_TextChanged(object sender, Windows.UI.Xaml.Controls.TextChangedEventArgs e)
        {
            checkInputUtf8(sender);
            TextBox tb = (TextBox)sender;
            if (tb.Text == this.m_pPLCData.m_strProcessID)
                tb.Background = new SolidColorBrush(Colors.White);
            else
                tb.Background = new SolidColorBrush(Colors.Yellow);
        }

        public void checkInputUtf8(object sender)
        {
            TextBox tb = (TextBox)sender;
            // UTF-8 byte count, so multi-byte characters use up the 32-byte limit faster than
            // ASCII ones; only the last character is removed per call.
            if (Encoding.UTF8.GetByteCount(tb.Text) > 32)
            {
                tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
                tb.Select(tb.Text.Length, 0);
            }
        }
        public void checkInputASCII(object sender)
        {
            TextBox tb = (TextBox)sender;
            // ASCII encoding counts one byte per character, so the limit amounts to 25 characters.
            if (Encoding.ASCII.GetByteCount(tb.Text) > 25)
            {
                tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
                tb.Select(tb.Text.Length, 0);
            }
        }

        private void txtDeviceID_TextChanged(object sender, Windows.UI.Xaml.Controls.TextChangedEventArgs e)
        {
            checkInputID(sender);
            TextBox tb = (TextBox)sender;
            if (tb.Tag != null)
            {
                // Tag holds the 1-based row number as a string, so Tag "3" selects backup entry 2.
                int i = int.Parse((String)tb.Tag) - 1;
                if (tb.Text != this.m_listSequence_forBackup[i].DeviceID)
                    tb.Background = new SolidColorBrush(Colors.Yellow);
                else
                    tb.Background = new SolidColorBrush(Colors.White);
            }
        }

        private void txtSequenceID_TextChanged(object sender, Windows.UI.Xaml.Controls.TextChangedEventArgs e)
        {
            checkInputID(sender);
            TextBox tb = (TextBox)sender;
            if (tb.Tag != null)
            {
                int i = int.Parse((String)tb.Tag) - 1;
                if (tb.Text != this.m_listSequence_forBackup[i].SequenceID)
                    tb.Background = new SolidColorBrush(Colors.Yellow);
                else
                    tb.Background = new SolidColorBrush(Colors.White);
            }
        }

        private void checkInputID(object sender)
        {
            try
            {
                int devid;
                TextBox tb = (TextBox)sender;
                // Accepts 1 to 65534, so typing "65535" trims it to "6553". An empty box fails the
                // parse, and Substring(0, -1) then throws, which the catch swallows, leaving the
                // box empty.
                if (!int.TryParse(tb.Text, out devid) || devid > 65534 || devid < 1)
                {
                    tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
                    tb.Select(tb.Text.Length, 0);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
