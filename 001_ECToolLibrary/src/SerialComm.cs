/*
 * Wraps a Windows Runtime serial device. It lists the available ports, opens one by name, runs a
 * background read loop that raises an event with each batch of received bytes, writes byte arrays
 * and closes the device. Connect calls JudgePortName, which leaves the matching SerialDevice in
 * serialPort; Connect then configures it and starts Listen, which calls ReadAsync in a loop until
 * the shared CancellationTokenSource is cancelled or a read throws. Disconnect cancels that
 * source, and CloseDevice then disposes the device after a short delay under m_objLock and raises
 * the disconnected event. m_bOpened gates Connect, Disconnect and writes, while GetPorts and
 * UpdatePortList replace m_listPorts rather than editing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Windows.Devices.Enumeration;
using Windows.Devices.SerialCommunication;
using Windows.Storage.Streams;
using System.Threading;
namespace ECToolLibrary
{    
    class SerialComm
    {
        /// <summary>
        /// Port names from the last enumeration. GetPorts and UpdatePortList assign a new list
        /// instead of changing this one, so a list already handed out through SerialPorts keeps its
        /// contents.
        /// </summary>
        List<String> m_listPorts = new List<String>();
        /// <summary>
        /// Set by JudgePortName to the opened device whose name matched, and null while no device
        /// is held. CloseDevice disposes and clears it under m_objLock.
        /// </summary>
        SerialDevice serialPort = null;
        DataWriter dataWriteObject = null;
        DataReader dataReaderObject = null;
        /// <summary>
        /// Created anew on each successful Connect. Cancelling it ends the Listen loop through
        /// ReadAsync.
        /// </summary>
        CancellationTokenSource ReadCancellationTokenSource;
        
        /// <summary>
        /// Guards the check, dispose and clear steps in CloseDevice, which is reached both from
        /// Disconnect and from the error path in Listen.
        /// </summary>
        Object m_objLock = new Object();
        Boolean m_bOpened = false;
        public Boolean isOpened
        {
            get
            {
                return m_bOpened;
            }
        }
        String m_strPort = "";
        public String StrPort
        {
            get { return m_strPort; }
        }

        System.Threading.Semaphore m_sema_SendSerial = new System.Threading.Semaphore(1, 1);

        public delegate void CommEventHandler(object sender, SerialEventArgs e);
        public event CommEventHandler SerialConnectedEvent;
        public event CommEventHandler SerialDisconnectedEvent;
        public event CommEventHandler SerialDataReceivedEvent;
        public event CommEventHandler SerialDataSentEvent;
        public event CommEventHandler SerialGetPortsEndEvent;

        public List<String> SerialPorts { get { return m_listPorts; } }

        public SerialComm()
        {
        }
        /// <summary>
        /// Calls Disconnect, which does nothing unless the port is opened.
        /// </summary>
        ~SerialComm()
        {
            Disconnect();
        }
        //获取串口名称列表
        public async Task<List<String>> GetPorts()
        {
            // Replaced before enumeration, so a failed query returns an empty or partial list
            // rather than the previous one.
            m_listPorts = new List<String>();
            try
            {
                // Each device matching the serial selector is opened only to read its PortName and
                // is then disposed. A device that FromIdAsync can't open comes back null and is
                // skipped.
                DeviceInformationCollection deviceCollection = await DeviceInformation.FindAllAsync(SerialDevice.GetDeviceSelector());
                int num = deviceCollection.Count;
                for (int i = 0; i < num; i++)
                {
                    SerialDevice serialdevice = await SerialDevice.FromIdAsync(deviceCollection[i].Id);
                    if (serialdevice != null)
                    {
                        string portname = serialdevice.PortName;
                        m_listPorts.Add(portname);
                        serialdevice.Dispose();
                    }

                }
                deviceCollection = null;
            }
            catch (Exception e)
            {

            }
            // Raised with null args whether or not the enumeration threw.
            if(SerialGetPortsEndEvent != null)
            {
                SerialGetPortsEndEvent(this, null);
            }
            return m_listPorts;
        }

        public async Task<bool> Connect(String IN_strPortName, uint IN_iBaudRate, ushort IN_iDataBits, 
            SerialParity IN_Parity, SerialStopBitCount IN_StopBits, SerialHandshake IN_HandShake)
        {
            // A second Connect while open returns false and leaves the current port untouched.
            if (isOpened)
                return false;
            try
            {
                // On true, serialPort holds the opened matching device; on false it is null.
                Boolean boolRet = await JudgePortName(IN_strPortName);
                if (boolRet)
                {
                    serialPort.WriteTimeout = TimeSpan.FromMilliseconds(50);
                    serialPort.ReadTimeout = TimeSpan.FromMilliseconds(50);
                    serialPort.BaudRate = IN_iBaudRate;
                    serialPort.Parity = IN_Parity;
                    serialPort.StopBits = IN_StopBits;
                    serialPort.DataBits = IN_iDataBits;
                    serialPort.Handshake = IN_HandShake;

                    // The source must exist before Listen runs, because ReadAsync reads its token
                    // on every pass. Listen is async void, so it returns at its first await and
                    // the loop keeps running in the background.
                    ReadCancellationTokenSource = new CancellationTokenSource();
                    Listen();
                    m_strPort = IN_strPortName;
                    m_bOpened = true;
                    if (this.SerialConnectedEvent != null)
                    {
                        this.SerialConnectedEvent(this, new SerialEventArgs(m_strPort));
                    }
                }
                return boolRet;
            }
            catch (Exception err)
            {
                // On failure before the port counts as opened, this releases any device
                // JudgePortName left in serialPort, so a later Connect starts from null.
                if (!m_bOpened && serialPort != null)
                {
                    serialPort.Dispose();
                    serialPort = null;
                }
                return false;
            }
        }
        public Boolean Disconnect()
        {
            // Returns false only when not opened. Otherwise it returns true, even if a step inside
            // threw.
            if (isOpened == false)
                return false;
            try
            {
                // Cancelling first makes the pending LoadAsync end with a TaskCanceledException,
                // so Listen leaves its loop and detaches the reader from the stream.
                CancelReadTask();

                dataReaderObject.DetachBuffer();

                // CloseDevice is async void, so Disconnect returns before disposal. isOpened stays
                // true for about the 100 ms delay after this call.
                CloseDevice();

            }
            catch (Exception exception)
            {
            }
            return true;
        }
        private void CancelReadTask()
        {
            if (ReadCancellationTokenSource != null)
            {
                // Prevents cancelling twice. The source isn't reset here; the next Connect
                // replaces it.
                if (!ReadCancellationTokenSource.IsCancellationRequested)
                {
                    ReadCancellationTokenSource.Cancel();
                }
            }
        }
        private async void CloseDevice()
        {
            try
            {
                if (serialPort != null)
                {
                    // The wait gives the cancelled read time to unwind before the device under it
                    // is disposed.
                    await Task.Delay(100);

                    try
                    {
                        lock (m_objLock)
                        {
                            // Checked again inside the lock, because two callers can both pass the
                            // outer check during the delay.
                            if (serialPort != null)
                            {
                                serialPort.Dispose();
                                serialPort = null;
                                m_bOpened = false;
                            }
                        }
                    }
                    catch (SEHException sEHException)
                    {
                        String str = sEHException.Message;
                    }
                }
            }
            catch (Exception ec)
            {

            }

            finally
            {
                // Runs on every path, even when serialPort was already null, so the flag is
                // cleared and the disconnected event is raised each time CloseDevice runs.
                m_bOpened = false;
                if (this.SerialDisconnectedEvent != null)
                {
                    this.SerialDisconnectedEvent(this, new SerialEventArgs(m_strPort));
                }
            }
        }


        private async void Listen()
        {
            try
            {
                if (serialPort != null)
                {
                    // One reader over the input stream per Listen call, reused by every ReadAsync
                    // pass.
                    dataReaderObject = new DataReader(serialPort.InputStream);
                    // The loop only ends by an exception: cancellation ends it quietly, and any
                    // other error closes the device.
                    while (true)
                    {
                        await ReadAsync(ReadCancellationTokenSource.Token);
                    }
                }
            }
            catch (TaskCanceledException tce)
            {
            }
            catch (Exception ex)
            {
                CloseDevice();
            }
            finally
            {
                // Detaching releases the reader's hold on the device's input stream before the
                // reference is dropped.
                if (dataReaderObject != null)
                {
                    dataReaderObject.DetachStream();
                    dataReaderObject = null;
                }
            }

        }

        private async Task ReadAsync(CancellationToken cancellationToken)
        {
            Task<UInt32> loadAsyncTask;

            // Upper bound on the bytes loaded per pass.
            uint ReadBufferLength = 512;

            // If task cancellation was requested, comply
            cancellationToken.ThrowIfCancellationRequested();

            // Set InputStreamOptions to complete the asynchronous read operation when one or more bytes is available
            dataReaderObject.InputStreamOptions = InputStreamOptions.Partial;

            // Create a task object to wait for data on the serialPort.InputStream
            using (CancellationTokenSource childCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                // Linked to the connection token, so Disconnect's cancel also cancels this load.
                // The child source is disposed at the end of each pass.
                loadAsyncTask = dataReaderObject.LoadAsync(ReadBufferLength).AsTask(childCancellationTokenSource.Token);

                UInt32 bytesRead = await loadAsyncTask;

                // A zero-byte load raises no event, and Listen simply reads again.
                if (bytesRead > 0)
                {
                    // Sized to the loaded count, so ReadBytes fills it exactly.
                    byte[] temp_byte = new byte[bytesRead];
                    try
                    {
                        dataReaderObject.ReadBytes(temp_byte);
                    }
                    catch(Exception loadingEx)
                    {
                    }
                    if (this.SerialDataReceivedEvent != null)
                    {
                        this.SerialDataReceivedEvent(this, new SerialEventArgs(m_strPort, temp_byte));
                    }

                }
            }
        }
        /// <summary>
        /// Does nothing unless a device is held. Any exception ends in the catch, so the returned
        /// task always completes normally.
        /// </summary>
        public async Task Write(byte[] IN_szData)
        {
            try
            {
                if (serialPort != null)
                {
                    await WriteAsync(IN_szData);
                }
            }
            catch (Exception ec)
            {
            }

            
        }

        private async Task WriteAsync(byte[] IN_szData)
        {

            try
            {
                // A closed connection or an empty array skips the write and raises no sent event.
                if (m_bOpened == true && IN_szData.Length != 0)
                {
                    // A fresh writer is made on each call. The finally detaches it, so the
                    // device's output stream stays usable for the next write.
                    dataWriteObject = new DataWriter(serialPort.OutputStream);
                    dataWriteObject.WriteBytes(IN_szData);
                    // StoreAsync returns the number of bytes committed. The sent event fires only
                    // when that number is positive, and it carries the whole input array.
                    uint iresult = await dataWriteObject.StoreAsync().AsTask();
                    if (iresult > 0)
                    {
                        if (this.SerialDataSentEvent != null)
                        {
                            this.SerialDataSentEvent(this, new SerialEventArgs(m_strPort, IN_szData));
                        }
                    }
                }
            }
            catch (Exception ec)
            {

            }
            finally
            {
                if (dataWriteObject != null)
                {
                    dataWriteObject.DetachStream();
                    dataWriteObject = null;
                }

            }
        }
        
        //刷新串口列表
        public async Task<Boolean> UpdatePortList()
        {
            // The new list is built aside and compared afterwards, so the event and the true
            // result only signal a real change.
            List<String> tempPorts = new List<String>();
            List<String> tempListPorts = new List<String>(m_listPorts);
            DeviceInformationCollection deviceCollection = await DeviceInformation.FindAllAsync(SerialDevice.GetDeviceSelector());
            int num = deviceCollection.Count;
            for (int i = 0; i < num; i++)
            {
                SerialDevice serialdevice = await SerialDevice.FromIdAsync(deviceCollection[i].Id);
                if (serialdevice != null)
                {
                    string portname = serialdevice.PortName;
                    tempPorts.Add(portname);
                    serialdevice.Dispose();
                }
            }
            // Keeps the currently held port in the list when the enumeration omits it, and the
            // list is sorted only in that case.
            if(serialPort != null)
            {
                string portname = serialPort.PortName;
                // Example: the enumeration gives ["COM5"] and the held port is "COM3", so the list
                // becomes ["COM5","COM3"] and then ["COM3","COM5"] after Sort.
                if (!portname.Equals("") && tempPorts.IndexOf(portname) < 0)
                {
                    tempPorts.Add(portname);
                    tempPorts.Sort();
                }
            }
            // SequenceEqual depends on order, so the same names in a different order count as a
            // change.
            if (!m_listPorts.SequenceEqual(tempPorts))
            {
                m_listPorts = tempPorts;
                if (this.SerialGetPortsEndEvent != null)
                {
                    this.SerialGetPortsEndEvent(this, null);
                }
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Overwrites serialPort with each candidate in turn and disposes the ones that don't
        /// match. The match stays open in serialPort for Connect to configure.
        /// </summary>
        public async Task<Boolean> JudgePortName(String IN_strPortName)
        {
            bool boolExit = false;
            DeviceInformationCollection deviceCollection = await DeviceInformation.FindAllAsync(SerialDevice.GetDeviceSelector());
            int num = deviceCollection.Count;
            for (int i = 0; i < num; i++)
            {
                serialPort = await SerialDevice.FromIdAsync(deviceCollection[i].Id);
                if (serialPort != null)
                {
                    if (serialPort.PortName == IN_strPortName)
                    {
                        boolExit = true;
                        break;
                    }
                    else
                    {
                        serialPort.Dispose();
                    }
                    // Reached only for devices that don't match, because a match breaks out of the
                    // loop first.
                    serialPort = null;
                }
            }
            // When true, serialPort holds the opened device. When false, serialPort is null.
            return boolExit;
        }
    }
}
