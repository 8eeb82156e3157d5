/*
 * Listens for UTF-8 text datagrams on UDP port 8083 and raises MessageReceived with each non-empty
 * payload. Start opens the socket and posts the first asynchronous receive. Each ReceiveCallback
 * completes one receive and posts the next, so the receives form a chain that runs on callback
 * threads until Stop sets the stop flag and closes the socket. The flag is read and written under
 * a TimedLock so that Stop and the callback see the same value.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using log4net;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Library.Registry;

namespace PELDEBEX.Deploy.ClientDownload
{
    public class BroadcastReceive
    {
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool m_ifStop;

        private bool IfStop
        {
            get
            {
                using (TimedLock.Lock(m_ifStopLock))
                {
                    return m_ifStop;
                }
            }

            set
            {
                using (TimedLock.Lock(m_ifStopLock))
                {
                    m_ifStop = value;
                }
            }
        }
        private object m_ifStopLock = new object();
        /// <summary>
        /// EndReceive overwrites this with the sender's address. It starts as any address with port
        /// 0.
        /// </summary>
        private IPEndPoint m_recvEp;
        private UdpClient m_udpResponse;
        public event MessageReceivedDelegate MessageReceived;

        public BroadcastReceive()
        {

        }

        public void Start()
        {
            ReceiveMessage();
        }

        private void ReceiveMessage()
        {
            IfStop = false;

            try
            {
                m_recvEp = new IPEndPoint(IPAddress.Any, 0);
                m_udpResponse = new UdpClient(8083);
                m_udpResponse.BeginReceive(new AsyncCallback(ReceiveCallback), null);
            }
            catch (Exception ex)
            {
                m_logger.Error("Error on start receiving server broadcasts.", ex);
            }
        }

        public void ReceiveCallback(IAsyncResult ar)
        {
            // Once Stop has set the flag, the callback exits without touching the socket or
            // posting another receive.
            if (IfStop)
                return;

            try
            {
                byte[] receiveBuffer = m_udpResponse.EndReceive(ar, ref m_recvEp);

                string receiveString = Encoding.UTF8.GetString(receiveBuffer);

                // A zero-length datagram decodes to an empty string and is dropped without raising
                // the event. Handlers run synchronously on this callback thread.
                if (!String.IsNullOrEmpty(receiveString))
                    if (MessageReceived != null)
                        MessageReceived(receiveString);

                if (!IfStop)
                    m_udpResponse.BeginReceive(new AsyncCallback(ReceiveCallback), null);
            }
            catch (Exception ex)
            {
                // After any exception the chain ends, since no further BeginReceive is posted.
                m_logger.Error("Error on receive server broadcast.", ex);
            }
        }

        public void Stop()
        {
            IfStop = true;
            if (m_udpResponse != null)
            {
                try
                {
                    m_udpResponse.Close();
                }
                catch
                {
                }
            }
        }

    }
}
