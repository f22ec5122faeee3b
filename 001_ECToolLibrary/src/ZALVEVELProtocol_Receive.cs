/*
 * Turns a received byte stream into a list of named result values, using command and group layouts
 * read from an XML settings file. LoadCommandData fills the command and group tables, and
 * RegisterGroupFunctions fills the handler maps. TryRead then accepts bytes in chunks of any size
 * and keeps all per-stream progress in the ZALVEVELProtocol_ReceiveTransaction it is given. Each
 * frame is a 6-byte header found in the command table, then a 2-byte field that is either the
 * whole data or the length of a body of groups, each group led by a 2-byte GID. Groups are decoded
 * from their XML parameter list or by a registered handler, and results go to the transaction's
 * m_listReceiveResult. When a header, GID or length does not fit, Flush drops bytes up to the next
 * 4D 4C and parsing restarts at the header step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Windows.ApplicationModel;

namespace ECToolLibrary
{
    /// <summary>
    /// Holds only the decoding tables and handler maps. Queued bytes, the current step, the chosen
    /// command and the results all live in the transaction passed to TryRead, so they are not kept
    /// here between calls.
    /// </summary>
    class ZALVEVELProtocol_Receive
    {
        #region 変数宣言
        /// <summary>
        /// Command layouts keyed by the header bytes from the XML. TryRead looks them up with a
        /// freshly built array from the queue, so a hit depends on MyComparer matching byte
        /// contents rather than array identity.
        /// </summary>
        private Dictionary<byte[], ECTool_ReceiveCommand> m_dicCommands = new Dictionary<byte[], ECTool_ReceiveCommand>(new MyComparer());
        /// <summary>
        /// Group layouts from group elements, keyed by their 2-byte EID. TryRead uses this table
        /// when header byte 3 is 0x00.
        /// </summary>
        private Dictionary<byte[], ECTool_GroupParameter> m_dicGroupParameters = new Dictionary<byte[], ECTool_GroupParameter>(new MyComparer());
        /// <summary>
        /// Group layouts from group2 elements. TryRead uses this table when header byte 3 is 0x01,
        /// so the same EID can stand for different layouts in the two tables.
        /// </summary>
        private Dictionary<byte[], ECTool_GroupParameter> m_dicGroupParameters2 = new Dictionary<byte[], ECTool_GroupParameter>(new MyComparer());
        private delegate void Protocol_Functions();
        private Dictionary<string, Protocol_Functions> m_dicProtocolFunctions = new Dictionary<string, Protocol_Functions>();
        /// <summary>
        /// Signature of a custom group decoder. It reads its bytes straight from the transaction's
        /// queue, right after the GID, and appends its own results.
        /// </summary>
        private delegate void Group_Functions(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction);
        /// <summary>
        /// Custom decoders for GIDs in the group table. TryRead calls them only when that group has
        /// need_function set.
        /// </summary>
        private Dictionary<byte[], Group_Functions> m_dicGroupFunctions = new Dictionary<byte[], Group_Functions>(new MyComparer());
        /// <summary>
        /// Custom decoders for GIDs in the group2 table. The key 03 01 is in both maps with
        /// different handlers, so the map chosen for a group decides how its bytes are read.
        /// </summary>
        private Dictionary<byte[], Group_Functions> m_dicGroupFunctions2 = new Dictionary<byte[], Group_Functions>(new MyComparer());

        /// <summary>
        /// Lock that TryRead takes around group decoding. The command lookup locks m_dicCommands
        /// instead.
        /// </summary>
        object m_lockDic = new object();
        #endregion

        public ZALVEVELProtocol_Receive()
        {
            // Only the handler maps are built here. The layout tables stay empty until
            // LoadCommandData runs, and before that TryRead matches no header.
            RegisterGroupFunctions();
        }

        /// <summary>
        /// 同期ロストをリカバリー
        /// </summary>
        /// <param name="IN_pTransaction"></param>
        private void Flush(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            // Drops leading bytes until the queue starts with 4D 4C, the pair the header step
            // expects at its start. A lone 4D at the end is kept because its 4C may come with the
            // next chunk. For example, 12 4D ends as 4D, and 12 34 ends as an empty queue.
            while(IN_pTransaction.m_queueReadByte.Count != 0)
            {
                if(IN_pTransaction.m_queueReadByte.Count == 1)
                {
                    if (IN_pTransaction.m_queueReadByte.ElementAt(0) == 0x4D)
                    {
                        break;
                    }
                    else
                    {
                        IN_pTransaction.m_queueReadByte.Dequeue();
                    }
                }
                else
                {
                    if(IN_pTransaction.m_queueReadByte.ElementAt(0) == 0x4D && IN_pTransaction.m_queueReadByte.ElementAt(1) == 0x4C)
                    {
                        break;
                    }
                    else
                    {
                        // One byte at a time, so a 4D 4C at an odd offset is kept
                        IN_pTransaction.m_queueReadByte.Dequeue();
                    }
                }
            }

            // With the step back at 0, the next byte starts a new header, and the bytes kept above
            // count as its start. m_listReceiveResult is not touched, so results decoded before a
            // flush stay in it.
            IN_pTransaction.m_iCurrentStep = 0;
            IN_pTransaction.m_iBytesToRead_Varlen = 0;
            IN_pTransaction.m_pCurrentCommand = null;
            IN_pTransaction.m_pdicGroupParameter = null;
        }

        /// <summary>
        /// Reads ZALVEVEL_Receive.xml from Assets/Settings under the app base directory and fills
        /// m_dicCommands and both group tables. Any exception ends the load silently and keeps
        /// whatever was added before it. Causes include a missing file, a missing name, header or
        /// EID attribute, a number that does not parse, or a duplicate key. Because a second call
        /// meets its first entry as a duplicate, it adds nothing.
        /// </summary>
        public void LoadCommandData()
        {
            try
            {
                System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Settings", "ZALVEVEL_Receive.xml"));
                String kind = doc.Root.Name.ToString();


                foreach (System.Xml.Linq.XElement element in doc.Root.Elements())
                {
                    // A command element. Its header attribute gives the lookup key, and TryRead
                    // tests headers after exactly 6 bytes. A varlen value of true marks a body of
                    // groups with a length prefix. Any other value, or no attribute, means a fixed
                    // 2-byte data field.
                    if (element.Name.ToString() == "command")
                    {
                        string name = element.Attribute("name").Value;
                        string varlen = "";
                        if(element.Attribute("varlen") != null)
                        {
                            varlen = element.Attribute("varlen").Value;
                        }

                        string header = element.Attribute("header").Value;

                        bool is_varlen = false;
                        if (varlen == "true")
                        {
                            is_varlen = true;
                        }

                        ECTool_ReceiveCommand oNewCommand = new ECTool_ReceiveCommand(name, is_varlen);
                        m_dicCommands.Add(ZALVEVELProtocol_Common.MakeHex(header), oNewCommand);

                        foreach (System.Xml.Linq.XElement element2 in element.Elements())
                        {
                            // A groupselect element maps an EID to 1 or 2. Inside this command,
                            // that value decides whether TryRead runs the handler from
                            // m_dicGroupFunctions or from m_dicGroupFunctions2 for that GID.
                            if (element2.Name == "groupselect")
                            {
                                string select = element2.Attribute("EID").Value;
                                oNewCommand.m_dicGroupSelection.Add(ZALVEVELProtocol_Common.MakeHex(element2.Attribute("EID").Value.ToString()), int.Parse(element2.Attribute("select").Value));

                            }
                            else
                            {
                                // Every other child becomes a command parameter, kept in document
                                // order. For a fixed-length command, TryRead splits the two data
                                // bytes among these parameters in that order.
                                string strName = element2.Attribute("name").Value;
                                System.Xml.Linq.XAttribute att = element2.Attribute("value");
                                int iOctet = 0;
                                bool bAuto = false;
                                // Here the mere presence of an auto attribute sets bAuto, whatever
                                // its value. In group children the same flag comes from
                                // octet="auto" instead.
                                att = element2.Attribute("auto");
                                if(att != null)
                                {
                                    bAuto = true;
                                }
                                att = null;

                                // Without an octet attribute the width stays 0, so the parameter
                                // takes no bytes.
                                att = element2.Attribute("octet");
                                if(att != null)
                                {
                                    iOctet = int.Parse(att.Value);
                                }

                                // Child names other than hex, decimal, string and ascii add
                                // nothing to the command.
                                if(element2.Name.ToString() == "hex")
                                {
                                    oNewCommand.m_listParameters.Add(new ECTool_Parameter(Command_Type.Hex, strName, "", iOctet, bAuto));
                                }
                                else if(element2.Name.ToString() == "decimal")
                                {
                                    oNewCommand.m_listParameters.Add(new ECTool_Parameter(Command_Type.Decimal, strName, "", iOctet, bAuto));
                                }
                                else if (element2.Name.ToString() == "string")
                                {
                                    oNewCommand.m_listParameters.Add(new ECTool_Parameter(Command_Type.String, strName, "", iOctet, bAuto));
                                }
                                else if (element2.Name.ToString() == "ascii")
                                {
                                    oNewCommand.m_listParameters.Add(new ECTool_Parameter(Command_Type.ASCII, strName, "", iOctet, bAuto));
                                }
                            }
                        }
                    }
                    else if(element.Name.ToString() == "group" || element.Name.ToString() == "group2")
                    {
                        Dictionary<byte[], ECTool_GroupParameter> ptDic = null;
                        if (element.Name.ToString() == "group")
                        {
                            ptDic = m_dicGroupParameters;
                        }
                        else if (element.Name.ToString() == "group2")
                        {
                            ptDic = m_dicGroupParameters2;
                        }
                        string group = element.Attribute("EID").Value;
                        IEnumerable<System.Xml.Linq.XElement> enumerable = element.Elements();
                        byte[] eid = ZALVEVELProtocol_Common.MakeHex(group);
                        string name = element.Attribute("name").Value;
                        // With need_function set to true, TryRead passes this group to a
                        // registered handler instead of decoding the list generically. The
                        // handlers still read this list for field widths and names, so its order
                        // must match what they index.
                        System.Xml.Linq.XAttribute att = element.Attribute("need_function");
                        bool bNeedFunction = false;
                        if (att != null)
                        {
                            if(att.Value == "true")
                            {
                                bNeedFunction = true;
                            }
                        }
                        // The entry is added before its children are read, so they can be appended
                        // through ptDic[eid]. A duplicate EID throws here and ends the load.
                        ptDic.Add(eid, new ECTool_GroupParameter(name, bNeedFunction));

                        foreach (System.Xml.Linq.XElement element2 in enumerable)
                        {
                            string strName = element2.Attribute("name").Value;
                            int iOctet = 0;
                            bool bAuto = false;

                            // The octet attribute holds either a number or auto. Auto leaves
                            // iOctet at 0, and TryRead then takes the width from the value of the
                            // previous result.
                            System.Xml.Linq.XAttribute octet = element2.Attribute("octet");
                            if(octet != null)
                            {
                                if(octet.Value == "auto")
                                {
                                    bAuto = true;
                                }
                                else
                                {
                                    iOctet = int.Parse(octet.Value);
                                }
                            }
                            // The element name decides how TryRead turns the bytes into a result.
                            // Other names are skipped without consuming anything at decode time.
                            if (element2.Name.ToString() == "hex")
                            {
                                ptDic[eid].m_listParameters.Add(new ECTool_Parameter(Command_Type.Hex, strName, "", iOctet, bAuto));
                            }
                            else if (element2.Name.ToString() == "decimal")
                            {
                                ptDic[eid].m_listParameters.Add(new ECTool_Parameter(Command_Type.Decimal, strName, "", iOctet, bAuto));
                            }
                            else if (element2.Name.ToString() == "string")
                            {
                                ptDic[eid].m_listParameters.Add(new ECTool_Parameter(Command_Type.String, strName, "", iOctet, bAuto));
                            }
                            else if (element2.Name.ToString() == "ascii")
                            {
                                ptDic[eid].m_listParameters.Add(new ECTool_Parameter(Command_Type.ASCII, strName, "", iOctet, bAuto));
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Hex形式からDecimal形式に変換
        /// </summary>
        /// <param name="IN_pszData"></param>
        /// <returns></returns>
        private uint HexToDecimal(byte[] IN_pszData)
        {
            // Reads the bytes as one big-endian unsigned number. Each byte is split into two hex
            // digits, and each digit is weighted by a power of 16. For example, 01 2C gives the
            // digits 0,1,2,C, and 0 + 256 + 32 + 12 = 300. An empty array gives 0.
            int octet = IN_pszData.Count();
            int iLoopCount = octet * 2;

            string[] sData = new string[iLoopCount];

            int iCount = 0;
            for (int i = 0; i < octet; i++)
            {
                string szData = IN_pszData[i].ToString("X2");
                sData[iCount++] = szData.Substring(0, 1);
                sData[iCount++] = szData.Substring(1, 1);
            }

            // The sum fits a uint only for arrays of up to four bytes. Every call in this class
            // passes one, two or four bytes, except generic Decimal fields, whose width comes from
            // the XML.
            uint uData = 0;
            for (int i = 0; i < iLoopCount; i++)
            {
                uint tmp = uint.Parse(sData[i], System.Globalization.NumberStyles.HexNumber);
                uData += (uint)Math.Pow(16, iLoopCount - (i + 1)) * tmp;
            }

            return uData;
        }

        /// <summary>
        /// 受信
        /// </summary>
        /// <param name="IN_pTransaction"></param>
        /// <param name="IN_Data"></param>
        /// <returns></returns>
        public bool TryRead(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction ,byte[] IN_Data)
        {
            // Feeds the bytes one at a time through the transaction's step machine. Step 1 waits
            // for a 6-byte header, step 2 for the 2-byte data or length field, and step 3 for the
            // whole body. A frame cut across chunks keeps its progress in the transaction for the
            // next call. Returns true when at least one full command was decoded during this call,
            // counting any decoded while leftover bytes are read again.
            bool bCommandRead = false;

            int size = IN_Data.Count();

            for(int i = 0; i < size; i++)
            {
                IN_pTransaction.m_queueReadByte.Enqueue(IN_Data[i]);

                bool bFlush = false;

                // Step 0 only marks the start of a frame and moves straight on to step 1 for the
                // same byte, so that byte counts toward the header.
                if(IN_pTransaction.m_iCurrentStep == 0)
                {
                    IN_pTransaction.m_iCurrentStep++;
                }

                if (IN_pTransaction.m_iCurrentStep == 1)
                {
                    // The queue grows by one byte per pass and a failed match shrinks it, so it
                    // never passes 6 here. The header test therefore waits for exactly 6.
                    lock (m_dicCommands)
                    {
                        //コマンド取得
                        if (IN_pTransaction.m_queueReadByte.Count == 6)
                        {
                            // コマンドが存在するかどうか
                            if (m_dicCommands.ContainsKey(IN_pTransaction.m_queueReadByte.ToArray()))
                            {
                                //コマンド取得
                                IN_pTransaction.m_pCurrentCommand = m_dicCommands[IN_pTransaction.m_queueReadByte.ToArray()];
                                // Header byte 3 picks the group table: 0x00 for group layouts,
                                // 0x01 for group2 layouts. Any other value assigns no table here.
                                if (IN_pTransaction.m_queueReadByte.ElementAt(3) == 0x00)
                                {
                                    IN_pTransaction.m_pdicGroupParameter = m_dicGroupParameters;
                                }
                                else if (IN_pTransaction.m_queueReadByte.ElementAt(3) == 0x01)
                                {
                                    IN_pTransaction.m_pdicGroupParameter = m_dicGroupParameters2;
                                }

                                // The header bytes are cleared so that step 2 counts only the data
                                // or length bytes.
                                IN_pTransaction.m_iCurrentStep += 1;
                                IN_pTransaction.m_queueReadByte.Clear();
                            }
                            else
                            {
                                // 未知のヘッダー：先頭の 4D を捨ててから次の 4D 4C を探す
                                IN_pTransaction.m_queueReadByte.Dequeue();
                                // An unmatched header that already starts with 4D 4C would stop
                                // Flush at once if kept whole. The next byte would then make the
                                // queue 7 long, and it could never again be exactly 6.
                                Flush(IN_pTransaction);
                            }
                        }
                    }
                }
                else if (IN_pTransaction.m_iCurrentStep == 2)
                {
                    // Step 2 waits for exactly two bytes after the header.
                    if (IN_pTransaction.m_queueReadByte.Count == 2)
                    {
                        // A fixed-length command ends here, because these two bytes are all of its
                        // data.
                        if (!IN_pTransaction.m_pCurrentCommand.m_bVarLen)
                        {
                            byte[] data = new byte[2];
                            for (int k = 0; k < 2; k++)
                            {
                                data[k] = IN_pTransaction.m_queueReadByte.Dequeue();
                            }

                            //パラメータ数
                            int iSize = 0;
                            // The parameters take their octets in order from the two bytes, and
                            // each is read as an unsigned number with an empty group name. For
                            // example, two 1-octet parameters and data 03 10 give 3 and 16.
                            foreach (ECTool_Parameter param in IN_pTransaction.m_pCurrentCommand.m_listParameters)
                            {
                                byte[] data2 = new byte[param.m_iOctet];

                                for (int j = 0; j < param.m_iOctet; j++)
                                {
                                    data2[j] = data[iSize];
                                    iSize += 1;
                                }
                                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, "", param.m_strName, HexToDecimal(data2)));
                            }

                            // The two Dequeue calls have emptied the queue, so Flush here only
                            // resets the step state.
                            Flush(IN_pTransaction);

                            bCommandRead = true;
                        }
                        else
                        {
                            //可変長の場合
                            IN_pTransaction.m_iBytesToRead_Varlen = (int)HexToDecimal(IN_pTransaction.m_queueReadByte.ToArray());
                            IN_pTransaction.m_iCurrentStep += 1;
                            IN_pTransaction.m_queueReadByte.Clear();
                        }
                    }
                }
                else if (IN_pTransaction.m_iCurrentStep == 3)
                {
                    // The frame is dropped only once more bytes are queued than the length allows.
                    // With a length of 0 this happens on the first body byte, so an empty body is
                    // never reported as a command.
                    if (IN_pTransaction.m_queueReadByte.Count() > IN_pTransaction.m_iBytesToRead_Varlen)
                    {
                        Flush(IN_pTransaction);
                        bFlush = true;
                    }

                    // The body is decoded only when it is complete. Until then each byte just
                    // waits in the queue.
                    if (IN_pTransaction.m_queueReadByte.Count() == IN_pTransaction.m_iBytesToRead_Varlen)
                    {
                        // Each pass decodes one group, a 2-byte GID followed by its fields, until
                        // the body is used up. A single byte left over cannot hold a GID, so the
                        // frame is dropped.
                        while (IN_pTransaction.m_queueReadByte.Count > 0)
                        {
                            if (IN_pTransaction.m_queueReadByte.Count < 2)
                            {
                                Flush(IN_pTransaction);
                                bFlush = true;
                                break;
                            }

                            byte[] groupHeader = new byte[2];

                            //GID（ヘッダー）を取得する
                            for (int j = 0; j < 2; j++)
                            {
                                groupHeader[j] = IN_pTransaction.m_queueReadByte.Dequeue();
                            }

                            // All group decoding and handler calls run under m_lockDic, so group
                            // decoding in two TryRead calls never overlaps.
                            lock (m_lockDic)
                            {
                                // The GID is looked up in the table picked from header byte 3. A
                                // GID that is not there drops the rest of the frame, but the
                                // results of earlier groups stay in m_listReceiveResult.
                                if (IN_pTransaction.m_pdicGroupParameter.ContainsKey(groupHeader))
                                {
                                    IN_pTransaction.m_pGroupParameter = IN_pTransaction.m_pdicGroupParameter[groupHeader];

                                    //関数が必要なら関数を呼ぶ
                                    if (IN_pTransaction.m_pGroupParameter.m_bNeedFunction)
                                    {
                                        try
                                        {
                                            // A groupselect entry for this GID in the current
                                            // command decides which handler map is used. Without
                                            // one, the map follows the active group table. A
                                            // selection other than 1 or 2 runs nothing and
                                            // consumes no bytes, so the next two bytes are read as
                                            // the following GID.
                                            if (IN_pTransaction.m_pCurrentCommand.m_dicGroupSelection.ContainsKey(groupHeader))
                                            {
                                                int selectIndex = IN_pTransaction.m_pCurrentCommand.m_dicGroupSelection[groupHeader];

                                                if (selectIndex == 1)
                                                {
                                                    m_dicGroupFunctions[groupHeader](IN_pTransaction);
                                                }
                                                else if (selectIndex == 2)
                                                {
                                                    m_dicGroupFunctions2[groupHeader](IN_pTransaction);
                                                }
                                            }
                                            else
                                            {
                                                // The default pairs the group table with
                                                // m_dicGroupFunctions and the group2 table with
                                                // m_dicGroupFunctions2.
                                                if (IN_pTransaction.m_pdicGroupParameter == m_dicGroupParameters)
                                                {
                                                    m_dicGroupFunctions[groupHeader](IN_pTransaction);
                                                }
                                                else if (IN_pTransaction.m_pdicGroupParameter == m_dicGroupParameters2)
                                                {
                                                    m_dicGroupFunctions2[groupHeader](IN_pTransaction);
                                                }
                                            }
                                        }
                                        catch (InvalidOperationException)
                                        {
                                            // 受信データ不足
                                            Flush(IN_pTransaction);
                                            // Handlers read with Dequeue and never check the
                                            // count. A body shorter than a handler expects
                                            // therefore throws InvalidOperationException from the
                                            // empty queue and ends up here. Results the handler
                                            // added before that stay in the list.
                                            bFlush = true;
                                            // This break leaves the group loop, not just the catch
                                            // block.
                                            break;
                                        }

                                    }
                                    else
                                    {
                                        // Generic decoding: each parameter takes its octets from
                                        // the queue in list order and appends one result.
                                        bool bShortData = false;
                                        foreach (ECTool_Parameter parameter in IN_pTransaction.m_pGroupParameter.m_listParameters)
                                        {
                                            int nOctet = 0;
                                            if (parameter.m_bAuto)
                                            {
                                                // An auto width is the m_uData of the last result in
                                                // the list, normally a length decoded by the
                                                // parameter just before. For example, a decimal
                                                // length of 5 makes the next auto field 5 bytes.
                                                // With no results at all there is nothing to take a
                                                // width from.
                                                if (IN_pTransaction.m_listReceiveResult.Count() == 0)
                                                {
                                                    bShortData = true;
                                                    break;
                                                }
                                                nOctet = (int)IN_pTransaction.m_listReceiveResult[IN_pTransaction.m_listReceiveResult.Count() - 1].m_uData;
                                            }
                                            else
                                            {
                                                nOctet = parameter.m_iOctet;
                                            }

                                            // A width larger than the bytes left in the body marks
                                            // the data as short, so Dequeue never runs past the
                                            // end here. A negative width can come from casting a
                                            // large m_uData to int.
                                            if (nOctet < 0 || nOctet > IN_pTransaction.m_queueReadByte.Count)
                                            {
                                                bShortData = true;
                                                break;
                                            }

                                            byte[] p = new byte[nOctet];
                                            for (int i2 = 0; i2 < nOctet; i2++)
                                            {
                                                p[i2] = IN_pTransaction.m_queueReadByte.Dequeue();
                                            }

                                            // Hex keeps the raw bytes, Decimal the big-endian
                                            // value, String the UTF-8 text and ASCII the ASCII
                                            // text.
                                            switch (parameter.m_CommandType)
                                            {
                                                case Command_Type.Hex:
                                                    {
                                                        IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, parameter.m_strName, p));
                                                    }
                                                    break;
                                                case Command_Type.Decimal:
                                                    {
                                                        IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, parameter.m_strName, HexToDecimal(p)));
                                                    }
                                                    break;
                                                case Command_Type.String:
                                                    {
                                                        IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, parameter.m_strName, Encoding.UTF8.GetString(p)));
                                                    }
                                                    break;
                                                case Command_Type.ASCII:
                                                    {
                                                        IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, parameter.m_strName, Encoding.ASCII.GetString(p)));
                                                    }
                                                    break;
                                            }
                                        }

                                        // bShortData only breaks the foreach, so the group loop is
                                        // left here.
                                        if (bShortData)
                                        {
                                            Flush(IN_pTransaction);
                                            bFlush = true;
                                            break;
                                        }
                                    }

                                }
                                else
                                {
                                    Flush(IN_pTransaction);
                                    bFlush = true;
                                    break;
                                }
                            }
                        }

                        // A body used up without a flush is one finished command. The queue is
                        // already empty, so Flush only resets the step and command state.
                        if (!bFlush)
                        {
                            //フラッシュ
                            Flush(IN_pTransaction);
                            bCommandRead = true;
                        }
                    }

                    // A flush in a bad body can stop at a 4D 4C inside it; those bytes are read again from step 0.
                    if (bFlush && IN_pTransaction.m_queueReadByte.Count > 0)
                    {
                        // The leftover bytes are run through TryRead again from step 0, ahead of
                        // the rest of IN_Data, so the bytes keep their order in the stream.
                        byte[] szRest = IN_pTransaction.m_queueReadByte.ToArray();
                        IN_pTransaction.m_queueReadByte.Clear();
                        bCommandRead |= TryRead(IN_pTransaction, szRest);
                    }
                }
            }

            return bCommandRead;
        }

        /// <summary>
        /// 関数一覧
        /// </summary>
        private void RegisterGroupFunctions()
        {


            // Keys are GIDs as they appear in a body. Handlers in m_dicGroupFunctions serve group
            // layouts and those in m_dicGroupFunctions2 serve group2 layouts. Device_Handle is
            // reached through 04 03 in the first map and 02 03 in the second.
            m_dicGroupFunctions.Add(new byte[] { 0x01, 0x02 }, Product_Name);
            m_dicGroupFunctions.Add(new byte[] { 0x01, 0x03 }, Model_Name);
            m_dicGroupFunctions.Add(new byte[] { 0x01, 0x04 }, Serial_Number);

            m_dicGroupFunctions.Add(new byte[] { 0x04, 0x02 }, Controller_Name);

            m_dicGroupFunctions.Add(new byte[] { 0x04, 0x03 }, Device_Handle);

            m_dicGroupFunctions.Add(new byte[] { 0x03, 0x01 }, Firmware_Version);

            m_dicGroupFunctions.Add(new byte[] { 0x05, 0x02 }, WLAN_Configuration);

            m_dicGroupFunctions.Add(new byte[] { 0x05, 0x03 }, IP_Configuration);

            // Each handler reads names and widths by fixed index from the parameter list of the
            // matching XML group, so that list needs at least as many entries as the highest index
            // it uses.
            m_dicGroupFunctions2.Add(new byte[] { 0x00, 0x02 }, ID_List);
            m_dicGroupFunctions2.Add(new byte[] { 0x02, 0x01 }, Target_Information);
            m_dicGroupFunctions2.Add(new byte[] { 0x03, 0x01 }, Job_Handle);

            m_dicGroupFunctions2.Add(new byte[] { 0x04, 0x01 }, Sequence_Handle);

            m_dicGroupFunctions2.Add(new byte[] { 0x04, 0x03 }, Job_List);
            m_dicGroupFunctions2.Add(new byte[] { 0x06, 0x06 }, Transition_Data_List);
            m_dicGroupFunctions2.Add(new byte[] { 0x02, 0x03 }, Device_Handle);
        }

        /// <summary>
        /// Layout: one length byte, then a text field as wide as parameter 1's octet. The length is
        /// reported under parameter 0's name, and only the first length bytes of the field are kept
        /// as UTF-8. For example, length 3 and width 8 consume 9 bytes and yield 3 bytes of text.
        /// </summary>
        private void Product_Name(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            uint length = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));

            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_strName, length));

            int octet = IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_iOctet;

            List<byte> array = new List<byte>();
            // The full width is always read, so the next group starts in the right place. A length
            // larger than the width keeps only width bytes.
            for(int i = 0; i < octet; i++)
            {
                if(i < length)
                {
                    array.Add(IN_pTransaction.m_queueReadByte.Dequeue());
                }
                else
                {
                    IN_pTransaction.m_queueReadByte.Dequeue();
                }
            }
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_strName, Encoding.UTF8.GetString(array.ToArray())));
        }

        /// <summary>
        /// Begins with the same length-trimmed UTF-8 field as Product_Name. Then comes a
        /// fixed-width ASCII field of parameter 2's octets with no length, so every byte of it,
        /// padding included, ends up in the text.
        /// </summary>
        private void Model_Name(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            uint length = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));

            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_strName, length));

            int octet1 = IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_iOctet;

            List<byte> array = new List<byte>();
            for (int i = 0; i < octet1; i++)
            {
                if (i < length)
                {
                    array.Add(IN_pTransaction.m_queueReadByte.Dequeue());
                }
                else
                {
                    IN_pTransaction.m_queueReadByte.Dequeue();
                }
            }
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_strName, Encoding.UTF8.GetString(array.ToArray())));

            int octet2 = IN_pTransaction.m_pGroupParameter.m_listParameters[2].m_iOctet;

            List<byte> array2 = new List<byte>();
            for (int i = 0; i < octet2; i++)
            {                
                array2.Add(IN_pTransaction.m_queueReadByte.Dequeue());
            }
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[2].m_strName, Encoding.ASCII.GetString(array2.ToArray())));

        }

        /// <summary>
        /// Same layout as Product_Name, but the kept bytes are decoded as ASCII.
        /// </summary>
        private void Serial_Number(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            uint length = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));

            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_strName, length));

            int octet = IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_iOctet;

            List<byte> array = new List<byte>();
            for (int i = 0; i < octet; i++)
            {
                if (i < length)
                {
                    array.Add(IN_pTransaction.m_queueReadByte.Dequeue());
                }
                else
                {
                    IN_pTransaction.m_queueReadByte.Dequeue();
                }
            }
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_strName, Encoding.ASCII.GetString(array.ToArray())));
        }

        /// <summary>
        /// Two numbers, of parameter 0's and parameter 1's widths, then a text field of parameter
        /// 2's width trimmed to the second number. For example, widths 2, 1 and 16 with values 00
        /// 05 and 04 consume 19 bytes and keep 4 bytes of UTF-8 text.
        /// </summary>
        private void Job_Handle(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            byte[] array1 = new byte[IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_iOctet];
            uint data1 = 0;

            for (int i = 0; i < IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_iOctet; i++)
            {
                array1[i] = (IN_pTransaction.m_queueReadByte.Dequeue());
            }
            data1 = HexToDecimal(array1);
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_strName, data1));
            
            byte[] array2 = new byte[IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_iOctet];
            uint data2 = 0;

            for (int i = 0; i < IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_iOctet; i++)
            {
                array2[i] = (IN_pTransaction.m_queueReadByte.Dequeue());
            }
            data2 = HexToDecimal(array2);
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_strName, data2));

            int octet = IN_pTransaction.m_pGroupParameter.m_listParameters[2].m_iOctet;

            List<byte> array3 = new List<byte>();
            for (int i = 0; i < octet; i++)
            {
                if(i < data2)
                {
                    array3.Add(IN_pTransaction.m_queueReadByte.Dequeue());
                }
                else
                {
                    IN_pTransaction.m_queueReadByte.Dequeue();
                }
            }

            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[2].m_strName, Encoding.UTF8.GetString(array3.ToArray())));
        }


        /// <summary>
        /// Same layout and decoding as Job_Handle: two numbers, then a text field trimmed to the
        /// second number.
        /// </summary>
        private void Sequence_Handle(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            byte[] array1 = new byte[IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_iOctet];
            uint data1 = 0;

            for (int i = 0; i < IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_iOctet; i++)
            {
                array1[i] = (IN_pTransaction.m_queueReadByte.Dequeue());
            }
            data1 = HexToDecimal(array1);
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_strName, data1));

            byte[] array2 = new byte[IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_iOctet];
            uint data2 = 0;

            for (int i = 0; i < IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_iOctet; i++)
            {
                array2[i] = (IN_pTransaction.m_queueReadByte.Dequeue());
            }
            data2 = HexToDecimal(array2);
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_strName, data2));

            int octet = IN_pTransaction.m_pGroupParameter.m_listParameters[2].m_iOctet;

            List<byte> array3 = new List<byte>();
            for (int i = 0; i < octet; i++)
            {
                if (i < data2)
                {
                    array3.Add(IN_pTransaction.m_queueReadByte.Dequeue());
                }
                else
                {
                    IN_pTransaction.m_queueReadByte.Dequeue();
                }
            }

            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[2].m_strName, Encoding.UTF8.GetString(array3.ToArray())));
        }

        /// <summary>
        /// Same layout as Product_Name: a length byte, then a UTF-8 text field of parameter 1's
        /// width trimmed to that length.
        /// </summary>
        private void Controller_Name(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            uint length = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));

            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_strName, length));

            int octet = IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_iOctet;

            List<byte> array = new List<byte>();
            for (int i = 0; i < octet; i++)
            {
                if (i < length)
                {
                    array.Add(IN_pTransaction.m_queueReadByte.Dequeue());
                }
                else
                {
                    IN_pTransaction.m_queueReadByte.Dequeue();
                }
            }
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_strName, Encoding.UTF8.GetString(array.ToArray())));
        }

        /// <summary>
        /// A 2-byte ID, then two text fields, each after its own length byte, with widths from
        /// parameters 2 and 4. Result names are fixed strings, and the two length bytes are read
        /// but not reported. For example, widths 16 and 32 make the group 2 + 1 + 16 + 1 + 32 = 52
        /// bytes.
        /// </summary>
        private void Device_Handle(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            uint data1 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue(), IN_pTransaction.m_queueReadByte.Dequeue() }));

            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "ID", data1));

            uint length = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));

            int octet1 = IN_pTransaction.m_pGroupParameter.m_listParameters[2].m_iOctet;

            List<byte> array1 = new List<byte>();
            for (int i = 0; i < octet1; i++)
            {
                if (i < length)
                {
                    array1.Add(IN_pTransaction.m_queueReadByte.Dequeue());
                }
                else
                {
                    IN_pTransaction.m_queueReadByte.Dequeue();
                }
            }
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "Description 1", Encoding.UTF8.GetString(array1.ToArray())));


            uint length2 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));

            int octet2 = IN_pTransaction.m_pGroupParameter.m_listParameters[4].m_iOctet;

            List<byte> array2 = new List<byte>();
            for (int i = 0; i < octet2; i++)
            {
                if (i < length2)
                {
                    array2.Add(IN_pTransaction.m_queueReadByte.Dequeue());
                }
                else
                {
                    IN_pTransaction.m_queueReadByte.Dequeue();
                }
            }
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "Description 2", Encoding.UTF8.GetString(array2.ToArray())));


        }
        /// <summary>
        /// The first byte is the width of each ID and the second is the number of IDs. For example,
        /// 02 03 is followed by three 2-byte IDs, 6 bytes in all. Neither byte is reported, and
        /// every ID is stored under the name ID.
        /// </summary>
        private void ID_List(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            uint octet = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));
            uint length = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));

            for (int i = 0; i < length; i++)
            {
                byte[] array = new byte[octet];
                
                for (int j = 0; j < octet; j++)
                {
                    array[j] = (IN_pTransaction.m_queueReadByte.Dequeue());
                }
                string settingName = "ID";
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, settingName, HexToDecimal(array)));
            }

        }

        /// <summary>
        /// Two length bytes, both reported, then two text fields with widths from parameters 2 and
        /// 3. The first length trims the first field, decoded as ASCII, and the second length trims
        /// the second field, decoded as UTF-8.
        /// </summary>
        private void Target_Information(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            uint octet = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_strName, octet));

            uint length = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[1].m_strName, length));
            //descriotion1
            int octet1 = IN_pTransaction.m_pGroupParameter.m_listParameters[2].m_iOctet;

            List<byte> array1 = new List<byte>();
            for (int i = 0; i < octet1; i++)
            {
                if(i < octet)
                {
                    array1.Add(IN_pTransaction.m_queueReadByte.Dequeue());
                }
                else
                {
                    IN_pTransaction.m_queueReadByte.Dequeue();
                }
            }
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[2].m_strName, Encoding.ASCII.GetString(array1.ToArray())));

            //description2
            int octet2 = IN_pTransaction.m_pGroupParameter.m_listParameters[3].m_iOctet;

            List<byte> array2 = new List<byte>();
            for (int i = 0; i < octet2; i++)
            {
                if (i < length)
                {
                    array2.Add(IN_pTransaction.m_queueReadByte.Dequeue());
                }
                else
                {
                    IN_pTransaction.m_queueReadByte.Dequeue();
                }
            }
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[3].m_strName, Encoding.UTF8.GetString(array2.ToArray())));
        }

        /// <summary>
        /// A 2-byte entry count, reported under its own name, then 4 bytes per entry: a 2-byte ID
        /// and a 2-byte repeat value. For example, a count of 00 02 means 8 more bytes.
        /// </summary>
        private void Job_List(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            byte[] array = new byte[2];

            for (int i = 0; i < 2; i++)
            {
                array[i] = (IN_pTransaction.m_queueReadByte.Dequeue());
            }

            int nCount = (int)HexToDecimal(array);
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "エントリー数", (uint)nCount));

            for (int i = 0; i < nCount; i++)
            {
                byte[] dataByte = new byte[2];

                for (int j = 0; j < 2; j++)
                {
                    dataByte[j] = (IN_pTransaction.m_queueReadByte.Dequeue());
                }

                uint id = HexToDecimal(dataByte);

                string settingName = "ID";

                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, settingName, id));

                byte[] dataByte2 = new byte[2];

                for (int j = 0; j < 2; j++)
                {
                    dataByte2[j] = (IN_pTransaction.m_queueReadByte.Dequeue());
                }

                uint repeat = HexToDecimal(dataByte2);

                settingName = "Repeat";

                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, settingName, repeat));

            }
        }

        /// <summary>
        /// A 2-byte size, three 1-byte kind values, then 2-byte values. The size counts the three
        /// kind bytes as well as the values, so a size of 7 gives endIndex 4 and reads two values,
        /// at offsets 0 and 2.
        /// </summary>
        private void Transition_Data_List(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            string settingName;
            uint temp;

            byte[] array = new byte[2];

            for (int i = 0; i < 2; i++)
            {
                array[i] = (IN_pTransaction.m_queueReadByte.Dequeue());
            }

            int dataSize = (int)HexToDecimal(array);

            settingName = string.Format("DataSize");
            temp = HexToDecimal(array);
            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, settingName, temp));

            uint iSum = 0;
            for (int i = 1; i <= 3; i++)
            {
                byte data1 = (IN_pTransaction.m_queueReadByte.Dequeue());
                settingName = string.Format("記録情報種別{0}", i);

                temp = (HexToDecimal(new byte[] { data1 }));

                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, settingName, temp));
                // A kind above 4, or kinds that sum to 0, set the size to 0, and then no values
                // are read.
                if (temp > 4)
                {
                    dataSize = 0;
                }
                else
                {
                    iSum += temp;
                }
            }

            if (iSum == 0)
            {
                dataSize = 0;
            }

            int offset = 0;

            int endIndex = dataSize - 3;

            byte[] array2 = new byte[2];

            // array2 is reused for every value, which holds because HexToDecimal reads it before
            // the next fill.
            for (; offset < endIndex; offset += 2)
            {
                settingName = string.Format("Value");
                for (int i = 0; i < 2; i++)
                {
                    array2[i] = (IN_pTransaction.m_queueReadByte.Dequeue());
                }

                temp = (HexToDecimal(array2));

                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, settingName, temp));
            }
        }

        /// <summary>
        /// A count byte, then for each entry two length bytes and two fields with widths from
        /// parameters 3 and 4. Each field keeps its first length bytes as ASCII, under names
        /// numbered from 1. The count byte is used as is, which gives the same value HexToDecimal
        /// would.
        /// </summary>
        private void Firmware_Version(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            uint data1 = IN_pTransaction.m_queueReadByte.Dequeue();

            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_strName, data1));

            for (int i = 0; i < data1; i++)
            {
                uint length1 = IN_pTransaction.m_queueReadByte.Dequeue();
                uint length2 = IN_pTransaction.m_queueReadByte.Dequeue();

                int loopCount = IN_pTransaction.m_pGroupParameter.m_listParameters[3].m_iOctet;
                // The text array has the declared length. If that length exceeds the field width,
                // its tail stays zero bytes.
                byte[] array1 = new byte[length1];

                for (int j = 0; j < loopCount; j++)
                {
                    if(j < length1)
                    {
                        array1[j] = IN_pTransaction.m_queueReadByte.Dequeue();
                    }
                    else
                    {
                        IN_pTransaction.m_queueReadByte.Dequeue();
                    }
                }

                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "Version情報" + (i + 1).ToString(), Encoding.ASCII.GetString(array1)));

                loopCount = IN_pTransaction.m_pGroupParameter.m_listParameters[4].m_iOctet;
                byte[] array2 = new byte[length2];

                for (int j = 0; j < loopCount; j++)
                {
                    if (j < length2)
                    {
                        array2[j] = IN_pTransaction.m_queueReadByte.Dequeue();
                    }
                    else
                    {
                        IN_pTransaction.m_queueReadByte.Dequeue();
                    }
                }
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "注釈情報" + (i + 1).ToString(), Encoding.ASCII.GetString(array2)));
            }
        }


        /// <summary>
        /// A count byte, then for each entry three single-byte settings, an SSID and a Pre-Shared
        /// Key. The SSID has its own length byte and fills a field of parameter 5's width, trimmed
        /// to that length. Result names carry the entry number, starting from 1.
        /// </summary>
        private void WLAN_Configuration(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            uint data1 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));

            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_strName, data1));

            for(int i = 0; i < data1; i++)
            {
                uint data1_1 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "WLAN Destination" + (i + 1).ToString(), data1_1));

                uint data1_2 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "WLAN 設定" + (i + 1).ToString(), data1_2));

                uint data1_3 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "暗号化方式" + (i + 1).ToString(), data1_3));

                uint data1_4 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));
                
                int ssidSize = IN_pTransaction.m_pGroupParameter.m_listParameters[5].m_iOctet;
                byte[] array1 = new byte[data1_4];

                for(int j = 0; j < ssidSize; j++)
                {
                    if(j < data1_4)
                    {
                        array1[j] = IN_pTransaction.m_queueReadByte.Dequeue();
                    }
                    else
                    {
                        IN_pTransaction.m_queueReadByte.Dequeue();
                    }
                }
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "SSID" + (i + 1).ToString(), Encoding.ASCII.GetString(array1)));

                //上限文字数
                uint data1_6 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));

                // The key's length byte is capped at parameter 7's octet, and exactly that many
                // bytes are read, with no padding skipped. For example, a width of 64 with length
                // 70 reads 64 bytes, while length 10 reads 10.
                int psk上限Size = IN_pTransaction.m_pGroupParameter.m_listParameters[7].m_iOctet;

                if(data1_6 > psk上限Size)
                {
                    data1_6 = (uint)psk上限Size;
                }

                array1 = new byte[data1_6];

                for (int j = 0; j < data1_6; j++)
                {
                        array1[j] = IN_pTransaction.m_queueReadByte.Dequeue();
                }
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "Pre-Shared Key" + (i + 1).ToString(), Encoding.ASCII.GetString(array1)));
            }
        }

        /// <summary>
        /// A count byte, then for each entry three single-byte settings and five 4-byte addresses,
        /// 23 bytes per entry. Addresses are stored as big-endian numbers, so C0 A8 00 01 becomes
        /// 3232235521.
        /// </summary>
        private void IP_Configuration(ZALVEVELProtocol_ReceiveTransaction IN_pTransaction)
        {
            uint data1 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));

            IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, IN_pTransaction.m_pGroupParameter.m_listParameters[0].m_strName, data1));

            for (int i = 0; i < data1; i++)
            {
                uint data1_1 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "IP Destination" + (i + 1).ToString(), data1_1));

                uint data1_2 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "DHCP設定" + (i + 1).ToString(), data1_2));

                uint data1_3 = (HexToDecimal(new byte[] { IN_pTransaction.m_queueReadByte.Dequeue() }));
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "サブネットマスク長" + (i + 1).ToString(), data1_3));

                // Each address gets a fresh 4-byte array, filled in the order received, so the
                // first byte becomes the most significant.
                byte[] ipAddress = new byte[4];
                for(int j = 0; j < ipAddress.Length; j++)
                {
                    ipAddress[j] = IN_pTransaction.m_queueReadByte.Dequeue();
                }
                uint data1_4 = HexToDecimal(ipAddress);
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "IP Address" + (i + 1).ToString(), data1_4));

                ipAddress = new byte[4];
                for (int j = 0; j < ipAddress.Length; j++)
                {
                    ipAddress[j] = IN_pTransaction.m_queueReadByte.Dequeue();
                }
                uint data1_5 = HexToDecimal(ipAddress);
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "Default Gateway Address" + (i + 1).ToString(), data1_5));


                ipAddress = new byte[4];
                for (int j = 0; j < ipAddress.Length; j++)
                {
                    ipAddress[j] = IN_pTransaction.m_queueReadByte.Dequeue();
                }
                uint data1_6 = HexToDecimal(ipAddress);
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "Primary DNS Address" + (i + 1).ToString(), data1_6));


                ipAddress = new byte[4];
                for (int j = 0; j < ipAddress.Length; j++)
                {
                    ipAddress[j] = IN_pTransaction.m_queueReadByte.Dequeue();
                }
                uint data1_7 = HexToDecimal(ipAddress);
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "Secondary DNS Address" + (i + 1).ToString(), data1_7));


                ipAddress = new byte[4];
                for (int j = 0; j < ipAddress.Length; j++)
                {
                    ipAddress[j] = IN_pTransaction.m_queueReadByte.Dequeue();
                }
                uint data1_8 = HexToDecimal(ipAddress);
                IN_pTransaction.m_listReceiveResult.Add(new ECTool_ReadResult(IN_pTransaction.m_pCurrentCommand.m_strName, IN_pTransaction.m_pGroupParameter.m_strName, "Controller IP Address" + (i + 1).ToString(), data1_8));
            }
        }




    }



}
