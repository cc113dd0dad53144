/*
 * Plays the PLC over TCP with a line protocol. Each call opens a new connection to the numbered
 * server's endpoint, skips the first line, sends one set or get command and returns the reply. Any
 * reply not starting with "ok" throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>
    /// 测试扮演 PLC：用 PLC 替身的行协议设置、读取点位（端口取自程序的服务器列表）
    /// </summary>
    static class Plc
    {
        /// <summary>
        /// Server numbers as listed by Program.ReadServers; the production tests also use 1 and 2
        /// for the two scales.
        /// </summary>
        public const int Machine = 100, Centre = 1000, Rubber = 0, Mixer = 10;

        private static string Send(int server, string command)
        {
            // The endpoint is "host:port"; Single fails when the number is missing or listed
            // twice.
            string endpoint = Start.Program.ReadServers().Single(s => s.Num == server).Endpoint;
            using (TcpClient client = new TcpClient(endpoint.Split(':')[0], int.Parse(endpoint.Split(':')[1])))
            {
                StreamReader reader = new StreamReader(client.GetStream());
                StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                // The first line the server sends is read and discarded before the command goes
                // out.
                reader.ReadLine();
                writer.WriteLine(command);
                string reply = reader.ReadLine();
                if (!reply.StartsWith("ok")) throw new InvalidOperationException(command + ": " + reply);
                return reply;
            }
        }

        public static void Set(int server, string tag, object value)
        {
            // Strings go quoted, bools as lowercase true or false, and other values in invariant
            // culture; for example 25.5 is sent as "25.5" on any machine locale.
            Send(server, "set " + tag + " " + (value is string ? "\"" + value + "\"" : value is bool ? value.ToString().ToLower() : Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        public static string Get(int server, string tag)
        {
            // The reply is split into at most three parts, so a value containing spaces stays
            // whole as the third part; surrounding quotes are then trimmed.
            return Send(server, "get " + tag).Split(new[] { ' ' }, 3)[2].Trim('"');
        }

        /// <summary>
        /// 等待点位变为 value
        /// </summary>
        public static bool Wait(int server, string tag, object value, int seconds = 10)
        {
            // Formats the expected value like Set does, but without quotes, since Get trims them.
            string expected = value is bool ? value.ToString().ToLower() : Convert.ToString(value, CultureInfo.InvariantCulture);
            return Support.Wait(() => Get(server, tag) == expected, seconds);
        }
    }
}
