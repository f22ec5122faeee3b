using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using ECToolLibrary;

namespace ECToolLibrary
{
    /// <summary>
    /// Frame layout: [0..1] 0xA5 0xA5; [2..3] 12-bit block count (number of blocks minus one) plus
    /// 4-bit pad count; [4..5] 4 flag bits plus 12-bit sequence ID; payload; 2 checksum bytes; 0xFF
    /// padding up to a multiple of 16 bytes. All state is static and shared by every caller.
    /// </summary>
    public class UARTFramer
    {
        public static bool g_bPack_NeedConfirmData = false; // 데이터 확인 필요 ( ACK를 발행함 )
        public static bool g_bPack_FragmentMode = false;    // 데이트 분리 모드 ( "조각내기  " )

        //Sequence ID는 Frame을 전달할때 유일한 번호
        private static int m_iPack_SequenceID = 1;     // 1 - 4095 ( 12 bit ), 증가하고 (Pack)
        /// <summary>
        /// Sequence IDs run 1 to 4095 and wrap back to 1. 0 is never sent from the counter because
        /// PackFrame treats 0 as "take the next ID from the counter".
        /// </summary>
        public static int g_iSendInterval = 10;
        public static int g_iTimeoutTime = 3;         // 3s
        public static int g_iCurrentRequestCount = 0; //T하는 횟수
        public static int g_iRequestCountLimit = 1;   //재 T할 수 있는 횟수

        /// <summary>
        /// UART 에서 전송시 16자리 HEX 로 컨버팅 처리
        /// </summary>
        /// <param name="IN_String"></param>
        /// <returns></returns>
        public static byte[] MakeHex(string IN_String, char[]? IN_delimeter = null)
        {
            // Without a delimiter the string is read as two-character hex pairs, for example
            // "A5FF" becomes {0xA5, 0xFF}. An odd last character is ignored. With a delimiter,
            // each token is parsed as one hex byte.
            string[]? tempArray = null;

            if (IN_delimeter == null)
            {
                int iLen = IN_String.Length / 2;
                tempArray = new string[iLen];

                for (int i = 0; i < iLen; ++i)
                {
                    tempArray[i] = IN_String.Substring(i * 2, 2);
                }

            }
            else
            {
                tempArray = IN_String.Split(IN_delimeter!);
            }

            int nSize = tempArray.Length;
            byte[] szData = new byte[nSize];

            for (int i = 0; i < nSize; ++i)
            {
                szData[i] = Convert.ToByte(tempArray[i], 16);
            }
            return szData;
        }


        static int g_iTemp_ErrorSendCount = 0; // 오류발생용 메이커

