// Replacement of the barcode scanners' TCP library (outside code): the members the controller calls,
// over real sockets. The scanner's RS232-to-Ethernet module is a TCP server at RemoteIP:RemotePort that
// sends each barcode ended by CR; any TCP server does, e.g. the README's `nc -lk 127.0.0.1 9000` loop.
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NetModule.Operation
{
    /// <summary>Address of the scanner module.</summary>
    public class NetServer
    {
        public string RemoteIP { get; set; }
        public int RemotePort { get; set; }
    }

    /// <summary>Read context handed to TcpRead and back with each block received.</summary>
    public class NetCallback
    {
    }

    public class NetTCPClient
    {
        public delegate void NetConnectHandler(object obj);
        public delegate void NetRespondHandler(object sender, NetCallback netCallback, byte[] data);
        /// <summary>Raised with a boxed bool on each change of the connection state.</summary>
        public event NetConnectHandler NetConnect;
        /// <summary>Raised for each block of bytes received.</summary>
        public event NetRespondHandler NetComplete;

        private readonly NetServer server;
        private volatile TcpClient client;

        public NetTCPClient(NetServer server)
        {
            this.server = server;
        }

        /// <summary>Connects, then watches the connection and reconnects in the background.</summary>
        public void GetRealTimeSignal()
        {
            new Thread(() =>
            {
                while (true)
                {
                    if (client == null)
                    {
                        try
                        {
                            client = new TcpClient(server.RemoteIP, server.RemotePort);
                            NetConnect?.Invoke(true);
                        }
                        catch (SocketException)
                        {
                        }
                    }
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Blocking read loop until the connection ends.</summary>
        public void TcpRead(NetCallback netCallback)
        {
            TcpClient tcp = client;
            byte[] buffer = new byte[1024];
            try
            {
                for (int n; (n = tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0;)
                {
                    byte[] data = new byte[n];
                    Array.Copy(buffer, data, n);
                    NetComplete?.Invoke(this, netCallback, data);
                }
            }
            catch (Exception)
            {
            }
            tcp.Close();
            client = null;
            NetConnect?.Invoke(false);
        }
    }
}

namespace NetModule.Operation.Common
{
    public class FunctionHelper
    {
        private static readonly FunctionHelper ins = new FunctionHelper();

        public static FunctionHelper GetIns()
        {
            return ins;
        }

        public string byteToHexString(byte[] data, int length)
        {
            return BitConverter.ToString(data, 0, length).Replace("-", "");
        }

        public string ConvertASCIIToString(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return Encoding.ASCII.GetString(bytes);
        }
    }
}
