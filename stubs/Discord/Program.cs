// Stand-in for the Discord client, a host program that is not rebuilt: it serves the rich presence
// pipe $XDG_RUNTIME_DIR/discord-ipc-0 to one client at a time, takes any client id, and prints each
// presence it is sent on one line.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json.Linq;

class Discord
{
    // A frame is an int32 opcode and an int32 length, little-endian, then that many bytes of UTF-8
    // JSON. The client reads a frame in one piece, so it is written in one.
    static void Send(Stream pipe, int opcode, string json)
    {
        byte[] payload = Encoding.UTF8.GetBytes(json);
        byte[] frame = new byte[8 + payload.Length];
        BitConverter.GetBytes(opcode).CopyTo(frame, 0);
        BitConverter.GetBytes(payload.Length).CopyTo(frame, 4);
        payload.CopyTo(frame, 8);
        pipe.Write(frame, 0, frame.Length);
    }

    static void Main()
    {
        string path = Path.Combine(Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR"), "discord-ipc-0");
        while (true)
        {
            File.Delete(path);
            using (NamedPipeServerStream pipe = new NamedPipeServerStream(path, PipeDirection.InOut))
            {
                Console.WriteLine("Discord: waiting on " + path);
                pipe.WaitForConnection();
                BinaryReader reader = new BinaryReader(pipe);
                try
                {
                    while (true)
                    {
                        int opcode = reader.ReadInt32();
                        string json = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
                        if (opcode == 0) // handshake
                        {
                            Console.WriteLine("Discord: handshake " + json);
                            Send(pipe, 1, "{\"cmd\":\"DISPATCH\",\"evt\":\"READY\",\"data\":{\"v\":1}}");
                        }
                        else if (opcode == 1) // frame
                        {
                            JObject frame = JObject.Parse(json);
                            if ((string)frame["cmd"] == "SET_ACTIVITY")
                            {
                                Console.WriteLine("Discord: presence " + frame["args"]["activity"].ToString(Newtonsoft.Json.Formatting.None));
                                Send(pipe, 1, new JObject { ["cmd"] = "SET_ACTIVITY", ["nonce"] = frame["nonce"], ["data"] = frame["args"]["activity"] }.ToString());
                            }
                        }
                        else if (opcode == 3) // ping
                        {
                            Send(pipe, 4, json);
                        }
                        else // close
                        {
                            break;
                        }
                    }
                }
                catch (IOException) // the client went, or the end of the stream
                {
                }
                Console.WriteLine("Discord: presence cleared");
            }
        }
    }
}
