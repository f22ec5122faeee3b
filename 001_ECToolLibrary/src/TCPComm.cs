using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Net;


namespace ECToolLibrary
{
    /// <summary>
    /// Carries m_iExternalNum, the number given to a client when it connected. It stays the same
    /// for that client while list indexes shift as other clients leave.
    /// </summary>
    public class TCPEventArgs : System.EventArgs
    {
        // 추가내용
        public int m_iExternalNum;
        public string m_strIP;
        public int m_iPort;

        public byte[] m_szData;
        public TCPEventArgs(int IN_iExternalNum, string IN_strIP, int IN_iPort, byte[] IN_szData = null)
        {
            m_iExternalNum = IN_iExternalNum;
            m_strIP = IN_strIP;
            m_iPort = IN_iPort;
            m_szData = IN_szData;
        }
    }

    internal class TCPComm
    {
        //Event Definition
        public event TCPEventHandler? TCPConnectedEvent;
        public event TCPEventHandler? TCPDisconnectedEvent;
        public event TCPEventHandler? TCPDataReceivedEvent;
        public event TCPEventHandler? TCPDataSentEvent;

        private Socket m_ServerSocket;
        private List<Socket> m_ClientSocket;
        /// <summary>
        /// Parallel to m_ClientSocket: entry i is the external number of socket i. Every add and
        /// remove must touch both lists at the same index, or the indexes stop matching.
        /// </summary>
        private List<int> m_iExternalNum;

        //블락 방식
        private bool m_bUseClientLimit = false; //연결 상한에 도달한 후에 더 이상 연결이 들어오지 않도록 설정
        private int m_iPort = 1123;
        private int m_iClientsLimit = 8;
        private int m_iBufferSize = 128;

        private int m_iCurrentExternalNum = 0;

        private bool m_bIsOpen = false;
        //추가내용
        public delegate void TCPEventHandler(object sender, TCPEventArgs e);

        private object m_lockObject = new Object(); // 락을 걸어준다.   

        public bool isOpened
        {
            get { return m_bIsOpen; }
        }

        public TCPComm()
        {
        }
        ~TCPComm()
        {
            Close();
        }
        public int ClientsCount
        {
            get { return m_ClientSocket.Count; }
        }
        /// <summary>
        /// 특정 외부번호의 클라이언트 번호 반환
        /// </summary>
        /// <param name="IN_iExternalNum"></param>
        /// <returns></returns>
        public int GetClientNum(int IN_iExternalNum)
        {
            // Returns -1 when no connected client has this external number.
            return m_iExternalNum.FindIndex(item => item == IN_iExternalNum);
        }
        /// <summary>
        /// 서버 오픈하기 
        /// </summary>
        /// <param name="IN_iPort"></param>
        /// <param name="IN_iClients"></param>
        /// <param name="IN_iBufferSize"></param>
        /// <returns></returns>
        public bool Open(int IN_iPort, int IN_iClients, int IN_iBufferSize)
        {
            // A second Open while running is refused. Otherwise each Open resets both lists and
            // restarts external numbering at 0.
            if (m_bIsOpen) return false;

            try
            {
                m_iPort = IN_iPort;
                m_iClientsLimit = IN_iClients;
                m_iBufferSize = IN_iBufferSize;

                m_ClientSocket = new List<Socket>();
                m_iExternalNum = new List<int>();
                m_iCurrentExternalNum = 0;


                m_ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint serverEndPoint = new IPEndPoint(IPAddress.Any, m_iPort);
                m_ServerSocket.Bind(serverEndPoint);
                // When m_bUseClientLimit is false, the client limit is used only as the listen
                // backlog, not as a cap on accepted clients.
                m_ServerSocket.Listen(m_iClientsLimit);

                SocketAsyncEventArgs userToken = new SocketAsyncEventArgs();

                // One SocketAsyncEventArgs is reused for every accept. Accept_Completed re-arms it
                // each time.
                userToken.Completed += new EventHandler<SocketAsyncEventArgs>(Accept_Completed);

                // AcceptAsync returns false when it completed at once and raises no Completed event.
                if (!m_ServerSocket.AcceptAsync(userToken)) Task.Run(() => Accept_Completed(m_ServerSocket, userToken));

            }
            catch (ObjectDisposedException)
            {
            }

            // Reached even when ObjectDisposedException was caught above, so isOpened can be true
            // without a listening socket.
            m_bIsOpen = true;

            return true;
        }

