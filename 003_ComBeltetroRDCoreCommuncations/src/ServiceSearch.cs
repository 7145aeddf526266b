using System;
using System.Collections;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Com.Beltetro.RD.Core.Communcations
{
    /// <summary>
    /// Answers a UDP search for its service Guid with the endpoint it publishes.
    /// </summary>
    public class ServicePublisher
    {
        /// <summary>The UDP port the search goes to.</summary>
        public const int SearchPort = 6610;

        private readonly Guid ServiceID;
        private UdpClient Listener;

        public ServicePublisher(Guid ServiceID)
        {
            this.ServiceID = ServiceID;
        }

        /// <summary>
        /// Starts answering with Endpoint; Ttl is the time to live of the answers.
        /// </summary>
        public void PublishServiceEndpoint(string Endpoint, int Ttl)
        {
            UdpClient Udp = new UdpClient();
            Udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Udp.Client.Bind(new IPEndPoint(IPAddress.Any, SearchPort));
            Udp.Ttl = (short)Ttl;
            Listener = Udp;
            byte[] Answer = Encoding.UTF8.GetBytes(Endpoint);
            Thread Worker = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint From = new IPEndPoint(IPAddress.Any, 0);
                        byte[] Request = Udp.Receive(ref From);
                        if (Encoding.UTF8.GetString(Request) == ServiceID.ToString())
                            Udp.Send(Answer, Answer.Length, From);
                    }
                }
                catch (Exception)
                {
                    // The socket was closed by StopThePresses.
                }
            });
            Worker.IsBackground = true;
            Worker.Start();
        }

        public void StopThePresses()
        {
            if (Listener != null) Listener.Close();
            Listener = null;
        }
    }

    /// <summary>
    /// Searches for the publishers of a service. The search goes to SearchAddress, set by the
    /// program's setting ServiceSearchAddress and by default the broadcast address.
    /// </summary>
    public class ServiceLocator
    {
        public static string SearchAddress = ConfigurationManager.AppSettings["ServiceSearchAddress"] ?? IPAddress.Broadcast.ToString();

        /// <summary>
        /// Returns one "endpoint,IP of the answering host" string for each publisher that answered
        /// within Timeout milliseconds.
        /// </summary>
        public ArrayList LocateService(Guid ServiceID, int Timeout)
        {
            ArrayList Found = new ArrayList();
            using (UdpClient Udp = new UdpClient())
            {
                Udp.EnableBroadcast = true;
                byte[] Request = Encoding.UTF8.GetBytes(ServiceID.ToString());
                Udp.Send(Request, Request.Length, new IPEndPoint(IPAddress.Parse(SearchAddress), ServicePublisher.SearchPort));
                DateTime End = DateTime.Now.AddMilliseconds(Timeout);
                while (DateTime.Now < End)
                {
                    Udp.Client.ReceiveTimeout = Math.Max(1, (int)(End - DateTime.Now).TotalMilliseconds);
                    IPEndPoint From = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        string Answer = Encoding.UTF8.GetString(Udp.Receive(ref From)) + "," + From.Address;
                        if (!Found.Contains(Answer)) Found.Add(Answer);
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                }
            }
            return Found;
        }
    }
}
