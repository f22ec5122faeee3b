/*
 * Holds one parameter: a name, a string value, a command type, an octet count, an auto flag and
 * packet bytes. The constructor sets the name, value, type, octet and auto flag, while enabled
 * starts true and the other fields keep their defaults until set directly.
 */
using Windows.Devices.SerialCommunication;
using Windows.UI.Core;
namespace ECToolLibrary
{
    public class ECTool_Parameter
    {
        public string m_strName = "";
        public string m_strValue = "";
        public Command_Type m_CommandType;
        public bool m_bEnabled = true;
        public bool m_bUseRealValue;
        public uint m_uValue;
        public int m_iOctet;
        public bool m_bAuto;
        public byte[] m_szPacket;
        public ECTool_Parameter(Command_Type IN_CommandType,
                                string IN_strName,
                                string IN_strValue,
                                int IN_iOctet = 0,
                                bool IN_bAuto = false)
        {
            m_CommandType = IN_CommandType;
            m_strName = IN_strName;
            m_strValue = IN_strValue;
            m_iOctet = IN_iOctet;
            m_bAuto = IN_bAuto;
        }
        public string List_ItemName
        {
            get
            {
                return m_strName;
            }
        }
        public string List_ItemValue
        {
            get
            {
                return m_strValue;
            }
            // Writes straight into m_strValue, so the field and List_ItemValue always agree.
            set
            {
                m_strValue = value;
            }
        }
    }
}
