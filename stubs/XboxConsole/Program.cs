// Stand-in for an Xbox 360 console, a device that is not rebuilt: started as
// `XboxConsole.exe <name> <title id in hex>`, it answers the JRPC_Client stand-in at XBOX_CONSOLE
// (host:port, 127.0.0.1:7300 when not set): "name" gets the name, anything else the title id.
// Stopping it is the console going off; starting it again with another id is switching games.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

class XboxConsole
{
    static void Main(string[] args)
    {
        string[] hostAndPort = (Environment.GetEnvironmentVariable("XBOX_CONSOLE") ?? "127.0.0.1:7300").Split(':');
        TcpListener listener = new TcpListener(IPAddress.Parse(hostAndPort[0]), int.Parse(hostAndPort[1]));
        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listener.Start();
        Console.WriteLine($"Console {args[0]} is on, running title {args[1]}");
        while (true)
        {
            using (TcpClient tcp = listener.AcceptTcpClient())
            {
                string question = new StreamReader(tcp.GetStream()).ReadLine();
                new StreamWriter(tcp.GetStream()) { AutoFlush = true }.WriteLine(question == "name" ? args[0] : args[1]);
            }
        }
    }
}
