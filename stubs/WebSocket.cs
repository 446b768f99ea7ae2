// Replacement for the WebSocket wrapper the networking code was written against, over .NET's
// ClientWebSocket: a coroutine to connect, whole binary messages out, and received messages
// polled without blocking.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

public class WebSocket
{
    Uri url;
    ClientWebSocket socket = new ClientWebSocket();
    ConcurrentQueue<byte[]> messages = new ConcurrentQueue<byte[]>();

    public WebSocket(Uri url)
    {
        this.url = url;
    }

    public bool isConnected
    {
        get { return socket.State == WebSocketState.Open; }
    }

    // Ends when the attempt ends, connected or not.
    public IEnumerator Connect()
    {
        Task attempt = socket.ConnectAsync(url, CancellationToken.None);
        while (!attempt.IsCompleted)
            yield return null;
        if (isConnected)
            Task.Run(receive);
    }

    async Task receive()
    {
        byte[] buffer = new byte[8192];
        try
        {
            while (true)
            {
                MemoryStream message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                if (result.MessageType == WebSocketMessageType.Close)
                    break;
                messages.Enqueue(message.ToArray());
            }
        }
        catch (Exception)
        {
            // The socket was closed or dropped; isConnected now says so.
        }
    }

    public void Send(byte[] data)
    {
        try
        {
            if (isConnected)
                socket.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
        }
        catch (AggregateException)
        {
            // A link that dropped mid-send; isConnected now says so.
        }
    }

    // The next whole message received, else null.
    public byte[] Recv()
    {
        byte[] message;
        return messages.TryDequeue(out message) ? message : null;
    }

    public void Close()
    {
        socket.Abort();
        socket.Dispose();
    }
}
