/*
 * Carries a serial port name and, optionally, received bytes to serial-device event handlers.
 */
using System;

namespace ECToolLibrary
{
    /// <summary>
    /// Serialデバイスのイベントを受け取る際に送信する引数
    /// </summary>
    public class SerialEventArgs : EventArgs
    {
        public string m_strPort;
        public byte[] m_szData;

        /// <summary>
        /// When only the port is given, m_szData stays null.
        /// </summary>
        public SerialEventArgs(string IN_strPort)
        {
            m_strPort = IN_strPort;
        }

        public SerialEventArgs(string IN_strPort, byte[] m_in_szData)
        {
            m_strPort = IN_strPort;
            m_szData = m_in_szData;
        }
    }
}
