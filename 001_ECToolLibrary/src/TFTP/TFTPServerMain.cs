/*
 * Runs a TFTP server on port 69 in which every received packet goes to a single, lazily created
 * ServerTransferInfo that builds the reply. A non-null reply is sent, and after a send the
 * transfer's finish and result flags decide whether a result event is raised. Progress events from
 * the transfer object are raised again with this server as the sender. Stop detaches that handler
 * before it disposes the socket.
 */
using System;
using System.Threading.Tasks;

namespace ECToolLibrary.TFTP
{
    public class TFTPServerMain : TFTPServer
    {
        const int _iPort = 69;
        private ServerTransferInfo _transferInfo;

        public TFTPServerMain()
            : base(_iPort)
        {
        }


        /// <summary>
        /// Receive
        /// </summary>
        public override async Task<int> Receive(byte[] rcvBytes)
        {
            // A null reply means nothing is sent for this packet; the return value is 0 in every
            // case.
            byte[] sendBytes = await CreateSendData(rcvBytes);

            if (sendBytes != null)
            {
                SendData(sendBytes);
            }
            return 0;
        }

        protected async Task<byte[]> CreateSendData(byte[] rcvBytes)
        {
            byte[] sendData = null;
            // The transfer object is created on the first packet and then reused, so the progress
            // handler is attached only once.
            if (_transferInfo == null)
            {
                _transferInfo = new ServerTransferInfo();
                _transferInfo.UpdateProgressEvent += new ServerTransferInfo.UpdateProgressEventHandler(TransferInfo_UpdateProgressEvent);
            }

            sendData = await _transferInfo.GetNextSendData(rcvBytes);
            return sendData;
        }

        private void TransferInfo_UpdateProgressEvent(object sender, int iProgress)
        {
            CallUpdateProgressEvent(this, iProgress);
        }

        protected override void PostSendProcessing()
        {
            if (_transferInfo != null && _transferInfo.FinishFlg)
            {
                CallTransferResultEvent(this, _transferInfo.ResultFlg);
            }
        }


        private void Server_UpdateProgressEvent(object sender, int iProgress)
        {
            CallUpdateProgressEvent(this, iProgress);
        }

        private void Server_TransferResultEvent(object sender, bool bResult)
        {
            CallTransferResultEvent(this, bResult);
        }

        /// <summary>
        /// Stop
        /// </summary>
        public override void Stop()
        {
            // High
            if (_transferInfo != null)
            {
                // A fresh delegate removes the earlier one because delegates compare equal by
                // target and method.
                _transferInfo.UpdateProgressEvent -= new ServerTransferInfo.UpdateProgressEventHandler(TransferInfo_UpdateProgressEvent);
            }

            // Low
            if (_udpClient != null)
            {
                _udpClient.Dispose();
            }
        }
    }
}
