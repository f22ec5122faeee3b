namespace ECToolLibrary
{
	/// <summary>
	/// UART Framer Fragment Class.
	/// </summary>
	internal class UARTFramer_Fragment
	{
		public int m_iSequenceID;		//!< @brief Received Sequence ID.
		public byte[] m_szData;			//!< @brief Received UART Frame Data.
		/// <summary>
		/// 생성자
		/// </summary>
		/// <param name="IN_iSequenceID">Sequence ID.</param>
		/// <param name="IN_szData">UART Data.</param>
		public UARTFramer_Fragment(int IN_iSequenceID, byte[] IN_szData)
		{
			m_iSequenceID	= IN_iSequenceID;
			m_szData		= IN_szData;
		}
	}

}
