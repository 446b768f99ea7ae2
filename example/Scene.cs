/*
 * Builds every scene object and prefab the game scripts look up, then lists the live scene as
 * text. Build calls Engine.Reset first, then creates GameObjects through make and add, keeps
 * prefabs inactive, fills the fields of Consts, ConstsSounds, TileSetter and the UI scripts, and
 * adds Master last. Asset lists are named objects with no content. Print walks Engine.roots
 * depth-first and writes each active object as an indented line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: builds the scene objects and prefabs the scripts look up, with their
/// serialized fields set as the engine would set them; art is blank placeholders.
/// </summary>
public static class Scene
{
    public static void Build()
    {
        Engine.Reset();
        Consts consts = add<Consts>(make("Consts"));
        consts.Entities = make("Entities");
        consts.masterCamera = make("Main Camera");
        consts.playText = add<Text>(make("PlayText"));
        consts.playText.text = "Play";
        consts.leaderboard = make("Leaderboard");
        // Gives the leaderboard eleven Text children, named "0" to "9" (Range(0, 10) stops at 9)
        // and then "me".
        foreach (string line in Enumerable.Range(0, 10).Select(i => i.ToString()).Append("me"))
            add<Text>(make(line, consts.leaderboard));

        consts.Player = prefab("Player");
        // Six sprites named Skin0 to Skin5, so PlayerInfo.setSkin throws IndexOutOfRangeException
        // for any skin id outside 0 to 5.
        add<PlayerInfo>(consts.Player).skins = assets<Sprite>("Skin", 6).ToArray();
        add<entitySmoothingScript>(consts.Player);
        add<Collider2D>(consts.Player);
        GameObject ship = make("Ship", consts.Player);
        add<entitySmoothingScript>(ship);
        add<SpriteRenderer>(ship);
        // Four cannons, Cannon0 to Cannon3; PlayerInfo.setCannonAmount shows the first amount of
        // them, so any amount above 4 shows all four.
        GameObject cannons = make("Cannons", ship);
        for (int i = 0; i < 4; i++)
            make("Cannon" + i, cannons);
        // PlayerInfo finds Ship, Name, Rank, Health and Debris by these exact names with
        // transform.Find, which gives null when a name does not match.
        add<TextMesh>(make("Name", consts.Player));
        add<TextMesh>(make("Rank", consts.Player));
        add<SpriteRenderer>(make("Health", consts.Player));
        add<ParticleSystem>(make("Debris", consts.Player));

        consts.FloatingObject = prefab("FloatingObject");
        foreach (string part in new[] { "Pole", "Cannon", "People", "Boat" })
            add<SpriteRenderer>(make(part, consts.FloatingObject));
        GameObject amount = make("Amount", consts.FloatingObject);
        add<TextMesh>(amount);
        add<MeshRenderer>(amount);
        GameObject floatingTiles = make("Tiles", consts.FloatingObject);
        for (int i = 0; i < 4; i++)
            add<SpriteRenderer>(make("Tile" + i, floatingTiles));
        add<FloatingObject>(consts.FloatingObject);

        consts.KrackenUnderWater = prefab("KrackenUnderWater");
        add<KrakenController>(consts.KrackenUnderWater);
        add<entitySmoothingScript>(consts.KrackenUnderWater);
        add<entitySmoothingScript>(make("KrackenShadow", consts.KrackenUnderWater));
        // Tentacles starts hidden; KrakenController.startAttack shows it by name.
        make("Tentacles", consts.KrackenUnderWater).SetActive(false);

        consts.ExplosiveBarrel = prefab("ExplosiveBarrel");
        add<SpriteRenderer>(consts.ExplosiveBarrel);

        consts.CannonBall = prefab("CannonBall");
        add<SpriteRenderer>(consts.CannonBall);
        add<entitySmoothingScript>(consts.CannonBall);
        add<TrailRenderer>(make("Trail", consts.CannonBall));
        add<Bullet>(consts.CannonBall);

        consts.CannonFireParticle = particles("OFire");
        consts.ExplosionPartcicle = particles("Explosion");
        consts.SplashParticle = particles("Splash");
        consts.FrameworkPlaceholder = prefab("Placeholder");
        add<SpriteRenderer>(consts.FrameworkPlaceholder);

        ConstsSounds sounds = add<ConstsSounds>(make("ConstsSounds"));
        // Three clips; getRandomSplashSound uses Random.Range(0, 3), whose int form excludes the
        // maximum, so it picks index 0, 1 or 2.
        sounds.splashSounds = assets<AudioClip>("Splash", 3).ToArray();
        // Each of these lists holds a single clip, taken here as element 0.
        sounds.pickupSound = assets<AudioClip>("Pickup", 1)[0];
        sounds.explosionSound = assets<AudioClip>("Explosion", 1)[0];
        sounds.cannonSound = assets<AudioClip>("Cannon", 1)[0];

        add<ScaleSmoother>(make("MapBoundary"));

        TileSetter tileSetter = add<TileSetter>(make("TileSetter"));
        tileSetter.tileLayerParent = make("Islands").transform;
        tileSetter.tileLayerPrefab = prefab("TileLayer");
        add<Tilemap>(tileSetter.tileLayerPrefab);
        add<TilemapRenderer>(tileSetter.tileLayerPrefab);
        // Each list's clips are named by prefix and index, for example Sand0 to Sand12 for the 13
        // sand tiles.
        tileSetter.lightWater = assets<TileBase>("LightWater", 9);
        tileSetter.invertedCornersWater = assets<TileBase>("InvertedCornerWater", 4);
        tileSetter.sand = assets<TileBase>("Sand", 13);
        tileSetter.invertedCornersSand = assets<TileBase>("InvertedCornerSand", 4);
        tileSetter.middleSandOptions = assets<TileBase>("MiddleSand", 2);
        tileSetter.land = assets<TileBase>("Land", 13);
        tileSetter.invertedCornersLand = assets<TileBase>("InvertedCornerLand", 4);
        tileSetter.middleLandOptions = assets<TileBase>("MiddleLand", 2);
        tileSetter.wallOptions = assets<TileBase>("Wall", 13);

        GameObject canvas = make("Canvas");
        add<CanvasGroup>(canvas);
        add<SmartUI>(canvas);
        add<UpdateOnResolutionChange>(canvas);

        GameObject pregame = make("Pregame", canvas);
        // Pregame.onPlayClick reads this field's text as the player name.
        add<Pregame>(pregame).nameField = add<InputField>(make("NameField", pregame));

        // TutorialManager's fields Parent, Mobile and PC are non-public, so set writes them by
        // reflection.
        GameObject tutorial = make("Tutorial", canvas);
        set(add<TutorialManager>(make("TutorialManager", canvas)), "Parent", tutorial, "Mobile", make("Mobile", tutorial), "PC", make("PC", tutorial));

        SocialLinkManager social = add<SocialLinkManager>(make("SocialLinkManager", canvas));
        social.ShareContainer = window("ShareContainer", canvas);
        social.VelvavexEmail = make("Email", canvas);
        // MoreGames is created inactive, so Print omits it and everything under it.
        window("MoreGames", canvas).gameObject.SetActive(false);

        // ButtonImage is the Image on the button itself, while radial and fireText sit on its
        // children.
        GameObject fireButton = make("FireButton", canvas);
        set(add<MobileFireButton>(fireButton), "ButtonImage", add<Image>(fireButton), "radial", add<Image>(make("Radial", fireButton)), "fireText", add<Text>(make("FireText", fireButton)));
        add<PlayerController>(make("PlayerController"));

        GameObject skins = make("Skins", canvas);
        // SkinManager.Start hides both lock covers when the PlayerPrefs key "hasUnlockedWeb" holds
        // 1.
        add<SkinManager>(skins).shareLocks = new List<GameObject> { make("Lock0", skins), make("Lock1", skins) };

        add<Master>(make("Master"));
    }

    static GameObject make(string name, GameObject parent = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent.transform);
        return go;
    }

    static T add<T>(GameObject go) where T : Component, new()
    {
        return go.AddComponent<T>();
    }

    // Prefabs stay inactive, out of the running scene, until an instance is made of them.
    static GameObject prefab(string name)
    {
        GameObject go = make(name);
        go.SetActive(false);
        return go;
    }

    static GameObject particles(string name)
    {
        GameObject go = prefab(name);
        add<ParticleSystem>(go);
        return go;
    }

    /// <summary>
    /// CanvasGroup must be added before SmartUI is used, because SmartUI.Update calls
    /// GetComponent&lt;CanvasGroup&gt;() on every frame that has an animation running.
    /// </summary>
    static SmartUI window(string name, GameObject parent)
    {
        GameObject go = make(name, parent);
        add<CanvasGroup>(go);
        return add<SmartUI>(go);
    }

    static List<T> assets<T>(string name, int count) where T : Object, new()
    {
        // Each item is a new T whose name is the prefix plus its index; for example,
        // assets<AudioClip>("Splash", 3) gives Splash0, Splash1 and Splash2.
        return Enumerable.Range(0, count).Select(i => new T { name = name + i }).ToList();
    }

    // Sets private [SerializeField] fields, given as name and value pairs.
    static void set(Component c, params object[] fields)
    {
        // Reads fields as name and value pairs. GetField with these flags finds only fields on the
        // component's own type, not private fields of base types. An unknown name makes GetField
        // return null, and the SetValue call then throws. An odd number of arguments makes
        // fields[i + 1] throw.
        for (int i = 0; i < fields.Length; i += 2)
            c.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, fields[i + 1]);
    }

    /// <summary>
    /// The scene's active objects with their positions, texts and tile counts, in place of a renderer.
    /// </summary>
    public static string Print()
    {
        var lines = new List<string>();
        foreach (GameObject go in Engine.roots)
            print(go.transform, "", lines);
        return string.Join("\n", lines);
    }

    static void print(Transform t, string indent, List<string> lines)
    {
        // Returning here also skips every child, so each inactive prefab is left out with its
        // whole subtree.
        if (!t.gameObject.activeSelf)
            return;
        // Transform.position is the world position, not the position relative to the parent.
        string line = indent + t.name + " " + t.position;
        Text text = t.GetComponent<Text>();
        TextMesh textMesh = t.GetComponent<TextMesh>();
        Tilemap tilemap = t.GetComponent<Tilemap>();
        // One object can add more than one of these suffixes if it has several of the components.
        if (text != null) line += " text \"" + text.text + "\"";
        if (textMesh != null) line += " text \"" + textMesh.text + "\"";
        if (tilemap != null) line += " tiles " + tilemap.tileCount;
        lines.Add(line);
        // Enumerating a Transform yields its children in sibling order, so the output keeps the
        // hierarchy's order.
        foreach (Transform child in t)
            print(child, indent + "  ", lines);
    }
}
