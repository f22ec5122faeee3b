using System;
using System.Collections.Generic;

namespace ECToolLibrary
{
	/// <summary>
	/// Event data for one serial or TCP exchange; only the fields that match m_CommType are set.
	/// </summary>
	public class ZALVEVELEventArgs : EventArgs
	{
		public ZALVEVELComm_Type m_CommType;									//!< @brief ZALVEVELComm_Type(SERIAL or TCP).
		public byte[] m_szData;											//!< @brief Data.
		public string m_strPort;										//!< @brief SERIAL : Port Name.
		public int m_iExternalNum;										//!< @brief TCP : External Number.
		public string m_strIP;											//!< @brief TCP : IP.
		public int m_iPort;												//!< @brief TCP : Port.
		public List<ECTool_ReadResult> m_listReadResult			= new List<ECTool_ReadResult>();	//!< @brief READ Result.

		/// <summary>
		/// ZALVEVEL event of Serial.
		/// </summary>
		public ZALVEVELEventArgs(string IN_strPort)
		{
			m_CommType		= ZALVEVELComm_Type.SERIAL;
			m_strPort		= IN_strPort;
		}

		/// <summary>
		/// ZALVEVEL event of Serial.
		/// </summary>
		public ZALVEVELEventArgs(string IN_strSerialPort, byte[] IN_szData)
		{
			m_CommType		= ZALVEVELComm_Type.SERIAL;
			m_strPort		= IN_strSerialPort;
			m_szData		= IN_szData;
		}

		/// <summary>
		/// ZALVEVEL event of Serial.
		/// </summary>
		public ZALVEVELEventArgs(string IN_strSerialPort, byte[] IN_szData, List<ECTool_ReadResult> IN_pListReadResult)
		{
			m_CommType			= ZALVEVELComm_Type.SERIAL;
			m_strPort			= IN_strSerialPort;
			m_szData			= IN_szData;
			// Keeps the caller's list itself, so later changes to it show through this event.
			m_listReadResult	= IN_pListReadResult;
		}

		/// <summary>
		/// ZALVEVEL event of Comm.
		/// </summary>
		public ZALVEVELEventArgs(int IN_iExternalNum, string IN_strIP, int IN_iPort)
		{
			m_CommType		= ZALVEVELComm_Type.TCP;
			m_iExternalNum	= IN_iExternalNum;
			m_strIP			= IN_strIP;
			m_iPort			= IN_iPort;
		}

		/// <summary>
		/// ZALVEVEL event of Comm.
		/// </summary>
		public ZALVEVELEventArgs(int IN_iExternalNum, string IN_strIP, int IN_iPort, byte[] IN_szData)
		{
			m_CommType		= ZALVEVELComm_Type.TCP;
			m_iExternalNum	= IN_iExternalNum;
			m_strIP			= IN_strIP;
			m_iPort			= IN_iPort;
			m_szData		= IN_szData;
		}

		/// <summary>
		/// ZALVEVEL event of Comm.
		/// </summary>
		public ZALVEVELEventArgs(int IN_iExternalNum, string IN_strIP, int IN_iPort, byte[] IN_szData, List<ECTool_ReadResult> IN_pListReadResult)
		{
			m_CommType		= ZALVEVELComm_Type.TCP;
			m_iExternalNum	= IN_iExternalNum;
			m_strIP			= IN_strIP;
			m_iPort			= IN_iPort;
			m_szData		= IN_szData;
			// Copies the items into this event's own list, so the caller's list can change
			// afterward; a null list throws here.
			foreach (ECTool_ReadResult pReadResult in IN_pListReadResult)
			{
				m_listReadResult.Add(pReadResult);
			}
		}
	}
}
