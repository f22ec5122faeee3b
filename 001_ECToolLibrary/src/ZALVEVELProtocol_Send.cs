/*
 * Loads the send-command table from Assets/Settings/ZALVEVEL_Send.xml and turns a command name
 * into message bytes. LoadCommandData fills m_listCommands and m_dicCommand. Callers then change
 * values in the dictionary's parameter lists and call MakePacket. MakePacket encodes each enabled
 * parameter by its type and octet width, then fills the auto length fields working from the back.
 * Numbers are big-endian. Hex text, binary text, decimal text and strings each take their own path
 * in MakeParameterBytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ECToolLibrary
{
    /// <summary>
    /// 送信コマンドのテーブル（ZALVEVEL_Send.xml）を保持し、コマンド名から送信メッセージを作る。
    /// メッセージの形は受信側（ZALVEVELProtocol_Receive.TryRead）と同じ：6 バイトのヘッダー、
    /// 続いて固定長なら 2 バイトのデータ、可変長なら 2 バイトの長さとグループ列。
    /// </summary>
    class ZALVEVELProtocol_Send
    {
        #region 変数宣言
        // コマンド名（ファイル順）
        public List<string> m_listCommands = new List<string>();
        // コマンド名ごとのパラメータ。呼び出し側はインデックスで値を書き換える
        public Dictionary<string, List<ECTool_Parameter>> m_dicCommand = new Dictionary<string, List<ECTool_Parameter>>();
        #endregion

        /// <summary>
        /// 送信テーブルを読み込む。受信側と同じく、失敗しても例外は外に出さない
        /// </summary>
        public void LoadCommandData()
        {
            // Any error ends loading and keeps the commands added before it. Errors include a
            // missing file, a command or parameter without a name attribute, a bad octet number or
            // a duplicate command name.
            try
            {
                // Resolved against AppContext.BaseDirectory, the installed app folder, not the
                // LocalFolder that holds ECTool.xml.
                System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Settings", "ZALVEVEL_Send.xml"));

                foreach (System.Xml.Linq.XElement element in doc.Root.Elements("command"))
                {
                    string name = element.Attribute("name").Value;
                    List<ECTool_Parameter> listParameters = new List<ECTool_Parameter>();

                    foreach (System.Xml.Linq.XElement element2 in element.Elements())
                    {
                        Command_Type type;
                        // Child elements not named after one of the five types are skipped: the
                        // continue moves on to the next child.
                        switch (element2.Name.ToString())
                        {
                            case "hex": type = Command_Type.Hex; break;
                            case "binary": type = Command_Type.Binary; break;
                            case "decimal": type = Command_Type.Decimal; break;
                            case "string": type = Command_Type.String; break;
                            case "ascii": type = Command_Type.ASCII; break;
                            default: continue;
                        }
                        // A missing value becomes "" and a missing octet becomes 0, so the width
                        // comes from the value. auto is true whenever the attribute exists,
                        // whatever its text.
                        string strValue = (string)element2.Attribute("value") ?? "";
                        int iOctet = element2.Attribute("octet") != null ? int.Parse(element2.Attribute("octet").Value) : 0;
                        bool bAuto = element2.Attribute("auto") != null;

                        ECTool_Parameter param = new ECTool_Parameter(type, element2.Attribute("name").Value, strValue, iOctet, bAuto);
                        // Enabled unless the attribute is exactly "false". A missing attribute
                        // reads as null, which is not "false".
                        param.m_bEnabled = (string)element2.Attribute("enabled") != "false";
                        listParameters.Add(param);
                    }

                    m_dicCommand.Add(name, listParameters);
                    m_listCommands.Add(name);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 送信メッセージ（UART フレーム化前）を作る。無効なパラメータは送らない。
        /// auto のパラメータは計算した長さ：ヘッダー直後（[1]）ならその後ろ全体のバイト数、
        /// それ以外は次の有効なパラメータ（文字列）のバイト数
        /// </summary>
        /// <param name="IN_CommandName">コマンド名</param>
        /// <returns>メッセージ</returns>
        public byte[] MakePacket(string IN_CommandName)
        {
            // An unknown command name throws KeyNotFoundException from the indexer.
            List<ECTool_Parameter> listParameters = m_dicCommand[IN_CommandName];
            // Disabled parameters are dropped first, so they neither appear in the message nor
            // count toward any length field.
            List<ECTool_Parameter> listEnabled = listParameters.Where(p => p.m_bEnabled).ToList();
            // Auto parameters get a null placeholder here. The loop below replaces every one of
            // them before the bytes are joined.
            List<byte[]> listBytes = listEnabled.Select(p => p.m_bAuto ? null : MakeParameterBytes(p)).ToList();

            // 後ろから計算し、メッセージ長が文字列長を含めて数えられるようにする
            for (int i = listEnabled.Count - 1; i >= 0; i--)
            {
                if (!listEnabled[i].m_bAuto)
                {
                    continue;
                }
                // Example: an auto field at [1] with octet 2, followed by a 2-byte data parameter
                // and a 5-byte unpadded string, gets 7, sent as 00 07.
                uint uLength = 0;
                // The position is checked in the full list, not among enabled ones. Only the
                // parameter second in the XML is the message-length field, even if the one before
                // it is disabled.
                if (listParameters.IndexOf(listEnabled[i]) == 1)
                {
                    // Because the loop runs backwards, any auto fields after this one already hold
                    // their bytes, so the Sum never meets a null.
                    uLength = (uint)listBytes.Skip(i + 1).Sum(b => b.Length);
                }
                else if (i + 1 < listEnabled.Count)
                {
                    // Any other auto field takes the length of the next enabled parameter. An auto
                    // field that is last gets 0.
                    uLength = (uint)GetValueLength(listEnabled[i + 1], listBytes[i + 1]);
                }
                // An octet of 0 gives an empty array here, so an auto field needs an octet
                // attribute to appear in the message.
                listBytes[i] = ToBigEndian(uLength, listEnabled[i].m_iOctet);
            }

            // Concatenated in XML order.
            return listBytes.SelectMany(b => b).ToArray();
        }

        /// <summary>
        /// 次のパラメータの実際のバイト数：文字列は 0 埋め前の長さ、それ以外は作ったバイト列の長さ（octet を上限とする）
        /// </summary>
        private int GetValueLength(ECTool_Parameter IN_Param, byte[] IN_szBytes)
        {
            bool bString = IN_Param.m_CommandType == Command_Type.String || IN_Param.m_CommandType == Command_Type.ASCII;
            bool bRawPacket = IN_Param.m_bUseRealValue && IN_Param.m_szPacket != null;
            // Strings count their unpadded encoded length, so a 10-octet field holding "ABC"
            // reports 3 even though 10 bytes are sent. A raw m_szPacket is measured as it is.
            int iLength = bString && !bRawPacket ? GetStringBytes(IN_Param).Length : IN_szBytes.Length;
            // The octet cap matches the truncation in MakeParameterBytes: "ABCDEFGHIJKL" in a
            // 10-octet field reports 10.
            return IN_Param.m_iOctet > 0 ? Math.Min(iLength, IN_Param.m_iOctet) : iLength;
        }

        private byte[] GetStringBytes(ECTool_Parameter IN_Param)
        {
            string strValue = IN_Param.m_strValue ?? "";
            // ASCII encoding turns characters outside ASCII into '?'. String uses UTF-8, where one
            // character can take several bytes.
            return IN_Param.m_CommandType == Command_Type.ASCII ? Encoding.ASCII.GetBytes(strValue) : Encoding.UTF8.GetBytes(strValue);
        }

        /// <summary>
        /// パラメータ一つのバイト列
        /// </summary>
        private byte[] MakeParameterBytes(ECTool_Parameter IN_Param)
        {
            // A raw packet overrides the type and the octet width.
            if (IN_Param.m_bUseRealValue && IN_Param.m_szPacket != null)
            {
                return IN_Param.m_szPacket;
            }

            int iOctet = IN_Param.m_iOctet;
            // Spaces are removed, so values such as "01 02" work for Hex, Binary and Decimal.
            // Strings read m_strValue directly and keep their spaces.
            string strValue = (IN_Param.m_strValue ?? "").Replace(" ", "");

            switch (IN_Param.m_CommandType)
            {
                case Command_Type.String:
                case Command_Type.ASCII:
                    {
                        // 文字列は m_bUseRealValue に関わらず m_strValue を送る。octet 指定があれば 0 で埋める
                        byte[] szString = GetStringBytes(IN_Param);
                        // Without a width, the string is sent at its encoded length. With one,
                        // shorter text is zero-padded on the right and longer text is cut to the
                        // width.
                        if (iOctet <= 0)
                        {
                            return szString;
                        }
                        byte[] szFixed = new byte[iOctet];
                        Array.Copy(szString, szFixed, Math.Min(szString.Length, iOctet));
                        return szFixed;
                    }
                case Command_Type.Hex:
                    if (!IN_Param.m_bUseRealValue)
                    {
                        // Odd-length text gets a leading zero so MakeHex receives whole digit
                        // pairs: "ABC" becomes "0ABC".
                        if (strValue.Length % 2 != 0)
                        {
                            strValue = "0" + strValue;
                        }
                        byte[] szHex = ZALVEVELProtocol_Common.MakeHex(strValue);
                        if (iOctet <= 0 || szHex.Length == iOctet)
                        {
                            return szHex;
                        }
                        // octet に合わせて上位側を 0 で埋める、または切り詰める
                        byte[] szFixed = new byte[iOctet];
                        // Right-aligned: a 2-byte result in a 4-octet field gets 00 00 in front,
                        // and in a 1-octet field only its last byte is kept.
                        int iCopy = Math.Min(szHex.Length, iOctet);
                        Array.Copy(szHex, szHex.Length - iCopy, szFixed, iOctet - iCopy, iCopy);
                        return szFixed;
                    }
                    // With m_bUseRealValue set, Hex, Binary and the default case all leave the
                    // switch and reach the m_uValue encoding at the end. Their text is ignored.
                    break;
                case Command_Type.Binary:
                    if (!IN_Param.m_bUseRealValue)
                    {
                        if (iOctet <= 0)
                        {
                            // Without a width, the digit count decides: "101" takes 1 byte, a
                            // 9-digit string 2 bytes, and empty text still 1 byte.
                            iOctet = Math.Max(1, (strValue.Length + 7) / 8);
                        }
                        // Convert.ToUInt64 with base 2 throws on any digit other than 0 or 1 and
                        // on more than 64 digits. That exception is not caught and leaves
                        // MakePacket.
                        return ToBigEndian(strValue.Length == 0 ? 0 : Convert.ToUInt64(strValue, 2), iOctet);
                    }
                    break;
                default:
                    if (!IN_Param.m_bUseRealValue)
                    {
                        decimal dValue;
                        // A failed parse leaves dValue at 0. The value is truncated toward zero
                        // and negatives become 0: "12.9" sends 12 and "-5" sends 0, in 4 bytes
                        // unless octet says otherwise.
                        decimal.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue);
                        return ToBigEndian((ulong)Math.Max(0, Math.Truncate(dValue)), iOctet > 0 ? iOctet : 4);
                    }
                    break;
            }

            // m_bUseRealValue の数値
            return ToBigEndian(IN_Param.m_uValue, iOctet > 0 ? iOctet : 4);
        }

        /// <summary>
        /// 数値を IN_iOctet バイトのビッグエンディアンにする（受信側の HexToDecimal と対）
        /// </summary>
        private static byte[] ToBigEndian(ulong IN_uValue, int IN_iOctet)
        {
            // Fills from the last byte toward the first, so high bytes that do not fit are
            // dropped: 0x1234 in 1 octet gives {0x34}, and in 3 octets {0x00, 0x12, 0x34}.
            byte[] szData = new byte[IN_iOctet];
            for (int i = IN_iOctet - 1; i >= 0; i--)
            {
                szData[i] = (byte)(IN_uValue & 0xFF);
                IN_uValue >>= 8;
            }
            return szData;
        }
    }
}
