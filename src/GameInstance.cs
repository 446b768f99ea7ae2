using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GameInstance
{

    //Main initializer of the game
    public GameInstance(System.IO.BinaryReader reader) : this(binaryReaderToBitBuffer(reader)){    }
    private bool debug; //debug output this instance specifically
    public int myID = -1; //id of the player agent for this instance

    //Entity debugging - instead of making a mess in each scene file, we'll fix the mess here
    static bool debugEntities = false; //debug output ALL entities
    Dictionary<int, GameObject> debugPlaceholders = new Dictionary<int, GameObject>();

    public Dictionary<string, PropertyClassification> configMap = new Dictionary<string, PropertyClassification>(); //Maps type (string) to configuration (PropertyClassification)
    public Dictionary<int, PropertyClassification> configMapInt = new Dictionary<int, PropertyClassification>(); //Maps id (int) to configuration(can instantiate)
    public Dictionary<int, Properties> entities = new Dictionary<int, Properties>(); //Maps id (int) to property instance (Properties)

    public Dictionary<int, GameObject> gameObjects = new Dictionary<int, GameObject>(); //Maps id (int) to game object (GameObjects)
    public List<int> Players = new List<int>(); //Stores the id of every game object that is a player

    // This is only useful if we need to get packets after a break - otherwise the server needs to know where we are
    static List<byte[]> receivedPackets = new List<byte[]>(); // the last packets recieved if we need them for debugging
    const int maxKeptPackets = 100; // older packets are dropped so a long session does not grow memory

    // Adds function handlers for despawn and updating entities
    public delegate void _OnEntityDespawn(int id, Properties p);
    public delegate void _OnEntitySpawn(int id, short entityType, Properties p);
    public delegate void _OnEntityUpdate(int id, Properties p);

    public event _OnEntitySpawn OnEntitySpawn;
    public event _OnEntityDespawn OnEntityDespawn;
    public event _OnEntityUpdate OnEntityUpdate;

    public static event _OnLocalStateChange OnLocalStateChange;
    public delegate void _OnLocalStateChange();
    public static bool playing = false; //Is the player key'd up and playing right now
    public static bool shouldAcceptNewPlayerPosition = true; //The first time the player spawns their position is at 0,0 which looks weird - so when we update the position for the first time from the server, we dont smooth it
    public static int gold = 0;

    public static bool placeholderEntities = false; //turn on placeholder for entities that don't have a prefab made yet
    public GameInstance(BitBuffer bb) //constructor
    {
        //set self as static instance
        instance = this;

        //delete any old entities that still exist
        if(Consts.instance != null)
        {
            if(Consts.instance.Entities != null)
            {
                Transform parent = Consts.instance.Entities.transform;
                // Children are visited from last to first so that detaching one does not shift the
                // indices still to be visited.
                for(int i = parent.childCount-1; i >= 0; i--)
                {
                    destroyEntity(parent.GetChild(i).gameObject);
                }
            } 
        }

        //clears configuration maps (in case we are rebuilding the game framework for some reason
        configMap.Clear();
        configMapInt.Clear();

        int counter = 0;
        string entityDump = "ENTITY DEFINITIONS\n";
        // Definitions are read until 8 or fewer units remain in the buffer, so trailing bits
        // cannot start another definition.
        while (bb.remaining() > 8)
        {
            string typeName = bb.readString(); //grab our type name from the packet

            // Type ids are given by the order of the definitions in the packet, starting at 0, and
            // must match the 16-bit type ids sent in frames.
            int entityType = counter++;

            entityDump += "=========================\n";
            entityDump += typeName + " index: " + entityType + "\n";
            entityDump += "\tType\tBitsNeeded\tName\n";
            entityDump += "\n";

            //Get ready to grab properties
            int len = bb.readInt(32); // amount of properties we're retrieving
            // A count larger than the remaining buffer cannot be valid, so it is rejected before
            // the arrays are sized from it.
            if (len < 0 || len > bb.remaining())
                throw new System.FormatException("Invalid property count " + len + " for type " + typeName);
            byte[] types = new byte[len];
            byte[] bitsNeeded = new byte[len];
            string[] propertyNames = new string[len];
            object[] defaultValues = new object[len]; //copy of defaults

            //Actually get our properties
            for (int i = 0; i < len; i++)
            {
                types[i] = bb.readByte(8);  //type
                bitsNeeded[i] = (byte)bb.getByte(); //bits for bitdeltas
                propertyNames[i] = bb.readString();//name

                defaultValues[i] = Properties.getDefault(types[i]); //default value
                // A single flag per property tells whether a default value from the packet
                // follows; without it the type's built-in default is kept.
                if(bb.get() == 1)
                {
                    //default value ovewrite!
                    defaultValues[i] = Properties.getValue(types[i], bb, bitsNeeded[i]);
                }

                entityDump += "\t" + types[i] + "\t" + bitsNeeded[i] + "\t\t" + propertyNames[i] + "\n";
            }

            entityDump += "\n";

            //Add a singular configuration to our set of configurations
            PropertyClassification p = new PropertyClassification((short)entityType, types, bitsNeeded, propertyNames, typeName, defaultValues);
            // Add throws on a duplicate type name, which stops the whole definition read.
            configMap.Add(typeName, p); //index by type name
            configMapInt.Add(entityType, p); //index by type id
        }
        print(entityDump);

    }

    //The game object we are attached to is done (creating server-side entities is different than local, sorry)
    public void attachToGO(GameObject go, Properties p)
    {
        Consts.instance.masterCamera.transform.SetParent(go.transform);
        Consts.instance.masterCamera.transform.localPosition = new Vector3(0.0f, 0.0f, -10.0f);
        PlayerController.instance.setPlayer(go);

        //avoid smoothing the main player
        go.GetComponent<entitySmoothingScript>().enabled = false;
        go.transform.Find("Ship").GetComponent<entitySmoothingScript>().enabled = false;

        attached = true;
    }

    public void onUpdateFood(int id, Properties p)
    {
        GameObject go = getGO(id);
        var fo = go.GetComponent<FloatingObject>();
        fo.setValue(Mathf.Round(p.getInt("value"))+string.Empty);
        fo.visibility(p.getFloat("timeBeforeReady"));
    }

    public void enableAllPlayerCollisions()
    {
        foreach(var p in gameObjects)
        {
            var playerInfo = p.Value.GetComponent<PlayerInfo>();
            if (playerInfo != null)
                playerInfo.enableCollider();
        }
    }
    public void disableAllPlayerCollisions()
    {
        foreach (var p in gameObjects)
        {
            var playerInfo = p.Value.GetComponent<PlayerInfo>();
            if (playerInfo != null)
                playerInfo.disableCollider();
        }
    }

    //Called when the player object is updated
    public void onPlayerStateChange(Properties p)
    {
        playing = p.getBoolean("playing");
        if (!playing)
            shouldAcceptNewPlayerPosition = true; //the player just hasn't loaded in yet, so its position will be off

        if (playing)
            enableAllPlayerCollisions();
        else
            disableAllPlayerCollisions();

        //show the menu / options screen if the player is not playing
        Pregame.instance.visibilityToggle(!playing);

        //Update player ID
        int pId = p.getInt("myID");

        //check for changing the amount of gold so the SFX can play
        int gold_ = p.getInt("gold");
        // The pickup sound plays on any change of gold, including a decrease.
        if (gold_ != LocalState.gold)
            ConstsSounds.instance.createPickupSound(Consts.instance.Entities.transform, 0.8f);
        LocalState.gold = gold_;
        //Tell other scripts that local player state has updated
        if(OnLocalStateChange != null)
            OnLocalStateChange();

        //my player id (could possibly be set AFTER the game object/properties for the player update, so its twice attached to game object)
        if (myID != pId)
        {
            myID = pId;

            //now we can attach to the myID game object!
            GameObject g = getGO(myID);
            if (g != null && !attached)
            {
                attachToGO(g, p);
            }
        }

    }

    public void onShipStateChange(GameObject go, Properties p, int id, bool isUpdate)
    {
        PlayerInfo info = go.GetComponent<PlayerInfo>();

        //Set their position and skin
        if(!isUpdate)
            go.transform.position = p.getVector2AsVector3("position");

        string playerName = p.getString("name");
        info.setName(playerName);

        int skin = p.getInt("skin");
        info.setSkin( skin );

        int cannonLevel = p.getInt("cannonLevel");
        int ranking = p.getInt("ranking");
        info.setRank(ranking);
        info.setCannonAmount(cannonLevel);

        float dbi = p.getFloat("damageBufferInternal");
        // Debris spawns whenever the damage value changes, in either direction.
        if(dbi != info.lastDamageBuffer) {
          info.spawnDebris();
        }
        // Health is shown as a fraction; internal 30 with max 120 gives 0.25.
        info.updateHealth(dbi / p.getFloat("damageBufferMax"));
        info.lastDamageBuffer = dbi;
        info.setSize(p.getFloat("size"));
        info.isColliding = p.getBoolean("isColliding");
        if(info.isColliding) {
          info.spawnDebris();
        }

        if(id == myID) //got our state
        {
            //This could come in before the first playerstate which handles Pregame.instance.visibilityToggle
            if(!attached)
                attachToGO(go, p);

            LocalState.skinID = skin;
            LocalState.name = playerName;
            LocalState.cannonLevel = cannonLevel;
            LocalState.sailLevel = p.getInt("sailLevel");
            LocalState.crewLevel = p.getInt("crewLevel");
            LocalState.hullLevel = p.getInt("hullLevel");
            LocalState.viewRadius = p.getFloat("viewRadius");
            LocalState.reloadSpeed = p.getInt("reloadSpeed");
            var me = Consts.instance.leaderboard.transform.Find("me").GetComponent <UnityEngine.UI.Text>();
            me.text = truncateName(playerName, ranking)+"("+p.getInt("score")+") "+(ranking == 0 ? " | <color=red>#1</color>" : " | #"+ranking);


            if(OnLocalStateChange != null)
                OnLocalStateChange(); //Tell other scripts that local player state has updated

            // The first position after joining is applied at once so the camera does not glide in
            // from (0,0).
            if (shouldAcceptNewPlayerPosition)
            {
                shouldAcceptNewPlayerPosition = false;
                go.transform.position = p.getVector2AsVector3("position");
            }

            return;
        }

        //position and angle smoothing for enemy ships
        if (!p.contains("angle"))
            return;

        go.GetComponent<entitySmoothingScript>().enabled = true;
        go.transform.Find("Ship").GetComponent<entitySmoothingScript>().enabled = true;
        go.transform.Find("Ship").GetComponent<entitySmoothingScript>().SetAngle(new Vector3(0, 0, p.getFloat("angle") * Mathf.Rad2Deg));

        return;
    }

    public void updateKracken(GameObject go, Properties p, int id) {
        // Should we run the attack animation or retract?
        bool isAttacking = p.getBoolean("isAttacking");
        KrakenController kc = go.GetComponent<KrakenController>();
        if(isAttacking && !kc.isAttacking) {
          kc.startAttack();
        } else if (!isAttacking && kc.isAttacking) {
            kc.startDespawningAttack();
        }
        //Grab the angle from the hitbox and set the angle for that
        go.transform.Find("KrackenShadow").GetComponent<entitySmoothingScript>().SetAngle(new Vector3(0, 0, p.getFloat("angle") * Mathf.Rad2Deg));
    }

    public void updateCannonball(GameObject go, Properties p, int id) {
        go.GetComponent<entitySmoothingScript>().SetPosition(p.getVector2AsVector3("position", 1));
        float height = p.getFloat("height");
        float s = p.getFloat("scale");
        go.transform.localScale = new Vector3(s, s, 1);
        // Heights from 0 down to -2 map to visibility 1 down to 0; for example, -1 gives 0.5.
        if(height <= 0) {
            //0 to -2 -> 1 to 0
            go.GetComponent<Bullet>().visibility((height + 2) / 2);
        }
    }

    public void updateGameState(Properties p) { //messages for the overall game state (updates less frequently)
        float radius = p.getFloat("radius");
        LocalState.maxDistance = radius;
        //Update our map boundary!
        GameObject.Find("MapBoundary").GetComponent<ScaleSmoother>().targetScale = new Vector3(radius, radius, 1);
    }

    public void updateLeaderboard(Properties p) { //messages for the overall game state (updates less frequently)
        // Slots 0 to 9 are filled from properties name0..name9 and value0..value9, matched to
        // child objects named "0" to "9".
        for(int i = 0; i < 10; i ++) {
            string leaderboardEntry = truncateName(p.getString("name"+i), i)+" ("+p.getInt("value"+i)+")"+ (i == 0 ? " | <color=red>#1</color>" : string.Empty);
            var leaders = Consts.instance.leaderboard.transform.Find(string.Empty+i).GetComponent<UnityEngine.UI.Text>();
            leaders.text = leaderboardEntry;
        }
    }

    private string truncateName(string name, int id) {
        string playerName = name;
        // Both branches do the same thing: names longer than 4 characters keep their first 5
        // characters and gain "..", so "Sailor" becomes "Sailo..".
        if(id == 0 && name.Length > 4) {
                playerName = name.Substring(0, 5)+"..";
        } else if (name.Length > 4) {
            playerName = name.Substring(0, 5)+"..";
        }
        return playerName;
    }



    // THE FIRST FUNCTION CALLED ON AN ENTITY BEING SPAWNED (create object, set it)
    public void OnEntitySpawnAction(int id, short entityType, Properties p)
    {
        if (placeholderEntities && p.contains("position"))
        {
            //placeholder for debugging!
            GameObject debugBox = GameObject.Instantiate<GameObject>(Consts.instance.FrameworkPlaceholder);
            debugBox.transform.position = p.getVector2AsVector3("position");
            debugPlaceholders.Add(id, debugBox);
        }

        string entityTypeName = getConfig(entityType).entityName;

        if (entityTypeName.Equals("PlayerState"))
        {
            onPlayerStateChange(p);
        }

        if (entityTypeName.Equals("Ship") || entityTypeName.Equals("BotShip"))
        {
            // Ship objects come from GamePrefabBatcher, so Reset clears state left by an earlier
            // ship that used the same instance.
            GameObject go = GamePrefabBatcher.GetInstance(Consts.instance.Player, Consts.instance.Entities.transform); 
            PlayerInfo info = go.GetComponent<PlayerInfo>() ;
            info.setID(id);
            info.Reset();

            // Add throws if this id already has an object, and the exception is caught and logged
            // by readFrame.
            gameObjects.Add(id, go);
            onShipStateChange(go, p, id, false);
        }

        if (entityTypeName.Equals("Food")) {
            Vector3 pos = p.getVector2AsVector3("position", 1);
            GameObject go = GamePrefabBatcher.GetInstance(Consts.instance.FloatingObject, Consts.instance.Entities.transform, pos);
            gameObjects.Add(id, go);
            onUpdateFood(id, p);
        }

        if (entityTypeName.Equals("Kracken")) {
            Vector3 pos = p.getVector2AsVector3("position", 1);
            GameObject go = GamePrefabBatcher.GetInstance(Consts.instance.KrackenUnderWater, Consts.instance.Entities.transform, pos);
            gameObjects.Add(id, go);
            updateKracken(go, p, id);
        }
        if (entityTypeName.Equals("ExplosiveBarrel")) {
            Vector3 pos = p.getVector2AsVector3("position", 1);
            GameObject go = GamePrefabBatcher.GetInstance(Consts.instance.ExplosiveBarrel, Consts.instance.Entities.transform, pos);
            gameObjects.Add(id, go);
        }

        if (entityTypeName.Equals("CannonBall")) {
            GameObject go = GamePrefabBatcher.GetInstance(Consts.instance.CannonBall, Consts.instance.Entities.transform);
            Bullet b = go.GetComponent<Bullet>();
            b.Reset();
            gameObjects.Add(id, go);
            updateCannonball(go, p, id);

            GameObject shooter; 
            // The shooter may be missing when its ship is out of view, so the muzzle flash is only
            // created when it is found.
            gameObjects.TryGetValue(p.getInt("ownerID"), out shooter);
            float direction = p.getFloat("direction");
            ConstsSounds.instance.createCannonSound(go.transform);
            if(shooter != null) {
                GameObject muzzleFlash = GamePrefabBatcher.GetInstance(Consts.instance.CannonFireParticle, shooter.transform, go.transform.position);
                // A batched instance can come back with a RemoveAfterTime left over from earlier
                // use, so one is only added when absent.
                if (muzzleFlash.GetComponent<RemoveAfterTime>() == null)
                    muzzleFlash.AddComponent<RemoveAfterTime>();
                muzzleFlash.GetComponent<RemoveAfterTime>().killTime = 1; //1 second to kill this muzzle flash

                //current rotation
                Vector3 rot = muzzleFlash.transform.eulerAngles;
                //z axis =  direction!
                rot.z = direction * Mathf.Rad2Deg;
                //set it back
                muzzleFlash.transform.rotation = Quaternion.Euler(rot);
            }
        }

        if (entityTypeName.Equals("Island"))
        {
            bool[] tiles = p.getBoolArray("tiles");
            int islandSize = p.getInt("size");
            // The check runs before any indexing so that a short tile array fails here and not
            // partway through the loop; the long product keeps a large size from overflowing.
            if (tiles == null || islandSize < 0 || (long)islandSize * islandSize > tiles.Length)
                throw new System.FormatException("Island size " + islandSize + " does not match its tile data");

            byte[][] grid = new byte[p.getInt("size")][];

            for(int i=0; i<p.getInt("size"); i++)
            {
                grid[i] = new byte[p.getInt("size")];
                for (int i2=0; i2<p.getInt("size"); i2++)
                {
                    // Tiles arrive column-major, so tile (i, i2) is read at i2*size + i. For size
                    // 3, grid[2][1] comes from tiles[1*3 + 2] = tiles[5].
                    grid[i][i2] = (byte) ((tiles[i2*p.getInt("size") + i]) ? 1 : 0);
                }
            }

            Vector3 tmp = p.getVector2AsVector3("position", 1);
            // Position is treated as the island centre; subtracting half the size gives the
            // corner. For size 10 at (50, 20) the corner is (45, 15).
            tmp = tmp - new Vector3((float)p.getInt("size") / 2, (float)p.getInt("size") / 2, 0);

            TileSetter.instance.buildLandAt(id, tmp, grid);
        }
        if (entityTypeName.Equals("Leaderboard"))
        {
            updateLeaderboard(p);
        }
        if (entityTypeName.Equals("GameState"))
        {
            updateGameState(p);
        }
    }


    // THE SECOND FUNCTION CALLED ON AN ENTITY BEING UPDATED (update properties on object)
    public void OnEntityUpdateAction(int id, Properties p)
    {

        if(placeholderEntities && p.contains("position"))
        {
            //placeholder for debugging!
            GameObject debugBox = debugPlaceholders[id];
            debugBox.transform.position = p.getVector2AsVector3("position");
        }

        GameObject go;
        gameObjects.TryGetValue(id, out go);

        // Update and despawn use the type stored on the Properties, since their records do not
        // carry a type id.
        string entityTypeName = p.pc.entityName;
        if (entityTypeName.Equals("PlayerState"))
        {
            onPlayerStateChange(p);
        }

        // For a "Ball" no object is created in OnEntitySpawnAction, so go can be null here and
        // the update is skipped.
        if ((entityTypeName.Equals("Ship") || entityTypeName.Equals("BotShip") || entityTypeName.Equals("Ball")) && go != null)
        {
            onShipStateChange(go, p, id, true);
        }

        if(entityTypeName.Equals("Food")) {
            onUpdateFood(id, p);
        }

        
        if (entityTypeName.Equals("ExplosiveBarrel"))
        {
            if (p.getBoolean("destroyed"))
            {
                if (go != null)
                {
                    ConstsSounds.instance.createExplosionSound(go.transform, 0.8f);
                    GamePrefabBatcher.GetInstance(Consts.instance.ExplosionPartcicle, Consts.instance.Entities.transform, go.transform.position);
                }
            }
        }

        if (entityTypeName.Equals("CannonBall")) {
            updateCannonball(go, p, id);
        }

        if (entityTypeName.Equals("Leaderboard"))
        {
            updateLeaderboard(p);
        }

        if (entityTypeName.Equals("GameState")) {
            updateGameState(p);
        }

        if(entityTypeName.Equals("Kracken")) {
            updateKracken(go, p, id);
        }

        // The local ship is excluded from position smoothing because its position is set directly.
        if(id == myID) {
          return;
        }
        if (go != null && go.GetComponent<entitySmoothingScript>() != null && p != null)
        {
            // A zero position is skipped, since an entity can have (0,0) before its first real
            // position arrives.
            if (p.getVector2("position").SqrMagnitude() > 0)
              go.GetComponent<entitySmoothingScript>().SetPosition(p.getVector2AsVector3("position"));  
        }
    }


    public void destroyEntity(GameObject go) {
        // An object that is already inactive is skipped so that an instance already back in the
        // batcher is not returned twice.
        if(go == null || !go.activeSelf) {
            return;
        }

        entitySmoothingScript ess = go.GetComponent<entitySmoothingScript>();
        if(ess != null) {
            ess.reset();
        }

        // A fire effect attached as a child is returned to the batcher separately before its
        // parent.
        Transform child = go.transform.Find("OFire(Clone)");
        if(child != null) {
            destroyEntity(child.gameObject);
        }

        GamePrefabBatcher.Destroy(go);
    }

    //THE THIRD FUNCTION CALLED ON AN ENTITY BEING REMOVED (clean up object)
    public void OnEntityDespawnAction(int id, Properties p)
    {

        if (placeholderEntities && p.contains("position"))
        {
            //placeholder for debugging!
            UnityEngine.Object.Destroy(debugPlaceholders[id]);
            debugPlaceholders.Remove(id);
        }

        // Negative ids have no game object or tile set to clean up.
        if (id <= -1)
            return;

        string entityTypeName = p.pc.entityName;
        if (entityTypeName.Equals("Island"))
        {
            // Islands are kept by TileSetter, not in gameObjects, so they are removed there and
            // the function returns.
            TileSetter.instance.destroyTileSet(id);
            return;
        }

        GameObject go;
        gameObjects.TryGetValue(id, out go);
        gameObjects.Remove(id);

        destroyEntity(go);
    }

    /// <summary>
    /// Gives a gameobject a RemoveAfterTime component (removes GameObject), stops particle emission and removes children after some time
    /// </summary>
    /// <param name="go"></param>
    /// <param name="time"></param>
    public void removeEmittingEntityAfterTime(GameObject go, float time) {
        // AddComponent runs without checking for an existing one, so calling this twice adds a
        // second component.
        go.AddComponent<RemoveAfterTime>();
        go.GetComponent<RemoveAfterTime>().killTime = time;

        List<ParticleSystem> particles = new List<ParticleSystem>();
        GameInstance.addParticleSystemsRecursive(particles, go.transform);
        foreach (ParticleSystem particle in particles)
        {
            var pSystemEmission = particle.emission;
            pSystemEmission.enabled = false;
        }
    }


    public static void addParticleSystemsRecursive(List<ParticleSystem> particles, Transform t)
    {
        var particle = t.GetComponent<ParticleSystem>();
        if (particle != null)
            particles.Add(particle);

        foreach (Transform child in t)
        {
            addParticleSystemsRecursive(particles, child);
        }
    }

    private static BitBuffer binaryReaderToBitBuffer(System.IO.BinaryReader reader) {
        // Recieves a packet and converts from the reader state to bit reader
        int length = reader.ReadInt32(); //first 4 bytes
        System.IO.Stream stream = reader.BaseStream;
        // The length is checked against the bytes left when the stream can seek, so a bad header
        // cannot ask for more data than exists.
        if (length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
            throw new System.FormatException("Invalid packet length " + length);
        byte[] fullBytes = reader.ReadBytes(length);
        // The last maxKeptPackets packets are kept so that reportPacketError can send them.
        if (receivedPackets.Count >= maxKeptPackets)
            receivedPackets.RemoveAt(0);
        receivedPackets.Add(fullBytes);
        return new BitBuffer(new System.IO.BinaryReader(new System.IO.MemoryStream(fullBytes)));
    }

    public void debugBroken(BitBuffer bb) {
        debugEntities = true;
        runDelegates = false;
        readFrame(bb);
        debugEntities = false;
        runDelegates = true;
    }

    public void nextFrame(System.IO.BinaryReader reader)
    {
        // The lock keeps two calls to nextFrame from reading into the shared entity maps at the
        // same time.
        lock (this)
        {
            readFrame(binaryReaderToBitBuffer(reader));
        }
    }

    private static bool runDelegates = true;

    public static void debugPrint(string s) {
        if(debugEntities)
            Debug.Log(s);
    }

    bool attached; //have the local gameobject been setup
    public static bool reportedPacketError = false;

    public static void reportPacketError() {
        // Only the first error is reported during a session.
        if(reportedPacketError)
            return;
        reportedPacketError = true;
        print("Reporting "+receivedPackets.Count() + " packets");
        Networking.reportPacketError(receivedPackets);
    }

    private void readFrame(BitBuffer bb) {
        debugPrint("Start of packet");
        // If at least one bit follows, parse at least more frame
        if(bb.readInt(1) == 1) {
            int entityCount = bb.readInt(16);

            // For each entity in packet
            for(int entityIndex = 0; entityIndex < entityCount; entityIndex++) {
                bool spawned = false; //Has this entity been spawned this frame
                short entityType = -1; // type of the entity, only read when it is spawned

                // Record layout: 32-bit id; if the id is unknown, a 16-bit type id follows; if it
                // is known, one bit says whether it despawns; unless it despawns, the bit deltas
                // for its properties follow.
                int entityId = bb.readInt(32); // Returns id
                debugPrint("Entity "+(entityIndex+1)+"/"+entityCount + " start. ID: "+entityId+". Bits remaining: " + bb.remaining());

                // Do we know of this entity yet or are we already aware of it
                Properties p = getEntity(entityId); //returns the id, or null if there's no entity by this id
                if(p == null) { // Meet a new entity
                    // Steps for a new entity
                    // -- Pull in entity type
                    // -- Create a new properties object
                    // -- Go through each key value pair of the new entity
                    //    this will either add new KVPs or retain already set KVPs
                    // -- Push into memory

                    entityType = bb.readShort(16); //returns the entityType id
                    // getConfig returns null for an unknown type id, so the Properties constructor
                    // then receives null; the type id must come from the definitions read in the
                    // constructor.
                    p = new Properties(getConfig(entityType)); // Creates entity based off type
                    debugPrint(bb.position()+" "+entityId+" Spawned type "+p.pc.entityName);
                    entities.Add(entityId, p);
                    spawned = true;
                }
                else if(bb.get(1) == 1) { // Despawned entity
                    debugPrint(bb.position()+" "+entityId+" Removed type "+p.pc.entityName);
                    // The entity leaves the map before the handlers run, so a despawn handler that
                    // calls getEntity on this id gets null.
                    entities.Remove(entityId);
                    try {
                        if(runDelegates) {
                            if(OnEntityDespawn != null)
                                OnEntityDespawn(entityId, p);
                            OnEntityDespawnAction(entityId, p);
                        }
                    } catch(System.Exception e) {
                        Debug.LogError("Error in despawn function: "+e.Message + "\n"+e.InnerException + "\n"+e.StackTrace);
                    }
                    // A despawn record carries no deltas, so reading must skip applyBitDeltas or
                    // the following entity records would be misread.
                    continue;
                }
                // Deltas are applied before the spawn or update handlers so those handlers see the
                // values from this frame.
                p.applyBitDeltas(bb); // Creates a set of updates in the bit set
                if(spawned) {
                    // Each handler call is wrapped so that one failing entity is logged and the
                    // rest of the packet is still parsed; an exception escaping here would leave
                    // the buffer partly read.
                    try {
                        if(runDelegates) {
                            if(OnEntitySpawn != null)
                                OnEntitySpawn(entityId, entityType, p);
                            OnEntitySpawnAction(entityId, entityType, p);
                        }
                    } catch (System.Exception e) {
                        Debug.LogError("Error in spawn function: "+e.Message + "\n"+e.InnerException + "\n"+e.StackTrace);
                    }
                }
                else {
                    debugPrint(bb.position()+" "+entityId+" Updated type "+p.pc.entityName);
                    try {
                        if(runDelegates) {
                            if(OnEntityUpdate != null)
                                OnEntityUpdate(entityId, p);
                            OnEntityUpdateAction(entityId, p);
                        }
                    }catch (System.Exception e) {
                        Debug.LogError("Error in update function: "+e.Message + "\n"+e.InnerException + "\n"+e.StackTrace);
                    }
                }
            }
        }
        else
            debugPrint("0 bit - nothing to see here");
        debugPrint("End of packet");
    }

    public PropertyClassification getConfig(string s) {
        PropertyClassification pc;
        configMap.TryGetValue(s, out pc);
        if(pc == null) {
            print("UNABLE TO FIND TYPE "+s);
            reportPacketError();
        }
        return pc;
    }
    public PropertyClassification getConfig(int i) {
        PropertyClassification pc;
        configMapInt.TryGetValue(i, out pc);
        if(pc == null) {
            print("UNABLE TO FIND TYPE "+i);
            reportPacketError();
        }
        return pc;
    }

    public Properties getEntity(int i) {
        Properties p;
        entities.TryGetValue(i, out p);
        return p;
    }


    public GameObject getGO(int i) {
        GameObject p;
        gameObjects.TryGetValue(i, out p);
        return p;
    }

    public static void print(string s)
    {
        MonoBehaviour.print(s);
    }

    public static GameInstance instance;
}
