/*
 * Extends TcpClient with a connect that waits at most three seconds and binary reader and writer
 * objects bound to the network stream. Connect must succeed before Send or reader are used, since
 * both stay null until then.
 */
using System.Net.Sockets;
using System.IO;
using System;

public class TcpClientWrapper : TcpClient
{
    private NetworkStream stream;
    private BinaryWriter writer;
    public BinaryReader reader;
    private string hostname;
    private int port;

    public TcpClientWrapper(string hostname, int port)
    {
        this.hostname = hostname;
        this.port = port;
    }

    public void Connect()
    {
        try
        {
            IAsyncResult result = BeginConnect(hostname, port, null, null);

            // Waits up to three seconds for the asynchronous connect to complete.
            var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(3));

            if (!success)
            {
                // A timeout becomes an exception here. The catch below logs it and throws a
                // generic failure.
                throw new Exception("Failed to connect.");
            }

            EndConnect(result);

            stream = GetStream();
            writer = new BinaryWriter(stream);
            reader = new BinaryReader(stream);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Socket error: " + e);
            throw new Exception("Failed to connect.");
        }
    }

    public void Send(byte[] b)
    {
        // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix. Flush pushes them
        // to the stream straight away.
        writer.Write(b);
        writer.Flush();
    }

    public bool Connected()
    {
        // Exposes the base class's Connected property through a method of the same name.
        return base.Connected;
    }
}
