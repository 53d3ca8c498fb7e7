// Stand-in for the JRPC_Client library, which no registry serves: only the two calls Program.cs
// makes. It asks the console stand-in in stubs/XboxConsole over TCP, one question a connection.
// The console "default" is at XBOX_CONSOLE (host:port), 127.0.0.1:7300 when that is not set.
using System;
using System.IO;
using System.Net.Sockets;
using XDevkit;

namespace JRPC_Client
{
    public static class JRPC
    {
        private class XboxConsole : IXboxConsole
        {
            public string Name { get; set; }
            public string Address;
        }

        private static string Ask(string address, string question)
        {
            string[] hostAndPort = address.Split(':');
            using (TcpClient tcp = new TcpClient(hostAndPort[0], int.Parse(hostAndPort[1])))
            {
                new StreamWriter(tcp.GetStream()) { AutoFlush = true }.WriteLine(question);
                return new StreamReader(tcp.GetStream()).ReadLine() ?? throw new IOException("The console closed the connection.");
            }
        }

        // Returns false when no console answers, else hands back the console under the name it reports.
        public static bool Connect(this IXboxConsole console, ref IXboxConsole connected, string XboxNameOrIP)
        {
            string address = XboxNameOrIP == "default" ? Environment.GetEnvironmentVariable("XBOX_CONSOLE") ?? "127.0.0.1:7300" : XboxNameOrIP;
            try
            {
                connected = new XboxConsole { Address = address, Name = Ask(address, "name") };
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Asks the console on each call; throws when it can't be reached.
        public static uint XamGetCurrentTitleId(this IXboxConsole console)
        {
            return Convert.ToUInt32(Ask(((XboxConsole)console).Address, "title"), 16);
        }
    }
}
