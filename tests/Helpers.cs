using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The scripts keep static singletons, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Writes server packets bit by bit, most significant bit first, as the wire format has them.
/// </summary>
class Bits
{
    List<int> bits = new List<int>();

    public Bits put(int n, long value)
    {
        for (int i = n - 1; i >= 0; i--)
            bits.Add((int)((value >> i) & 1));
        return this;
    }

    public Bits f(float value) { return put(32, BitConverter.SingleToInt32Bits(value)); }

    public Bits str(string s)
    {
        byte[] b = System.Text.Encoding.UTF8.GetBytes(s);
        put(16, b.Length);
        foreach (byte c in b) put(8, c);
        return this;
    }

    public byte[] payload()
    {
        var bytes = new byte[(bits.Count + 7) / 8];
        for (int i = 0; i < bits.Count; i++)
            bytes[i / 8] |= (byte)(bits[i] << (7 - i % 8));
        return bytes;
    }

    // The payload with its 4-byte length before it, as a server message.
    public BinaryReader message() { return reader(payload()); }

    public static BinaryReader reader(byte[] payload)
    {
        return new BinaryReader(new MemoryStream(BitConverter.GetBytes(payload.Length).Concat(payload).ToArray()));
    }
}

/// <summary>
/// The game's entity types and records written against them: spawn and update values are the
/// deltas sent, a boolean named is flipped, an array is replaced.
/// </summary>
class Packets
{
    public static readonly string[] GameTypes = {
        "PlayerState playing:16 myID:2 gold:2",
        "Ship position:7 angle:3 name:9 skin:2 cannonLevel:2 ranking:2 score:2 damageBufferInternal:3 damageBufferMax:3 size:3 isColliding:16 sailLevel:2 crewLevel:2 hullLevel:2 viewRadius:3 reloadSpeed:2",
        "BotShip position:7 angle:3 name:9 skin:2 cannonLevel:2 ranking:2 score:2 damageBufferInternal:3 damageBufferMax:3 size:3 isColliding:16 sailLevel:2 crewLevel:2 hullLevel:2 viewRadius:3 reloadSpeed:2",
        "Food position:7 value:2 timeBeforeReady:3",
        "CannonBall position:11 height:4 scale:3 ownerID:2 direction:3",
        "Kracken position:7 angle:3 isAttacking:16",
        "ExplosiveBarrel position:7 destroyed:16",
        "Island position:7 size:2 tiles:20",
        "Leaderboard " + string.Join(" ", Enumerable.Range(0, 10).Select(i => "name" + i + ":9 value" + i + ":2")),
        "GameState radius:3",
    };

    List<(string name, (string name, byte code)[] props)> types;
    Dictionary<int, int> typeOf = new Dictionary<int, int>();

    public Packets(params string[] types)
    {
        this.types = types.Select(t => t.Split(' ')).Select(t => (t[0], t.Skip(1).Select(p => p.Split(':')).Select(p => (p[0], byte.Parse(p[1]))).ToArray())).ToList();
    }

    public static byte bitsFor(byte code) { return code == 9 || code >= 16 ? (byte)0 : code <= 1 ? (byte)(code == 0 ? 8 : 16) : (byte)32; }

    public Bits definitions()
    {
        var b = new Bits();
        foreach (var t in types)
        {
            b.str(t.name).put(32, t.props.Length);
            foreach (var p in t.props)
                b.put(8, p.code).put(8, bitsFor(p.code)).str(p.name).put(1, 0);
        }
        return b;
    }

    public GameInstance game() { return new GameInstance(definitions().message()); }

    // A frame of records; each record is (id, type name or null, name/value pairs), or (id, "despawn").
    public Bits frame(params (int id, string type, object[] values)[] records)
    {
        var b = new Bits().put(1, records.Length > 0 ? 1 : 0);
        if (records.Length == 0) return b;
        b.put(16, records.Length);
        foreach (var r in records)
        {
            b.put(32, r.id);
            if (!typeOf.ContainsKey(r.id))
                b.put(16, typeOf[r.id] = types.FindIndex(t => t.name == r.type));
            else if (r.type == "despawn")
            {
                b.put(1, 1);
                typeOf.Remove(r.id);
                continue;
            }
            else
                b.put(1, 0);
            foreach (var p in types[typeOf[r.id]].props)
            {
                int at = Array.IndexOf(r.values, p.name);
                b.put(1, at >= 0 ? 1 : 0);
                if (at >= 0) value(b, p.code, r.values[at + 1]);
            }
        }
        return b;
    }

    public void send(GameInstance g, params (int, string, object[])[] records) { g.nextFrame(frame(records).message()); }

    static void value(Bits b, byte code, object v)
    {
        switch (code)
        {
            case 3: b.f(Convert.ToSingle(v)); break;
            case 7:
            case 11:
                foreach (float c in (float[])v)
                {
                    b.put(1, c != 0 ? 1 : 0);
                    if (c != 0) { if (code == 7) b.f(c); else b.put(32, (int)Math.Round(c * 100)); }
                }
                break;
            case 9: b.str((string)v); break;
            case 16: break;
            case 20:
                var a = (bool[])v;
                b.put(32, a.Length);
                foreach (bool x in a) b.put(1, x ? 1 : 0);
                break;
            default: b.put(bitsFor(code), Convert.ToInt64(v)); break;
        }
    }
}

static class Run
{
    // Builds the example's scene and runs its first frame, so every script has started.
    public static void scene()
    {
        Scene.Build();
        Networking.gi = null;
        GameInstance.reportedPacketError = false;
        GameInstance.playing = false;
        GameInstance.shouldAcceptNewPlayerPosition = true;
        LocalState.gold = 0;
        Master.URLOverride = "localhost";
        Networking.port = freePort();
        frames(1);
    }

    public static void frames(int count, float seconds = 0.05f)
    {
        for (int i = 0; i < count; i++)
            Engine.RunFrame(seconds);
    }

    // Runs frames in real time until the condition holds; fails after five seconds.
    public static void until(Func<bool> condition)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 5, "timed out");
            Thread.Sleep(10);
            Engine.RunFrame(0.01f);
        }
    }

    public static int freePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // Writes what the scripts print to the console into the returned writer until disposed.
    public static StringWriter console()
    {
        var w = new ConsoleCapture();
        Console.SetOut(w);
        return w;
    }

    class ConsoleCapture : StringWriter
    {
        TextWriter old = Console.Out;
        protected override void Dispose(bool disposing) { Console.SetOut(old); base.Dispose(disposing); }
    }

    /// <summary>
    /// Starts the game-server stand-in on the scene's port with the given packets, lets Master
    /// connect, and collects what the client sends.
    /// </summary>
    public static List<byte[]> server(CancellationTokenSource stop, params Bits[] packets)
    {
        var received = new List<byte[]>();
        GameServer.pauseMilliseconds = 10;
        Task.Run(() => GameServer.Serve(Networking.port, packets.Select(p => Convert.ToHexString(p.payload())).ToArray(), m => { lock (received) received.Add(m); }, stop.Token));
        return received;
    }
}
