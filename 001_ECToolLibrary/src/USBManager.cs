/*
 * Keeps a process-wide list of devices reported by a Windows DeviceWatcher and raises connect,
 * disconnect and enumeration-complete events from it. StartWatcher creates a watcher without a
 * selector and wires its callbacks. Added, Removed and Updated edit the list under m_objLock, and
 * Stopped clears it. When enumeration completes, CheckConnected counts the enabled entries to
 * choose between USBConnected and USBDisconnected. The single instance comes from GetInstance.
 */
using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;

namespace ECToolLibrary
{
    public class USBManager
    {
        /// <summary>
        /// Created when the class is first used; because the constructor is private, code outside
        /// the class obtains the instance through GetInstance.
        /// </summary>
        private static USBManager m_hInstance = new USBManager();
        /// <summary>
        /// watcher is static but is started and stopped through the instance; m_bRunning guards
        /// against starting a second one.
        /// </summary>
        private static DeviceWatcher watcher = null;
        private List<DeviceInformation> m_listInterfaces = new List<DeviceInformation>();

        public object m_objLock = new object();
        /// <summary>
        /// m_iDestRepeatCount is the exact number of enabled list entries that CheckConnected
        /// treats as connected.
        /// </summary>
        private const int m_iDestRepeatCount = 4;

        private object m_lockUARTConnected = new object();
        private bool m_bUARTConnected = false;
        private bool m_bRunning = false;

        public bool isConnected()
        {
            return true;
        }

        private USBManager()
        {

        }

        /// <summary>
        /// The finalizer stops a running watcher; if StartWatcher was never called, m_bRunning is
        /// false and StopWatcher returns at once.
        /// </summary>
        ~USBManager()
        {
            StopWatcher();
        }

        #region watcher processing

        public bool StartWatcher()
        {
            // A second call while running returns false without creating another watcher.
            if (m_bRunning)
            {
                return false;
            }
            else
            {
                try
                {
                    // With no selector the watcher reports all devices; every handler is attached
                    // before Start so no notification arrives unhandled.
                    watcher = DeviceInformation.CreateWatcher();
                    watcher.Added += new Windows.Foundation.TypedEventHandler<DeviceWatcher,DeviceInformation>(watcher_Added);
                    watcher.Removed += new Windows.Foundation.TypedEventHandler<DeviceWatcher,DeviceInformationUpdate>(watcher_Removed);
                    watcher.Updated += new Windows.Foundation.TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>(watcher_Updated);
                    watcher.EnumerationCompleted += new Windows.Foundation.TypedEventHandler<DeviceWatcher,object>(watcher_EnumerationCompleted);
                    watcher.Stopped += new Windows.Foundation.TypedEventHandler<DeviceWatcher, object>(watcher_Stopped);
                    watcher.Start();
                    // m_bRunning is set only after Start returns; an ArgumentException leaves it
                    // false and the method returns false.
                    m_bRunning = true;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            return true;
        }

        public bool StopWatcher()
        {
            if (!m_bRunning)
            {
                return false;
            }
            else
            {
                try
                {
                    // Stop is called only on a watcher that is not already stopped, and the
                    // running flag is cleared unless an ArgumentException is thrown.
                    if (watcher.Status != DeviceWatcherStatus.Stopped)
                    {
                        watcher.Stop();
                    }
                    m_bRunning = false;
                }
                catch (ArgumentException)
                {
                }
            }
            return true;
        }

        private void watcher_Added(DeviceWatcher sender, DeviceInformation deviceInterface)
        {
            lock (m_objLock)
            {
                m_listInterfaces.Add(deviceInterface);
            }
        }

        private void watcher_Updated(DeviceWatcher sender, DeviceInformationUpdate devUpdate)
        {
            // USBConnected is raised only when a listed interface matches the Id.
            bool bActive = true;
            bool bFound = false;
            lock (m_objLock)
            {
                for (int i = 0; i < m_listInterfaces.Count; i++)
                {
                    if (m_listInterfaces[i].Id == devUpdate.Id)
                    {
                        m_listInterfaces[i].Update(devUpdate);
                        // Every entry with the matching Id is updated, and bActive stays true only
                        // if all of them are enabled.
                        bActive = bActive & m_listInterfaces[i].IsEnabled;
                        bFound = true;
                    }
                }
                // The event is raised inside the lock, so handlers run while m_objLock is held; an
                // Id not in the list raises nothing.
                if (bActive && bFound)
                {
                    if (USBConnected != null)
                    {
                        USBConnected(this, new USBManagerEventArgs());
                    }
                }
            }
        }

        private void CheckConnected()
        {
            int iConnected = 0;
            lock (m_objLock)
            {
                for (int i = 0; i < m_listInterfaces.Count; i++)
                {
                    if (m_listInterfaces[i].IsEnabled)
                    {
                        iConnected++;
                    }
                }
            }

            // Example: with 4 enabled entries the state becomes connected, while 3 or 5 enabled
            // entries both count as disconnected.
            if (iConnected == m_iDestRepeatCount)
            {
                lock (m_lockUARTConnected)
                {
                    m_bUARTConnected = true;
                }
            }
            else
            {
                lock (m_lockUARTConnected)
                {
                    m_bUARTConnected = false;
                }
            }

            bool bUARTConnected;
            lock (m_lockUARTConnected)
            {
                bUARTConnected = m_bUARTConnected;
            }

            // Each check raises exactly one of USBConnected or USBDisconnected, based on the value
            // read back under its lock.
            if (bUARTConnected)
            {
                if (USBConnected != null)
                {
                    USBConnected(this, new USBManagerEventArgs());
                }
            }
            else
            {
                if (USBDisconnected != null)
                {
                    USBDisconnected(this, new USBManagerEventArgs());
                }
            }
        }

        private void watcher_Removed(DeviceWatcher sender, DeviceInformationUpdate devUpdate)
        {
            lock (m_objLock)
            {
                for (int i = 0; i < m_listInterfaces.Count; i++)
                {
                    if (m_listInterfaces[i].Id == devUpdate.Id)
                    {
                        // Only the first entry with that Id is removed; any duplicates stay
                        // listed.
                        m_listInterfaces.Remove(m_listInterfaces[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The connection state is checked and reported after every enumeration.
        /// </summary>
        private void watcher_EnumerationCompleted(DeviceWatcher sender, object args)
        {
            // Listeners get USBEnumerationCompleted before the connection state is computed.
            if (USBEnumerationCompleted != null)
            {
                USBEnumerationCompleted(this, new USBManagerEventArgs());
            }

            CheckConnected();
        }

        private void watcher_Stopped(DeviceWatcher sender, object args)
        {
            lock (m_objLock)
            {
                // Clearing on Stopped means a later StartWatcher rebuilds the list from fresh
                // Added notifications.
                m_listInterfaces.Clear();
            }
        }
        #endregion watcher processing

        #region event
        public delegate void USBManagerEventHandler(object sender, USBManagerEventArgs e);
        public event USBManagerEventHandler USBConnected;
        public event USBManagerEventHandler USBDisconnected;
        public event USBManagerEventHandler USBEnumerationCompleted;
        #endregion event

        #region static function
        public static USBManager GetInstance()
        {
            return m_hInstance;
        }
        #endregion static function

    }
}
