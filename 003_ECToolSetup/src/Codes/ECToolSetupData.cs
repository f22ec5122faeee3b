/*
 * Holds the controller, device, network and operation settings as public fields of one eagerly
 * created shared instance, reached through GetInstance. LoadControllerID fills the controller ID,
 * name and COM port from ECTool.xml in the app's local folder. SaveContollerID writes those same
 * three values back in the element-with-value-attribute layout the loader reads. A lock-guarded
 * flag records that a load attempt has finished, and GetXMLLoadingStatus reports it. IssueID hands
 * out sequential device IDs by reading and incrementing a counter row in the t_deviceid_mng table.
 */
using System.IO;
using System.Xml;
using Windows.Storage;
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using ECToolLibrary;
using Microsoft.Data.Sqlite;

namespace ECToolSetup.Codes
{
    /// <summary>
    /// Contains all variables that need to be put in the configuration file onder the key ECTool.
    /// </summary>
    class ECToolSetupData
    {
        //Singleton
        private static ECToolSetupData m_hInstance = new ECToolSetupData();
        //public section
        public uint m_uApp_ControllerID = 0;
        public string m_strApp_ControllerName = "";

        public uint m_uDevice_ControllerID = 0;
        public string m_strDevice_ControllerName = "";

        public uint m_uDevice_DeviceID = 0;
        public string m_strDevice_DeviceDescription1 = "";
        public string m_strDevice_DeviceDescription2 = "";
        public string m_strModelName = "";

        public uint m_uWLANSetting = 0;
        public string m_strSSID = "";
        public uint m_uCryptoType = 0;
        public string m_strPassword = "";
        public uint m_uWLANPlan = 0;
        public uint m_uDHCPSetting = 0;
        public uint m_uIPAddress = 0;
        public uint m_uSubnetMaskLength = 0;
        public uint m_uDefaultGateway = 0;
        public uint m_uPrimaryDNSAddress = 0;
        public uint m_uSecondaryDNSAddress = 0;
        public uint m_uControllerIPAddress = 0;

        public uint m_uMaxJobParameters = 0;
        public uint m_uMaxSequenceParameters = 0;
        public uint m_uMaxJoblistEntries = 0;
        public uint m_uAvailableStepCount = 0;
        public uint m_uMaxHistories = 0;
        public double m_uMaxTorque = 0;
        public double m_uSensorMotorReductionRatio = 0;
        public double m_uOutputSensorReductionRatio = 0;
        public double m_uMaxSpeed = 0;
        public double m_uMinSpeed = 0;
        /// <summary>
        /// Null until assigned; ResetData returns it to null.
        /// </summary>
        public byte[] m_szLastMaintenanceDate = null;
        public uint m_uLastTighteningCount = 0;
        public uint m_uAccumulationTighteningCount = 0;
        public uint m_uWarningThreshold = 0;
        public uint m_uProhibitionThreshold = 0;
        public uint m_uThresholdFlags = 0;

        /// <summary>
        /// Starts as DateTime's default value, and ResetData does not touch it.
        /// </summary>
        public DateTime m_dtMaintenanceDate;

        public uint m_uBrightness = 0;
        public uint m_uContinueBrightnessTime = 0;
        public uint m_uTriggerOperationFlag = 0;
        public uint m_uRestartDelayOK = 0;
        public uint m_uRestartDelayNG = 0;
        public double m_uRestartDelayTimeOK = 0;
        public double m_uRestartDelayTimeNG = 0;
        public uint m_uTriggerOffBreak = 0;
        /// <summary>
        /// Defaults to 1 rather than 0, and ResetData restores that same 1.
        /// </summary>
        public uint m_uNoInputTime = 1;
        public uint m_uBuzzerFlag = 0;
        public uint m_uSensorSubscription = 0;
        public double m_uCalibrationRatio = 0;
        public uint m_uOperationMode = 0;
        public uint m_uResultDataLockMode = 0;
        public string m_strComport = "";
        //Processes
        public int m_imainViewId = -1;
        //private section
        private bool m_bXMLSettingLoaded = false;
        //Mutex
        private Object m_objLock_XMLSetting = new Object();

