using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class ConnectionTests
{
    /// <summary>
    /// Builds an expected message. It starts with the command byte. Each float adds its four
    /// BitConverter bytes in the machine's byte order. Each string adds one byte holding s.Length
    /// and then its UTF-8 bytes. Any other value is unboxed as a byte, so it must be passed as
    /// (byte), not as an int. For example, bytes(s_upgrade, (byte)2) gives the two bytes s_upgrade
    /// and 2.
    /// </summary>
    static byte[] bytes(byte command, params object[] values)
    {
        var b = new List<byte> { command };
        foreach (object v in values)
            b.AddRange(v is float f ? BitConverter.GetBytes(f) : v is string s ? new[] { (byte)s.Length }.Concat(System.Text.Encoding.UTF8.GetBytes(s)) : new[] { (byte)v });
        return b.ToArray();
    }

    // Connects Master's Networking to the server stand-in, which sends the player's ship.
    static List<byte[]> connect(CancellationTokenSource stop)
    {
        var packets = new Packets(Packets.GameTypes);
        var sent = Run.server(stop, packets.definitions(),
            packets.frame((1, "Ship", new object[] { "position", new[] { 3f, 4f }, "name", "Ann" }), (-1, "PlayerState", new object[] { "playing", null, "myID", 1 })));
        Run.until(() => Networking.gi != null && Networking.gi.myID == 1);
        return sent;
    }

    /// <summary>
    /// Position updates are skipped because they keep arriving while the test waits. count is
    /// 1-based, so next(sent, 1) is the first other message. The list is read under a lock on every
    /// access.
    /// </summary>
    static byte[] next(List<byte[]> sent, int count)
    {
        Run.until(() => { lock (sent) return sent.Count(m => m[0] != Networking.s_positionUpdate) >= count; });
        lock (sent) return sent.Where(m => m[0] != Networking.s_positionUpdate).ElementAt(count - 1);
    }

    [Fact]
    public void MasterConnectsAndCommandsReachTheServer()
    {
        Run.scene();
        using var stop = new CancellationTokenSource();
        PlayerController.instance.velocity = 2.5f;
        List<byte[]> sent = connect(stop);
        Assert.Equal("Play", Consts.instance.playText.text);
        Run.until(() => { lock (sent) return sent.Count > 0; });
        // The first message is a position update carrying the ship's 3 and 4 from the server
        // frame, then 0, then the velocity set before connecting.
        Assert.Equal(bytes(Networking.s_positionUpdate, 3f, 4f, 0f, 2.5f), sent[0]);

        // Marks the tutorial as seen, so onPlayClick sends the reset at once instead of opening
        // the tutorial panel.
        PlayerPrefs.SetInt("Tutorial", 1);
        Pregame.instance.nameField.text = "Ann";
        Pregame.instance.onPlayClick();
        Assert.Equal(bytes(Networking.s_reset, "Ann"), next(sent, 1));
        Run.frames(30);
        MobileFireButton.instance.onPress();
        Assert.Equal(bytes(Networking.s_tryFire, 1f), next(sent, 2));
        SkinManager.instance.selectSkin(3);
        Assert.Equal(bytes(Networking.s_selectSkin, (byte)3), next(sent, 3));
        Networking.upgrade(2);
        Assert.Equal(bytes(Networking.s_upgrade, (byte)2), next(sent, 4));
        stop.Cancel();
    }

    [Fact]
    public void RetriesWhileNoServerListens()
    {
        using var output = Run.console();
        Run.scene();
        // Split yields one more piece than there are matches, so a length above 3 means the
        // reconnect line was printed at least three times.
        Run.until(() => output.ToString().Split("Attempting reconnect").Length > 3);
        Assert.Equal("Connecting...", Consts.instance.playText.text);
        Assert.Null(Networking.gi);
    }

    [Fact]
    public void TutorialShowsOnTheFirstPlayOnly()
    {
        Run.scene();
        using var stop = new CancellationTokenSource();
        List<byte[]> sent = connect(stop);
        GameObject panel = GameObject.Find("Canvas").transform.Find("Tutorial").gameObject;
        Pregame.instance.nameField.text = "Bo";

        Pregame.instance.onPlayClick();
        Assert.True(panel.activeSelf);
        Run.frames(5);
        // While the tutorial panel is open, no reset has been sent.
        Assert.DoesNotContain(sent.ToList(), m => m[0] == Networking.s_reset);
        TutorialManager.instance.onTutorialClick();
        Assert.False(panel.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("Tutorial", 0));
        Assert.Equal(bytes(Networking.s_reset, "Bo"), next(sent, 1));

        // The tutorial pref is now 1, so a second play keeps the panel hidden and sends the reset
        // directly.
        Pregame.instance.onPlayClick();
        Assert.False(panel.activeSelf);
        Assert.Equal(bytes(Networking.s_reset, "Bo"), next(sent, 2));
        stop.Cancel();
    }
}
