using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ECTool.Tests
{
    /// <summary>
    /// A LAN tool on 127.0.0.1 built from the shipped tables: it sends telegrams (Beacons, notifications) and answers
    /// each request 4D4C00TTCC01 with the response 4D4C00TTCC02 of the same command: a fixed one with the 2-byte result
    /// 0000, a varlen one with its length, the Result of Request group (0000) and the groups set for that response.
    /// </summary>
    internal sealed class SimulatedTool : IDisposable
    {
        private static readonly string s_strFolder = Path.Combine(AppContext.BaseDirectory, "Assets", "Settings");
        private static readonly XElement s_hReceive = XDocument.Load(Path.Combine(s_strFolder, "ZALVEVEL_Receive.xml")).Root;
        private static readonly HashSet<string> s_setVarlenRequests = XDocument.Load(Path.Combine(s_strFolder, "ZALVEVEL_Send.xml")).Root
            .Elements().Where(c => (string)c.Elements().ElementAtOrDefault(1)?.Attribute("auto") == "true")
            .Select(c => (string)c.Elements().First().Attribute("value")).ToHashSet();

        private readonly TcpClient m_hClient;
        private readonly object m_objWrite = new object();

        /// <summary>
        /// The groups (EID, item values in table order) each varlen response carries after its Result of Request.
        /// </summary>
        public readonly ConcurrentDictionary<string, (string, object[])[]> m_dicResponseGroups = new ConcurrentDictionary<string, (string, object[])[]>();

        /// <summary>
        /// The names of the responses sent, in order.
        /// </summary>
        public readonly ConcurrentQueue<string> m_queueAnswered = new ConcurrentQueue<string>();

        public SimulatedTool(int IN_iPort)
        {
            m_hClient = new TcpClient("127.0.0.1", IN_iPort);
            new Thread(Answer) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_hClient.Dispose();
        }

        /// <summary>
        /// Sends a varlen telegram with these groups, or a fixed one whose 2 data bytes hold IN_uFixed.
        /// </summary>
        public void Send(string IN_strName, uint IN_uFixed, params (string, object[])[] IN_Groups)
        {
            XElement hCommand = s_hReceive.Elements("command").Single(c => (string)c.Attribute("name") == IN_strName);
            byte[] header = Convert.FromHexString((string)hCommand.Attribute("header"));
            List<byte> body = new List<byte>();
            foreach ((string strEID, object[] values) in IN_Groups)
            {
                body.AddRange(Convert.FromHexString(strEID));
                // Groups of system commands (TT 00) are in group, those of tool messages in group2.
                XElement hGroup = s_hReceive.Elements(header[3] == 0 ? "group" : "group2").Single(g => (string)g.Attribute("EID") == strEID);
                foreach ((XElement hItem, object value) in hGroup.Elements().Zip(values))
                {
                    int iOctet = (int)hItem.Attribute("octet");
                    body.AddRange(value is string str ? Encoding.UTF8.GetBytes(str).Concat(new byte[iOctet]).Take(iOctet)
                        : Enumerable.Range(0, iOctet).Select(i => (byte)(Convert.ToUInt64(value) >> (8 * (iOctet - 1 - i)))));
                }
            }
            uint uData = (string)hCommand.Attribute("varlen") == "true" ? (uint)body.Count : IN_uFixed;
            byte[] telegram = header.Concat(new[] { (byte)(uData >> 8), (byte)uData }).Concat(body).ToArray();
            lock (m_objWrite)
            {
                m_hClient.GetStream().Write(telegram);
            }
        }

        private void Answer()
        {
            try
            {
                NetworkStream hStream = m_hClient.GetStream();
                byte[] head = new byte[8];
                while (true)
                {
                    hStream.ReadExactly(head);
                    string strHeader = Convert.ToHexString(head, 0, 6);
                    if (s_setVarlenRequests.Contains(strHeader))
                    {
                        hStream.ReadExactly(new byte[(head[6] << 8) | head[7]]);
                    }
                    string strResponse = strHeader.Substring(0, 10) + "02";
                    XElement hResponse = s_hReceive.Elements("command").FirstOrDefault(c => (string)c.Attribute("header") == strResponse);
                    if (head[5] != 0x01 || hResponse == null)
                    {
                        continue;
                    }
                    string strName = (string)hResponse.Attribute("name");
                    m_dicResponseGroups.TryGetValue(strName, out (string, object[])[] groups);
                    bool bVarlen = (string)hResponse.Attribute("varlen") == "true";
                    Send(strName, 0, bVarlen ? new[] { ("0001", new object[] { 0u }) }.Concat(groups ?? new (string, object[])[0]).ToArray() : new (string, object[])[0]);
                    m_queueAnswered.Enqueue(strName);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is EndOfStreamException)
            {
            }
        }
    }
}
