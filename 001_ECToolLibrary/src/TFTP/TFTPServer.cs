/*
 * Binds a UDP server endpoint on all local addresses and gives derived servers two events, one
 * carrying a progress count and one a pass/fail result, each raised through an overridable helper
 * that subclasses call to pass on notifications from their own workers.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace ECToolLibrary.TFTP
{
    public class TFTPServer : UDPTransfer
    {
        protected IPEndPoint _serverEP;

        public delegate void UpdateProgressEventHandler(object sender, int iProgress);
        public event UpdateProgressEventHandler UpdateProgressEvent;

        public delegate void TransferResultEventHandler(object sender, bool bResult);
        public event TransferResultEventHandler TransferResultEvent;

        public TFTPServer(int iPort = 0)
        {
            // A port of 0 lets the operating system pick a free port when Init binds the socket.
            this._serverEP = new IPEndPoint(IPAddress.Any, iPort);
        }


        public override void Init()
        {
            _udpClient = new UdpClient(_serverEP);
        }

        protected virtual void CallUpdateProgressEvent(object sender, int iProgress)
        {
            UpdateProgressEvent?.Invoke(sender, iProgress);
        }

        protected virtual void CallTransferResultEvent(object sender, bool bResult)
        {
            TransferResultEvent?.Invoke(sender, bResult);
        }
    }
}