        public static bool g_bMakeError_ForTest = false;
        public static int CurrentPackSequenceID{ 
            get{ return m_iPack_SequenceID;}
            set { m_iPack_SequenceID = value;}
        }
        /// <summary>
        /// 전송할 Frame 새로 유일한 ID 을 추가하고 내부적으로 CheckSum 을 추가하여 전송
        /// </summary>
        /// <param name="IN_pszData">전송 Frame</param>
        /// <returns></returns>
        public static byte[] PackFrame(byte[] IN_pszData,RESPONSE IN_RESPONSE = RESPONSE.NONE,END_OF_DATA IN_ENDOFDATA = END_OF_DATA.DATA_END, int IN_iSequenceID = 0)
        {
            List<byte> TX_Data = new List<byte>();

            //Header~ Footer( Sequence num) 에러 ~ pad 카운트
            TX_Data.Add(0xA5);     // CTL
            TX_Data.Add(0xA5);     // CTL
            TX_Data.Add(0x00);     // BLOCK COUNT 는 마지막 패킷을 보낼때 별도로 채움
            TX_Data.Add(0x00);     // BLOCK COUNT

            string tmpHex = "";
            // Builds the flag nibble: 2 response bits, 1 fragment bit, 1 last-block bit. Outside
            // fragment mode the last-block bit is always 1.
            if (IN_RESPONSE == RESPONSE.NONE)
            {
                tmpHex += "00";   // 데이터 확인
            }
            else if (IN_RESPONSE == RESPONSE.NEEDRESPONSE)
            {
                tmpHex += "01";   // 데이터 확인
            }
            else if (IN_RESPONSE == RESPONSE.ACK)
            {
                tmpHex += "10";   // 데이터 확인
            }
            else if (IN_RESPONSE == RESPONSE.NACK)
            {
                tmpHex += "11";   // 데이터 확인
            }

            if (g_bPack_FragmentMode == false)
            {
                tmpHex += "0"; // Fragmnet Data 비사용
            }
            else
            {
                tmpHex += "1"; // Fragment Data 사용
            }

            if (g_bPack_FragmentMode == true)
            {
                if(IN_ENDOFDATA == END_OF_DATA.CONTINUED){
                    tmpHex += "0"; // Block last bit
                }
                else if (IN_ENDOFDATA == END_OF_DATA.DATA_END)
                {
                    tmpHex += "1"; // Block last bit
                }
                
            }
            else
            {
                tmpHex += "1";
            }

            string strSeqID = "";

            // 0 means use and advance the internal counter. Any other value is sent as given,
            // except that NACK sends the previous ID, wrapping from 1 to 4095.
            if (IN_iSequenceID == 0)
            {
                strSeqID = m_iPack_SequenceID.ToString("X3");
                m_iPack_SequenceID++;
                if (m_iPack_SequenceID > 4095)
                {
                    m_iPack_SequenceID = 1;
                }
            }
            else
            {
                int _iSequenceId = IN_iSequenceID;

                if (IN_RESPONSE == RESPONSE.NACK)
                {
                    _iSequenceId--;
                    if (_iSequenceId < 1)
                    {
                        _iSequenceId = 4095;
                    }
                }

                // 외부에서 전달한 일련번호 사용해서 패킷구성
                strSeqID = _iSequenceId.ToString("X3");  // Packet Sequence ID 추가 ( X3 )
            }

            int toIntValue = Convert.ToInt32(tmpHex, 2);
            // Example: NEEDRESPONSE with no fragmenting gives "0101", which is 5. With sequence ID
            // 0x123 the header text is "5123", sent as bytes 0x51 0x23.
            tmpHex = toIntValue.ToString("X");

            string bit16Header = tmpHex + strSeqID;

            string frontByte = CommonUtil.Left(bit16Header, 2);
            string backByte = CommonUtil.Right(bit16Header, 2);

            // Packet Sum 을 계산하기 위한 데이터 추가
            TX_Data.Add(byte.Parse(frontByte, System.Globalization.NumberStyles.HexNumber));
            TX_Data.Add(byte.Parse(backByte, System.Globalization.NumberStyles.HexNumber));


            if (IN_pszData != null)
            {
                foreach (byte tmp in IN_pszData)
                {
                    TX_Data.Add(tmp);
                }
            }

            // EndCode , Checksum 구간 추가
            TX_Data.Add(0x00);    // 0
            // Placeholders only. They are overwritten with the checksum high and low bytes once
            // padding and the block count are known.
            int iEndCodeIdx = TX_Data.Count - 1; // 보낸 패킷의 마지막 byte를 EndCode 값으로 체크
            TX_Data.Add(0x00);    // 0
            int iChkCodeIdx = TX_Data.Count - 1; // 보낸 패킷의 마지막 byte를 CheckSum 값으로 체크

            // 필요 바이트 카운트수를 계산 ( n * 16)
            int iValidVal = TX_Data.Count() % 16; // 나머지 계산
            int iPadCnt = 0;
            if (iValidVal == 0)
            {
               iPadCnt = 0;
            }
            else
            {
                iPadCnt = 16 - iValidVal;
            }
            
            
            string strPadCnt = (iPadCnt).ToString("X");

            for (int i = 0; i < iPadCnt; ++i)
            {
                TX_Data.Add(0xFF); // 패딩
            }

            // Count is an exact multiple of 16 here, so the rounding is exact. The stored value is
            // the block count minus one: 32 bytes are stored as 1.
            int iBlockCnt = (int)Math.Round((double)TX_Data.Count / 16, 0) - 1;
            // BlockCnt 계산후 index [2] , [3]에 추가

            string bit16Block = iBlockCnt.ToString("X3") + strPadCnt ;

            string frontBlockByte = CommonUtil.Left(bit16Block, 2);
            string backBlockByte = CommonUtil.Right(bit16Block, 2);

            TX_Data[2] = byte.Parse(frontBlockByte, System.Globalization.NumberStyles.HexNumber);
            TX_Data[3] = byte.Parse(backBlockByte, System.Globalization.NumberStyles.HexNumber);

            int iSum = 0;
            // The sum covers bytes 2 through the last payload byte. It excludes the 0xA5 pair, the
            // checksum bytes and the padding. It has to run after bytes [2] and [3] are filled.
            for (int i = 2; i < TX_Data.Count - 2 - iPadCnt; ++i)
            {
                iSum += TX_Data[i];
            }

            // 에러패킷 보내기용 패치코드 2021.11.12
            if (g_bMakeError_ForTest == true)
            {
                iSum += 0x04;
            }

            // The counter is always at least 1 at this point, so the test error flag is cleared
            // after any single PackFrame call.
            g_iTemp_ErrorSendCount += 1;

            // 하나의 패킷만 에러 보내도록
            if (g_iTemp_ErrorSendCount >= 1)
            {
                g_bMakeError_ForTest = false;
            }

            // 16비트 체크섬
            string str16BitHex = iSum.ToString("X4");

            // Keeps the low 16 bits of a sum above 0xFFFF. Example: 0x1ABCD becomes "ABCD".
            if (str16BitHex.Length > 4)
                str16BitHex = CommonUtil.Right(str16BitHex, 4);

            byte iDataSum1 = byte.Parse(CommonUtil.Left(str16BitHex, 2), System.Globalization.NumberStyles.HexNumber);
            byte iDataSum2 = byte.Parse(CommonUtil.Right(str16BitHex, 2), System.Globalization.NumberStyles.HexNumber);

            // High byte first, then low byte.
            TX_Data[iEndCodeIdx] = iDataSum1;
            TX_Data[iChkCodeIdx] = iDataSum2;

            return TX_Data.ToArray();
        }

