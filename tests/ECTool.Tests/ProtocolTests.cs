/*
 * Drives the ZALVEVELComm singleton end to end. Requests are filled through its shared
 * ParameterDictionary and sent over TCP to a client the test holds, and the bytes that client
 * reads are compared with expected telegrams. In the other direction, bytes written by TCP
 * clients, or serial frames fed to CollectPacket, come back as ZALVEVELTransactionReceived events
 * carrying named results. Handlers are attached before the traffic and detached in finally blocks,
 * because the singleton outlives each test and a leftover handler would also see later tests'
 * events.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ECToolLibrary;
using Xunit;

namespace ECTool.Tests
{
    /// <summary>
    /// Requests built from the shipped send table and responses parsed with the receive table, through ZALVEVELComm.
    /// </summary>
    public class ProtocolTests
    {
        private const string c_strConnect = "(ZALVEVEL システム仕様) Connect Request";
        private const string c_strWLAN = "(ZALVEVEL システム仕様) WLAN Configuration Update Request";

        /// <summary>
        /// GetInstance hands out one shared object, so a parameter value set in one test stays in
        /// ParameterDictionary for every later send of the same command.
        /// </summary>
        private readonly ZALVEVELComm m_hComm = ZALVEVELComm.GetInstance();

        [Fact]
        public void FixedLengthRequest_CarriesItsTwoDataBytes()
        {
            using TcpClient tool = TestDb.ConnectTool(out int externalNum);
            // The item value "3" written here shows up as the last two bytes of the 8-byte
            // telegram, 00 03.
            m_hComm.ParameterDictionary[c_strConnect][1].List_ItemValue = "3";

            m_hComm.SendProtocol_TCP(externalNum, c_strConnect);

            Assert.Equal(TestDb.Hex("4D4C00000101 0003"), TestDb.ReadBytes(tool, 8));
        }

        [Fact]
        public void VariableLengthRequest_ComputesLengthsPadsStringsAndSkipsDisabled()
        {
            // The list is the dictionary's own entry, so these edits change what every later WLAN
            // request carries until they are reset in the finally block.
            List<ECTool_Parameter> wlan = m_hComm.ParameterDictionary[c_strWLAN];
            using TcpClient tool = TestDb.ConnectTool(out int externalNum);
            try
            {
                wlan[5].List_ItemValue = "01";
                wlan[6].List_ItemValue = "04";
                wlan[8].List_ItemValue = "AB";
                m_hComm.SendProtocol_TCP(externalNum, c_strWLAN);
                // The 0x28 length is 40 body bytes, which with the 8 header and length bytes makes
                // the 48 read. "AB" goes out as 41 42 followed by 30 zero bytes (60 hex digits),
                // filling a 32-byte field. The trailing 00 is the key length while the key item is
                // disabled.
                string withoutKey = "4D4C00000B01 0028 0502 01 00 01 04 02 4142" + new string('0', 60) + " 00";
                Assert.Equal(TestDb.Hex(withoutKey), TestDb.ReadBytes(tool, 48));

                // Enabling the key item adds its 4 bytes "key1" (6B 65 79 31) and sets the length
                // byte before it to 04. The body grows from 0x28 to 0x2C, so 44 + 8 = 52 bytes are
                // read.
                wlan[10].m_bEnabled = true;
                wlan[10].List_ItemValue = "key1";
                m_hComm.SendProtocol_TCP(externalNum, c_strWLAN);
                string withKey = "4D4C00000B01 002C 0502 01 00 01 04 02 4142" + new string('0', 60) + " 04 6B657931";
                Assert.Equal(TestDb.Hex(withKey), TestDb.ReadBytes(tool, 52));
            }
            finally
            {
                // Put back so later sends of the shared WLAN request go out without the key and
                // with an empty string field.
                wlan[10].m_bEnabled = false;
                wlan[10].List_ItemValue = "";
                wlan[8].List_ItemValue = "";
            }
        }

        /// <summary>
        /// The results of the first transaction raised for a tool that connects and writes these bytes.
        /// </summary>
        private List<ECTool_ReadResult> ResultsFromTcpTool(string IN_strHex)
        {
            using TcpClient tool = TestDb.ConnectTool(out int externalNum);
            List<ECTool_ReadResult> results = null;
            using var received = new ManualResetEventSlim();
            // The filter on externalNum keeps traffic from other connections on the shared
            // singleton from being taken as this client's results.
            ZALVEVELComm.ZALVEVELEventHandler handler = (s, e) => { if (e.m_iExternalNum == externalNum) { results = e.m_listReadResult; received.Set(); } };
            m_hComm.ZALVEVELTransactionReceived += handler;
            try
            {
                tool.GetStream().Write(TestDb.Hex(IN_strHex));
                // The event is raised off the test thread, so the wait bounds how long the test
                // blocks; a false here fails instead of hanging.
                Assert.True(received.Wait(5000));
            }
            finally
            {
                // Detached even when the wait fails, so the handler cannot set a disposed event on
                // a later transaction.
                m_hComm.ZALVEVELTransactionReceived -= handler;
            }
            return results;
        }

        [Fact]
        public void ResponseFromTcpTool_BecomesNamedResults()
        {
            // Operating State Upload Response: result of request, then the operating state.
            List<ECTool_ReadResult> results = ResultsFromTcpTool("4D4C00010102 0008 0001 0000 0105 0003");

            // The length 0008 covers two 4-byte parts: 0001 0000 gives the result code 0, and 0105
            // 0003 gives status code 3. Every result carries the command name of the header.
            Assert.All(results, r => Assert.Equal("(ZALVEVEL EC tool メッセージ仕様) Operating State Upload Response", r.m_strCommandName));
            Assert.Equal(0u, results.Single(r => r.m_strGroupName == "Result of Request" && r.m_strName == "結果コード").m_uData);
            Assert.Equal(3u, results.Single(r => r.m_strGroupName == "Operating State" && r.m_strName == "Status code").m_uData);
        }

        [Fact]
        public void ToolsSendingRightAfterConnecting_AreEachHeard()
        {
            int port = TestDb.ServerPort;
            var byPort = new Dictionary<int, int>();
            var heard = new HashSet<int>();
            var tools = new List<TcpClient>();
            // Events can arrive on other threads, hence the locks. The key is the client's local
            // port, so each TcpClient can be matched to the external number the server gave it.
            ZALVEVELComm.ZALVEVELEventHandler connected = (s, e) => { lock (byPort) { byPort[e.m_iPort] = e.m_iExternalNum; } };
            ZALVEVELComm.ZALVEVELEventHandler received = (s, e) => { lock (heard) { heard.Add(e.m_iExternalNum); } };
            m_hComm.ZALVEVELConnected += connected;
            m_hComm.ZALVEVELTransactionReceived += received;
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    TcpClient tool = new TcpClient("127.0.0.1", port);
                    tools.Add(tool);
                    // The telegram is written immediately after connecting, before the test knows
                    // the connection's number, so data arriving together with the connect must
                    // still be raised.
                    tool.GetStream().Write(TestDb.Hex("4D4C00010102 0008 0001 0000 0105 0003"));
                }

                Assert.True(SpinWait.SpinUntil(() =>
                {
                    lock (byPort) lock (heard)
                    {
                        // This passes only once each of the four clients has both a Connected
                        // event for its local port and a received transaction under that same
                        // number.
                        return tools.All(t => byPort.TryGetValue(((IPEndPoint)t.Client.LocalEndPoint).Port, out int num) && heard.Contains(num));
                    }
                }, 5000));
            }
            finally
            {
                m_hComm.ZALVEVELConnected -= connected;
                m_hComm.ZALVEVELTransactionReceived -= received;
                // Disposed in finally so the four connections are closed even when the wait times
                // out.
                tools.ForEach(t => t.Dispose());
            }
        }

        [Fact]
        public void TelegramWithUnknownHeaderOrGroup_DoesNotStopTheLink()
        {
            // A command no table lists, then an Operating State Upload Response.
            List<ECTool_ReadResult> results = ResultsFromTcpTool("4D4C0001FF02 0000 4D4C00010102 0008 0001 0000 0105 0003");

            // Single demands exactly one Operating State result, so the zero-length telegram with
            // the unlisted command byte FF must yield none and must not swallow the telegram after
            // it.
            Assert.Equal(3u, results.Single(r => r.m_strGroupName == "Operating State").m_uData);

            // A body whose group no table lists and that holds 4D 4C, then the same response.
            results = ResultsFromTcpTool("4D4C00010102 0008 FFFF 4D4C 0001 0000 4D4C00010102 0008 0001 0000 0105 0003");

            // The unlisted body still carries 8 bytes, 4D 4C included. Because Single allows only
            // one Operating State result, those embedded bytes must not start a second telegram.
            Assert.Equal(3u, results.Single(r => r.m_strGroupName == "Operating State").m_uData);
        }

        [Fact]
        public void ResponseFramedOnSerial_BecomesNamedResult()
        {
            List<ECTool_ReadResult> results = null;
            ZALVEVELComm.ZALVEVELEventHandler handler = (s, e) => results = e.m_listReadResult;
            m_hComm.ZALVEVELTransactionReceived += handler;
            try
            {
                // The frame is split after its fifth byte, so CollectPacket has to hold the first
                // piece until the second arrives before raising one transaction.
                byte[] frame = UARTFramer.PackFrame(TestDb.Hex("4D4C00000102 0000"));
                m_hComm.CollectPacket(new SerialEventArgs("COM3", frame.Take(5).ToArray()));
                m_hComm.CollectPacket(new SerialEventArgs("COM3", frame.Skip(5).ToArray()));
            }
            finally
            {
                m_hComm.ZALVEVELTransactionReceived -= handler;
            }

            // The Connect Response has a zero length and no body, and it still yields exactly one
            // result, with data 0.
            ECTool_ReadResult result = Assert.Single(results);
            Assert.Equal("(ZALVEVEL システム仕様) Connect Response", result.m_strCommandName);
            Assert.Equal(0u, result.m_uData);
        }

        [Fact]
        public void FragmentRunMissingANumber_IsDroppedAndTheNextRunIsHeard()
        {
            List<List<ECTool_ReadResult>> heard = new List<List<ECTool_ReadResult>>();
            ZALVEVELComm.ZALVEVELEventHandler handler = (s, e) => heard.Add(e.m_listReadResult);
            m_hComm.ZALVEVELTransactionReceived += handler;
            byte[] telegram = TestDb.Hex("4D4C00000102 0000");
            void Fragment(RESPONSE IN_Response, int IN_iSequenceID, byte[] IN_szData, END_OF_DATA IN_End)
                => m_hComm.CollectPacket(new SerialEventArgs("COM3", UARTFramer.PackFrame(IN_szData, IN_Response, IN_End, IN_iSequenceID)));
            // The fragment flag is a static field that PackFrame reads, so it is cleared in
            // finally to keep later tests packing whole frames.
            UARTFramer.g_bPack_FragmentMode = true;
            try
            {
                // The same lost-fragment case is run for both RESPONSE values, and heard is
                // cleared between rounds.
                foreach (RESPONSE response in new[] { RESPONSE.NEEDRESPONSE, RESPONSE.NONE })
                {
                    // Fragment 2 of 3 is lost: the run is dropped, its first fragment included.
                    Fragment(response, 1, telegram.Take(6).ToArray(), END_OF_DATA.CONTINUED);
                    Fragment(response, 3, telegram.Skip(6).ToArray(), END_OF_DATA.DATA_END);
                    // Fragment 3 arrives after 1 with no 2, so the partial run must produce no
                    // event at all.
                    Assert.Empty(heard);

                    // The whole message again, as the tool sends it next.
                    Fragment(response, 2, telegram.Take(4).ToArray(), END_OF_DATA.CONTINUED);
                    Fragment(response, 3, telegram.Skip(4).ToArray(), END_OF_DATA.DATA_END);
                    // One event with one result: the dropped run must leave no bytes behind that
                    // would join this one.
                    ECTool_ReadResult result = Assert.Single(Assert.Single(heard));
                    Assert.Equal(("(ZALVEVEL システム仕様) Connect Response", 0u), (result.m_strCommandName, result.m_uData));
                    heard.Clear();
                }
            }
            finally
            {
                UARTFramer.g_bPack_FragmentMode = false;
                m_hComm.ZALVEVELTransactionReceived -= handler;
            }
        }

        [Fact]
        public void ToolThatDisconnects_RaisesDisconnected()
        {
            // The client is not in a using block, because closing it is the action under test.
            TcpClient tool = TestDb.ConnectTool(out int externalNum);
            using var disconnected = new ManualResetEventSlim();
            ZALVEVELComm.ZALVEVELEventHandler handler = (s, e) => { if (e.m_iExternalNum == externalNum) disconnected.Set(); };
            m_hComm.ZALVEVELDisconnected += handler;
            try
            {
                tool.Close();
                Assert.True(disconnected.Wait(5000));
            }
            finally
            {
                m_hComm.ZALVEVELDisconnected -= handler;
            }
        }
    }
}
