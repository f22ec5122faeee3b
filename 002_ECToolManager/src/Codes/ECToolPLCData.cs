/*
 * Plain data holders for a PLC record: a vehicle ID and process ID plus a list of sequence
 * entries, each with a PLC number, device ID and sequence ID. Properties expose the same public
 * fields under other names: DataID reads and writes m_strVehicleID, and TighteningID reads and
 * writes m_strProcessID.
 */
using System.Collections.Generic;

namespace ECToolManager.Codes
{
    public  class ECToolPLC_Sequence
    {
        public string m_strNo;              //PLC Number
        public string m_strDeviceID;        //機種
        public string m_strSequenceID;      //Seq ID
        /// <summary>
        /// Not set by the constructor; it stays null until a caller assigns it.
        /// </summary>
        public ECToolDevice m_ECToolDevice; //機種情報
        public ECToolPLC_Sequence(string IN_strNo, string IN_strDeviceID, string IN_strSequenceID)
        {
            m_strNo = IN_strNo;
            m_strDeviceID = IN_strDeviceID;
            m_strSequenceID = IN_strSequenceID;
        }
        /// <summary>
        /// Read-only property, yet the backing field is public and can still be changed directly.
        /// </summary>
        public string PLCNum
        {
            get
            {
                return m_strNo;
            }
        }
        public string DeviceID
        {
            get
            {
                return m_strDeviceID;
            }
            set
            {
                m_strDeviceID = value;
            }
        }
        public string SequenceID
        {
            get
            {
                return m_strSequenceID;
            }
            set
            {
                m_strSequenceID = value;
            }
        }
    }

    public class ECToolPLCData
    {
        public string m_strVehicleID = "";                                       //タイミングID(VIN+連番)
        public string m_strProcessID = "";                                         //工程ID
        /// <summary>
        /// Starts as an empty list, so callers can add entries without a null check.
        /// </summary>
        public List<ECToolPLC_Sequence>  m_listSequence = new List<ECToolPLC_Sequence>();   //PLCの機種+SeqID のリスト
        public string DataID
        {
            get
            {
                return m_strVehicleID;
            }
            set
            {
                m_strVehicleID = value;
            }
        }
        public string TighteningID
        {
            get
            {
                return m_strProcessID;
            }
            set
            {
                m_strProcessID = value;
            }
        }
    }
}
