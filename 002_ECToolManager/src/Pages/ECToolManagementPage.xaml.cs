/*
 * Lists the registered EC Tool devices held by the shared device manager, and lets the user
 * unregister one after confirming. When the page loads, each manager device is copied into a
 * display element and the sorted list is given to the list view. Deleting a device removes it from
 * the t_ectool_mng table, from the manager's list and from the page's list, then refreshes the
 * view.
 */
using Microsoft.Data.Sqlite;
using ECToolLibrary;
using ECToolManager.Codes;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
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
    /// <summary>
    /// Display snapshot of one device: read-only properties expose the public fields, which
    /// LoadData fills by copying the matching device values.
    /// </summary>
    public class ECToolDeviceListElement
    {
        public uint m_uDeviceID = 0;
        public string m_strDeviceDescription1 = "";
        public string m_strDeviceDescription2 = "";
        public string m_strMacAddress = "";
        /// <summary>
        /// True when the device has no panel, or its panel is not connected; false while a panel is
        /// connected.
        /// </summary>
        public bool m_bIsEnabled = false;

        public uint DeviceID
        {
            get
            {
                return m_uDeviceID;
            }
        }
        public string DeviceDescription1
        {
            get
            {
                return m_strDeviceDescription1;
            }
        }
        public string DeviceDescription2
        {
            get
            {
                return m_strDeviceDescription2;
            }
        }
        public string MacAddress
        {
            get
            {
                return m_strMacAddress;
            }
        }
        public bool IsEnabled
        {
            get
            {
                return m_bIsEnabled;
            }
        }
    }

    public sealed partial class ECToolManagementPage : Page
    {
        /// <summary>
        /// Singleton shared with other code, so removing a device from its list affects everything
        /// that reads that list.
        /// </summary>
        private ECToolDeviceManager m_hDeviceManager;
        private List<ECToolDeviceListElement> m_listDeviceListElement = null;

        public ECToolManagementPage()
        {
            this.InitializeComponent();
            // Only one back handler may stay attached, so it is removed on Unloaded and cannot act
            // for a page that is no longer shown.
            m_hDeviceManager = ECToolDeviceManager.GetInstance();
            m_listDeviceListElement = new List<ECToolDeviceListElement>();
            Loaded += OnFormLoaded;
            SystemNavigationManager.GetForCurrentView().BackRequested += OnBackRequested;
            Unloaded += (sender, e) => SystemNavigationManager.GetForCurrentView().BackRequested -= OnBackRequested;
        }

        private void OnFormLoaded(object sender, RoutedEventArgs e)
        {
            LoadData();
            PopulateData();
        }

        private void LoadData()
        {
            uint uRowCount = 0;
            foreach (ECToolDevice pDevice in m_hDeviceManager.m_listDevice)
            {
                ECToolDeviceListElement pNewElement = new ECToolDeviceListElement();
                pNewElement.m_uDeviceID = pDevice.m_uDeviceID;
                pNewElement.m_strDeviceDescription1 = pDevice.m_strDescription1;
                pNewElement.m_strDeviceDescription2 = pDevice.m_strDescription2;
                pNewElement.m_strMacAddress = pDevice.m_strMacAddress;
                if (pDevice.m_pPanel == null)
                {
                    pNewElement.m_bIsEnabled = true;
                }
                else
                {
                    // A connected panel makes the element disabled.
                    pNewElement.m_bIsEnabled = (pDevice.m_pPanel.m_bConnected == false);
                }

                m_listDeviceListElement.Add(pNewElement);
                uRowCount++;
            }
        }

        /// <summary>
        /// Clearing ItemsSource first makes the list view reload the same list instance, since
        /// assigning an identical reference does not trigger a refresh.
        /// </summary>
        private void PopulateData()
        {
            lvDevices.ItemsSource = null;
            lvDevices.ItemsSource = m_listDeviceListElement;

            // Orders by ascending device ID, for example IDs 7, 2, 5 become 2, 5, 7.
            m_listDeviceListElement.Sort((a, b) => a.m_uDeviceID.CompareTo(b.m_uDeviceID));
        }

        private void OnBackRequested(object sender, BackRequestedEventArgs e)
        {
            if (Frame.CanGoBack)
            {
                Frame.GoBack();
            }
        }

        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its device ID in Tag, and the ID must be a boxed uint for
            // this cast to succeed.
            uint uDeviceIDSelected = (uint)((Button)sender).Tag;
            ECToolDevice pDevice = null;

            // Finds the manager's own device object, so the Remove call below removes that same
            // instance.
            foreach (ECToolDevice pDeviceCandidate in m_hDeviceManager.m_listDevice)
            {
                if (pDeviceCandidate.m_uDeviceID == uDeviceIDSelected)
                {
                    pDevice = pDeviceCandidate;
                    break;
                }
            }

            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                ContentDialog pConfirmationDialg = DialogMaker.MakeDialog("[54]EC Tool登録解除確認ダイアログ", DialogType.YesNo);
                // The dialog's content text works as a format string: {0} is filled with the
                // device ID, {1} with description 1 and {2} with description 2.
                pConfirmationDialg.Content = String.Format((string)pConfirmationDialg.Content, pDevice.m_uDeviceID, pDevice.m_strDescription1, pDevice.m_strDescription2);
                // Primary is the Yes button of the YesNo dialog, and any other result leaves
                // everything unchanged.
                if (await DialogMaker.ShowAwaitPreviousDialog(pConfirmationDialg) == ContentDialogResult.Primary)
                {
                    //テーブルから削除する
                    DBManager.DoQuery(String.Format("delete from `t_ectool_mng` where device_id={0}", pDevice.m_uDeviceID));
                    // The in-memory lists are updated to match the deleted row, so the view needs
                    // no reload from the database.
                    m_hDeviceManager.m_listDevice.Remove(pDevice);
                    m_listDeviceListElement.RemoveAll(pElement => pElement.m_uDeviceID == pDevice.m_uDeviceID);
                    PopulateData();
                }
            });
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Passes the new page size and the scroll viewer to the shared helper, which decides
            // the scroll bar visibility.
            CommonUtil_UI.CheckPageScrollBarVisibility(e.NewSize, scrollViewer);
        }
    }
}
