/*
 * Loads a language index from a settings XML file and a translation table from the packaged
 * Language.xml, then uses them to replace text on dialogs and pages. Each translation is an array
 * of eleven strings ordered jp, en, fr, de, it, nl, es, cs, sk, hu, pl, and m_iCurrentLanguage
 * picks one column from it. The single instance is built during static initialization, and its
 * constructor runs LoadSetting and then LoadData. Dialogs are translated through reflection over
 * their properties. Pages are translated by walking the visual tree and matching each control's
 * Tag to a translation id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace ECToolLibrary
{
    public class MultiLanguageSupporter
    {
        /// <summary>
        /// Both XML files have already been read by the time this returns, because the instance is
        /// created eagerly.
        /// </summary>
        public static MultiLanguageSupporter GetInstance() { return m_hInstance; }

        /// <summary>
        /// Depth-first search that returns the first match in child order, or null if none. The
        /// match needs the exact runtime type, so subclasses of targetType are not found.
        /// </summary>
        public static T FindControl<T>(UIElement parent, Type targetType, string ControlName) where T : FrameworkElement
        {
            if (parent == null)
            {
                return null;
            }
            // The cast to T only runs after the exact type check has passed.
            if (parent.GetType() == targetType && ((T)parent).Name == ControlName)
            {
                return (T)parent;
            }
            T result = null;
            for (int i = 0, count = VisualTreeHelper.GetChildrenCount(parent); i < count; i++)
            {
                var child = (UIElement)VisualTreeHelper.GetChild(parent, i);
                // A matching subtree is searched twice, once to test it and once to fetch the
                // result.
                if (FindControl<T>(child, targetType, ControlName) != null)
                {
                    result = FindControl<T>(child, targetType, ControlName);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// LoadSetting runs first, but LoadData does not depend on it. Both read files
        /// synchronously, so a missing or malformed file raises an exception when the type is first
        /// used.
        /// </summary>
        private MultiLanguageSupporter()
        {
            LoadSetting();
            LoadData();
        }

        public void LoadSetting()
        {
            // A user-specific file in local app data takes priority, and the packaged default is
            // used only when it is absent.
            string settingFilePath = Path.Combine(ApplicationData.Current.LocalFolder.Path, "ECToolLanguage.xml");
            if (!File.Exists(settingFilePath))
            {
                settingFilePath = Path.Combine(Package.Current.InstalledLocation.Path, @"Assets\Settings\ECTool.xml");
            }
            XDocument doc = XDocument.Load(settingFilePath);

            string root = doc.Root.Name.ToString();

            foreach (XElement item in doc.Root.Elements())
            {
                if (item.Name == "Language")
                {
                    // This becomes the column index for every Apply method, where 0 is jp and 10
                    // is pl. If there are several Language elements, the last one wins, and a
                    // non-numeric value throws.
                    m_iCurrentLanguage = int.Parse(item.Attribute("value").Value);
                }
            }
        }
        public void LoadData()
        {
            string strFilePath = Path.Combine(Package.Current.InstalledLocation.Path, @"Assets\Settings\Language.xml");
            XDocument doc = XDocument.Load(strFilePath);

            string root = doc.Root.Name.ToString();

            foreach (XElement item in doc.Root.Elements())
            {
                // Any root children other than Dialog and Page are ignored.
                if (item.Name == "Dialog" || item.Name == "Page")
                {
                    string controlName = item.Attribute("name").Value;
                    Dictionary<string, string[]> temp = new Dictionary<string, string[]>();
                    foreach (XElement container in item.Elements())
                    {
                        // Every entry must carry all eleven language attributes, because reading
                        // .Value on a missing attribute fails.
                        string id = container.Attribute("id").Value;
                        string jp = container.Attribute("jp").Value;
                        string en = container.Attribute("en").Value;
                        string fr = container.Attribute("fr").Value;
                        string de = container.Attribute("de").Value;
                        string it = container.Attribute("it").Value;
                        string nl = container.Attribute("nl").Value;
                        string es = container.Attribute("es").Value;
                        string cs = container.Attribute("cs").Value;
                        string sk = container.Attribute("sk").Value;
                        string hu = container.Attribute("hu").Value;
                        string pl = container.Attribute("pl").Value;
                        // Array position defines the language index, so for example index 3 is de.
                        string[] value = { jp, en, fr, de, it, nl, es, cs, sk, hu, pl };

                        // A duplicate id within one Dialog or Page throws, and so does a duplicate
                        // Dialog or Page name below.
                        temp.Add(id, value);
                    }
                    if (item.Name == "Dialog")
                    {
                        m_dicDialogs.Add(controlName, temp);
                    }
                    else if (item.Name == "Page")
                    {
                        m_dicPages.Add(controlName, temp);
                    }
                }
            }
        }
        /// <summary>
        /// The dialog's string, Title and Content properties are expected to hold translation ids.
        /// Each value that matches an id is replaced with its text in the current language. An
        /// unknown dialog name throws KeyNotFoundException.
        /// </summary>
        public void ApplyLangData_Dialog(string IN_strDialogName, ContentDialog IN_pObject)
        {
            PropertyInfo[] properties = IN_pObject.GetType().GetProperties();
            Dictionary<string, string[]> temp = m_dicDialogs[IN_strDialogName];
            foreach (var item in properties)
            {
                // PropertyInfo.ToString() yields "type name", so the first token is the property's
                // type name.
                if (item.ToString().Split(' ')[0] == "System.String" || item.Name == "Title" || item.Name == "Content")
                {
                    // Title and Content are cast to string, so they are expected to hold strings.
                    string strContent = (string)IN_pObject.GetType().GetProperty(item.Name).GetValue(IN_pObject, null);
                    if (temp.ContainsKey(strContent))
                    {
                        IN_pObject.GetType().GetProperty(item.Name).SetValue(IN_pObject, temp[strContent][m_iCurrentLanguage]);
                    }
                }
            }
        }
        /// <summary>
        /// Works like ApplyLangData_Dialog, except that the translated Content is a format string
        /// with IN_strMessage inserted at {0}. For example, "Port {0} opened" with "COM3" gives
        /// "Port COM3 opened".
        /// </summary>
        public void ApplyLangData_MessageDialog(string IN_strDialogName, ContentDialog IN_pObject, string IN_strMessage)
        {
            PropertyInfo[] properties = IN_pObject.GetType().GetProperties();
            Dictionary<string, string[]> temp = m_dicDialogs[IN_strDialogName];
            foreach (var item in properties)
            {
                string strType = item.ToString().Split(' ')[0];
                if(item.Name == "Content")
                {
                    string strContent = (string)IN_pObject.GetType().GetProperty(item.Name).GetValue(IN_pObject, null);
                    if (temp.ContainsKey(strContent))
                    {
                        IN_pObject.GetType().GetProperty(item.Name).SetValue(IN_pObject, string.Format(temp[strContent][m_iCurrentLanguage], IN_strMessage));
                    }
                }
                else if (strType == "System.String" || item.Name == "Title")
                {
                    string strContent = (string)IN_pObject.GetType().GetProperty(item.Name).GetValue(IN_pObject, null);
                    if (temp.ContainsKey(strContent))
                    {
                        IN_pObject.GetType().GetProperty(item.Name).SetValue(IN_pObject, temp[strContent][m_iCurrentLanguage]);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively walks the page's visual tree and translates each control whose string Tag is
        /// an id in the page's table. The page name is looked up only when IN_pObject has children,
        /// so a leaf returns without checking it.
        /// </summary>
        public void ApplyLangData_Page(string IN_strPageName, DependencyObject IN_pObject)
        {
            int count = VisualTreeHelper.GetChildrenCount(IN_pObject);
            if (count <= 0)
            {
                return;
            }
            Dictionary<string, string[]> temp = m_dicPages[IN_strPageName];
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(IN_pObject, i);
                if (child is TextBlock)
                {
                    TextBlock pTextBlock = child as TextBlock;
                    if (pTextBlock.Tag != null)
                    {
                        if (temp.ContainsKey((string)pTextBlock.Tag))
                        {
                            pTextBlock.Text = temp[(string)pTextBlock.Tag][m_iCurrentLanguage];
                        }
                    }
                }
                else if (child is Button)
                {
                    Button pButton = child as Button;
                    if (pButton.Tag != null)
                    {
                        if (temp.ContainsKey((string)pButton.Tag))
                        {
                            // Ids of 9000 and above hold an image URI that becomes a
                            // uniform-stretched background. Lower ids set the button's Content
                            // text, for example Tag "9001" gives an image and "0100" gives text.
                            if (int.Parse((string)pButton.Tag) >= 9000)
                            {
                                ImageBrush ib = new ImageBrush();
                                ib.Stretch = Stretch.Uniform;
                                ib.ImageSource = new BitmapImage(new Uri(temp[(string)pButton.Tag][m_iCurrentLanguage]));
                                pButton.Background = ib;
                            }
                            else
                            {
                                pButton.Content = temp[(string)pButton.Tag][m_iCurrentLanguage];
                            }
                        }
                    }
                }
                else if (child is ToggleSwitch)
                {
                    ToggleSwitch pToggleSwitch = child as ToggleSwitch;
                    if (pToggleSwitch.Tag != null)
                    {
                        if (temp.ContainsKey((string)pToggleSwitch.Tag))
                        {
                            pToggleSwitch.OffContent = temp[(string)pToggleSwitch.Tag][m_iCurrentLanguage];
                            // The Tag id gives the Off text and the next id, zero-padded to four
                            // digits, gives the On text. For example, "0120" gives Off from 0120
                            // and On from 0121, so 0121 must exist.
                            pToggleSwitch.OnContent = temp[(int.Parse((string)pToggleSwitch.Tag) + 1).ToString("D4")][m_iCurrentLanguage];
                        }
                    }
                }
                else if (child is ComboBox)
                {
                    ComboBox pComboBox = child as ComboBox;
                    if (pComboBox.Tag != null)
                    {
                        // With no ContainsKey check, the Tag must exist. Its entry holds an item
                        // count, and the items follow on consecutive ids, so Tag "0200" with value
                        // "3" appends 0201, 0202 and 0203. Because items are appended, repeated
                        // calls add them again.
                        int iCount = int.Parse(temp[(string)pComboBox.Tag][m_iCurrentLanguage]);
                        int iId = int.Parse((string)pComboBox.Tag) + 1;
                        for (int j = 0; j < iCount; j++)
                        {
                            pComboBox.Items.Add(temp[iId.ToString("D4")][m_iCurrentLanguage]);
                            iId++;
                        }
                    }
                }
                else if (child is Windows.UI.Xaml.Controls.Primitives.ToggleButton)
                {
                    Windows.UI.Xaml.Controls.Primitives.ToggleButton pToggleButton = child as Windows.UI.Xaml.Controls.Primitives.ToggleButton;
                    if (pToggleButton.Tag != null)
                    {
                        if (temp.ContainsKey((string)pToggleButton.Tag))
                        {
                            pToggleButton.Content = temp[(string)pToggleButton.Tag][m_iCurrentLanguage];

                        }
                    }
                }
                // Recursion continues into every child, including controls that were just
                // translated.
                if (VisualTreeHelper.GetChildrenCount(child) > 0)
                {
                    ApplyLangData_Page(IN_strPageName, child);
                }
                else
                {
                    // A ScrollViewer with no visual children is reached through its Content
                    // instead, so its contents are still translated.
                    ScrollViewer pScrollViewer = child as ScrollViewer;
                    if(pScrollViewer != null)
                    {
                        if(pScrollViewer.Content != null)
                        {
                            DependencyObject pNextObject = pScrollViewer.Content as DependencyObject;
                            if (pNextObject != null)
                            {
                                ApplyLangData_Page(IN_strPageName, pNextObject);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Index into every translation array. It defaults to 1, the en column, and LoadSetting
        /// overwrites it. Because it is public, callers can change it before applying translations.
        /// </summary>
        public int m_iCurrentLanguage = 1;
        /// <summary>
        /// Maps a dialog name to a table from translation id to its eleven-language array.
        /// </summary>
        public Dictionary<string, Dictionary<string, string[]>> m_dicDialogs = new Dictionary<string, Dictionary<string, string[]>>();
        /// <summary>
        /// Same shape as m_dicDialogs, keyed by page name.
        /// </summary>
        public Dictionary<string, Dictionary<string, string[]>> m_dicPages = new Dictionary<string, Dictionary<string, string[]>>();


        /// <summary>
        /// Built in the static initializer, so both XML files are read once, before any caller gets
        /// the instance.
        /// </summary>
        private static MultiLanguageSupporter m_hInstance = new MultiLanguageSupporter();
    }
}
