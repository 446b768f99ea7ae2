/*
 * Drives the scene's UI scripts frame by frame: the social link buttons, the fading window and
 * skin locks, the fire button's charge, canvas refitting, timed removal of pooled and emitting
 * objects, and the raw TCP client. xUnit makes a new instance per test, so the constructor
 * rebuilds the scene before each one. Frames default to 0.05 seconds, which sets the timings
 * below.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UITests
{
    public UITests()
    {
        Run.scene();
    }

    static Transform canvas { get { return GameObject.Find("Canvas").transform; } }

    [Fact]
    public void SocialLinksOpenRecordFadeAndUnlock()
    {
        using var output = Run.console();
        SocialLinkManager links = SocialLinkManager.instance;
        links.openRedditIntent();
        links.openDiscordIntent();
        links.openAndroidIntent();
        links.openWarInIntent();
        links.openFacebookIntent();
        foreach (string line in new[] { "OpenURL https://www.reddit.com/r/ShipWreckedSpace/", "Analytics OpenReddit", "OpenURL https://discord.gg/Eekkwj3", "Analytics OpenDiscord",
            "Analytics AndroidAppIntent", "Analytics OpenWarinSpace", "OpenURL fb://page/909195372613153", "Analytics OpenFacebook" })
            Assert.Contains(line, output.ToString());

        GameObject window = canvas.Find("MoreGames").gameObject;
        CanvasGroup fade = window.GetComponent<CanvasGroup>();
        links.toggleGameLinkWindow(window);
        Assert.True(window.activeSelf);
        Run.frames(1);
        // The window fades in over 0.15 seconds: one 0.05 frame gives an alpha of one third, and
        // three give full.
        Assert.Equal(1 / 3f, fade.alpha, 3);
        Run.frames(2);
        Assert.Equal(1, fade.alpha);
        // Toggling again fades the window out and deactivates it only on the third frame. Each
        // toggle logs ViewMoreGames once.
        links.toggleGameLinkWindow(window);
        Run.frames(2);
        Assert.True(window.activeSelf);
        Run.frames(1);
        Assert.False(window.activeSelf);
        Assert.Equal(2, output.ToString().Split("Analytics ViewMoreGames").Length - 1);

        GameObject[] locks = { canvas.Find("Skins").Find("Lock0").gameObject, canvas.Find("Skins").Find("Lock1").gameObject };
        links.unBlockskins();
        Assert.All(locks, l => Assert.False(l.activeSelf));
        // UnBlockskins hides the locks but leaves hasUnlockedWeb at 0, so the locks are shown
        // again to test sharing.
        Assert.Equal(0, PlayerPrefs.GetInt("hasUnlockedWeb", 0));
        Array.ForEach(locks, l => l.SetActive(true));

        links.facebookShareInent();
        Assert.Contains("OpenURL https://www.facebook.com/sharer/sharer.php", output.ToString());
        Assert.Contains("Analytics Shared", output.ToString());
        // Sharing unlocks after about three seconds: the locks are still shown at 59 frames (2.95
        // s), then hidden and saved at 61 (3.05 s).
        Run.frames(59);
        Assert.All(locks, l => Assert.True(l.activeSelf));
        Run.frames(2);
        Assert.Equal(1, PlayerPrefs.GetInt("hasUnlockedWeb", 0));
        Assert.All(locks, l => Assert.False(l.activeSelf));
    }

    [Fact]
    public void FireChargeBuildsUpAndAPressRestartsIt()
    {
        Image radial = canvas.Find("FireButton").Find("Radial").GetComponent<Image>();
        GameObject fireText = canvas.Find("FireButton").Find("FireText").gameObject;
        MobileFireButton.instance.onPress();
        Run.frames(1);
        // One 0.05 frame drops the fill to 0.95, so the charge runs one second and is empty after
        // 20 frames. Meanwhile the button stays grey and its text hidden.
        Assert.Equal(0.95f, radial.fillAmount, 3);
        Assert.Equal(Color.grey, canvas.Find("FireButton").GetComponent<Image>().color);
        Assert.False(fireText.activeSelf);

        Run.frames(19);
        Assert.Equal(0, radial.fillAmount, 3);
        Assert.Equal(Color.white, canvas.Find("FireButton").GetComponent<Image>().color);
        Assert.True(fireText.activeSelf);
    }

    [Fact]
    public void AScreenChangeRefitsTheUIOnce()
    {
        Screen.width = 960;
        Screen.height = 1080;
        Run.frames(1);
        // A 960 by 1080 screen gives half scale. A scale set by hand then survives the next frame
        // because the screen size did not change.
        Assert.Equal(new Vector3(0.5f, 0.5f, 1), canvas.localScale);
        canvas.localScale = new Vector3(2, 2, 1);
        Run.frames(1);
        Assert.Equal(new Vector3(2, 2, 1), canvas.localScale);
    }

    [Fact]
    public void RemovalAfterTimeReturnsPooledObjectsAndStopsEmitters()
    {
        GameObject splash = GamePrefabBatcher.GetInstance(Consts.instance.SplashParticle, Consts.instance.Entities.transform);
        splash.AddComponent<RemoveAfterTime>().killTime = 0.5f;
        // With a killTime of 0.5, the splash is still active after 0.45 seconds and gone after
        // 0.6, with the component removed.
        Run.frames(9);
        Assert.True(splash.activeSelf);
        Run.frames(3);
        Assert.False(splash.activeSelf);
        Assert.Null(splash.GetComponent<RemoveAfterTime>());
        // The batcher hands back the same object, so removal returned it to the pool rather than
        // destroying it.
        Assert.Same(splash, GamePrefabBatcher.GetInstance(Consts.instance.SplashParticle, Consts.instance.Entities.transform));

        GameObject smoke = new GameObject("Smoke");
        GameObject inner = new GameObject("Inner");
        inner.transform.SetParent(smoke.transform);
        ParticleSystem[] emitters = { smoke.AddComponent<ParticleSystem>(), inner.AddComponent<ParticleSystem>() };
        // An empty definitions message gives a bare GameInstance just to call the method. Emission
        // stops at once on the root and its child, and the object is gone by 1.1 seconds.
        new GameInstance(new Bits().message()).removeEmittingEntityAfterTime(smoke, 1);
        Assert.All(emitters, e => Assert.False(e.emission.enabled));
        Run.frames(22);
        Assert.Null(GameObject.Find("Smoke"));
    }

    [Fact]
    public void TcpClientSendsRawBytesOrFailsToConnect()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var client = new TcpClientWrapper("127.0.0.1", port);
        client.Connect();
        using (TcpClient accepted = listener.AcceptTcpClient())
        {
            client.Send(new byte[] { 1, 2, 3 });
            var buffer = new byte[3];
            Assert.Equal(3, accepted.GetStream().ReadAtLeast(buffer, 3));
            Assert.Equal(new byte[] { 1, 2, 3 }, buffer);
        }
        Assert.True(client.Connected());
        client.Close();
        listener.Stop();

        // A port just released by freePort has no listener, so Connect throws a plain Exception
        // with this message.
        var refused = new TcpClientWrapper("127.0.0.1", Run.freePort());
        Assert.Equal("Failed to connect.", Assert.Throws<Exception>(() => refused.Connect()).Message);
    }
}
