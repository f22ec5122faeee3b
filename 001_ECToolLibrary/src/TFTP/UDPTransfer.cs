/*
 * Base class for a UDP endpoint. Init creates the client, then RunAsync receives datagrams in a
 * loop, records each sender as the reply target and passes the bytes to the virtual Receive, which
 * here only returns 0. SendData keeps a copy of the last outgoing packet so that RetrySendData can
 * resend it to the same endpoint while counting attempts. PostSendProcessing runs after each send,
 * and Stop disposes the client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace ECToolLibrary.TFTP
{
    public class UDPTransfer
    {
        protected UdpClient _udpClient;
        protected IPEndPoint _remoteEP;
        protected byte[] _leastSendData;
        protected Int32 _iRetryCoutn;

        public UDPTransfer()
        {
        }
        public virtual void Init()
        {
            _udpClient = new UdpClient();
        }
        public virtual async Task RunAsync()
        {
            try
            {
                while (true)
                {
                    // Any exception, including the one caused by Stop disposing the client, ends
                    // the loop silently.
                    UdpReceiveResult result = await _udpClient.ReceiveAsync();
                    // Replies go to whoever sent last, so a packet from another peer redirects
                    // later sends.
                    _remoteEP = result.RemoteEndPoint;
                    // Each packet is handled fully before the next one is received.
                    await Receive(result.Buffer);
                }
            }
            catch
            {
            }
        }
        public virtual async Task<int> Receive(byte[] rcvBytes)
        {
            await Task.Run(() =>
            {
                return;
            });
            return 0;
        }
        protected virtual void SendData(byte[] sendData)
        {
            // A new packet resets the retry count. The copy keeps the resend data unaffected by
            // later changes to the caller's array.
            _iRetryCoutn = 0;

            _leastSendData = new byte[sendData.Length];
            Array.Copy(sendData, 0, _leastSendData, 0, sendData.Length);
            SendData();
        }
        protected virtual void SendData()
        {
            try
            {
                // The send runs on a pool thread, so this method returns before the datagram goes
                // out. PostSendProcessing follows only after SendAsync completes.
                Task.Run(async () =>
                {
                    await _udpClient.SendAsync(_leastSendData, _leastSendData.Length, _remoteEP);
                    // Šg’£Œã‚Ìˆ—
                    PostSendProcessing();
                });
            }
            catch (Exception)
            {
                // O‚Ì‚½‚ßˆ—‚ğ”²‚¯‚é
            }
        }
        // TFTPåŒ—¬ˆêŠÑ‚ÅƒŠƒgƒ‰ƒC‚·‚é
        protected virtual void RetrySendData()
        {
            // The count only grows here and is not limited in this class.
            _iRetryCoutn++;
            // ”­MƒŠƒgƒ‰ƒC®s
            SendData();
        }

        protected virtual void PostSendProcessing()
        {
            // Šg’£í‰º
        }

        public virtual void Stop()
        {
            if (_udpClient != null)
            {
                _udpClient.Dispose();
            }
        }
    }
}