        public static ECToolSetupData GetInstance()
        {
            return m_hInstance;
        }

        /// <summary>
        /// Restores the field defaults above, except that m_uMinSpeed, m_dtMaintenanceDate,
        /// m_strComport, m_imainViewId and the XML-loaded flag keep their current values.
        /// </summary>
        public void ResetData()
        {
            m_uApp_ControllerID = 0;
            m_strApp_ControllerName = "";

            m_uDevice_ControllerID = 0;
            m_strDevice_ControllerName = "";

            m_uDevice_DeviceID = 0;
            m_strDevice_DeviceDescription1 = "";
            m_strDevice_DeviceDescription2 = "";
            m_strModelName = "";

            m_uWLANSetting = 0;
            m_strSSID = "";
            m_uCryptoType = 0;
            m_strPassword = "";
            m_uWLANPlan = 0;
            m_uDHCPSetting = 0;
            m_uIPAddress = 0;
            m_uSubnetMaskLength = 0;
            m_uDefaultGateway = 0;
            m_uPrimaryDNSAddress = 0;
            m_uSecondaryDNSAddress = 0;
            m_uControllerIPAddress = 0;

            m_uMaxJobParameters = 0;
            m_uMaxSequenceParameters = 0;
            m_uMaxJoblistEntries = 0;
            m_uAvailableStepCount = 0;
            m_uMaxHistories = 0;
            m_uMaxTorque = 0;
            m_uSensorMotorReductionRatio = 0;
            m_uOutputSensorReductionRatio = 0;
            m_uMaxSpeed = 0;
            m_szLastMaintenanceDate = null;
            m_uLastTighteningCount = 0;
            m_uAccumulationTighteningCount = 0;
            m_uWarningThreshold = 0;
            m_uProhibitionThreshold = 0;
            m_uThresholdFlags = 0;

            m_uBrightness = 0;
            m_uContinueBrightnessTime = 0;
            m_uTriggerOperationFlag = 0;
            m_uRestartDelayOK = 0;
            m_uRestartDelayNG = 0;
            m_uRestartDelayTimeOK = 0;
            m_uRestartDelayTimeNG = 0;
            m_uTriggerOffBreak = 0;
            m_uNoInputTime = 1;
            m_uBuzzerFlag = 0;
            m_uSensorSubscription = 0;
            m_uCalibrationRatio = 0;
            m_uOperationMode = 0;
            m_uResultDataLockMode = 0;
        }

        private ECToolSetupData()
        {
        }

        /// <summary>
        /// Any exception yields false, such as from a missing file, malformed XML, a missing value
        /// attribute or a non-numeric ID. Fields assigned before the failure keep their new values.
        /// </summary>
        public bool LoadControllerID()
        {
            bool bRet = true;
            try
            {
                Windows.ApplicationModel.Package package = Windows.ApplicationModel.Package.Current;
                Windows.Storage.StorageFolder installFolder = package.InstalledLocation;
                XDocument doc = XDocument.Load(System.IO.Path.Combine(ApplicationData.Current.LocalFolder.Path, @"ECTool.xml"));
                var rootName = doc.Root.Name;
                System.Collections.Generic.IEnumerable<System.Xml.Linq.XElement> childList = doc.Root.Elements();
                // A root with no child elements counts as a failed load.
                if (childList.Count() == 0)
                {
                    bRet = false;
                }
                else
                {
                    bool bFindID = false;
                    bool bFindName = false;
                    // Children are matched by exact name, and if a name repeats, the last
                    // occurrence wins. Other elements are ignored.
                    foreach (XElement childNode in childList)
                    {
                        if (childNode.Name.ToString() == "Controller_ID")
                        {
                            // uint.Parse throws for a negative, non-numeric or too-large value,
                            // which sends control to the catch block.
                            m_uApp_ControllerID = uint.Parse(childNode.Attribute("value").Value);
                            bFindID = true;
                        }
                        if (childNode.Name.ToString() == "Controller_Name")
                        {
                            m_strApp_ControllerName = childNode.Attribute("value").Value;
                            bFindName = true;
                        }
                        if (childNode.Name.ToString() == "COMPort")
                        {
                            m_strComport = childNode.Attribute("value").Value;
                        }

                    }
                    // Both required values must be present. Finding the ID and the name gives
                    // true; finding the ID alone gives false, even though m_uApp_ControllerID was
                    // updated.
                    bRet = bFindID & bFindName;
                }
            }
            catch (Exception e)
            {
                bRet = false;
            }
            // Set whether or not the load succeeded, so the flag means an attempt has finished,
            // not that the values are valid.
            lock (m_objLock_XMLSetting)
            {
                m_bXMLSettingLoaded = true;
            }

            return bRet;
        }

