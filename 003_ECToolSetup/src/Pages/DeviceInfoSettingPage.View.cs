/*
 * Builds a settings page entirely in code: each control is created, given its name and, for inputs
 * and buttons, hooked to its change, toggle or click handler. The controls are stacked in one
 * vertical panel inside a grid inside a scroll viewer, with each address laid out by small helper
 * factories as a row of four three-character boxes split by dot labels. A root grid layers the
 * scroll viewer, a half-transparent overlay that starts collapsed, and a progress ring, in that
 * order, so later children draw on top. Two small handlers navigate back and hide the dialog.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using ECToolLibrary;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Shapes;

// 空白ページの項目テンプレートについては、https://go.microsoft.com/fwlink/?LinkId=234238 を参照してください

namespace ECToolSetup.Pages
{
    /// <summary>
    /// それ自体で使用できる空白ページまたはフレーム内に移動できる空白ページ。
    /// </summary>
    public sealed partial class DeviceInfoSettingPage : Page
    {
        /// <summary>
        /// Outermost scrolling container; its content is SubGrid, which holds the single vertical
        /// StackPanel of all inputs.
        /// </summary>
        private ScrollViewer scrollViewer;
        private Grid SubGrid;
        private TextBlock textBlock;
        private TextBlock textBlock1;
        private TextBlock textBlock1_Copy;
        private TextBlock textBlock1_Copy1;
        private Button btnImport;
        private Button btnExport;
        private TextBox txtDescription1;
        private TextBlock textBlock1_Copy2;
        private TextBox txtDescription2;
        private TextBlock textBlock_Copy;
        private TextBlock textBlock1_Copy3;
        private TextBlock textBlock1_Copy4;
        private TextBox txtSSID;
        private TextBlock textBlock1_Copy5;
        private ComboBox ddlEncryptionType;
        private TextBlock textBlock1_Copy6;
        private PasswordBox pwPassword;
        private TextBlock textBlock_Copy1;
        private TextBlock textBlock1_Copy7;
        private TextBlock textBlock1_Copy8;
        private ComboBox ddlDHCP;
        private TextBlock textBlock1_Copy9;
        private TextBlock textBlock1_Copy10;
        private ComboBox ddlSubnetMaskLength;
        private TextBlock textBlock1_Copy11;
        private TextBlock textBlock1_Copy12;
        private TextBlock textBlock1_Copy13;
        private Button btnRead;
        private Button btnWrite;
        private Button btnWriteNetwork;
        /// <summary>
        /// Each address uses four octet boxes; all four in a group share one TextChanged handler,
        /// so that handler runs on an edit to any octet.
        /// </summary>
        private TextBox txtIPAddress_1;
        private TextBox txtIPAddress_2;
        private TextBox txtIPAddress_3;
        private TextBox txtIPAddress_4;
        private TextBlock textBlock2;
        private TextBlock textBlock2_Copy;
        private TextBlock textBlock2_Copy1;
        private TextBox txtDefaultGateway_1;
        private TextBox txtDefaultGateway_2;
        private TextBox txtDefaultGateway_3;
        private TextBox txtDefaultGateway_4;
        private TextBlock textBlock2_Copy2;
        private TextBlock textBlock2_Copy3;
        private TextBlock textBlock2_Copy4;
        private TextBox txtPrimaryDNSAddress_1;
        private TextBox txtPrimaryDNSAddress_2;
        private TextBox txtPrimaryDNSAddress_3;
        private TextBox txtPrimaryDNSAddress_4;
        private TextBlock textBlock2_Copy5;
        private TextBlock textBlock2_Copy6;
        private TextBlock textBlock2_Copy7;
        private TextBox txtSecondaryDNSAddress_1;
        private TextBox txtSecondaryDNSAddress_2;
        private TextBox txtSecondaryDNSAddress_3;
        private TextBox txtSecondaryDNSAddress_4;
        private TextBlock textBlock2_Copy8;
        private TextBlock textBlock2_Copy9;
        private TextBlock textBlock2_Copy10;
        private TextBlock textIPAddressInfo;
        private TextBlock textBlock1_Copy14;
        private TextBox txtControllerIPAddress_1;
        private TextBox txtControllerIPAddress_2;
        private TextBox txtControllerIPAddress_3;
        private TextBox txtControllerIPAddress_4;
        private TextBlock textBlock2_Copy11;
        private TextBlock textBlock2_Copy12;
        private TextBlock textBlock2_Copy13;
        private TextBlock lblDeviceID;
        private Button btnIssueID;
        private ToggleSwitch toggleWLAN;
        /// <summary>
        /// Added to the root grid after the scroll viewer, so it covers the whole page; filled
        /// black at alpha 128 of 255 and collapsed at start, so it blocks nothing until made
        /// visible.
        /// </summary>
        private Rectangle rectSemiTransparency;
        /// <summary>
        /// Added last to the root grid, so it draws above both the content and the overlay.
        /// </summary>
        private ProgressRing progressring;

        // 画面レイアウトの構築
        private void InitializeComponent()
        {
            textBlock = Named(new TextBlock(), "textBlock");
            textBlock1 = Named(new TextBlock(), "textBlock1");
            textBlock1_Copy = Named(new TextBlock(), "textBlock1_Copy");
            textBlock1_Copy1 = Named(new TextBlock(), "textBlock1_Copy1");

            btnImport = Named(new Button(), "btnImport");
            btnImport.Click += btnImport_Click;

            btnExport = Named(new Button(), "btnExport");
            btnExport.Click += btnExport_Click;

            txtDescription1 = Named(new TextBox(), "txtDescription1");
            txtDescription1.TextChanged += txtDescription1_TextChanged;

            textBlock1_Copy2 = Named(new TextBlock(), "textBlock1_Copy2");

            txtDescription2 = Named(new TextBox(), "txtDescription2");
            txtDescription2.TextChanged += txtDescription2_TextChanged;

            textBlock_Copy = Named(new TextBlock(), "textBlock_Copy");
            textBlock1_Copy3 = Named(new TextBlock(), "textBlock1_Copy3");
            textBlock1_Copy4 = Named(new TextBlock(), "textBlock1_Copy4");

            txtSSID = Named(new TextBox(), "txtSSID");
            txtSSID.TextChanged += txtSSID_TextChanged;

            textBlock1_Copy5 = Named(new TextBlock(), "textBlock1_Copy5");

            ddlEncryptionType = Named(new ComboBox(), "ddlEncryptionType");
            ddlEncryptionType.SelectionChanged += ddlEncryptionType_SelectionChanged;

            textBlock1_Copy6 = Named(new TextBlock(), "textBlock1_Copy6");

            pwPassword = Named(new PasswordBox(), "pwPassword");
            pwPassword.PasswordChanged += pwPassword_PasswordChanged;

            textBlock_Copy1 = Named(new TextBlock(), "textBlock_Copy1");
            textBlock1_Copy7 = Named(new TextBlock(), "textBlock1_Copy7");
            textBlock1_Copy8 = Named(new TextBlock(), "textBlock1_Copy8");

            ddlDHCP = Named(new ComboBox(), "ddlDHCP");
            ddlDHCP.SelectionChanged += ddlDHCP_SelectionChanged;

            textBlock1_Copy9 = Named(new TextBlock(), "textBlock1_Copy9");
            textBlock1_Copy10 = Named(new TextBlock(), "textBlock1_Copy10");

            ddlSubnetMaskLength = Named(new ComboBox(), "ddlSubnetMaskLength");
            ddlSubnetMaskLength.SelectionChanged += ddlSubnetMaskLength_SelectionChanged;

            textBlock1_Copy11 = Named(new TextBlock(), "textBlock1_Copy11");
            textBlock1_Copy12 = Named(new TextBlock(), "textBlock1_Copy12");
            textBlock1_Copy13 = Named(new TextBlock(), "textBlock1_Copy13");

            btnRead = Named(new Button(), "btnRead");
            btnRead.Click += btnRead_Click;

            btnWrite = Named(new Button(), "btnWrite");
            btnWrite.Click += btnWrite_Click;

            btnWriteNetwork = Named(new Button(), "btnWriteNetwork");
            btnWriteNetwork.Click += btnWriteNetwork_Click;

            txtIPAddress_1 = CreateAddressBox("txtIPAddress_1", txtIPAddress_TextChanged);
            txtIPAddress_2 = CreateAddressBox("txtIPAddress_2", txtIPAddress_TextChanged);
            txtIPAddress_3 = CreateAddressBox("txtIPAddress_3", txtIPAddress_TextChanged);
            txtIPAddress_4 = CreateAddressBox("txtIPAddress_4", txtIPAddress_TextChanged);
            textBlock2 = CreateAddressSeparator("textBlock2");
            textBlock2_Copy = CreateAddressSeparator("textBlock2_Copy");
            textBlock2_Copy1 = CreateAddressSeparator("textBlock2_Copy1");

            txtDefaultGateway_1 = CreateAddressBox("txtDefaultGateway_1", txtDefaultGateway_TextChanged);
            txtDefaultGateway_2 = CreateAddressBox("txtDefaultGateway_2", txtDefaultGateway_TextChanged);
            txtDefaultGateway_3 = CreateAddressBox("txtDefaultGateway_3", txtDefaultGateway_TextChanged);
            txtDefaultGateway_4 = CreateAddressBox("txtDefaultGateway_4", txtDefaultGateway_TextChanged);
            textBlock2_Copy2 = CreateAddressSeparator("textBlock2_Copy2");
            textBlock2_Copy3 = CreateAddressSeparator("textBlock2_Copy3");
            textBlock2_Copy4 = CreateAddressSeparator("textBlock2_Copy4");

            txtPrimaryDNSAddress_1 = CreateAddressBox("txtPrimaryDNSAddress_1", txtPrimaryDNSAddress_TextChanged);
            txtPrimaryDNSAddress_2 = CreateAddressBox("txtPrimaryDNSAddress_2", txtPrimaryDNSAddress_TextChanged);
            txtPrimaryDNSAddress_3 = CreateAddressBox("txtPrimaryDNSAddress_3", txtPrimaryDNSAddress_TextChanged);
            txtPrimaryDNSAddress_4 = CreateAddressBox("txtPrimaryDNSAddress_4", txtPrimaryDNSAddress_TextChanged);
            textBlock2_Copy5 = CreateAddressSeparator("textBlock2_Copy5");
            textBlock2_Copy6 = CreateAddressSeparator("textBlock2_Copy6");
            textBlock2_Copy7 = CreateAddressSeparator("textBlock2_Copy7");

            txtSecondaryDNSAddress_1 = CreateAddressBox("txtSecondaryDNSAddress_1", txtSecondaryDNSAddress_TextChanged);
            txtSecondaryDNSAddress_2 = CreateAddressBox("txtSecondaryDNSAddress_2", txtSecondaryDNSAddress_TextChanged);
            txtSecondaryDNSAddress_3 = CreateAddressBox("txtSecondaryDNSAddress_3", txtSecondaryDNSAddress_TextChanged);
            txtSecondaryDNSAddress_4 = CreateAddressBox("txtSecondaryDNSAddress_4", txtSecondaryDNSAddress_TextChanged);
            textBlock2_Copy8 = CreateAddressSeparator("textBlock2_Copy8");
            textBlock2_Copy9 = CreateAddressSeparator("textBlock2_Copy9");
            textBlock2_Copy10 = CreateAddressSeparator("textBlock2_Copy10");

            textIPAddressInfo = Named(new TextBlock(), "textIPAddressInfo");
            textBlock1_Copy14 = Named(new TextBlock(), "textBlock1_Copy14");

            txtControllerIPAddress_1 = CreateAddressBox("txtControllerIPAddress_1", txtControllerIPAddress_TextChanged);
            txtControllerIPAddress_2 = CreateAddressBox("txtControllerIPAddress_2", txtControllerIPAddress_TextChanged);
            txtControllerIPAddress_3 = CreateAddressBox("txtControllerIPAddress_3", txtControllerIPAddress_TextChanged);
            txtControllerIPAddress_4 = CreateAddressBox("txtControllerIPAddress_4", txtControllerIPAddress_TextChanged);
            textBlock2_Copy11 = CreateAddressSeparator("textBlock2_Copy11");
            textBlock2_Copy12 = CreateAddressSeparator("textBlock2_Copy12");
            textBlock2_Copy13 = CreateAddressSeparator("textBlock2_Copy13");

            lblDeviceID = Named(new TextBlock(), "lblDeviceID");

            btnIssueID = Named(new Button(), "btnIssueID");
            btnIssueID.Click += btnIssueID_Click;

            toggleWLAN = Named(new ToggleSwitch(), "toggleWLAN");
            toggleWLAN.Toggled += toggleWLAN_Toggled;

            StackPanel contentPanel = new StackPanel();
            contentPanel.Children.Add(textBlock);
            contentPanel.Children.Add(textBlock1);
            contentPanel.Children.Add(textBlock1_Copy);
            contentPanel.Children.Add(textBlock1_Copy1);
            contentPanel.Children.Add(CreateRow(btnImport, btnExport));
            contentPanel.Children.Add(txtDescription1);
            contentPanel.Children.Add(textBlock1_Copy2);
            contentPanel.Children.Add(txtDescription2);
            contentPanel.Children.Add(textBlock_Copy);
            contentPanel.Children.Add(toggleWLAN);
            contentPanel.Children.Add(textBlock1_Copy3);
            contentPanel.Children.Add(textBlock1_Copy4);
            contentPanel.Children.Add(txtSSID);
            contentPanel.Children.Add(textBlock1_Copy5);
            contentPanel.Children.Add(ddlEncryptionType);
            contentPanel.Children.Add(textBlock1_Copy6);
            contentPanel.Children.Add(pwPassword);
            contentPanel.Children.Add(textBlock_Copy1);
            contentPanel.Children.Add(textBlock1_Copy7);
            contentPanel.Children.Add(textBlock1_Copy8);
            contentPanel.Children.Add(ddlDHCP);
            contentPanel.Children.Add(textBlock1_Copy9);
            contentPanel.Children.Add(CreateRow(txtIPAddress_1, textBlock2, txtIPAddress_2, textBlock2_Copy, txtIPAddress_3, textBlock2_Copy1, txtIPAddress_4));
            contentPanel.Children.Add(textBlock1_Copy10);
            contentPanel.Children.Add(ddlSubnetMaskLength);
            contentPanel.Children.Add(textBlock1_Copy11);
            contentPanel.Children.Add(CreateRow(txtDefaultGateway_1, textBlock2_Copy2, txtDefaultGateway_2, textBlock2_Copy3, txtDefaultGateway_3, textBlock2_Copy4, txtDefaultGateway_4));
            contentPanel.Children.Add(textBlock1_Copy12);
            contentPanel.Children.Add(CreateRow(txtPrimaryDNSAddress_1, textBlock2_Copy5, txtPrimaryDNSAddress_2, textBlock2_Copy6, txtPrimaryDNSAddress_3, textBlock2_Copy7, txtPrimaryDNSAddress_4));
            contentPanel.Children.Add(textBlock1_Copy13);
            contentPanel.Children.Add(CreateRow(txtSecondaryDNSAddress_1, textBlock2_Copy8, txtSecondaryDNSAddress_2, textBlock2_Copy9, txtSecondaryDNSAddress_3, textBlock2_Copy10, txtSecondaryDNSAddress_4));
            contentPanel.Children.Add(textIPAddressInfo);
            contentPanel.Children.Add(btnWriteNetwork);
            contentPanel.Children.Add(textBlock1_Copy14);
            contentPanel.Children.Add(CreateRow(txtControllerIPAddress_1, textBlock2_Copy11, txtControllerIPAddress_2, textBlock2_Copy12, txtControllerIPAddress_3, textBlock2_Copy13, txtControllerIPAddress_4));
            contentPanel.Children.Add(CreateRow(lblDeviceID, btnIssueID));
            contentPanel.Children.Add(CreateRow(btnRead, btnWrite));

            SubGrid = Named(new Grid(), "SubGrid");
            SubGrid.Children.Add(contentPanel);

            scrollViewer = Named(new ScrollViewer(), "scrollViewer");
            scrollViewer.Content = SubGrid;

            rectSemiTransparency = Named(new Rectangle(), "rectSemiTransparency");
            rectSemiTransparency.Fill = new SolidColorBrush(Windows.UI.Color.FromArgb(128, 0, 0, 0));
            rectSemiTransparency.Visibility = Visibility.Collapsed;

            progressring = Named(new ProgressRing(), "progressring");

            Grid rootGrid = new Grid();
            rootGrid.Children.Add(scrollViewer);
            rootGrid.Children.Add(rectSemiTransparency);
            rootGrid.Children.Add(progressring);

            Content = rootGrid;
        }

        /// <summary>
        /// Sets the element's Name and returns the same instance typed as T, so creation, naming
        /// and assignment fit in one expression.
        /// </summary>
        private static T Named<T>(T element, String name) where T : FrameworkElement
        {
            element.Name = name;
            return element;
        }

        private static TextBox CreateAddressBox(String name, TextChangedEventHandler handler)
        {
            TextBox textBox = Named(new TextBox(), name);
            // Three characters fit any decimal octet from 0 to 255, such as "192"; this limits
            // length only.
            textBox.MaxLength = 3;
            textBox.TextChanged += handler;
            return textBox;
        }

        private static TextBlock CreateAddressSeparator(String name)
        {
            TextBlock separator = Named(new TextBlock(), name);
            separator.Text = ".";
            // Centers the dot vertically within its horizontal row of boxes.
            separator.VerticalAlignment = VerticalAlignment.Center;
            return separator;
        }

        /// <summary>
        /// Lays elements left to right in the order passed; an address row passes box, dot, box,
        /// dot, box, dot, box, giving seven children.
        /// </summary>
        private static StackPanel CreateRow(params UIElement[] elements)
        {
            StackPanel row = new StackPanel();
            row.Orientation = Orientation.Horizontal;
            foreach (UIElement element in elements)
            {
                row.Children.Add(element);
            }
            return row;
        }

        private void btnBack_Click()
        {
            // Navigates the page's frame to SettingSelectionPage.
            Frame.Navigate(typeof(SettingSelectionPage));
        }

        private void DlgOnWrongIPAddress_PrimaryButtonClick()
        {
            // m_Dialog must already be assigned here, since calling Hide on a null reference
            // throws.
            m_Dialog.Hide();
        }
    }
}