        public bool Close()
        {
            if (!m_bIsOpen) return false;

            // Under the lock, so receive callbacks that the shutdowns end cannot remove sockets
            // while the list is walked.
            lock (m_lockObject)
            {
                foreach (Socket socket in m_ClientSocket)
                {
                    // Only shuts down connected sockets. Disposing the server socket ends the pending
                    // accept, and Accept_Completed catches the resulting ObjectDisposedException.
                    if (socket.Connected) socket.Shutdown(SocketShutdown.Both);
                }
            }

            m_ServerSocket.Dispose();

            m_bIsOpen = false;

            return true;

        }
        /// <summary>
        /// Ip 가져오기
        /// </summary>
        /// <param name="IN_iClientNum"></param>
        /// <returns></returns>
        public string GetClientIP(int IN_iClientNum)
        {
            return IPAddress.Parse(((IPEndPoint)m_ClientSocket[IN_iClientNum].RemoteEndPoint).Address.ToString()).ToString();
        }
        /// <summary>
        /// 포트 가져오기
        /// </summary>
        /// <param name="IN_iClientNum"></param>
        /// <returns></returns>
        public int GetClientPort(int IN_iClientNum)
        {
            return ((IPEndPoint)m_ClientSocket[IN_iClientNum].RemoteEndPoint).Port;
        }
        /// <summary>
        /// Listening, 클라이언트의 TCP/IP 연결 요청 수락
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Accept_Completed(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                Socket ClientSocket = e.AcceptSocket;

                if (m_ClientSocket == null) return;
                if (ClientSocket.RemoteEndPoint == null) return;

                lock (m_lockObject)
                {
                    // The limit applies only when m_bUseClientLimit is set. In that case the
                    // socket is not added to the lists, and accepting continues.
                    if (m_bUseClientLimit == true && m_ClientSocket.Count >= m_iClientsLimit) //현재 접속한 client의 수가 상한을 넘을 경우
                    {
                        // AcceptAsync requires AcceptSocket to be null (or an unbound socket)
                        // before the args are reused.
                        e.AcceptSocket = null;
                        if (!m_ServerSocket.AcceptAsync(e)) Task.Run(() => Accept_Completed(m_ServerSocket, e));

                        return;
                    }

                    m_ClientSocket.Add(ClientSocket);
                    m_iExternalNum.Add(m_iCurrentExternalNum);
                    // Wraps the counter back to 0 when incrementing past int.MaxValue turns it
                    // negative, so external numbers are never negative.
                    if (++m_iCurrentExternalNum < 0) m_iCurrentExternalNum = 0;
                }

                SocketAsyncEventArgs userToken = new SocketAsyncEventArgs();
                byte[] readBuffer = new byte[m_iBufferSize];
                // Each client gets its own buffer of m_iBufferSize bytes. A single receive
                // delivers at most that many bytes.
                userToken.SetBuffer(readBuffer, 0, m_iBufferSize);

                // Receive_Completed identifies the client from sender, not from this token.
                userToken.UserToken = m_ClientSocket; //클라이언트 소켓 목록
                userToken.Completed += new EventHandler<SocketAsyncEventArgs>(Receive_Completed);

                if (TCPConnectedEvent != null)
                {
                    // The index is looked up again here, under the lock, because other clients
                    // may have been removed since the add.
                    TCPEventArgs connectedArgs;
                    lock (m_lockObject)
                    {
                        int number = m_ClientSocket.FindIndex(item => item == ClientSocket);
                        int iExternalNum = m_iExternalNum[number];
                        connectedArgs = new TCPEventArgs(iExternalNum, GetClientIP(number), GetClientPort(number));
                    }
                    TCPConnectedEvent(this, connectedArgs);
                }

                // Receiving starts after the connected event, so data is never raised for a client not yet reported.
                if (!ClientSocket.ReceiveAsync(userToken)) Task.Run(() => Receive_Completed(ClientSocket, userToken));

                e.AcceptSocket = null; //다시 연결 대기
                if (!m_ServerSocket.AcceptAsync(e)) Task.Run(() => Accept_Completed(m_ServerSocket, e));
            }

            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// 클라이언트가 전송하는 걸 받는 함수
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Receive_Completed(object? sender, SocketAsyncEventArgs e)
        {
            try
            {
                Socket CurrentClient = (Socket)sender;

                // A completion with zero bytes means the peer closed the connection, so it is
                // handled as a disconnect.
                if (CurrentClient.Connected && e.BytesTransferred > 0) //읽을 바이트가 한 바이트라도 있으면
                {
                    int iReceviedByte = e.BytesTransferred;

                    byte[] szReceivedData = new byte[iReceviedByte];

                    // Only the first BytesTransferred bytes are copied. The rest of the buffer may
                    // hold stale or zeroed bytes.
                    for (int i = 0; i < iReceviedByte; ++i) szReceivedData[i] = e.Buffer![i];//수신한 바이트만큼 건네주기 

                    // 데이터 수신 이벤트 처리
                    // Looked up under the lock, so another client removed meanwhile cannot shift the index.
                    TCPEventArgs receivedArgs;
                    lock (m_lockObject)
                    {
                        int number = m_ClientSocket.FindIndex(item => item == CurrentClient);
                        int iExternalNum = m_iExternalNum[number];
                        receivedArgs = new TCPEventArgs(iExternalNum, GetClientIP(number), GetClientPort(number), szReceivedData);
                    }
                    if (TCPDataReceivedEvent != null)
                    {
                        TCPDataReceivedEvent(this, receivedArgs);
                    }

                    // 다시 기존에 사용해던 버퍼 클리어
                    for (int i = 0; i < m_iBufferSize; ++i) e.Buffer![i] = 0;

                    // 다시 수신 대기 상태로 들어간다.
                    if (!CurrentClient.ReceiveAsync(e)) Task.Run(() => Receive_Completed(CurrentClient, e));
                }
                else
                {
                    // Disconnected Client
                    int number = 0;
                    int Num;
                    string IP;
                    int Port;

                    // The lock keeps the removal from the two parallel lists atomic with respect
                    // to Accept_Completed adding to them.
                    lock (m_lockObject)
                    {
                        number = m_ClientSocket.FindIndex(item => item == CurrentClient); //item이 CurrentClient 같은놈을 찾아라
                        Num = m_iExternalNum[number];
                        IP = GetClientIP(number);
                        Port = GetClientPort(number);
                        // IP and port are read before Dispose, because RemoteEndPoint cannot be
                        // read from a disposed socket. A socket reset by the client is no longer
                        // connected and cannot be shut down.
                        if (CurrentClient.Connected) CurrentClient.Shutdown(SocketShutdown.Both);
                        CurrentClient.Dispose();
                        m_ClientSocket.Remove(CurrentClient);
                        // Removed by index so m_iExternalNum stays aligned with m_ClientSocket.
                        m_iExternalNum.RemoveAt(number);
                    }
                    TCPDisconnectedEvent?.Invoke(this, new TCPEventArgs(Num, IP, Port));
                }
            }

            catch (ObjectDisposedException)
            {
            }
        }
        /// <summary>
        /// 보내기 ( 보내고 남은 바이트 감소됐는지 확인)
        /// </summary>
        /// <param name="IN_iClientNum"></param>
        /// <param name="IN_szData"></param>
        /// <returns></returns>
        public bool Send(int IN_iClientNum, byte[] IN_szData)
        {
            try
            {
                // IN_iClientNum is a list index, not an external number; use GetClientNum to
                // convert. An index out of range throws, and the method then returns false.
                int iExternalNum = m_iExternalNum[IN_iClientNum];
                SocketAsyncEventArgs userToken = new SocketAsyncEventArgs();
                userToken.SetBuffer(IN_szData, 0, IN_szData.Length);

                userToken.Completed += new EventHandler<SocketAsyncEventArgs>(SendCallBack);
                // The event args built here travel in UserToken so SendCallBack can raise them
                // without looking the client up again.
                userToken.UserToken = new TCPEventArgs(iExternalNum, GetClientIP(IN_iClientNum), GetClientPort(IN_iClientNum), IN_szData);

                // Returns true once the send is started. Completion is reported through
                // TCPDataSentEvent.
                if (!m_ClientSocket[IN_iClientNum].SendAsync(userToken)) SendCallBack(m_ClientSocket[IN_iClientNum], userToken);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Send 지원사항
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SendCallBack(object? sender, SocketAsyncEventArgs e)
        {
            if (TCPDataSentEvent != null)
            {
                // Raised on every completion without checking e.SocketError.
                TCPDataSentEvent(this, (TCPEventArgs)e.UserToken!);
            }
        }
        /// <summary>
        /// 큐프래티션및 딕셔너리 (사용하면 속도느려짐)
        /// </summary>
        private async void Polling()
        {
            while (true)
            {
                lock (this.m_lockObject)
                {
                    if (m_ClientSocket != null)
                    {
                        foreach (Socket ClientSocket in m_ClientSocket)
                        {
                            ClientSocket.Poll(1000, SelectMode.SelectRead);
                            int nAvail = ClientSocket.Available;
                        }
                    }
                }
                await Task.Delay(1000);
            }
        } 
    }
}
