/*
 * Drives a GameInstance with packets built by Packets and checks the scene objects and LocalState
 * that result. Each tuple passed to send is an entity id, a type name and alternating field names
 * and values. The type name is null for an update to an existing id and "despawn" to remove it;
 * negative ids carry the player state, leaderboard and game state. The tests read the results
 * through the stub engine: children by name, TextMesh and UI text, particle counts and the console
 * output. Time advances only through Run.frames.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class EntityTests
{
    Packets packets = new Packets(Packets.GameTypes);
    GameInstance g;

    /// <summary>
    /// xUnit makes a new instance for every test, so each test starts from a fresh scene and a
    /// fresh GameInstance.
    /// </summary>
    public EntityTests()
    {
        Run.scene();
        g = packets.game();
    }

    static string text(GameObject go, string child) { return go.transform.Find(child).GetComponent<TextMesh>().text; }
    /// <summary>
    /// The stub only ever adds to particleCount, so this is the total the ship's debris system has
    /// emitted.
    /// </summary>
    static int emitted(GameObject ship) { return ship.transform.Find("Debris").GetComponent<ParticleSystem>().particleCount; }
    /// <summary>
    /// Counts only active direct children of Entities, because objects that were spawned before
    /// stay there inactive.
    /// </summary>
    static GameObject[] active(string name) { return Consts.instance.Entities.transform.Cast<Transform>().Select(t => t.gameObject).Where(o => o.activeSelf && o.name == name).ToArray(); }

    [Fact]
    public void ShipsShowTheirStateAndThePlayerGetsTheCamera()
    {
        packets.send(g, (-1, "PlayerState", new object[] { "playing", null, "myID", 1 }),
            (1, "Ship", new object[] { "position", new[] { 10f, 5f }, "name", "Sailor", "skin", 2, "cannonLevel", 2, "score", 100, "damageBufferInternal", 30f, "damageBufferMax", 120f, "size", 1.5f, "sailLevel", 1, "crewLevel", 2, "hullLevel", 3, "viewRadius", 30f, "reloadSpeed", 4 }),
            (2, "BotShip", new object[] { "position", new[] { 20f, 8f }, "angle", 1f, "name", "Bot", "skin", 1, "cannonLevel", 3, "ranking", 1, "damageBufferMax", 100f, "size", 1f }));
        GameObject me = g.getGO(1), bot = g.getGO(2);

        Assert.Same(me.transform, Consts.instance.masterCamera.transform.parent);
        // The camera is parented to the ship at 10,5 and held 10 back on z, so its world position
        // is 10, 5, -10.
        Assert.Equal(new Vector3(10, 5, -10), Consts.instance.masterCamera.transform.position);
        Assert.Equal(("Sailor", 2, 2, 1, 2, 3, 30f, 4), (LocalState.name, LocalState.skinID, LocalState.cannonLevel, LocalState.sailLevel, LocalState.crewLevel, LocalState.hullLevel, LocalState.viewRadius, LocalState.reloadSpeed));
        // The name is cut to its first five letters plus "..", followed by the score in
        // parentheses and the rank in red.
        Assert.Equal("Sailo..(100)  | <color=red>#1</color>", Consts.instance.leaderboard.transform.Find("me").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("Skin2", me.transform.Find("Ship").GetComponent<SpriteRenderer>().sprite.name);
        // Matches damageBufferInternal over damageBufferMax, 30 / 120.
        Assert.Equal(0.25f, me.transform.Find("Health").localScale.x);
        // The ship sprite takes size 1.5 on x and y and keeps 1 on z.
        Assert.Equal(new Vector3(1.5f, 1.5f, 1), me.transform.Find("Ship").localScale);
        Assert.Equal(10, emitted(me));

        Assert.Equal(("Bot", "#2"), (text(bot, "Name"), text(bot, "Rank")));
        // Three cannons are active, matching cannonLevel 3.
        Assert.Equal(3, bot.transform.Find("Ship").Find("Cannons").Cast<Transform>().Count(c => c.gameObject.activeSelf));
        Assert.Equal(0, emitted(bot));

        // Position and angle in updates are added to the current values. This update moves the bot
        // from x 20 toward 22 and its angle from 1 to 1.5; isColliding triggers the debris
        // emission.
        packets.send(g, (2, null, new object[] { "position", new[] { 2f, 0f }, "angle", 0.5f, "isColliding", null }));
        Assert.Equal(10, emitted(bot));
        // The first update lands at once at 20 + 2 = 22.
        Assert.Equal(22, bot.transform.position.x);
        packets.send(g, (2, null, new object[] { "position", new[] { 2f, 0f }, "angle", 0.5f }));
        Run.frames(1);
        // The second +2 is eased in over frames: partway after one frame, and at 24 after forty.
        Assert.InRange(bot.transform.position.x, 22.5f, 23.5f);
        Run.frames(40);
        Assert.Equal(24, bot.transform.position.x, 2);
        // The angle is now 1 + 0.5 + 0.5 = 2 radians, read back in degrees.
        Assert.Equal(2 * Mathf.Rad2Deg, bot.transform.Find("Ship").eulerAngles.z, 2);
        Assert.Equal(new Vector3(10, 5, 0), me.transform.position);

        // A Ball has no object, so its update is skipped with no error.
        var balls = new Packets("Ball position:7");
        GameInstance ballGame = balls.game();
        var errors = new System.IO.StringWriter();
        System.IO.TextWriter old = System.Console.Error;
        // Debug.LogError writes to Console.Error, so the errors are captured here and the writer
        // is restored afterwards.
        System.Console.SetError(errors);
        balls.send(ballGame, (3, "Ball", new object[] { "position", new[] { 1f, 1f } }));
        balls.send(ballGame, (3, null, new object[] { "position", new[] { 1f, 1f } }));
        System.Console.SetError(old);
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void PlayerStateTogglesMenuCollisionsAndPickupSound()
    {
        using var output = Run.console();
        // Without the playing flag, the menu stays up, the ship's collider stays off and no pickup
        // sound is played.
        packets.send(g, (1, "Ship", new object[] { "name", "Me" }), (-1, "PlayerState", new object[] { "myID", 1 }));
        Collider2D collider = g.getGO(1).GetComponent<Collider2D>();
        Assert.True(Pregame.instance.gameObject.activeSelf);
        Assert.False(collider.enabled);
        Assert.DoesNotContain("Pickup", output.ToString());

        // The playing flag hides the menu and enables the collider. Gold 5 plays a pickup sound,
        // which the stub logs as a line starting with Sound.
        packets.send(g, (-1, null, new object[] { "playing", null, "gold", 5 }));
        Assert.False(Pregame.instance.gameObject.activeSelf);
        Assert.True(collider.enabled);
        Assert.Contains("Sound Pickup0", output.ToString());
        Assert.Equal(5, LocalState.gold);
    }

    [Fact]
    public void FoodShowsItsValueAndFadesUntilReady()
    {
        packets.send(g, (3, "Food", new object[] { "position", new[] { 4f, 2f }, "value", 5, "timeBeforeReady", 0.5f }));
        GameObject food = g.getGO(3);
        // Food is placed at its x,y with z 1.
        Assert.Equal(new Vector3(4, 2, 1), food.transform.position);
        Assert.Equal("5", text(food, "Amount"));
        Assert.False(food.transform.Find("Amount").gameObject.activeSelf);
        Assert.Equal(0.36f, food.transform.Find("Tiles").GetChild(0).GetComponent<SpriteRenderer>().color.a, 4);
        SpriteRenderer people = food.transform.Find("People").GetComponent<SpriteRenderer>(), boat = food.transform.Find("Boat").GetComponent<SpriteRenderer>();
        Assert.Equal(boat.color, people.color);

        // A second timeBeforeReady of 0.5 makes the food ready: the amount shows, and the people
        // and boat turn white.
        packets.send(g, (3, null, new object[] { "timeBeforeReady", 0.5f }));
        Assert.True(food.transform.Find("Amount").gameObject.activeSelf);
        Assert.Equal((Color.white, Color.white), (people.color, boat.color));
    }

    [Fact]
    public void CannonBallFlashesFadesAndSplashesOnce()
    {
        using var output = Run.console();
        packets.send(g, (2, "BotShip", new object[] { "position", new[] { 4f, 4f } }),
            (7, "CannonBall", new object[] { "position", new[] { 5f, 5f }, "height", 10, "scale", 0.5f, "ownerID", 2, "direction", 1f }));
        GameObject ball = g.getGO(7);
        Transform flash = g.getGO(2).transform.Find("OFire(Clone)");
        Assert.Equal(new Vector3(5, 5, 1), ball.transform.position);
        Assert.Equal(new Vector3(0.5f, 0.5f, 1), ball.transform.localScale);
        Assert.Contains("Sound Cannon0", output.ToString());
        Assert.Equal(Mathf.Rad2Deg, flash.eulerAngles.z, 3);

        packets.send(g, (7, null, new object[] { "height", -20 }));
        // Two falls below zero still give a single splash and a single splash sound.
        packets.send(g, (7, null, new object[] { "height", -5 }));
        Assert.Single(active("Splash(Clone)"));
        Assert.Single(output.ToString().Split('\n'), l => l.StartsWith("Sound Splash"));
        // Colors here use a 0 to 255 scale, so the ball has faded below full alpha.
        Assert.True(ball.GetComponent<SpriteRenderer>().color.a < 255);
        Run.frames(21);
        Assert.False(flash.gameObject.activeSelf);
        Run.frames(25);
        Assert.Empty(active("Splash(Clone)"));
    }

    [Fact]
    public void KrakenFollowsItsAttackAndABarrelExplodes()
    {
        using var output = Run.console();
        packets.send(g, (4, "Kracken", new object[] { "position", new[] { 1f, 1f } }), (5, "ExplosiveBarrel", new object[] { "position", new[] { 6f, 3f } }));
        Transform tentacles = g.getGO(4).transform.Find("Tentacles");
        Assert.False(tentacles.gameObject.activeSelf);
        Assert.Empty(active("Explosion(Clone)"));

        // The isAttacking flag shows the tentacles. Destroying the barrel spawns an explosion at
        // the barrel's x,y with z 1, along with its sound.
        packets.send(g, (4, null, new object[] { "isAttacking", null }), (5, null, new object[] { "destroyed", null }));
        Assert.True(tentacles.gameObject.activeSelf);
        Assert.Equal(new Vector3(6, 3, 1), active("Explosion(Clone)").Single().transform.position);
        Assert.Contains("Sound Explosion0", output.ToString());

        // Sending isAttacking again turns the attack off, and the tentacles hide a few frames
        // later.
        packets.send(g, (4, null, new object[] { "isAttacking", null }));
        Assert.False(g.getGO(4).GetComponent<KrakenController>().isAttacking);
        Run.frames(11);
        Assert.False(tentacles.gameObject.activeSelf);
    }

    [Fact]
    public void IslandsBuildTheirLayersAndReusedLayersHoldOnlyTheirOwnTiles()
    {
        Transform islands = TileSetter.instance.tileLayerParent;
        byte[][] walled = Enumerable.Range(0, 5).Select(x => new byte[] { 1, 2, 2, 2, 1 }).ToArray();
        // Builds three named layers for id 9 from a 5 by 5 byte grid; the asserts read back the
        // wall tile count and one tile name.
        TileSetter.instance.buildLandAt(9, new Vector2(0, 0), walled);
        Assert.Equal(new[] { "OuterWaterLayer_9", "LandLayer_9", "WallsLayer_9" }, islands.Cast<Transform>().Select(t => t.name));
        Tilemap walls = islands.Find("WallsLayer_9").GetComponent<Tilemap>();
        Assert.Equal(4, walls.tileCount);
        Assert.Equal("Wall5", walls.GetTile(new Vector3Int(0, 1, 0)).name);
        // The layers are deactivated rather than removed, so they stay children of the layer
        // parent.
        TileSetter.instance.destroyTileSet(9);
        Assert.All(islands.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));

        // An island of size 4 with 16 land flags fills 16 land tiles and 32 outer-water tiles. Its
        // land layer sits at the origin even though the island's position is 2,2.
        packets.send(g, (6, "Island", new object[] { "position", new[] { 2f, 2f }, "size", 4, "tiles", Enumerable.Repeat(true, 16).ToArray() }));
        Tilemap land = islands.Find("LandLayer_6").GetComponent<Tilemap>();
        Assert.Equal(new Vector3(0, 0, 0), land.transform.position);
        Assert.Equal(16, land.tileCount);
        Assert.Equal(32, islands.Find("OuterWaterLayer_6").GetComponent<Tilemap>().tileCount);
        Assert.False(islands.Find("WallsLayer_9").gameObject.activeSelf);

        packets.send(g, (6, "despawn", null));
        Assert.False(land.gameObject.activeSelf);
        // After the despawn, building id 10 gives a walls layer holding exactly its own 4 tiles,
        // with none left over from earlier builds.
        TileSetter.instance.buildLandAt(10, new Vector2(0, 0), walled.Select(x => new byte[] { 1, 3, 3, 3, 1 }).ToArray());
        Assert.Equal(4, islands.Find("WallsLayer_10").GetComponent<Tilemap>().tileCount);
    }

    [Fact]
    public void LeaderboardSlotsAndTheMapBoundary()
    {
        packets.send(g, (-2, "Leaderboard", new object[] { "name0", "Ann", "value0", 100, "name1", "Bottle", "value1", 90 }), (-3, "GameState", new object[] { "radius", 200f }));
        Transform board = Consts.instance.leaderboard.transform;
        // Slot 0 shows the leader with a red rank. "Bottle" is cut to "Bottl.." and gets no rank
        // tag.
        Assert.Equal("Ann (100) | <color=red>#1</color>", board.Find("0").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("Bottl.. (90)", board.Find("1").GetComponent<UnityEngine.UI.Text>().text);
        // Slots with no data, up to slot 9, show an empty name and 0.
        Assert.Equal(" (0)", board.Find("9").GetComponent<UnityEngine.UI.Text>().text);

        Transform boundary = GameObject.Find("MapBoundary").transform;
        Run.frames(1);
        // The boundary scales toward the radius over frames: partway after one frame and 200 after
        // two hundred.
        Assert.InRange(boundary.localScale.x, 2f, 199f);
        Run.frames(200);
        Assert.Equal(200f, boundary.localScale.x, 1);
        Assert.Equal(200f, LocalState.maxDistance);
    }

    [Fact]
    public void DespawnReturnsToThePoolAndAReusedObjectStartsClean()
    {
        // Dirties each object's state before it despawns, so the later spawns can check that
        // reused objects are reset.
        packets.send(g, (2, "BotShip", new object[] { "name", "Old", "damageBufferInternal", 5f, "isColliding", null }),
            (7, "CannonBall", new object[] { "height", -10 }),
            (3, "Food", new object[] { "value", 4 }));
        GameObject ship = g.getGO(2), ball = g.getGO(7), food = g.getGO(3);
        Run.frames(1);
        packets.send(g, (2, "despawn", null), (7, "despawn", null), (3, "despawn", null));
        Assert.False(ship.activeSelf || ball.activeSelf || food.activeSelf);
        // A despawned id no longer resolves to an object.
        Assert.Null(g.getGO(2));

        packets.send(g, (12, "BotShip", new object[] { "name", "New", "position", new[] { 1f, 1f } }),
            (17, "CannonBall", new object[] { "position", new[] { 3f, 3f }, "height", 5 }),
            (13, "Food", new object[] { "value", 9, "timeBeforeReady", 1f }));
        // A new id of the same type gets the pooled object back, with its name, debris count,
        // damage buffer and collision flag reset.
        Assert.Same(ship, g.getGO(12));
        Assert.Equal(("New", 0, 0f, false), (text(ship, "Name"), emitted(ship), ship.GetComponent<PlayerInfo>().lastDamageBuffer, ship.GetComponent<PlayerInfo>().isColliding));
        Assert.Same(ball, g.getGO(17));
        Assert.Equal(new Vector3(3, 3, 1), ball.transform.position);
        Assert.Equal(new Color(255, 255, 255, 255), ball.GetComponent<SpriteRenderer>().color);
        packets.send(g, (17, null, new object[] { "height", -10 }));
        // This count matches splashes by name, active or not: one from the first ball and one from
        // the reused ball. So a reused ball can splash again.
        Assert.Equal(2, Consts.instance.Entities.transform.Cast<Transform>().Count(t => t.name == "Splash(Clone)"));
        Assert.Same(food, g.getGO(13));
        Assert.Equal("9", text(food, "Amount"));
        Assert.True(food.transform.Find("Amount").gameObject.activeSelf);
    }
}