        public bool GetXMLLoadingStatus()
        {
            bool bRet = false;
            // Takes the same lock as the loader, so a reader on another thread sees the flag's
            // latest value.
            lock (m_objLock_XMLSetting)
            {
                bRet = m_bXMLSettingLoaded;
            }

            return bRet;
        }

        /// <summary>
        /// Declared async void, so callers cannot await completion, and the file may still be being
        /// written when the call returns.
        /// </summary>
        public async void SaveContollerID()
        {
            StorageFile configFile = null;
            try
            {
                // ReplaceExisting discards the previous file; if creating the file fails, the
                // method returns without writing anything.
                configFile = await ApplicationData.Current.LocalFolder.CreateFileAsync("ECTool.xml", CreationCollisionOption.ReplaceExisting);
            }
            catch(Exception e)
            {
                return;
            }
            using (var stream = await configFile.OpenAsync(Windows.Storage.FileAccessMode.ReadWrite))
            {
                var outputStream = stream.AsStreamForWrite();
                using (var writer = XmlWriter.Create(outputStream, new XmlWriterSettings() { Async = true }))
                {
                    //Write root
                    writer.WriteStartElement("ECTool");
                    //Write Child
                    writer.WriteStartElement("Controller_ID");
                    // Each value goes into a value attribute of its own element, matching what
                    // LoadControllerID looks for.
                    writer.WriteAttributeString("value", m_uApp_ControllerID.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("Controller_Name");
                    writer.WriteAttributeString("value", m_strApp_ControllerName.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("COMPort");
                    writer.WriteAttributeString("value", m_strComport);

                    writer.Flush();
                }
            }
        }

        //IssueID
        public uint IssueID()
        {
            // Returns the next device ID, or 0 when the query on t_deviceid_mng does not succeed.
            uint uDeviceID = 0;
            ECToolLibrary.DBManager.QueryResult hDeviceIDOrg = ECToolLibrary.DBManager.DoQuery(@"SELECT * FROM `t_deviceid_mng`;");
            if (hDeviceIDOrg.IsSucceed)
            {
                // Only the first row is read. If the table is empty or the value is not a uint,
                // the catch inserts a row holding 1.
                hDeviceIDOrg.QueryReader.Read();
                try
                {
                    uDeviceID = uint.Parse(hDeviceIDOrg.QueryReader["DEVICE_ID"].ToString());
                    hDeviceIDOrg.QueryReader.Dispose();
                }
                catch (Exception e)
                {
                    // After this insert uDeviceID is still 0, so the update below matches no row.
                    // The table keeps 1, and the method returns 1.
                    hDeviceIDOrg = ECToolLibrary.DBManager.DoQuery(@"insert into `t_deviceid_mng` values (1)");
                    hDeviceIDOrg.QueryReader.Dispose();
                }
                hDeviceIDOrg.QueryReader.Dispose();
                // Example: a stored 5 is updated to 6 and 6 is returned; the next call reads 6 and
                // returns 7.
                uint iUpdatedDeviceID = uDeviceID + 1;
                // The WHERE clause uses the value just read, so only the row holding that value is
                // changed.
                ECToolLibrary.DBManager.DoNonQuery(string.Format(@"update `t_deviceid_mng` set `DEVICE_ID`={0} where `DEVICE_ID`={1}", iUpdatedDeviceID, uDeviceID));
                return iUpdatedDeviceID;
            }
            return 0;
        }

    }

    /// <summary>
    /// Carries no data beyond EventArgs; raising it only signals that the event happened.
    /// </summary>
    class USBConnectionEventArgs : EventArgs
    {
        public USBConnectionEventArgs() : base()
        {
            
        }
    }
}
