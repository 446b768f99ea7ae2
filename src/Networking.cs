/*
 * Keeps a WebSocket link to the game server, turns received messages into game state, and sends
 * player commands back. Start either replays hex packet dumps from Resources through a
 * GameInstance, or launches a connect coroutine per address plus a position-sending loop. connect
 * retries until one link opens, then polls it: the first message builds gi and later ones go to
 * nextFrame, and on loss it clears state and reconnects. The static send helpers put a one-byte
 * message code first, and large payloads go out in chunks followed by a finish marker.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Networking {
	public static string MainServerURL = "game-server.example";
	public static string serversTxtPath = "servers.txt";
	public static int port = 5003;
	List<string> ips = new List<string>();
	public delegate void _ConnectedStatus(bool connected);
	public static event _ConnectedStatus ConnectedStatus;
	/// <summary>
	/// Message codes, passed as the first argument of each send so the receiver can tell message
	/// types apart.
	/// </summary>
	public static byte s_init = 0;
	public static byte s_reset = 1;
	public static byte s_positionUpdate = 3;
	public static byte s_tryFire = 4;
	public static byte s_upgrade = 5;
	public static byte s_selectSkin = 6;

	public static byte s_packetError = 7;
	public static byte s_packetAppend = 8;
	public static byte s_packetFinish = 9;

	WebSocket w;
	public static Networking instance;
	bool oldConnected;
	bool usingSecure;
	bool connected = false;
	public static GameInstance gi;
	public static int myID = -1;


	/// <summary>
	/// Chunk size for sendPrefixLengthInPieces; it must stay at most 255 because each chunk's
	/// length is cast to a byte.
	/// </summary>
	private int maxByteSendCount = 100;

	public bool canSend()
	{
		if(w == null)
		{
			return false;
		}
		return w.isConnected;
	}

	static void print(string s)
	{
		Debug.Log(s);
	}

	public IEnumerator Start ()
	{
		instance = this;
		UnityEngine.Object[] packetDumps = Resources.LoadAll("PacketDumps", typeof(TextAsset));
		foreach(TextAsset ta in packetDumps)
		{
			Debug.Log("reading " + ta.name);
			// An odd-length line loses its last character so that every line holds whole hex
			// pairs; empty lines are dropped.
			List<string> eachLine = ta.text
				.Split("\n".ToCharArray())
				.Select(s => {if(s.Length % 2 == 1) return s.Substring(0, s.Length-1); else return s;})
				.Where(s => s.Length > 0)
				.ToList();
			
			List<byte[]> packets = eachLine
				.Select(NetworkingUtility.StringToByteArray)
				.ToList();

			Debug.Log("packetCount: " + packets.Count);
			// The first packet must hold the initial definitions, and an empty dump makes
			// packets[0] throw; the rest are replayed in order through debugBroken.
			GameInstance g = new GameInstance(new BitBuffer(new BinaryReader(new MemoryStream(packets[0]))));
			Debug.Log("Loaded definitions");
			for(int i = 1; i < packets.Count; i++)
			{
				Debug.Log("Processing packet " + i);
				g.debugBroken(new BitBuffer(new BinaryReader(new MemoryStream(packets[i]))));
			}
		}

		// Finding any dump means replay mode, so no server connection is made.
		if(packetDumps.Length > 0) {
			yield break;
		}
		print("Would be getting servers here");

		ips.Add("ws://" + Master.URLOverride + ":" + port);

		ips.Reverse();
		foreach(string s in ips) {
			if(usingSecure == s.StartsWith("wss://")) {
				Master.instance.StartCoroutine(connect(s));
			}
		}
		Master.instance.StartCoroutine(positionSender());

		yield return 0;
	}

	IEnumerator positionSender()
	{
		while(true) {
			yield return new WaitForSeconds(.2f);
			// Positions are sent every 0.2 seconds, but only once a game state exists and the
			// local player's object is found.
			if(gi == null){
				continue;
			}
			GameObject myObj = gi.getGO(gi.myID);
			if(myObj != null) {
				gameSendPosition(myObj.transform.position.x, myObj.transform.position.y, myObj.transform.Find("Ship").eulerAngles.z*Mathf.Deg2Rad, PlayerController.instance.velocity);
			}
		}
	}
	IEnumerator connect(string url) {
		// Several connect coroutines may race; the connected flag lets the first one to open a
		// link win.
		if(connected) yield break;

		WebSocket conn = new WebSocket(new Uri(url));
		print ("Attempting connection to game server on " + url);

		if(w != null || connected) {
			conn.Close ();
			yield return new WaitForSeconds (0.02f);
		}
		conn = new WebSocket (new Uri (url));
		yield return Master.instance.StartCoroutine(conn.Connect ());
		bool valid = true;

		// A failed attempt starts a fresh connect coroutine for the same address after 0.02
		// seconds, so retries continue until some link opens.
		if (!conn.isConnected) {
			yield return new WaitForSeconds (0.02f);
			valid = false;
			Consts.instance.playText.text = "Connecting...";
			print ("Attempting reconnect...");
			if(!connected) {
				Master.instance.StartCoroutine(connect(url));
			}
			yield break;
		}

		// Another address connected while this attempt was pending, so this link is closed.
		if(connected) {
			//already connected
			print("Too late for " + url);
			conn.Close ();
			yield break;
		}

		Consts.instance.playText.text = "Play";
		print ("Connected to " + url);
		w = conn;
		connected = true;
		// Clearing gi makes the first message on the new link parse as a full initial state rather
		// than a frame.
		gi = null;
		
		while(valid)
		{
			
			if (!w.isConnected) {
				print ("ws error!");
				valid = false;
				connected = false;
				oldConnected = false;
				if(ConnectedStatus != null) {
					ConnectedStatus(false);
				}
				Master.instance.StartCoroutine(connect(url));
				yield break;
			}

			// Because oldConnected is reset on a drop, this fires ConnectedStatus(true) once for
			// each new link.
			if(w.isConnected != oldConnected && ConnectedStatus != null) {
				//fire ConnectedStatus with true
				ConnectedStatus(w.isConnected);
			}
			oldConnected = w.isConnected;

			byte[] reply = w.Recv();
			// Only an empty receive yields, so queued messages are drained within a single frame.
			if (reply == null) {
				yield return new WaitForSeconds(.03f);
			} else {
				using (var stream = new MemoryStream(reply))
				using (var reader = new BinaryReader(stream)) {
					if (gi == null) {
						gi = new GameInstance (reader);
					} else {
						gi.nextFrame (reader);
					}
				}
			}
		}

		w.Close ();
		Master.instance.StartCoroutine (connect (url));
	}


	public static void send(params object[] args)
	{
		// this is done so that the UI code for buyable items can aggressively assume that networking exists
		if(instance != null && instance.w != null)
		{
			instance.w.Send(NetworkingUtility.bytesFromParams(args));
		}
	}

	public static void sendPrefixLengthInPieces(params object[] args)
	{
		print("sendPrefixLengthInPieces");
		if(instance == null || instance.w == null) {
			return;
		}

		List<byte> a = NetworkingUtility.bytesFromParamsPrefixLength(args).ToList();
		print("Attempting to send " + a.Count + " bytes");
		int totalBytes = a.Count;
		// For example, 250 bytes with a limit of 100 go out as appends of 100, 100 and 50, then
		// one finish message.
		for(int i = 0; i < totalBytes; i+=instance.maxByteSendCount) {
			if(totalBytes - i <= instance.maxByteSendCount) {
				Debug.Log("Sending " + (totalBytes - i));
				instance.w.Send(NetworkingUtility.bytesFromParams(new object[]{s_packetAppend, (byte)(totalBytes - i), a.GetRange(i, totalBytes-i).ToArray()}));
			} else {
				Debug.Log("Sending " + instance.maxByteSendCount);
				instance.w.Send(NetworkingUtility.bytesFromParams(new object[]{s_packetAppend, (byte)instance.maxByteSendCount, a.GetRange(i, instance.maxByteSendCount).ToArray()}));
			}
		}
		instance.w.Send(NetworkingUtility.bytesFromParams(new object[]{s_packetFinish}));
	}

	public static void gameSendPosition(float x, float y, float angle, float velocity)
	{
		send(s_positionUpdate, x, y, angle, velocity);
	}
	public static void selectSkin(int ID)
	{
		send(s_selectSkin, (byte)ID);//containers with indecies
	}

	public static void enterGame(string name)
	{
		send(s_reset, name);
	}
	public static void upgrade(int section)
	{
		send(s_upgrade, (byte)section);//index of container
	}
	public static void tryFire(float power)
	{
		send(s_tryFire, power);
	}

	public static void reportPacketError(List<byte[]> packets)
	{
		sendPrefixLengthInPieces(s_packetError, packets);
	}
}
