/*
 * Wraps one serial link and one TCP server behind a singleton. Outgoing command names become
 * packets, and incoming bytes become transaction results that are raised as events. On the serial
 * side, version-2 framing adds sequence numbers that run from 1 to 4095 and then wrap, optional
 * splitting into m_iMTU-sized fragments, and optional ACK/NACK confirmation. The send loops in
 * SendProtocol_Serial poll m_bACK_OK and m_bNACK, and InvokeUnpack sets those flags when the
 * peer's replies arrive. Serial bytes pass through OnSerialDataReceived, then CollectPacket to
 * assemble frames, then InvokeUnpack to unframe, reassemble and reply, then TryRead. TCP data goes
 * straight to TryRead, with one transaction object per client that is added on connect and removed
 * on disconnect.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace ECToolLibrary
{
    /// <summary>
    /// Only one instance exists, because the constructor is private and the static field
    /// m_hInstance builds it. Every link event from SerialComm and TCPComm is re-raised as a
    /// ZALVEVEL event with this object as sender.
    /// </summary>
    public class ZALVEVELComm
    {
        /// <summary>
        /// ZALVEVEL 이벤트 핸들러 델리게이트 선언
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">ZALVEVELEventArgs</param>
        public delegate void ZALVEVELEventHandler(object sender, ZALVEVELEventArgs e);

        /// <summary>
        /// 연결 이벤트 핸들러
        /// </summary>
        public event ZALVEVELEventHandler ZALVEVELConnected;
        /// <summary>
        /// 연결 해제 이벤트 핸들러
        /// </summary>
        public event ZALVEVELEventHandler ZALVEVELDisconnected;
        /// <summary>
        /// 데이타 수신 이벤트 핸들러
        /// </summary>
        public event ZALVEVELEventHandler ZALVEVELDataReceived;
        /// <summary>
        /// 데이타 전송 이벤트 핸들러
        /// </summary>
        public event ZALVEVELEventHandler ZALVEVELDataSent;
        /// <summary>
        /// 트랜젝션 수신 이벤트 핸들러
        /// </summary>
        public event ZALVEVELEventHandler ZALVEVELTransactionReceived;
        /// <summary>
        /// 시리얼 포트 리스트 획득 온료 이벤트 핸들러
        /// </summary>
        public event ZALVEVELEventHandler ZALVEVELSerialGetPortsEnd;

        /// <summary>
        /// 명령어 목록 (ECTool 툴에서 사용)
        /// </summary>
        public List<string> CommandList
        {
            // Returns the send protocol's own list object rather than a copy, so callers share it
            // with m_ZALVEVELSend.
            get { return m_ZALVEVELSend.m_listCommands; }
        }
        /// <summary>
        /// 명령어에 대한 파라미터 정보 딕셔너리 (ECTool 툴에서 사용)
        /// </summary>
        public Dictionary<string, List<ECTool_Parameter>> ParameterDictionary
        {
            // Same sharing as CommandList: this is the send protocol's dictionary object itself.
            get { return m_ZALVEVELSend.m_dicCommand; }
        }
        /// <summary>
        /// 시리얼 포트 리스트
        /// </summary>
        public List<string> SerialPorts
        {
            get { return m_SerialComm.SerialPorts; }
        }
        /// <summary>
        /// 연결된 시리얼 포트 문자열
        /// </summary>
        public string ConnectingPortName
        {
            get { return m_SerialComm.StrPort; }
        }

        /// <summary>
        /// 모듈 getter(현재는 rs-232만 지원)
        /// </summary>
        /// <returns>모듈</returns>
        public static ZALVEVELComm GetInstance()
        {
            // The static field initializer creates the instance and runs the constructor, which
            // registers handlers and loads protocol data. Both return paths hand back that same
            // field.
            try
            {
                return m_hInstance;
            }
            catch (TypeInitializationException)
            {
            }
            return m_hInstance;
        }

        /// <summary>
        /// 연결 상태 확인
        /// </summary>
        /// <param name="IN_Type">통신 타입</param>
        /// <returns></returns>
        public bool IsOpened(ZALVEVELComm_Type IN_Type)
        {
            // Any type other than RS232 or TCP reports false rather than throwing.
            if (IN_Type == ZALVEVELComm_Type.RS232)
            {
                return m_SerialComm.isOpened;
            }
            else if (IN_Type == ZALVEVELComm_Type.TCP)
            {
                return m_TCPComm.isOpened;
            }
            else return false;
        }

        /// <summary>
        /// 명령어 데이터 로드
        /// </summary>
        public void LoadProtocolData()
        {
            // Send and receive tables load separately. The constructor calls this, so both tables
            // are loaded before any send or receive handler can run.
            m_ZALVEVELSend.LoadCommandData();
            m_ZALVEVELReceive.LoadCommandData();
        }

        /// <summary>
        /// ECTool 명령어 전송
        /// </summary>
        /// <param name="IN_CommandName">전송할 명령어 이름</param>
        /// <returns></returns>
        public void SendProtocol_Serial(string IN_CommandName)
        {
            // m_bVersion2 is a static field initialized to true and never assigned in this class.
            // In version 1 the packet goes out once with default framing arguments, with no
            // fragmentation and no confirmation.
            if (!m_bVersion2)
            {
                SendData_Serial(m_ZALVEVELSend.MakePacket(IN_CommandName));
            }
            else
            {
                // Every command restarts pack sequence numbering at 1. The NACK retry arithmetic
                // below works relative to the numbers assigned from this point.
                UARTFramer.CurrentPackSequenceID = 1;
                if (UARTFramer.g_bPack_FragmentMode)
                {
                    byte[] data = m_ZALVEVELSend.MakePacket(IN_CommandName);
                    FragData(data);
                    // FragData replaces m_list_forSendFragment on each call, so this local keeps
                    // this command's fragments for the task that sends them.
                    List<byte[]> listSendFragment = m_list_forSendFragment;
                    if (!UARTFramer.g_bPack_NeedConfirmData)
                    {
                        // Unconfirmed fragments go out on a background task, and this method
                        // returns at once. Every fragment but the last is marked DATA_REMAIN and
                        // the last DATA_END, with g_iSendInterval between writes. For example,
                        // 2500 bytes with an MTU of 1024 give three fragments, and only the third
                        // carries DATA_END.
                        Task sendTask = new Task(async () =>
                        {
                            for (int i = 0; i < listSendFragment.Count; i++)
                            {
                                if (i == listSendFragment.Count - 1)
                                    await SendData_Serial(listSendFragment[i], RESPONSE.NONE, END_OF_DATA.DATA_END);
                                else
                                    await SendData_Serial(listSendFragment[i], RESPONSE.NONE, END_OF_DATA.DATA_REMAIN);
                                await Task.Delay(UARTFramer.g_iSendInterval);
                            }
                        });
                        sendTask.Start();
                        return;
                    }
                    else
                    {
                        // Each pass first checks for a NACK raised by InvokeUnpack, then sends the
                        // fragment at iFragmentIndex and advances. Only the final fragment waits
                        // for an ACK, so the peer confirms the fragments as one block.
                        Task sendTask = new Task(async () =>
                        {
                            int iFragmentIndex = 0;
                            while (iFragmentIndex < listSendFragment.Count)
                            {
                                // NACK Receive
                                bool bCheck = true;
                                lock (m_objSendLock_NACKWait)
                                {
                                    bCheck = m_bNACK;
                                }
                                if (bCheck)
                                {
                                    lock (m_objSendLock_NACKWait)
                                    {
                                        m_bNACK = false;
                                    }
                                    // The resend index is the reported error number minus the
                                    // first fragment's number, plus one, with a result below 1
                                    // wrapped by 4095. Example: start 3 and error 5 give 2 + 1 =
                                    // 3. Start 4090 and error 2 give -4088 + 4095 = 7, then 8.
                                    int iRetryStartPackSequenceID = m_iSend_ErrorSequenceNo - m_iSend_StartSequenceNo;
                                    if (iRetryStartPackSequenceID < 1)
                                        iRetryStartPackSequenceID += 4095;
                                    iRetryStartPackSequenceID = iRetryStartPackSequenceID + 1;
                                    if (iRetryStartPackSequenceID > 4095)
                                        iRetryStartPackSequenceID = 1;
                                    iFragmentIndex = iRetryStartPackSequenceID;

                                    // Numbering continues right after the reported sequence
                                    // number. An error at 4095 makes the next number 1.
                                    int iNextPackSequenceID = m_iSend_ErrorSequenceNo + 1;
                                    if (iNextPackSequenceID > 4095)
                                        iNextPackSequenceID = 1;
                                    UARTFramer.CurrentPackSequenceID = iNextPackSequenceID;
                                }
                                // After the final fragment, the ACK wait runs on this task through
                                // RunSynchronously. The loop does not move on until an ACK, a NACK
                                // or the retry limit ends the wait.
                                if (iFragmentIndex == (listSendFragment.Count - 1))
                                {
                                    await SendData_Serial(listSendFragment[iFragmentIndex], RESPONSE.NEEDRESPONSE, END_OF_DATA.DATA_END, 0, IN_CommandName);

                                    Task checkTask = new Task(() =>
                                    {
                                        // ACK Receive
                                        UARTFramer.g_iCurrentRequestCount = 0;
                                        Stopwatch sStopwatch2 = new Stopwatch();
                                        sStopwatch2.Start();
                                        while (true)
                                        {
                                            bool bCheck2 = false;
                                            lock (m_objSendLock_ACKWait)
                                            {
                                                bCheck2 = m_bACK_OK;
                                            }
                                            if (bCheck2)
                                            {
                                                // The flag is cleared so that a later wait cannot
                                                // take this ACK as its own.
                                                m_bACK_OK = false;
                                                return;
                                            }
                                            bool bCheck3 = false;
                                            lock (m_objSendLock_NACKWait)
                                            {
                                                bCheck3 = m_bNACK;
                                            }
                                            // A NACK during the final wait ends this wait and
                                            // leaves the NACK flag set, so the outer loop resends
                                            // from the fragment the peer reported.
                                            if (bCheck3)
                                            {
                                                iFragmentIndex = -1;
                                                return;
                                            }
                                            else if (sStopwatch2.Elapsed.TotalSeconds >= UARTFramer.g_iTimeoutTime)
                                            {
                                                // g_iTimeoutTime is compared with elapsed seconds.
                                                // The counter starts at 0 and rises once per resend,
                                                // so a limit of 3 allows three resends of the final
                                                // fragment before the break, and a limit of 0 allows
                                                // none. When the wait gives up, the increment below
                                                // moves the index past the end, and the loop stops.
                                                if (UARTFramer.g_iCurrentRequestCount == UARTFramer.g_iRequestCountLimit)
                                                    break;
                                                UARTFramer.g_iCurrentRequestCount++;

                                                SendData_Serial(listSendFragment[iFragmentIndex], RESPONSE.NEEDRESPONSE, END_OF_DATA.DATA_END, 0, IN_CommandName);
                                                sStopwatch2.Restart();
                                                Task.Delay(1);
                                            }
                                        }
                                    });
                                    checkTask.RunSynchronously();
                                }
                                else
                                {
                                    // The pack sequence number in effect before fragment 0 goes
                                    // out becomes m_iSend_StartSequenceNo, the base of the NACK
                                    // resend arithmetic.
                                    if (iFragmentIndex == 0)
                                        m_iSend_StartSequenceNo = UARTFramer.CurrentPackSequenceID;
                                    await SendData_Serial(listSendFragment[iFragmentIndex], RESPONSE.NEEDRESPONSE, END_OF_DATA.DATA_REMAIN, 0, IN_CommandName);
                                }
                                await Task.Delay(UARTFramer.g_iSendInterval);
                                // When a NACK during the final wait has set the index to -1, this
                                // increment makes it 0. The next pass then replaces it with the
                                // computed resend index.
                                iFragmentIndex++;
                            }
                        });
                        sendTask.Start();
                    }
                    return;
                }

                // Unlike the fragment paths, this path blocks the caller: the send task and then
                // the wait both run synchronously on the calling thread.
                if (UARTFramer.g_bPack_NeedConfirmData)
                {
                    // The sequence number is captured before the first send. NACK and timeout
                    // resends then reuse it through the IN_iSequenceID argument.
                    int iCurrentPackSequenceId = UARTFramer.CurrentPackSequenceID;

                    //data ACK 받을때까지 Hold
                    m_bACK_OK = false;
                    // m_bACK_OK was cleared just above, so an ACK left over from an earlier
                    // exchange cannot end this wait.
                    Task sendTask = new Task(() =>
                    {
                        SendData_Serial(m_ZALVEVELSend.MakePacket(IN_CommandName), RESPONSE.NEEDRESPONSE, END_OF_DATA.DATA_END);
                    });
                    sendTask.RunSynchronously();

                    Task checkTask = new Task(() =>
                    {
                        // ACK Receve
                        UARTFramer.g_iCurrentRequestCount = 0;
                        Stopwatch sStopwatch2 = new Stopwatch();
                        sStopwatch2.Start();
                        while (true)
                        {
                            bool bCheck;
                            lock (m_objSendLock_ACKWait)
                            {
                                bCheck = m_bACK_OK;
                            }
                            if (bCheck)
                            {
                                m_bACK_OK = false;
                                break;
                            }
                            bool bCheck2 = false;
                            lock (m_objSendLock_NACKWait)
                            {
                                bCheck2 = m_bNACK;
                            }
                            if (bCheck2)
                            {
                                // A NACK clears its flag and causes an immediate resend, but it
                                // does not touch the retry counter or restart the stopwatch. The
                                // timeout check below still runs on the same pass.
                                m_bNACK = false;
                                SendData_Serial(m_ZALVEVELSend.MakePacket(IN_CommandName), RESPONSE.NEEDRESPONSE, END_OF_DATA.DATA_END, iCurrentPackSequenceId);
                            }
                            // The counting is the same as for the final fragment: with a limit of
                            // N, up to N timeout resends happen before the wait ends.
                            if (sStopwatch2.Elapsed.TotalSeconds >= UARTFramer.g_iTimeoutTime)
                            {
                                if (UARTFramer.g_iCurrentRequestCount == UARTFramer.g_iRequestCountLimit)
                                    break;
                                else
                                    UARTFramer.g_iCurrentRequestCount++;

                                // TimeOut시 MCU에 Send
                                // 조용히 해당 Sequence No를 새로운 Sequence No로 데이터 취급하게됨 (Problem 1)
                                SendData_Serial(m_ZALVEVELSend.MakePacket(IN_CommandName), RESPONSE.NEEDRESPONSE, END_OF_DATA.DATA_END, iCurrentPackSequenceId);
                                sStopwatch2.Restart();
                            }
                            Task.Delay(10);
                        }
                    });
                    checkTask.RunSynchronously();
                }
                else
                {
                    // Without confirmation the packet goes out once with RESPONSE.NONE. The
                    // returned task is not awaited, so this method does not wait for the write.
                    byte[] data = m_ZALVEVELSend.MakePacket(IN_CommandName);
                    SendData_Serial(data, RESPONSE.NONE, END_OF_DATA.DATA_END);
                }
            }
        }

        /// <summary>
        /// Splits the input into m_iMTU-byte chunks in a new m_list_forSendFragment, with any
        /// remainder as a shorter last chunk. With an MTU of 1024, 2500 bytes give 1024, 1024 and
        /// 452 bytes, and exactly 2048 bytes give two chunks with no empty third. An empty input
        /// leaves the list empty, and the send loops then write nothing.
        /// </summary>
        public void FragData(byte[] IN_szData)
        {
            int iCnt = 0;
            // A new fragment list is created on each call, so a send task in SendProtocol_Serial
            // still iterating the previous list is not affected.
            m_list_forSendFragment = new List<byte[]>();

            List<byte> list = new List<byte>();
            foreach (byte item in IN_szData)
            {
                list.Add(item);
                iCnt++;
                // iCnt counts every byte taken so far, so a chunk closes at each multiple of
                // m_iMTU. At that moment the list holds exactly m_iMTU bytes.
                if (iCnt > 0 && (iCnt % m_iMTU == 0))
                {
                    byte[] tmp = new byte[m_iMTU];
                    int iTmpCnt = 0;
                    foreach (byte item2 in list)
                    {
                        tmp[iTmpCnt] = list[iTmpCnt];
                        iTmpCnt++;
                    }
                    m_list_forSendFragment.Add(tmp);
                    list.Clear();
                }
            }
            // Fewer than m_iMTU bytes remain here, and they form the final chunk.
            if (list.Count > 0)
            {
                byte[] tmp = new byte[list.Count];
                int iTmpCnt = 0;
                foreach (byte item2 in list)
                {
                    tmp[iTmpCnt] = list[iTmpCnt];
                    iTmpCnt++;
                }
                m_list_forSendFragment.Add(tmp);
                list.Clear();
            }
        }
        /// <summary>
        /// ECTool 명령어 전송
        /// </summary>
        /// <param name="IN_CommandName">전송할 명령어 이름</param>
        /// <returns></returns>
        public void SendProtocol_TCP(string IN_CommandName)
        {
            // The packet goes out with no UART framing. Framing is applied only on the serial
            // path, in SendData_Serial.
            SendData_TCP(m_ZALVEVELSend.MakePacket(IN_CommandName));
        }

        /// <summary>
        /// ECTool 명령어 전송
        /// </summary>
        /// <param name="IN_iExternalNum">외부 연동 번호. AP에서 클라이언터와 통신할때 자체적으로 부여하는 고유 번호.</param>
        /// <param name="IN_CommandName">전송할 명령어 이름</param>
        /// <returns></returns>
        public void SendProtocol_TCP(int IN_iExternalNum, string IN_CommandName)
        {
            // Goes only to the client whose external number GetClientNum maps to a client index.
            SendData_TCP(IN_iExternalNum, m_ZALVEVELSend.MakePacket(IN_CommandName));
        }

        /// <summary>
        /// 포트 연결
        /// </summary>
        /// <param name="IN_strPort">포트 이름</param>
        /// <returns>true : 성공 / false : 실패</returns>
        public async Task<bool> Open_Serial(string IN_strPort)
        {
            // Fixed line settings: 115200 baud, 8 data bits, even parity, one stop bit and no
            // handshake, using the Windows.Devices.SerialCommunication enums.
            return await m_SerialComm.Connect(IN_strPort, 115200, 8, Windows.Devices.SerialCommunication.SerialParity.Even, Windows.Devices.SerialCommunication.SerialStopBitCount.One, Windows.Devices.SerialCommunication.SerialHandshake.None);
        }
        /// <summary>
        /// 포트 해제
        /// </summary>
        /// <param name="bRequest">true = 커넥션 해제 요청 명령어 전송</param>
        /// <returns>true : 성공 / false : 실패</returns>
        public bool Close_Serial(bool bRequest = true)
        {
            // The request goes through SendProtocol_Serial before the port closes. In fragment
            // mode that method returns once its send task starts, so Disconnect can run before
            // those writes finish.
            if (bRequest)
            {
                SendProtocol_Serial("(ZALVEVEL システム仕様) Disconnect Request");
            }

            return m_SerialComm.Disconnect();
        }

        /// <summary>
        /// 포트 연결
        /// </summary>
        /// <param name="IN_iPort">서버 포트 번호</param>
        /// <param name="IN_iClients">클라이언트 허용 수</param>
        /// <returns>true : 성공 / false : 실패</returns>
        public bool Open_TCP(int IN_iPort, int IN_iClients)
        {
            return m_TCPComm.Open(IN_iPort, IN_iClients, 1024);
        }
        /// <summary>
        /// 포트 해제
        /// </summary>
        /// <returns>true : 성공 / false : 실패</returns>
        public bool Close_TCP()
        {
            return m_TCPComm.Close();
        }

        /// <summary>
        /// 시리얼 포트 리스트 획득
        /// </summary>
        /// <returns>시리얼 포트 명</returns>
        public Task<List<string>> GetPorts()
        {
            return m_SerialComm.GetPorts();
        }

        /// <summary>
        /// 포트 리스트 갱신
        /// </summary>
        /// <returns>true : 성공 / false : 실패</returns>
        public Task<bool> UpdatePortList()
        {
            return m_SerialComm.UpdatePortList();
        }

        #region Private Methods
        /// <summary>
        /// 보낸다 **자동으로 연결 체크 안함
        /// </summary>
        /// <param name="IN_szData">보낼 데이터</param>
        /// <returns>Task</returns>
        public async Task SendData_Serial(byte[] IN_szData, RESPONSE IN_RESPONSE = RESPONSE.NONE, END_OF_DATA IN_ENDOFDATA = END_OF_DATA.DATA_END, int IN_iSequenceID = 0, string IN_strTest_CommandName = "")
        {
            if (IN_iSequenceID == 0)
            {
                _ = UARTFramer.CurrentPackSequenceID;
            }

            // Any exception from framing or writing is caught and dropped, so the caller gets a
            // completed task and no error.
            try
            {
                // This static semaphore has one permit, so writes from different tasks cannot
                // interleave on the port. A Semaphore, unlike a Monitor lock, may be released from
                // another thread, and the finally block can resume after the await on a different
                // thread.
                m_sema_SendSerial.WaitOne();
                byte[] data;
                // Version 1 framing takes only the payload. The response, end-of-data and sequence
                // arguments apply only to version 2.
                if (!m_bVersion2)
                {
                    data = UARTFramer_Ver1.PackFrame(IN_szData);
                }
                else
                {
                    data = UARTFramer.PackFrame(IN_szData, IN_RESPONSE, IN_ENDOFDATA, IN_iSequenceID);
                }
                await m_SerialComm.Write(data);
            }
            catch (Exception e)
            { }
            finally { m_sema_SendSerial.Release(); }
        }
        /// <summary>
        /// Replies to the frame just unpacked, using UARTFramer.CurrentUnpackSequenceNo as the
        /// sequence ID. The lock and RunSynchronously start replies one at a time on the calling
        /// thread, but the write inside is started without being awaited.
        /// </summary>
        void SendData_Serial_Response(byte[] IN_pszData, RESPONSE IN_Response, END_OF_DATA IN_EndOfData)
        {
            lock (m_objLock_SendSerial2)
            {
                Task sendTask = new Task(() =>
                {
                    if (IN_Response == RESPONSE.ACK)
                    {
                        SendData_Serial(IN_pszData, RESPONSE.ACK, IN_EndOfData, UARTFramer.CurrentUnpackSequenceNo, "(ACK)");
                    }
                    else if (IN_Response == RESPONSE.NACK)
                    {
                        SendData_Serial(IN_pszData, RESPONSE.NACK, IN_EndOfData, UARTFramer.CurrentUnpackSequenceNo, "(NACK)");
                    }
                    else
                    {
                        SendData_Serial(IN_pszData, IN_Response, IN_EndOfData, UARTFramer.CurrentUnpackSequenceNo);
                    }
                });
                sendTask.RunSynchronously();
            }
        }

        /// <summary>
        /// 보낸다 **자동으로 연결 체크 안함
        /// </summary>
        /// <param name="IN_szData">보낼 데이터</param>
        /// <returns>true : 송신 성공 / false : 송신 실패</returns>
        public bool SendData_TCP(byte[] IN_szData)
        {
            // A closed server reports failure. An open server with no clients reports success,
            // because no send runs.
            if (!m_TCPComm.isOpened)
                return false;

            int iClientCount = m_TCPComm.ClientsCount;

            bool bResult = true;

            for (int i = 0; i < iClientCount; i++)
            {
                // &= does not short-circuit, so every client is still sent to after one send
                // fails. The result is true only if all sends succeed.
                bResult &= m_TCPComm.Send(i, IN_szData);
            }
            return bResult;
        }

        /// <summary>
        /// 보낸다 **자동으로 연결 체크 안함
        /// </summary>
        /// <param name="IN_iExternalNum">외부 연동 번호. AP에서 클라이언터와 통신할때 자체적으로 부여하는 고유 번호.</param>
        /// <param name="IN_szData">보낼 데이터</param>
        /// <returns>true : 송신 성공 / false : 송신 실패</returns>
        public bool SendData_TCP(int IN_iExternalNum, byte[] IN_szData)
        {
            return m_TCPComm.Send(m_TCPComm.GetClientNum(IN_iExternalNum), IN_szData);
        }
        #endregion

        #region Event Handler

        #region Serial Event Handler

        /// <summary>
        /// Holds the bytes of the frame being assembled. It is kept between calls, so one frame can
        /// arrive across several receive events.
        /// </summary>
        private List<byte> g_listReceivedData = new List<byte>();
        private const int m_iDeadlockTimeout = 1;

        /// <summary>
        /// Total frame length in bytes, header included. It is set when the fourth header byte
        /// arrives.
        /// </summary>
        private int iEntireLen = 0;
        private int iUARTFramer_ReadBytes = 0;
        /// <summary>
        /// CollectPacket's state: 0 waits for the first 0xA5, 1 for the second, 2 and 3 take the
        /// length bytes, and 4 collects until iEntireLen bytes are held.
        /// </summary>
        private int iCollect_CurrentStep = 0;

        /// <summary>
        /// These notifications are raised under m_lockObject, the same lock the TCP handlers take,
        /// so they do not run at the same time as those handlers.
        /// </summary>
        void OnSerialConnected(Object obj, SerialEventArgs e)
        {
            lock (m_lockObject)
            {
                if (ZALVEVELConnected != null)
                {
                    ZALVEVELConnected(this, new ZALVEVELEventArgs(e.m_strPort));
                }
            }
        }

        void OnSerialDisconnected(object obj, SerialEventArgs e)
        {
            lock (m_lockObject)
            {
                ZALVEVELDisconnected?.Invoke(this, new ZALVEVELEventArgs(e.m_strPort));
            }
        }

        /// <summary>
        /// Assembles version-2 frames from raw bytes. Bytes that arrive while the state waits for a
        /// first 0xA5 are dropped. If a first 0xA5 is not followed by a second, both bytes are
        /// dropped and the search starts over with the next byte.
        /// </summary>
        public void CollectPacket(SerialEventArgs e)
        {
            foreach (byte item in e.m_szData)
            {
                // step : 0
                if (iCollect_CurrentStep == 0)
                {
                    if (item == 0xA5)
                    {
                        g_listReceivedData.Add(item);
                        iCollect_CurrentStep = 1;
                        iUARTFramer_ReadBytes++;
                    }
                }
                else if (iCollect_CurrentStep == 1)
                {
                    if (item == 0xA5)
                    {
                        g_listReceivedData.Add(item);
                        iCollect_CurrentStep = 2;
                        iUARTFramer_ReadBytes++;
                    }
                    else
                    {
                        // reset flag
                        g_listReceivedData.Clear();
                        iCollect_CurrentStep = 0;
                        iUARTFramer_ReadBytes = 0;
                    }
                }
                else if (iCollect_CurrentStep == 2)
                {
                    g_listReceivedData.Add(item);
                    iCollect_CurrentStep = 3;
                    iUARTFramer_ReadBytes++;
                }
                else if (iCollect_CurrentStep == 3)
                {
                    g_listReceivedData.Add(item);
                    iCollect_CurrentStep = 4;
                    iUARTFramer_ReadBytes++;

                    // The packet count is the eight bits of byte 2 followed by the high four bits
                    // of byte 3, and the frame length is 16 bytes per count plus 16. Example:
                    // bytes 0x00 and 0x20 give bits 000000000010 = 2, so iEntireLen = 48.
                    string strHex4 = Convert.ToString(g_listReceivedData[3], 2).PadLeft(8, '0');
                    string strHex3 = Convert.ToString(g_listReceivedData[2], 2).PadLeft(8, '0');

                    string strHex3_txx = CommonUtil.Left(strHex4, 4);
                    string strHex4_rxx = CommonUtil.Right(strHex4, 4);

                    string strPacketHex = strHex3 + strHex3_txx;
                    string strPadding = strHex4_rxx;

                    int iPacket = Convert.ToInt32(strPacketHex, 2);
                    int iPadding = Convert.ToInt32(strPadding, 2);
                    iEntireLen = (16 * (iPacket + 1));
                 
                }
                else if (iCollect_CurrentStep == 4)
                {
                    g_listReceivedData.Add(item);
                    iUARTFramer_ReadBytes++;
                    // The count includes the four header bytes, and iEntireLen is at least 16, so
                    // this matches only in state 4. A whole frame then goes to InvokeUnpack, and
                    // the state resets for the next header.
                    if (g_listReceivedData.Count == iEntireLen)
                    {
                        InvokeUnpack(g_listReceivedData.ToArray(), e);
                        g_listReceivedData.Clear();
                        iCollect_CurrentStep = 0;
                        iUARTFramer_ReadBytes = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on UARTFramer's CurrentUnpack values, read right after UnpackFrame: whether
        /// the frame is a fragment, whether it asks for confirmation, and its response type. ACK
        /// and NACK frames only set flags for the waiting sender. Data frames are parsed, either
        /// alone or once their block is complete.
        /// </summary>
        private void InvokeUnpack(Byte[] IN_pszData, SerialEventArgs e)
        {
            byte[] unpackData = UARTFramer.UnpackFrame(IN_pszData);
            if (unpackData != null)
            {
                if (!UARTFramer.CurrentUnpackFragmentData)
                {
                    if (!UARTFramer.CurrentUnpackNeedConfirmData)
                    {
                        m_ZALVEVELReceive.TryRead(m_Transaction_Serial, unpackData);
                        // Results are copied out and the transaction's list is cleared. Handlers
                        // get their own list, and the next TryRead starts empty.
                        if (m_Transaction_Serial.m_listReceiveResult.Count > 0)
                        {
                            List<ECTool_ReadResult> listResult = new List<ECTool_ReadResult>();
                            foreach (ECTool_ReadResult item in m_Transaction_Serial.m_listReceiveResult)
                            {
                                listResult.Add(item);
                            }

                            m_Transaction_Serial.m_listReceiveResult.Clear();
                            if (ZALVEVELTransactionReceived != null)
                            {
                                ZALVEVELTransactionReceived(this, new ZALVEVELEventArgs(e.m_strPort, null, listResult));
                            }
                        }
                    }
                    else
                    {
                        if (UARTFramer.CurrentUnpackResponse == RESPONSE.NEEDRESPONSE)
                        {
                            // The ACK is sent before TryRead and the event handlers run on this
                            // frame.
                            SendData_Serial_Response(unpackData, RESPONSE.ACK, END_OF_DATA.DATA_END);
                            m_ZALVEVELReceive.TryRead(m_Transaction_Serial, unpackData);
                            if (m_Transaction_Serial.m_listReceiveResult.Count > 0)
                            {
                                List<ECTool_ReadResult> listResult = new List<ECTool_ReadResult>();
                                foreach (ECTool_ReadResult item in m_Transaction_Serial.m_listReceiveResult)
                                {
                                    listResult.Add(item);
                                }

                                m_Transaction_Serial.m_listReceiveResult.Clear();
                                if (ZALVEVELTransactionReceived != null)
                                {
                                    ZALVEVELTransactionReceived(this, new ZALVEVELEventArgs(e.m_strPort, null, listResult));
                                }
                            }
                        }
                        else if (UARTFramer.CurrentUnpackResponse == RESPONSE.ACK)
                        {
                            // Received ACK Unpacket data from MCU
                            // This ACK Receive is MCU got my requested packet
                            lock (m_objSendLock_ACKWait)
                            {
                                // The wait loops in SendProtocol_Serial poll this flag and clear
                                // it once they see it.
                                m_bACK_OK = true;
                            }
                        }
                        else if (UARTFramer.CurrentUnpackResponse == RESPONSE.NACK)
                        {
                            // Received NACK Unpacket data from MCU
                            // This NACK is Request Receive and Error -> Need Retry
                            m_iSend_ErrorSequenceNo = UARTFramer.CurrentUnpackSequenceNo;
                            // m_iSend_ErrorSequenceNo is stored before the flag is raised, and the
                            // sender reads it in its resend arithmetic after seeing m_bNACK.
                            lock (m_objSendLock_NACKWait)
                            {
                                m_bNACK = true;
                            }
                        }
                    }
                }
                else
                {
                    if (!UARTFramer.CurrentUnpackNeedConfirmData)
                    {
                        int iCurrentSeq = UARTFramer.CurrentUnpackSequenceNo;
                        int iGap;
                        // 0 means no block is in progress, so the first fragment of a block always
                        // counts as continuous.
                        if (m_iReceive_LastSequenceNo == 0)
                        {
                            m_iReceive_LastSequenceNo = iCurrentSeq;
                            iGap = 1;
                        }
                        else
                        {
                            iGap = iCurrentSeq - m_iReceive_LastSequenceNo;
                        }
                        m_iReceive_LastSequenceNo = iCurrentSeq;
                        // Examples: last 10 and current 11 give 1. Last 4095 and current 1 give
                        // -4094 + 4095 = 1, still continuous. A repeated number gives 0, then
                        // 4095, and is treated as a skip.
                        if (iGap < 1)
                            iGap += 4095;
                        // Without confirmation a skipped sequence number ends the run silently;
                        // fragments already collected are discarded.
                        if (iGap > 1)
                        {
                            m_list_ReceivedFragment.Clear();
                            m_iReceive_LastSequenceNo = 0;
                            return;
                        }
                        m_list_ReceivedFragment.Add(new UARTFramer_Fragment(iCurrentSeq, unpackData));

                        // On the block's last fragment, the payloads are joined in arrival order
                        // and parsed as one message. The tracking resets so the next fragment
                        // starts a new block.
                        if (UARTFramer.CurrentUnpackBlockLastBit == true)
                        {
                            List<byte> listMessage = new List<byte>();
                            foreach (UARTFramer_Fragment item in m_list_ReceivedFragment)
                            {
                                foreach (byte byData in item.m_szData)
                                {
                                    listMessage.Add(byData);
                                }
                            }

                            m_list_ReceivedFragment.Clear();
                            m_iReceive_LastSequenceNo = 0;

                            m_ZALVEVELReceive.TryRead(m_Transaction_Serial, listMessage.ToArray());
                            if (m_Transaction_Serial.m_listReceiveResult.Count > 0)
                            {
                                List<ECTool_ReadResult> listResult = new List<ECTool_ReadResult>();
                                foreach (ECTool_ReadResult item in m_Transaction_Serial.m_listReceiveResult)
                                {
                                    listResult.Add(item);
                                }

                                m_Transaction_Serial.m_listReceiveResult.Clear();
                                if (ZALVEVELTransactionReceived != null)
                                {
                                    ZALVEVELTransactionReceived(this, new ZALVEVELEventArgs(e.m_strPort, null, listResult));
                                }
                            }
                        }
                    }
                    else
                    {
                        if (UARTFramer.CurrentUnpackResponse == RESPONSE.NEEDRESPONSE)
                        {
                            int iCurrentSeq = UARTFramer.CurrentUnpackSequenceNo;
                            int iGap;
                            if (m_iReceive_LastSequenceNo == 0)
                            {
                                m_iReceive_LastSequenceNo = iCurrentSeq;
                                iGap = 1;
                            }
                            else
                            {
                                iGap = iCurrentSeq - m_iReceive_LastSequenceNo;
                            }
                            m_iReceive_LastSequenceNo = iCurrentSeq;
                            if (iGap < 1)
                                iGap += 4095;
                            // The first missing number is one past the last one seen. For example,
                            // last 10 and current 13 give a gap of 3 and an error of 11, and a
                            // result below 1 wraps by adding 4095. Setting the last number to 0
                            // makes the next fragment count as continuous.
                            if (iGap > 1)
                            {
                                m_iReceive_ErrorSequenceNo = iCurrentSeq - iGap + 1;
                                if (m_iReceive_ErrorSequenceNo < 1)
                                    m_iReceive_ErrorSequenceNo += 4095;

                                m_iReceive_LastSequenceNo = 0;
                            }

                            // Once an error is recorded, no more fragments of this block are
                            // stored, because the block ends in a NACK below.
                            if (m_iReceive_ErrorSequenceNo <= 0)
                                m_list_ReceivedFragment.Add(new UARTFramer_Fragment(iCurrentSeq, unpackData));

                            if (UARTFramer.CurrentUnpackBlockLastBit == true)
                            {
                                // At the end of the block, a recorded error sends a NACK carrying
                                // the first missing number and drops the block. This goes through
                                // SendData_Serial directly, because the response helper would use
                                // the current frame's number. Without an error, the block is ACKed
                                // and reassembled.
                                if (m_iReceive_ErrorSequenceNo > 0)
                                {
                                    SendData_Serial(unpackData, RESPONSE.NACK, END_OF_DATA.DATA_END, m_iReceive_ErrorSequenceNo);
                                    m_list_ReceivedFragment.Clear();
                                    m_iReceive_LastSequenceNo = 0;
                                    m_iReceive_ErrorSequenceNo = 0;
                                    return;
                                }
                                else
                                    SendData_Serial_Response(unpackData, RESPONSE.ACK, END_OF_DATA.DATA_END);

                                List<byte> listMessage = new List<byte>();
                                foreach (UARTFramer_Fragment item in m_list_ReceivedFragment)
                                {
                                    foreach (byte byData in item.m_szData)
                                    {
                                        listMessage.Add(byData);
                                    }
                                }

                                m_list_ReceivedFragment.Clear();
                                m_iReceive_LastSequenceNo = 0;
                                m_iReceive_ErrorSequenceNo = 0;

                                m_ZALVEVELReceive.TryRead(m_Transaction_Serial, listMessage.ToArray());
                                if (m_Transaction_Serial.m_listReceiveResult.Count > 0)
                                {
                                    List<ECTool_ReadResult> listResult = new List<ECTool_ReadResult>();
                                    foreach (ECTool_ReadResult item in m_Transaction_Serial.m_listReceiveResult)
                                    {
                                        listResult.Add(item);
                                    }

                                    m_Transaction_Serial.m_listReceiveResult.Clear();
                                    if (ZALVEVELTransactionReceived != null)
                                    {
                                        ZALVEVELTransactionReceived(this, new ZALVEVELEventArgs(e.m_strPort, null, listResult));
                                    }
                                }
                            }
                        }
                        else if (UARTFramer.CurrentUnpackResponse == RESPONSE.ACK)
                        {
                            // Received ACK Unpacket data from MCU
                            // This ACK Receive is MCU got my requested packet
                            lock (m_objSendLock_ACKWait)
                            {
                                m_bACK_OK = true;
                            }
                        }
                        else if (UARTFramer.CurrentUnpackResponse == RESPONSE.NACK)
                        {
                            // Received NACK Unpacket data from MCU
                            // This NACK is Request Receive and Error -> Need Retry
                            m_iSend_ErrorSequenceNo = UARTFramer.CurrentUnpackSequenceNo;
                            lock (m_objSendLock_NACKWait)
                            {
                                m_bNACK = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // Unpacking failed. If the header was read and confirmation was asked for, a
                // fragment records its own sequence number so the block-end check above sends a
                // NACK, while a single frame is NACKed at once. If the header was not read,
                // nothing is sent.
                if (UARTFramer.m_bUnpack_HeaderReadOK && UARTFramer.CurrentUnpackNeedConfirmData)
                {
                    if (UARTFramer.CurrentUnpackFragmentData)
                    {
                        m_iReceive_ErrorSequenceNo = UARTFramer.CurrentUnpackSequenceNo;
                    }
                    else
                        SendData_Serial_Response(unpackData, RESPONSE.NACK, END_OF_DATA.DATA_END);
                }
            }
        }

        /// <summary>
        /// The raw-data event fires before any parsing, for both framing versions.
        /// </summary>
        void OnSerialDataReceived(Object obj, SerialEventArgs e)
        {
            if (ZALVEVELDataReceived != null)
            {
                ZALVEVELDataReceived(this, new ZALVEVELEventArgs(e.m_strPort, e.m_szData));
            }

            if (!m_bVersion2)
            {
                ////////////////////// ver1 Parsing ////////////////////
                while (e.m_szData.Length > 0)
                {
                    // The loop runs until e.m_szData is empty, so it depends on UnpackFrame
                    // removing bytes through the ref parameter.
                    byte[] unpackData = UARTFramer_Ver1.UnpackFrame(ref e.m_szData);
                    if (unpackData != null)
                    {
                        m_ZALVEVELReceive.TryRead(m_Transaction_Serial, unpackData);
                        if (m_Transaction_Serial.m_listReceiveResult.Count > 0)
                        {
                            List<ECTool_ReadResult> listResult = new List<ECTool_ReadResult>();
                            foreach (ECTool_ReadResult item in m_Transaction_Serial.m_listReceiveResult)
                            {
                                listResult.Add(item);
                            }

                            m_Transaction_Serial.m_listReceiveResult.Clear();
                            if (ZALVEVELTransactionReceived != null)
                            {
                                ZALVEVELTransactionReceived(this, new ZALVEVELEventArgs(e.m_strPort, null, listResult));
                            }
                        }
                    }
                }
                return;
                ////////////////////// ver1 Parsing ////////////////////
            }
            // Version 2 parses through the CollectPacket state machine, which keeps partial frames
            // between calls.
            CollectPacket(e);
        }

        void OnSerialDataSent(Object obj, SerialEventArgs e)
        {
            lock (m_lockObject)
            {
                if (ZALVEVELDataSent != null)
                {
                    ZALVEVELDataSent(this, new ZALVEVELEventArgs(e.m_strPort, e.m_szData));
                }
            }
        }
        void OnSerialGetPortsEnd(Object obj, SerialEventArgs e)
        {
            lock (m_lockObject)
            {
                if (ZALVEVELSerialGetPortsEnd != null)
                {
                    // Listeners of this event receive null arguments. The port list is read from
                    // SerialPorts instead.
                    ZALVEVELSerialGetPortsEnd(this, null);
                }
            }
        }
        #endregion

        #region TCP Event Handler

        void OnTCPConnected(object obj, TCPEventArgs e)
        {
            lock (m_lockObject)
            {
                // Each client gets its own transaction, keyed by external number, so results from
                // different clients stay separate. Dictionary.Add throws if the number is already
                // present.
                m_dicTransaction_TCP.Add(e.m_iExternalNum, new ZALVEVELProtocol_ReceiveTransaction());

                if (ZALVEVELConnected != null)
                {
                    ZALVEVELConnected(this, new ZALVEVELEventArgs(e.m_iExternalNum, e.m_strIP, e.m_iPort));
                }
            }
        }

        void OnTCPDisconnected(object obj, TCPEventArgs e)
        {
            lock (m_lockObject)
            {
                // Removing a number that is not present returns false without throwing.
                m_dicTransaction_TCP.Remove(e.m_iExternalNum);

                if (ZALVEVELDisconnected != null)
                {
                    ZALVEVELDisconnected(this, new ZALVEVELEventArgs(e.m_iExternalNum, e.m_strIP, e.m_iPort));
                }
            }
        }

        void OnTCPDataReceived(object obj, TCPEventArgs e)
        {
            lock (m_lockObject)
            {
                if (ZALVEVELDataReceived != null)
                {
                    ZALVEVELDataReceived(this, new ZALVEVELEventArgs(e.m_iExternalNum, e.m_strIP, e.m_iPort, e.m_szData));
                }

                // The indexer throws if this number has no transaction, so a client's data must
                // arrive after its connect event.
                m_ZALVEVELReceive.TryRead(m_dicTransaction_TCP[e.m_iExternalNum], e.m_szData);

                if (m_dicTransaction_TCP[e.m_iExternalNum].m_listReceiveResult.Count > 0)
                {
                    List<ECTool_ReadResult> listResult = new List<ECTool_ReadResult>();
                    foreach (ECTool_ReadResult item in m_dicTransaction_TCP[e.m_iExternalNum].m_listReceiveResult)
                    {
                        listResult.Add(item);
                    }

                    m_dicTransaction_TCP[e.m_iExternalNum].m_listReceiveResult.Clear();
                    if (ZALVEVELTransactionReceived != null)
                    {
                        ZALVEVELTransactionReceived(this, new ZALVEVELEventArgs(e.m_iExternalNum, e.m_strIP, e.m_iPort, null, listResult));
                    }
                }
            }
        }

        void OnTCPDataSent(object obj, TCPEventArgs e)
        {
            lock (m_lockObject)
            {
                if (ZALVEVELDataSent != null)
                {
                    ZALVEVELDataSent(this, new ZALVEVELEventArgs(e.m_iExternalNum, e.m_strIP, e.m_iPort, e.m_szData));
                }
            }
        }
        #endregion

        #endregion

        #region Member Variables

        /// <summary>
        /// Singleton Instance
        /// </summary>
        static ZALVEVELComm m_hInstance = new ZALVEVELComm();

        SerialComm m_SerialComm = new SerialComm();
        TCPComm m_TCPComm = new TCPComm();

        ZALVEVELProtocol_Send m_ZALVEVELSend = new ZALVEVELProtocol_Send();
        ZALVEVELProtocol_Receive m_ZALVEVELReceive = new ZALVEVELProtocol_Receive();

        /// <summary>
        /// A single transaction object serves the serial link. Every parse path in InvokeUnpack and
        /// the version-1 loop shares it.
        /// </summary>
        ZALVEVELProtocol_ReceiveTransaction m_Transaction_Serial = new ZALVEVELProtocol_ReceiveTransaction();
        Dictionary<int, ZALVEVELProtocol_ReceiveTransaction> m_dicTransaction_TCP = new Dictionary<int, ZALVEVELProtocol_ReceiveTransaction>();

        object m_lockObject = new object();

        /// <summary>
        /// Static, with one permit, so serial writes are serialized across every caller of
        /// SendData_Serial.
        /// </summary>
        static Semaphore m_sema_SendSerial = new Semaphore(1, 1);
        static Semaphore m_sema_SendSerialInLoop = new Semaphore(1, 1);

        Semaphore m_sema_NowSending = new Semaphore(1, 1);

        /// <summary>
        /// Guard the ACK and NACK flags that the receive path sets and the send loops poll.
        /// </summary>
        object m_objSendLock_ACKWait = new object();
        object m_objSendLock_NACKWait = new object();

        private bool m_bACK_OK;
        private bool m_bNACK;

        private static bool m_bVersion2 = true;
        /// <summary>
        /// Fragment size in bytes used by FragData.
        /// </summary>
        private int m_iMTU = 1024;
        /// <summary>
        /// Sequence number of the first fragment of the current confirmed send. Together with
        /// m_iSend_ErrorSequenceNo, which InvokeUnpack fills from a NACK, it gives the resend
        /// index.
        /// </summary>
        private int m_iSend_StartSequenceNo;
        private int m_iSend_ErrorSequenceNo;

        /// <summary>
        /// Receive-side block tracking: the last sequence number seen and the first missing one,
        /// where 0 means none for either.
        /// </summary>
        private int m_iReceive_LastSequenceNo;
        private int m_iReceive_ErrorSequenceNo;

        List<byte[]> m_list_forSendFragment = new List<byte[]>();
        /// <summary>
        /// Fragments of the incoming block, kept in arrival order until its last fragment arrives.
        /// </summary>
        List<UARTFramer_Fragment> m_list_ReceivedFragment = new List<UARTFramer_Fragment>();

        object m_objLock_SendSerial2 = new object();
        #endregion


        #region Constructor & Destructor
        /// <summary>
        /// 생성자
        /// </summary>
        private ZALVEVELComm()
        {
            // Handlers are registered before LoadProtocolData, and this runs once, during type
            // initialization through m_hInstance.
            m_SerialComm.SerialConnectedEvent += new SerialComm.CommEventHandler(OnSerialConnected);
            m_SerialComm.SerialDisconnectedEvent += new SerialComm.CommEventHandler(OnSerialDisconnected);
            m_SerialComm.SerialDataReceivedEvent += new SerialComm.CommEventHandler(OnSerialDataReceived);
            m_SerialComm.SerialDataSentEvent += new SerialComm.CommEventHandler(OnSerialDataSent);
            m_SerialComm.SerialGetPortsEndEvent += new SerialComm.CommEventHandler(OnSerialGetPortsEnd);

            m_TCPComm.TCPConnectedEvent += new TCPComm.TCPEventHandler(OnTCPConnected);
            m_TCPComm.TCPDisconnectedEvent += new TCPComm.TCPEventHandler(OnTCPDisconnected);
            m_TCPComm.TCPDataReceivedEvent += new TCPComm.TCPEventHandler(OnTCPDataReceived);
            m_TCPComm.TCPDataSentEvent += new TCPComm.TCPEventHandler(OnTCPDataSent);

            LoadProtocolData();
        }

        ~ZALVEVELComm()
        {

        }
        #endregion


    }
}
