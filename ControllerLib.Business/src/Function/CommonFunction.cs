/*
 * Checks whether a TCP connection to the given address and port can be made within a time limit.
 */
using System;
using System.Net.Sockets;

namespace ControllerLib.Business.Function
{
    public static class CommonFunction
    {
        /// <summary>
        /// TCP 连接测试：超时内连上返回 true
        /// </summary>
        public static bool TestConnection(string ip, int port, int timeoutMs)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Wait returns false on timeout; a refused or unresolvable connect surfaces as
                    // an exception and is caught, so both cases give false.
                    return client.ConnectAsync(ip, port).Wait(timeoutMs) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