        private static bool m_bUnpack_NeedConfirmData = false; // 데이터 확인 필요 ( ACK를 발행함 )
        public static bool CurrentUnpackNeedConfirmData{get{return m_bUnpack_NeedConfirmData;}}
        private static RESPONSE m_Unpack_Response = RESPONSE.NONE; 
        public static RESPONSE CurrentUnpackResponse { get { return m_Unpack_Response; }}

        private static bool m_bUnpack_FragmentData = false; // Fragment Data
        public static bool CurrentUnpackFragmentData {get { return m_bUnpack_FragmentData ; } }
        private static bool m_bUnpack_BlockLastBit = false; //마지막 블록 여부
        public static bool CurrentUnpackBlockLastBit {get { return m_bUnpack_BlockLastBit ; } }
        private static int m_iUnpack_SequenceNo = 0;
        public static int CurrentUnpackSequenceNo{ get { return m_iUnpack_SequenceNo ; } }
        public static bool m_bUnpack_HeaderReadOK = false;
        /// <summary>
        /// 수신한 Frame 을 분리하여 내부 데이터 Extract
        /// </summary>
        /// <param name="IN_pszData">수신 Frame</param>
        /// <returns></returns>
        public static byte[]? UnpackFrame(byte[] IN_pszData)
        {
            List<byte> RX_Data = new List<byte>();
            // The Current* properties report header fields of the last call. They are set before
            // the checksum is checked, so they are also filled for frames that return null.
            m_bUnpack_HeaderReadOK = false;
            try
            {
                // Header check
                if (IN_pszData![0] == 0xA5 && IN_pszData[1] == 0xA5) // Header check
                {
                    // Byte#3 : Frame Block Count 에서 4비트 + 패딩 갯수 4비트
                    string tmpString3 = Convert.ToString(IN_pszData[3], 2).PadLeft(8, '0');

                    // Byte#2 : Frame Block Count 의 8비트 + byte#3 에서 4비트
                    string tmpString2 = Convert.ToString(IN_pszData[2], 2).PadLeft(8, '0');

                    // Byte#3 에서 앞的 4비트를 추출하고
                    string bit4 = CommonUtil.Left(tmpString3, 4);

                    // Byte#2 의 앞쪽 4비트는 Byte#3 에서 추출한 앞쪽 4비트와 합한다.
                    string bit12 = tmpString2 + bit4;

                    // Byte#3 의 뒤쪽 4비트는 패딩 갯수이므로 Block Count에 합하지 않는다.
                    string bit4Last = CommonUtil.Right(tmpString3, 4); // 패딩 갯수

                    // The total frame length is (block value + 1) * 16. The checksum sits just
                    // before the pad bytes.
                    int iBlockCnt12bit = Convert.ToInt32(bit12, 2); // 분리된 패킷의 Block Count  
                    int iFrageBlockLast4bit = Convert.ToInt32(bit4Last, 2); // 패딩 갯수

                    int iSumChkPos = 0;

                    // 실제 바이트수는 Block Count * 16
                    iSumChkPos = 16 * (iBlockCnt12bit + 1);

                    //분해된 Frame 의 Sequence 번호는 [ Byte#4 하위 4비트 + Byte#5 ]에 담김

                    string HeaderBitNum = Convert.ToString(IN_pszData[4], 2).PadLeft(8, '0');

                    // Byte#4 상위 4비트 : 응답 2비트 + Fragment 1비트 + Block last 1비트
                    string frameValidBitHex = CommonUtil.Left(HeaderBitNum, 4);

                    string byte2bit = CommonUtil.Left(frameValidBitHex, 2);
                    if (byte2bit == "00")
                    {
                        m_bUnpack_NeedConfirmData = false;
                        m_Unpack_Response = RESPONSE.NONE;
                    }
                    else if(byte2bit == "01"){
                        m_bUnpack_NeedConfirmData = true;
                        m_Unpack_Response = RESPONSE.NEEDRESPONSE;
                    }
                    else if (byte2bit == "10")
                    {
                        m_bUnpack_NeedConfirmData = true;
                        m_Unpack_Response = RESPONSE.ACK;
                    }
                    else if (byte2bit == "11")
                    {
                        m_bUnpack_NeedConfirmData = true;
                        m_Unpack_Response = RESPONSE.NACK;
                    }

                    String byte3bit = frameValidBitHex.Substring(2,1);
                    if (byte3bit == "0")
                    {
                        m_bUnpack_FragmentData = false;
                    }
                    else if (byte3bit == "1")
                    {
                        m_bUnpack_FragmentData = true;
                    }

                    String byte4bit = CommonUtil.Right(frameValidBitHex, 1);
                    if(byte4bit == "0"){
                        m_bUnpack_BlockLastBit = false;
                    }
                    else if(byte4bit == "1"){
                        m_bUnpack_BlockLastBit = true;
                    }

                    string ByteSequenceNum = Convert.ToString(IN_pszData[4], 2).PadLeft(8, '0');
                    string ByteSequenceNum2 = Convert.ToString(IN_pszData[5], 2).PadLeft(8, '0');
                    // The sequence number is the low nibble of byte 4 followed by byte 5. Example:
                    // 0x51 0x23 gives 0x123.
                    m_iUnpack_SequenceNo = Convert.ToInt32(
                        CommonUtil.Right(ByteSequenceNum, 4) + ByteSequenceNum2, 2); // Packet Sequence No recv

                    m_bUnpack_HeaderReadOK = true;

                    string sumChkHex1 = Convert.ToString(IN_pszData[iSumChkPos - iFrageBlockLast4bit - 2], 16).PadLeft(2, '0');
                    string sumChkHex2 = Convert.ToString(IN_pszData[iSumChkPos - iFrageBlockLast4bit - 1], 16).PadLeft(2, '0');
                    int iDataSum = Convert.ToInt32(sumChkHex1 + sumChkHex2, 16); // recv 받은 CheckSum 값

                    int iCalcDataSum = 0;

                    // Collects bytes 2 through the last payload byte. These are the same bytes
                    // PackFrame summed, so both sides compare the same 16-bit value.
                    for (int i = 2; i < iSumChkPos - 2 - iFrageBlockLast4bit; ++i)
                    {
                        RX_Data.Add(IN_pszData[i]);
                        iCalcDataSum += IN_pszData[i];
                    }

                    string str16BitCalcHex = iCalcDataSum.ToString("X4");

                    if (str16BitCalcHex.Length > 4)
                        str16BitCalcHex = CommonUtil.Right(str16BitCalcHex, 4);

                    int iCalcDataSumDec = Convert.ToInt32(str16BitCalcHex, 16);


                    // 다음 데이터에게 영향을 주지 않도록 첫 받은 패킷 버리기 ( Block 단위 )
                    List<byte> tmpList = IN_pszData.ToList();
                    tmpList.RemoveRange(0, iSumChkPos);
                    // IN_pszData is passed by value, so this reassignment changes only the local
                    // variable.
                    IN_pszData = tmpList.ToArray();

                    // Returns null on checksum mismatch, on a bad header, or on any exception,
                    // such as an index out of range when the input is shorter than the length the
                    // header declares.
                    if (iDataSum != iCalcDataSumDec)
                    {
                        return null;
                    }
                    // Drops the block count bytes and the flag and sequence bytes, leaving only
                    // the payload.
                    RX_Data.RemoveRange(0, 4);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }

            return RX_Data.ToArray();
        }
    }

