// Stand-in for Yort.Ntp (not served here): NtpClient asks an SNTP server (RFC 4330) for the time
// over UDP and raises TimeReceived with the server's time, or ErrorOccurred on failure.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Yort.Ntp
{
    public class NtpTimeReceivedEventArgs : EventArgs
    {
        public NtpTimeReceivedEventArgs(DateTime currentTime)
        {
            CurrentTime = currentTime;
        }

        /// <summary>The server's time, in UTC.</summary>
        public DateTime CurrentTime { get; private set; }
    }

    public class NtpNetworkErrorEventArgs : EventArgs
    {
    }

    public class NtpClient
    {
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly string _serverAddress;

        public NtpClient(string serverAddress)
        {
            _serverAddress = serverAddress;
        }

        private const int Port = 123;
        private const int TimeoutMilliseconds = 5000;

        public event EventHandler<NtpTimeReceivedEventArgs> TimeReceived;
        public event EventHandler<NtpNetworkErrorEventArgs> ErrorOccurred;

        public void BeginRequestTime()
        {
            Task.Run(() =>
            {
                try
                {
                    var hora = RequestTime();
                    TimeReceived?.Invoke(this, new NtpTimeReceivedEventArgs(hora));
                }
                catch (Exception)
                {
                    ErrorOccurred?.Invoke(this, new NtpNetworkErrorEventArgs());
                }
            });
        }

        private DateTime RequestTime()
        {
            var request = new byte[48];
            request[0] = 0x1B; // LI 0, version 3, mode 3 (client)
            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = TimeoutMilliseconds;
                udp.Connect(_serverAddress, Port);
                udp.Send(request, request.Length);
                IPEndPoint remoto = null;
                var reply = udp.Receive(ref remoto);
                if (reply.Length < 48 || (reply[0] & 0x07) != 4)
                {
                    throw new InvalidOperationException("Respuesta NTP no válida");
                }
                // Transmit timestamp: seconds and fraction since 1900, big-endian, at byte 40.
                ulong segundos = ((ulong)reply[40] << 24) | ((ulong)reply[41] << 16) | ((ulong)reply[42] << 8) | reply[43];
                ulong fraccion = ((ulong)reply[44] << 24) | ((ulong)reply[45] << 16) | ((ulong)reply[46] << 8) | reply[47];
                var ms = segundos * 1000 + (fraccion * 1000 >> 32);
                return Epoch.AddMilliseconds(ms);
            }
        }
    }
}
