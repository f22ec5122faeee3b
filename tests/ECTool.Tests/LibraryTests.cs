/*
 * Runs the library's UART framing, Intel HEX conversion, SQLite helper and TCP server directly,
 * each test building its own input and checking the result. The DB test points the static
 * DBManager folder at a new folder from TestDb before any query. The TCP test shares one
 * ZALVEVELComm instance from GetInstance with other tests, so it filters that instance's data
 * event by the external number of its own connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ECToolLibrary;
using Xunit;

namespace ECTool.Tests
{
    /// <summary>
    /// The library's plain .NET jobs: UART framing, Intel HEX, SQLite, the TCP server.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void UartFrame_RoundTripsPayloadAndAdvancesSequence()
        {
            // 37 bytes is not a multiple of 16, so the frame-length check below only holds if
            // PackFrame pads the frame.
            byte[] payload = Enumerable.Range(0, 37).Select(i => (byte)(i * 7)).ToArray();
            // The sequence counter is static and shared, so its value is taken just before this
            // frame is packed.
            int before = UARTFramer.CurrentPackSequenceID;

            byte[] frame = UARTFramer.PackFrame(payload);
            byte[] unpacked = UARTFramer.UnpackFrame(frame);

            Assert.Equal(payload, unpacked);
            Assert.Equal(0, frame.Length % 16);
            // The unpacker reports the sequence number the packer used for this frame, and packing
            // moves the pack counter on.
            Assert.Equal(before, UARTFramer.CurrentUnpackSequenceNo);
            Assert.NotEqual(before, UARTFramer.CurrentPackSequenceID);
        }

        [Fact]
        public void UartFrame_CorruptedPayloadFailsChecksum()
        {
            byte[] frame = UARTFramer.PackFrame(new byte[] { 1, 2, 3, 4 });
            // Inverting every bit of one byte inside the frame must make UnpackFrame return null
            // rather than wrong data.
            frame[6] ^= 0xFF;

            Assert.Null(UARTFramer.UnpackFrame(frame));
        }

        [Fact]
        public void IntelHex_DataRecordsBecomeBinaryAndBadChecksumFails()
        {
            string hex = ":0400000001020304F2\r\n:020004000A0BE5\r\n:00000001FF\r\n";
            // The expected binary is the data bytes of the first two records joined in order; the
            // final end record adds nothing.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0x0A, 0x0B }, new IntelHexAnalysis(Encoding.ASCII.GetBytes(hex)).ConvertHexToBinary());

            // Same first record with its checksum byte one higher: one bad record makes the whole
            // conversion return null.
            string bad = ":0400000001020304F3\r\n:00000001FF\r\n";
            Assert.Null(new IntelHexAnalysis(Encoding.ASCII.GetBytes(bad)).ConvertHexToBinary());
        }

        [Fact]
        public void DBManager_CreatesTableAndReadsRowBack()
        {
            // A new folder per test means no table from another run exists yet.
            DBManager.m_strDBFolder = TestDb.NewFolder();

            // DoQuery also runs DDL; its reader is disposed at once, as every reader in this test
            // is.
            DBManager.DoQuery("CREATE TABLE t_sample (ID INTEGER, NAME TEXT);").QueryReader.Dispose();
            Assert.True(DBManager.DoNonQuery("INSERT INTO t_sample VALUES (7, 'seven');"));
            DBManager.QueryResult result = DBManager.DoQuery("SELECT NAME FROM t_sample WHERE ID = 7;");

            Assert.True(result.IsSucceed);
            Assert.True(result.QueryReader.Read());
            Assert.Equal("seven", result.QueryReader["NAME"]);
            result.QueryReader.Dispose();

            // A failed query still returns a reader with no rows, so the caller can dispose it
            // without a null check.
            DBManager.QueryResult failed = DBManager.DoQuery("SELECT * FROM t_missing;");
            Assert.False(failed.IsSucceed);
            Assert.False(failed.QueryReader.HasRows);
            failed.QueryReader.Dispose();
        }

        [Fact]
        public void TcpServer_AcceptsClientAndRaisesDataEvent()
        {
            ZALVEVELComm comm = ZALVEVELComm.GetInstance();
            using var received = new ManualResetEventSlim();
            byte[] data = null;
            using TcpClient client = TestDb.ConnectTool(out int externalNum);
            // The server is shared, so only data from this test's own connection sets the event.
            ZALVEVELComm.ZALVEVELEventHandler onData = (s, e) => { if (e.m_iExternalNum == externalNum) { data = e.m_szData; received.Set(); } };
            comm.ZALVEVELDataReceived += onData;
            try
            {
                client.GetStream().Write(new byte[] { 0x01, 0x02 });
                Assert.True(received.Wait(5000));
                Assert.Equal(new byte[] { 0x01, 0x02 }, data);
            }
            finally
            {
                // Unsubscribing in finally keeps the handler from outliving the test on the shared
                // instance.
                comm.ZALVEVELDataReceived -= onData;
            }
        }
    }
}
