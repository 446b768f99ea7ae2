/*
 * Exercises the client's packet handling: definition messages that build entity types, and frames
 * that spawn, update and despawn entities by deltas. It also covers the bit reader beneath them,
 * replay of a packet dump from disk, the error report sent back to the server in pieces, the
 * default movement rules and the rejection of malformed headers. Most inputs are built with the
 * Bits and Packets helpers, so they follow the most-significant-bit-first layout the client reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class ProtocolTests
{
    [Fact]
    public void DefinitionsBuildTypesAndAPacketDefaultWins()
    {
        // Each type is its name and a 32-bit property count. Each property is a type code, a bit
        // width, a name and a one-bit default flag. Speed sets the flag and a 16-bit default of
        // 25, name has no default, and Rock has no properties.
        var b = new Bits().str("Boat").put(32, 2)
            .put(8, Properties.FLOAT1DP).put(8, 16).str("speed").put(1, 1).put(16, 25)
            .put(8, Properties.STRING).put(8, 0).str("name").put(1, 0)
            .str("Rock").put(32, 0);
        var g = new GameInstance(b.message());

        PropertyClassification boat = g.configMap["Boat"];
        Assert.Same(boat, g.configMapInt[0]);
        Assert.Equal("Rock", g.configMapInt[1].entityName);
        Assert.Equal(new byte[] { Properties.FLOAT1DP, Properties.STRING }, boat.types);
        Assert.Equal(new byte[] { 16, 0 }, boat.bitsNeeded);
        // The stored 25 reads back as 2.5 for the one-decimal-place type, and a string with no
        // default comes back empty.
        Assert.Equal(2.5f, boat.get("speed"));
        Assert.Equal("", boat.get("name"));
        Assert.Equal(2.5f, new Properties(boat).getFloat("speed"));
    }

    [Fact]
    public void FramesSpawnUpdateAndDespawnByDeltas()
    {
        // By bitsFor, pos and fix go as 32-bit values and small as 16 bits, while on, label and
        // grid carry no fixed width.
        var packets = new Packets("Thing pos:7 fix:4 on:16 label:9 small:1 grid:20", "Other n:2");
        GameInstance g = packets.game();

        packets.send(g, (-5, "Thing", new object[] { "pos", new[] { 1f, 2f }, "fix", 25, "on", null, "label", "a", "small", 7, "grid", new[] { true, false } }),
            (9, "Other", new object[] { "n", -3 }));
        Properties p = g.getEntity(-5);
        Assert.Equal(new Vector2(1, 2), p.getVector2("pos"));
        Assert.Equal(2.5f, p.getFloat("fix"));
        Assert.True(p.getBoolean("on"));
        Assert.Equal((short)7, p.getShort("small"));
        Assert.Equal(new[] { true, false }, p.getBoolArray("grid"));
        Assert.Equal(-3, g.getEntity(9).getInt("n"));

        // Updates are deltas. Pos (1, 2) plus (0, 3) gives (1, 5), with the zero x sent as a
        // single absent bit. Fix 2.5 plus -0.5 gives 2. Sending on flips it, and label is replaced
        // outright.
        packets.send(g, (-5, null, new object[] { "pos", new[] { 0f, 3f }, "fix", -5, "on", null, "label", "bc" }));
        Assert.Equal(new Vector2(1, 5), p.getVector2("pos"));
        Assert.Equal(2f, p.getFloat("fix"));
        Assert.False(p.getBoolean("on"));
        Assert.Equal("bc", p.getString("label"));

        // Despawn drops -5 in the same frame that moves n from -3 by 10 to 7.
        packets.send(g, (-5, "despawn", null), (9, null, new object[] { "n", 10 }));
        Assert.Null(g.getEntity(-5));
        Assert.Equal(7, g.getEntity(9).getInt("n"));

        packets.send(g);
        Assert.Single(g.entities);
        Assert.Equal(7, g.getEntity(9).getInt("n"));
    }

    [Fact]
    public void BitBufferReadsPartialFloatsAndPositions()
    {
        // Only the top 16 bits of -1.5f are written, and its low bits are zero, so readFloat(16)
        // rebuilds it exactly. The 19 bits read sit in 3 padded bytes, which leaves 5.
        var bb = new BitBuffer(new BinaryReader(new MemoryStream(new Bits().put(16, BitConverter.SingleToInt32Bits(-1.5f) >> 16).put(3, 5).payload())));
        Assert.Equal(-1.5f, bb.readFloat(16));
        Assert.Equal(5, bb.readInt(3));
        Assert.Equal(19, bb.position());
        Assert.Equal(5, bb.remaining());
    }

    [Fact]
    public void PacketDumpReplaysWithoutConnecting()
    {
        var packets = new Packets("Thing n:2");
        string dir = Directory.CreateTempSubdirectory().FullName, old = Directory.GetCurrentDirectory();
        Directory.CreateDirectory(Path.Combine(dir, "Resources", "PacketDumps"));
        string[] lines = new[] { packets.definitions(), packets.frame((4, "Thing", new object[] { "n", 2 })), packets.frame((4, null, new object[] { "n", 1 })) }
            .Select(b => Convert.ToHexString(b.payload())).ToArray();
        File.WriteAllText(Path.Combine(dir, "Resources", "PacketDumps", "dump.txt"), string.Join("\r\n", lines) + "\r\n");
        Networking.gi = null;
        using var output = Run.console();
        try
        {
            // The working directory is process-wide, so finally restores it even if Start throws.
            Directory.SetCurrentDirectory(dir);
            var start = new Networking().Start();
            // Replay runs entirely inside the first MoveNext, which ends the enumeration without
            // yielding.
            Assert.False(start.MoveNext());
        }
        finally
        {
            Directory.SetCurrentDirectory(old);
        }
        string text = output.ToString();
        Assert.Contains("packetCount: 3", text);
        Assert.Contains("Loaded definitions", text);
        Assert.Contains("Processing packet 2", text);
        Assert.Contains("Spawned type Thing", text);
        Assert.Contains("Updated type Thing", text);
        Assert.DoesNotContain("Would be getting servers", text);
        Assert.Null(Networking.gi);
    }

    [Fact]
    public void UnknownTypeIsReportedOnceInPieces()
    {
        Run.scene();
        var packets = new Packets("Thing n:2");
        // Twelve types with long property names make the definitions, and so the error report,
        // long enough to need several pieces.
        var filler = new Packets(Enumerable.Range(0, 12).Select(i => "Type" + i + " somewhatLongName:2").ToArray());
        // A frame with one record whose new entity names type index 77, beyond the twelve defined.
        var bad = new Bits().put(1, 1).put(16, 1).put(32, 1).put(16, 77);
        GameInstance longPlay = packets.game();
        for (int i = 0; i < 150; i++)
            packets.send(longPlay);
        using var stop = new CancellationTokenSource();
        List<byte[]> sent = Run.server(stop, filler.definitions(), bad);
        Run.until(() => { lock (sent) return sent.Any(m => m[0] == Networking.s_packetFinish); });
        var received = (List<byte[]>)typeof(GameInstance).GetField("receivedPackets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.Equal(100, received.Count);
        // The expected report is the error byte, a 4-byte count, then each kept packet after its
        // 4-byte length.
        var whole = new List<byte> { Networking.s_packetError };
        whole.AddRange(BitConverter.GetBytes(received.Count));
        foreach (byte[] packet in received)
            whole.AddRange(BitConverter.GetBytes(packet.Length).Concat(packet));
        Assert.Throws<NullReferenceException>(() => Networking.gi.nextFrame(bad.message()));
        Run.frames(5);
        stop.Cancel();

        var pieces = sent.TakeWhile(m => m[0] == Networking.s_packetAppend).ToList();
        Assert.Equal(new[] { Networking.s_packetFinish }, sent[pieces.Count]);
        Assert.Single(sent, m => m[0] == Networking.s_packetFinish);
        // Each append piece is the marker byte, a length byte, then that many bytes, and all but
        // the last carry exactly 100.
        Assert.All(pieces, m => Assert.Equal(m[1] + 2, m.Length));
        Assert.All(pieces.SkipLast(1), m => Assert.Equal(100, m[1]));
        Assert.Equal(whole, pieces.SelectMany(m => m.Skip(2)));
    }

    [Fact]
    public void DefaultRulesMoveInTheirOrder()
    {
        string[] names = { "acceleration", "drag", "velocity", "position", "targetPosition", "moveSpeed", "mapRadius", "mapRadiusDecay" };
        byte[] types = { 7, 3, 7, 7, 7, 3, 3, 3 };
        var p = new Properties(new PropertyClassification(0, types, types.Select(Packets.bitsFor).ToArray(), names, "Mover", new object[8]));
        p.set("acceleration", new Vector2(2, 0));
        p.set("drag", 0.5f);
        p.set("velocity", new Vector2(2, 0));
        p.set("targetPosition", new Vector2(2, 10));
        p.set("moveSpeed", 3f);
        p.set("mapRadius", 50f);
        p.set("mapRadiusDecay", 1.5f);

        // With these values velocity comes back as (2, 0) and position ends at (2, 3), three
        // moveSpeed units toward the target (2, 10) in y. MapRadius drops by its decay from 50 to
        // 48.5.
        Assert.True(p.applyDefaultRules());
        Assert.Equal(new Vector2(2, 0), p.getVector2("velocity"));
        Assert.Equal(new Vector2(2, 3), p.getVector2("position"));
        Assert.Equal(48.5f, p.getFloat("mapRadius"));

        // A target closer than one moveSpeed step lands position exactly on it.
        p.set("targetPosition", new Vector2(4, 4));
        p.applyDefaultRules();
        Assert.Equal(new Vector2(4, 4), p.getVector2("position"));
        Assert.False(new Properties(new PropertyClassification(1, new byte[0], new byte[0], new string[0], "Still", new object[0])).applyDefaultRules());
    }

    [Fact]
    public void BadLengthAndPropertyCountAreRejected()
    {
        // The header claims 50 bytes of payload, but only 10 follow.
        var longHeader = new BinaryReader(new MemoryStream(BitConverter.GetBytes(50).Concat(new byte[10]).ToArray()));
        Assert.Throws<FormatException>(() => new GameInstance(longHeader));
        Assert.Throws<FormatException>(() => new GameInstance(new Bits().str("Thing").put(32, 1000).message()));
    }
}
