// Stand-in for the game's server, not a rebuilt one: it listens for WebSocket clients on
// 127.0.0.1, sends each line of a hex packet file as one message with its 4-byte length before it,
// a short pause between them, and prints every message a client sends as one hex line.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public static class GameServer
{
    public static int pauseMilliseconds = 200;

    // Usage: GameServer [packet file] [port]
    public static void Main(string[] args)
    {
        string file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sample.txt");
        int port = args.Length > 1 ? int.Parse(args[1]) : 5003;
        Serve(port, File.ReadAllLines(file), message => Console.WriteLine(Convert.ToHexString(message).ToLowerInvariant()), CancellationToken.None).Wait();
    }

    public static async Task Serve(int port, string[] packets, Action<byte[]> received, CancellationToken stop)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("Listening on 127.0.0.1:" + port);
        try
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync(stop);
                _ = Task.Run(() => talk(client, packets, received));
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            listener.Stop();
        }
    }

    static async Task talk(TcpClient client, string[] packets, Action<byte[]> received)
    {
        try
        {
            using (client)
            using (WebSocket socket = await accept(client.GetStream()))
            {
                Task sending = send(socket, packets);
                var buffer = new byte[65536];
                while (true)
                {
                    var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    received(message.ToArray());
                }
                await sending;
            }
        }
        catch (Exception e) when (e is WebSocketException || e is IOException)
        {
            Console.WriteLine("Client left: " + e.Message);
        }
    }

    static async Task send(WebSocket socket, string[] packets)
    {
        foreach (string line in packets.Where(l => l.Trim().Length > 0))
        {
            byte[] payload = Convert.FromHexString(line.Trim());
            await socket.SendAsync(BitConverter.GetBytes(payload.Length).Concat(payload).ToArray(), WebSocketMessageType.Binary, true, CancellationToken.None);
            await Task.Delay(pauseMilliseconds);
        }
    }

    // The HTTP upgrade handshake, then the stream speaks WebSocket.
    static async Task<WebSocket> accept(NetworkStream stream)
    {
        var request = new StringBuilder();
        var one = new byte[1];
        while (!request.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(one) == 1)
            request.Append((char)one[0]);
        string key = request.ToString().Split("\r\n").First(l => l.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)).Substring(18).Trim();
        string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
        byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
        await stream.WriteAsync(response);
        return WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
    }
}