    /// <summary>
    /// Same frame layout as UARTFramer. The flags are fixed and the sequence ID always comes from
    /// this class's own counter.
    /// </summary>
    internal class UARTFramer_Ver1
    {
        public static byte[] MakeHex(string IN_String, char[]? IN_delimeter = null)
        {
            string[]? tempArray = null;

            if (IN_delimeter == null)
            {
                int iLen = IN_String.Length / 2;
                tempArray = new string[iLen];

                for (int i = 0; i < iLen; ++i)
                {
                    tempArray[i] = IN_String.Substring(i * 2, 2);
                }

            }
            else
            {
                tempArray = IN_String.Split(IN_delimeter!);
            }

            int nSize = tempArray.Length;
            byte[] szData = new byte[nSize];

            for (int i = 0; i < nSize; ++i)
            {
                szData[i] = Convert.ToByte(tempArray[i], 16);
            }
            return szData;
        }

        // Sequence ID는 Frame를 전달할 때 유일한 번호
        private static int iSequenceID = 1;     // 1 - 4095 ( 12 bit )
        public static byte[] PackFrame(byte[] IN_pszData)
        {
            List<byte> TX_Data = new List<byte>();

            //Header~ Footer( Sequence num) 에러 ~ pad 카운트
            TX_Data.Add(0xA5);     // CTL
            TX_Data.Add(0xA5);     // CTL
            TX_Data.Add(0x00);     // BLOCK COUNT 는 마지막 패킷을 보낼때 별도로 채움
            TX_Data.Add(0x00);     // BLOCK COUNT


            // "0001" gives flag nibble 1: response NONE, no fragmenting, last-block bit set.
            int toIntValue = Convert.ToInt32("0001", 2);
            string tmpHex = toIntValue.ToString("X") ;

            string strSeqID = iSequenceID.ToString("X3");  // Packet Sequence ID 추가 ( X3 )

            // A separate counter from UARTFramer's, with the same 1 to 4095 wrap.
            if (++iSequenceID > 4095)
            {
                iSequenceID = 1;
            }

            string bit16Header = tmpHex + strSeqID;

            string frontByte = CommonUtil.Left(bit16Header, 2);
            string backByte = CommonUtil.Right(bit16Header, 2);

            // Packet Sum 을 계산하기 위한 데이터 추가
            TX_Data.Add(byte.Parse(frontByte, System.Globalization.NumberStyles.HexNumber));
            TX_Data.Add(byte.Parse(backByte, System.Globalization.NumberStyles.HexNumber));


            foreach (byte tmp in IN_pszData)
            {
                TX_Data.Add(tmp);
            }

            // EndCode , Checksum 구간 추가
            TX_Data.Add(0x00);    // 0
            int iEndCodeIdx = TX_Data.Count - 1; // 보낸 패킷의 마지막 byte를 EndCode 값으로 체크
            TX_Data.Add(0x00);    // 0
            int iChkCodeIdx = TX_Data.Count - 1; // 보낸 패킷의 마지막 byte를 CheckSum 값으로 체크


            int iValidVal = TX_Data.Count() % 16; // 나머지 계산
            int iPadCnt=0;
            if (iValidVal == 0)
            {
                //패딩 필요없음
                iPadCnt = 0;
            }
            else
            {
                iPadCnt = 16 - iValidVal;
            }
            
            string strPadCnt = (iPadCnt).ToString("X");

            for (int i = 0; i < iPadCnt; ++i)
            {
                TX_Data.Add(0xFF); // 패딩
            }

            int iBlockCnt = (int)Math.Round((double)TX_Data.Count / 16, 0) - 1;
            // BlockCnt 계산후 index [2] , [3]에 추가

            string bit16Block = iBlockCnt.ToString("X3") + strPadCnt ;

            string frontBlockByte = CommonUtil.Left(bit16Block, 2);
            string backBlockByte = CommonUtil.Right(bit16Block, 2);

            TX_Data[2] = byte.Parse(frontBlockByte, System.Globalization.NumberStyles.HexNumber);
            TX_Data[3] = byte.Parse(backBlockByte, System.Globalization.NumberStyles.HexNumber);

            int iSum = 0;
            for (int i = 2; i < TX_Data.Count - 2 - iPadCnt; ++i)
            {
                iSum += TX_Data[i];
            }

            string str16BitHex = iSum.ToString("X4");

            if (str16BitHex.Length > 4)
                str16BitHex = CommonUtil.Right(str16BitHex, 4);

            byte iDataSum1 = byte.Parse(CommonUtil.Left(str16BitHex, 2), System.Globalization.NumberStyles.HexNumber);
            byte iDataSum2 = byte.Parse(CommonUtil.Right(str16BitHex, 2), System.Globalization.NumberStyles.HexNumber);

            TX_Data[iEndCodeIdx] = iDataSum1;
            TX_Data[iChkCodeIdx] = iDataSum2;

            return TX_Data.ToArray();

        }

