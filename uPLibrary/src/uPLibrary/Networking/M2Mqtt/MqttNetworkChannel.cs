using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// Provides a means for network communication
    /// </summary>
    public class MqttNetworkChannel
    {
        // remote host information
        private string remoteHostName;
        private IPAddress remoteIpAddress;
        private int remotePort;
        // timeout on send (in ms)
        private TimeSpan sendTimeout;

        // socket for communication
        Socket socket;

        // secure socket
        private bool secure = false;
        // CA certificates
        X509Certificate2[] certificates;

        // socket stream communication
        TcpClient tcpClient;
        // ssl stream for secure communication
        SslStream sslStream;
        // network transport stream
        NetworkStream netStream;

        /// <summary>
        /// Remote host name
        /// </summary>
        public string RemoteHostName
        {
            get { return this.remoteHostName; }
        }

        /// <summary>
        /// Remote IP address
        /// </summary>
        public IPAddress RemoteIpAddress
        {
            get { return this.remoteIpAddress; }
        }

        /// <summary>
        /// Remote port
        /// </summary>
        public int RemotePort
        {
            get { return this.remotePort; }
        }

        /// <summary>
        /// Check if the secure channel is connected to target broker
        /// </summary>
        public bool Connected
        {
            get
            {
                // Each mode keeps its own connection object, so this reads the one Connect
                // created; before Connect it is false.
                if (this.secure)
                    return (this.tcpClient != null) ? this.tcpClient.Connected : false;
                else
                    return (this.socket != null) ? this.socket.Connected : false;
            }
        }

        /// <summary>
        /// Check if data are available on the channel
        /// </summary>
        public bool DataAvailable
        {
            get
            {
                // Valid only after Connect, since the stream or socket read here is null until
                // then.
                if (this.secure)
                    return this.netStream.DataAvailable;
                else
                    return (this.socket.Available > 0);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="remoteHostName">Remote host name</param>
        /// <param name="remoteIpAddress">Remote IP address</param>
        /// <param name="remotePort">Remote port</param>
        public MqttNetworkChannel(string remoteHostName, IPAddress remoteIpAddress, int remotePort, TimeSpan sendTimeout, bool secure = false, X509Certificate2[] certificates = null)
        {
            // sendTimeout is applied in whole milliseconds at Connect, e.g. 30 seconds becomes
            // 30000; certificates are used only when secure is true.
            this.remoteHostName = remoteHostName;
            this.remoteIpAddress = remoteIpAddress;
            this.remotePort = remotePort;
            this.sendTimeout = sendTimeout;
            this.secure = secure;
            this.certificates = certificates;
        }

        /// <summary>
        /// Connect to remote server
        /// </summary>
        public void Connect()
        {
            if (secure)
            {
                // The secure path connects by host name, which is also the name checked against
                // the server certificate; the plain path below uses only the IP address.
                this.tcpClient = new TcpClient(this.remoteHostName, this.remotePort);
                this.tcpClient.SendTimeout = (int)this.sendTimeout.TotalMilliseconds;
                this.netStream = this.tcpClient.GetStream();
                // leaveInnerStreamOpen is false, so closing the SslStream also closes netStream.
                this.sslStream = new SslStream(this.netStream, false, new RemoteCertificateValidationCallback(ValidateRemoteCertificate), null);
                this.sslStream.AuthenticateAsClient(
                    this.remoteHostName,
                    this.certificates == null ? null : new X509Certificate2Collection(this.certificates),
                    SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12,
                    false);
            }
            else
            {
                this.socket = new Socket(this.remoteIpAddress.GetAddressFamily(), SocketType.Stream, ProtocolType.Tcp);
                this.socket.SendTimeout = (int)this.sendTimeout.TotalMilliseconds;
                this.socket.Connect(new IPEndPoint(this.remoteIpAddress, this.remotePort));
            }
        }

        /// <summary>
        /// Runs during AuthenticateAsClient. A certificate failing the system checks is accepted
        /// only if it chains to the given CA certificates in the given order, with no revocation
        /// check.
        /// </summary>
        private bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // if there are no errors with remote certificate, no chain checks are necessary
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            // the given CA certificates only vouch for the chain, not for the host name
            if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
                return false;

            // Only chain errors reach here. The given CAs go in the extra store and an unknown
            // root is allowed, so a root absent from the device trust store can still end the
            // chain.
            X509Chain ch = new X509Chain();

            foreach (var cert in this.certificates)
            {
                ch.ChainPolicy.ExtraStore.Add(cert);
            }
            ch.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            ch.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;

            if (!ch.Build(new X509Certificate2(certificate)))
                return false;

            // there must be one element in Chain.ChainElements collection for
            // each element in a ChainPolicy.ExtraStore collection (+1 for the root CA certificate)
            if (ch.ChainElements.Count != ch.ChainPolicy.ExtraStore.Count + 1)
                return false;

            // the thumbprints of CA certificates could be compared 
            // because they should be identical.
            for (int i = 1; i < ch.ChainElements.Count; i++)
            {
                // Element 0 is the server certificate, so element i must be given certificate i-1:
                // for a server certificate issued by B, itself issued by root R, certificates must
                // be [B, R], giving 3 chain elements.
                if (ch.ChainElements[i].Certificate.Thumbprint != ch.ChainPolicy.ExtraStore[i - 1].Thumbprint)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Send data on the network channel
        /// </summary>
        /// <param name="buffer">Data buffer to send</param>
        /// <returns>Number of byte sent</returns>
        public int Send(byte[] buffer)
        {
            // if it is a secure connection
            if (this.secure)
            {
                // SslStream.Write sends the whole buffer or throws, so the full length is
                // reported.
                this.sslStream.Write(buffer, 0, buffer.Length);
                return buffer.Length;
            }
            else 
                // use the underlying network socket to send data
                return this.socket.Send(buffer, 0, buffer.Length, SocketFlags.None);
        }

        /// <summary>
        /// Receive data from the network channel
        /// </summary>
        /// <param name="buffer">Data buffer for receiving data</param>
        /// <returns>Number of bytes received</returns>
        public int Receive(byte[] buffer)
        {
            // Blocks until the buffer is completely filled, since each read may return fewer
            // bytes, or the connection is closed (a read of 0); an empty buffer returns 0 at once.
            int received = 0;

            // if it is a secure connection
            if (this.secure)
            {
                // read all data needed (until fill buffer)
                while (received < buffer.Length)
                {
                    int read = this.sslStream.Read(buffer, received, buffer.Length - received);
                    if (read == 0)
                        break;
                    received += read;
                }
                return received;
            }
            else
            {
                // read all data needed (until fill buffer)
                while (received < buffer.Length)
                {
                    int read = this.socket.Receive(buffer, received, buffer.Length - received, SocketFlags.None);
                    if (read == 0)
                        break;
                    received += read;
                }
                return (received);
            }
        }

        /// <summary>
        /// Shutdown the network channel
        /// </summary>
        public void Shutdown()
        {
            // Only the plain socket is shut down; the secure streams are just closed in Close.
            if (!this.secure)
                this.socket.Shutdown(SocketShutdown.Both);
        }

        /// <summary>
        /// Close the network channel
        /// </summary>
        public void Close()
        {
            // Plain mode needs a prior Connect, because socket is used here without a null check.
            if (this.secure)
            {
                if (this.netStream != null)
                    this.netStream.Close();
                if (this.sslStream != null)
                    this.sslStream.Close();
                if (this.tcpClient != null)
                    this.tcpClient.Close();
            }
            else
                this.socket.Close();
        }
    }
}