        /// <summary>
        /// Because IN_pszData is passed by ref, the caller's array is replaced with the bytes that
        /// follow this frame, so the next call reads the next frame.
        /// </summary>
        public static byte[] UnpackFrame(ref byte[] IN_pszData)
        {
            List<byte> RX_Data = new List<byte>();

            try
            {
                // 헤더 처리 : 2바이트 체크
                if (IN_pszData![0] == 0xA5 && IN_pszData[1] == 0xA5) // 헤더 체크
                {
                    // Header#0  ( 0xA5 ) byte[0]
                    // Header#1  ( 0xA5 ) byte[1]
                    // Byte#2 + Byte#3 의 상위 4비트 : 블록 갯수 ( 12비트 )
                    // Byte#3 의 하위 4비트 : 패딩 갯수

                    string tmpString3 = Convert.ToString(IN_pszData[3], 2).PadLeft(8, '0'); //블록크기와 패딩 갯수

                    string tmpString2 = Convert.ToString(IN_pszData[2], 2).PadLeft(8, '0');

                    string bit4 = CommonUtil.Left(tmpString3, 4);

                    // Byte#2 의 8비트는 Byte#3 에서 추출한 앞쪽 4비트와 합한다.

                    string bit12 = tmpString2 + bit4;

                    // Byte#3 의 뒤쪽 4비트는 패딩 갯수이므로 Block Count에 합하지 않는다.
                    string bit4Last = CommonUtil.Right(tmpString3, 4);

                    int iBlockCnt12bit = Convert.ToInt32(bit12, 2); // 16 byte 블록 갯수
                    int iPadCnt4bit = Convert.ToInt32(bit4Last, 2); // 패딩 갯수
                    int iSumChkPos = 0;

                    // 실제 바이트수는 Block Count * 16
                    iSumChkPos = 16 * (iBlockCnt12bit + 1);

                    // Sum 값 계산

                    string sumChkHex1 = Convert.ToString(IN_pszData[iSumChkPos - iPadCnt4bit - 2], 16).PadLeft(2, '0');
                    string sumChkHex2 = Convert.ToString(IN_pszData[iSumChkPos - iPadCnt4bit - 1], 16).PadLeft(2, '0');
                    int iDataSum = Convert.ToInt32(sumChkHex1 + sumChkHex2, 16);

                    int iCalcDataSum = 0;

                    // 처음 두바이트와 Checksum 2바이트, 패딩을 제외한 구간을 합산
                    for (int i = 2; i < iSumChkPos - 2 - iPadCnt4bit; ++i)
                    {
                        RX_Data.Add(IN_pszData[i]);
                        iCalcDataSum += IN_pszData[i];
                    }

                    string str16BitCalcHex = iCalcDataSum.ToString("X4");

                    if (str16BitCalcHex.Length > 4)
                        str16BitCalcHex = CommonUtil.Right(str16BitCalcHex, 4);

                    int iCalcDataSumDec = Convert.ToInt32(str16BitCalcHex, 16);


                    // 다음 데이터에게 영향을 주지 않도록 첫 받은 패킷 버리기 ( Block 단위 )
                    List<byte> tmpList = IN_pszData.ToList();
                    tmpList.RemoveRange(0, iSumChkPos);
                    // Trimming happens before the checksum comparison, so a frame with a bad
                    // checksum is consumed as well.
                    IN_pszData = tmpList.ToArray();

                    // Returns null on checksum mismatch. A bad header or an exception returns an
                    // empty array instead.
                    if (iDataSum != iCalcDataSumDec)
                    {
                        // 체크썸 오류
                        return null;
                    }

                    RX_Data.RemoveRange(0, 4);
                }
            }
            catch (Exception)
            {
                RX_Data.Clear();
            }

            return RX_Data.ToArray();
        }


    }
}
