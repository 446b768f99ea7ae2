using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Builds each island as a water layer, a land layer and, when the grid holds building values, a
/// walls layer. The layers are kept by island ID so destroyTileSet can remove them.
/// </summary>
public class TileSetter : MonoBehaviour
{
    public Transform tileLayerParent;

    public GameObject tileLayerPrefab;
    public static TileSetter instance;

    /// <summary>
    /// One entry per island ID. buildLandAt uses Add, so an ID must be destroyed before it is built
    /// again.
    /// </summary>
    private Dictionary<int, TileSet> TileGroups = new Dictionary<int, TileSet>();

    /// <summary>
    /// A ration to dictate the outcome of rendering Land with sand(*10)
    /// </summary>
    public int sandToLandRatio = 20;

    /// <summary>
    /// Edge and corner water pieces. Indices 0 to 8 are used, and 4 is the water laid under every
    /// land cell.
    /// </summary>
    public List<TileBase> lightWater = new List<TileBase>();

    /// <summary>
    /// Indices 0 to 3, one per missing diagonal corner.
    /// </summary>
    public List<TileBase> invertedCornersWater = new List<TileBase>();

    /// <summary>
    /// sand and land are indexed 0 to 12 by setLandTile, so each needs at least 13 entries.
    /// </summary>
    public List<TileBase> sand = new List<TileBase>(); // HARDCODED

    /// <summary>
    /// Indexed 0 to 3 by setInvertedLandTile.
    /// </summary>
    public List<TileBase> invertedCornersSand = new List<TileBase>(); // HARDCODED

    /// <summary>
    /// Needs at least one entry; one is picked at random for each middle cell.
    /// </summary>
    public List<TileBase> middleSandOptions = new List<TileBase>();


    public List<TileBase> land = new List<TileBase>(); 

    /// <summary>
    /// Indexed 0 to 3 by setInvertedLandTile.
    /// </summary>
    public List<TileBase> invertedCornersLand = new List<TileBase>(); // HARDCODED

    public List<TileBase> middleLandOptions = new List<TileBase>();

    /// <summary>
    /// Indices 0 to 12 are used for wall pieces.
    /// </summary>
    public List<TileBase> wallOptions = new List<TileBase>(); // hardcoded knots

    void Start()
    {

        instance = this;
    }

    void Update() {

    }

    /// <summary>
    /// Destroys the Islands Tile
    /// </summary>
    /// <param name="ID"></param>
    public void destroyTileSet(int ID)
    {
        // An unknown ID matches nothing, so nothing is destroyed or removed.
        TileSet set;
        if( TileGroups.TryGetValue(ID, out set ) )
        {
            set.DestroySet();
        }
        TileGroups.Remove(ID);
    }

    /// <summary>
    /// The start of the tile logic. creating all the tiles
    /// </summary>
    /// <param name="position"></param>
    /// <param name="tiles"></param>
    public void buildLandAt( int ID, Vector2 position, byte[][] tiles )
    {
        // The grid is read as tiles[x][y], with y rising upward. A value of 0 is empty, 1 or more
        // gets land, and above 1 may also get a wall.
        bool[] ContainsBuildings = hasBuildings(tiles);

        // z comes from the prefab so every layer keeps the prefab's depth.
        Vector3 pos = new Vector3( position.x, position.y, tileLayerPrefab.transform.position.z );
        GameObject objWater = GamePrefabBatcher.GetInstance(tileLayerPrefab, tileLayerParent, pos );
        objWater.name = "OuterWaterLayer" + "_" + ID;

        GameObject objLand = GamePrefabBatcher.GetInstance(tileLayerPrefab, tileLayerParent, pos);
        objLand.name = "LandLayer" + "_" + ID;
        GameObject objWalls = null;

        Tilemap LandTileMap = objLand.GetComponent<Tilemap>();
        Tilemap WaterTileMap = objWater.GetComponent<Tilemap>();
        // Layers come from the pool and may still hold an earlier island's tiles.
        LandTileMap.ClearAllTiles();
        WaterTileMap.ClearAllTiles();

        // Sorting orders stack water under land, and land under walls (2).
        WaterTileMap.GetComponent<TilemapRenderer>().sortingOrder = 0;
        LandTileMap.GetComponent<TilemapRenderer>().sortingOrder = 1;

        Tilemap WallsTileMap = null;

        TileSet CurrentTile = null;

        // this is a unique case where we are going to have 3 maps
        if (ContainsBuildings[0] || ContainsBuildings[1])
        {
            // we need a walls map
            objWalls = GamePrefabBatcher.GetInstance(tileLayerPrefab, tileLayerParent, pos);
            objWalls.name = "WallsLayer" + "_" + ID;
            WallsTileMap = objWalls.GetComponent<Tilemap>();
            WallsTileMap.ClearAllTiles();

            // walls is passed only here. Two-layer sets keep walls null, which DestroySet checks.
            CurrentTile = new TileSet(ID, objWater, objLand, objWalls);

            WallsTileMap.GetComponent<TilemapRenderer>().sortingOrder = 2;
           

            // Add throws if this ID is already held.
            TileGroups.Add(ID, CurrentTile);
        }
        else //default = 2 layers
        {
            CurrentTile = new TileSet(ID, objWater, objLand);
            TileGroups.Add(ID, CurrentTile);
        }


        // Cells are placed at (x, y) inside layers that already sit at position.
        Vector2Int origin = new Vector2Int(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y));
        int offsetX = 0; // tile Set's origin,
        int offsetY = 0; // tile set's origin
        // The grid is walked column by column, bottom to top. Edge water checks HasTile, so the
        // first piece written to a neighbour cell stays. lightWater[4] at a cell's own position
        // always overwrites what is there.
        for (int x = 0; x < tiles.Length; x++)
        {
            for (int y = 0; y < tiles[x].Length; y++)
            {
                int physicalX = offsetX + x;
                int physicalY = offsetY + y;

                Vector3Int tilePos = new Vector3Int( physicalX, physicalY, 0 );
                byte tile = tiles[x][y];
                 
                if (tile >= 1)
                {
                    byte[] siblings = hasSiblings(siblingsInArray( x, y, tiles ) );//the box (if there is at least one) that we need to get the result as a water tile

                    // filledCount returns the number of cells with value 1 or more in the whole
                    // grid. The sand test below therefore gives one answer for the whole island:
                    // sand when (tiles.Length + tiles[0].Length - filled)^2 <= 20. A full 3x3 grid
                    // gives (6 - 9)^2 = 9, so it is sand. A full 5x5 grid gives (10 - 25)^2 = 225,
                    // so it is land.
                    int filledTiles = filledCount(tiles);

                    // Neighbour order is up, right, down, left, upLeft, upRight, downRight,
                    // downLeft, and off-grid reads as empty. Some cells match none of the branches
                    // below: those with no side neighbour, only one, or only an opposite pair.
                    // Such cells get neither a land nor a water tile.
                    bool up = siblings[0] > 0, right = siblings[1] > 0, down = siblings[2] > 0, left = siblings[3] > 0, upLeft = siblings[4] > 0, upRight = siblings[5] > 0, downRight = siblings[6] > 0, downLeft = siblings[7] > 0;

                    // is it a sand tile or land
                    bool isSandTile = (Mathf.Pow((tiles.Length + tiles[0].Length) - filledTiles, 2) <= sandToLandRatio);
                    
                    // lighting algorithm is brutal and purely hardcoded good luck when trying to decipher it
                    if (up && down && left && right) // check if a middle tile, all sides have tiles
                    {
                        // Inside this branch all four sides are true, so only the missing diagonal
                        // decides. The first gap in the order downRight, downLeft, upRight, upLeft
                        // wins. Only one inverted corner is drawn, on the water layer at that
                        // diagonal cell.
                        if (right && down && !downRight) // msut be a small section if it is missing the corner adjacent to the right and below it
                        {
                            setInvertedLandTile(LandTileMap, tilePos, isSandTile, 0);
                            WaterTileMap.SetTile(tilePos, lightWater[4]);
                            WaterTileMap.SetTile(new Vector3Int(tilePos.x + 1, tilePos.y - 1, tilePos.z), invertedCornersWater[0]);
                        }
                        else if (left && down && !downLeft) // msut be a small section if it is missing the corner adjacent to the left and below it
                        {
                            setInvertedLandTile(LandTileMap, tilePos, isSandTile, 1);
                            WaterTileMap.SetTile(tilePos, lightWater[4]);
                            WaterTileMap.SetTile(new Vector3Int(tilePos.x - 1, tilePos.y - 1, tilePos.z), invertedCornersWater[1]);
                        }
                        else if (left && up && !upRight)
                        {
                            setInvertedLandTile(LandTileMap, tilePos, isSandTile, 2);
                            WaterTileMap.SetTile(tilePos, lightWater[4]);
                            WaterTileMap.SetTile(new Vector3Int(tilePos.x + 1, tilePos.y + 1, tilePos.z), invertedCornersWater[2]);
                        }
                        else if (up && right && !upLeft)
                        {
                            setInvertedLandTile(LandTileMap, tilePos, isSandTile, 3);
                            WaterTileMap.SetTile(tilePos, lightWater[4]);
                            WaterTileMap.SetTile(new Vector3Int(tilePos.x - 1, tilePos.y + 1, tilePos.z), invertedCornersWater[3]);
                        }
                        else
                        {
                            // Reached only when all eight neighbours are filled.
                            setLandMiddleTile(LandTileMap, tilePos, isSandTile);
                        }
                    }
                    else if (up && down && left && !right) // 3 sides, right gap
                    {
                        // 50/50 between pieces 5 and 10, since Range(0, 100) yields 0 to 99.
                        setLandTile(LandTileMap, tilePos, isSandTile, UnityEngine.Random.Range(0, 100) >= 50 ? 5 : 10);
                        WaterTileMap.SetTile(tilePos, lightWater[4]);
                        Vector3Int bottom = new Vector3Int(tilePos.x + 1, tilePos.y, tilePos.z);
                        // Kept only if empty, so an edge piece an earlier cell wrote here stays.
                        if (!WaterTileMap.HasTile( bottom ))
                            WaterTileMap.SetTile(bottom, lightWater[5]);
                    }
                    //// 1 right 2 gap below
                    else if (!up && down && left && !right) // missing up and right
                    {
                        setLandTile(LandTileMap, tilePos, isSandTile, 2);
                        WaterTileMap.SetTile(tilePos, lightWater[4]);
                        Vector3Int top = new Vector3Int(tilePos.x, tilePos.y + 1, tilePos.z);
                        if(!WaterTileMap.HasTile( top ))
                            WaterTileMap.SetTile(top, lightWater[1]);

                        // Diagonal corner water has no HasTile check and replaces any piece
                        // already there.
                        WaterTileMap.SetTile(new Vector3Int(tilePos.x + 1, tilePos.y + 1, tilePos.z), lightWater[2]);
                        Vector3Int right2 = new Vector3Int(tilePos.x + 1, tilePos.y, tilePos.z);
                        if (!WaterTileMap.HasTile( right2 ))
                            WaterTileMap.SetTile(right2, lightWater[5]);
                    }
                    /// 1 right 2 below
                    else if (!up && right && left && down) //1 gap
                    {
                        setLandTile(LandTileMap, tilePos, isSandTile, UnityEngine.Random.Range(0, 100) >= 50 ? 1 : 9);
                        WaterTileMap.SetTile(tilePos, lightWater[4]);
                        Vector3Int top = new Vector3Int(tilePos.x, tilePos.y + 1, tilePos.z);
                        if (!WaterTileMap.HasTile( top ))
                            WaterTileMap.SetTile(top, lightWater[1]);
                    }
                    // 1 left, 2 under
                    else if (!up && right && !left && down) // missing up and left/gap
                    {
                        setLandTile(LandTileMap, tilePos, isSandTile, 0);
                        WaterTileMap.SetTile(tilePos, lightWater[4]);
                        Vector3Int top = new Vector3Int(tilePos.x, tilePos.y + 1, tilePos.z);
                        if (!WaterTileMap.HasTile( top ))
                            WaterTileMap.SetTile(top, lightWater[1]);

                        WaterTileMap.SetTile(new Vector3Int(tilePos.x - 1, tilePos.y + 1, tilePos.z), lightWater[0]);
                        Vector3Int left1 = new Vector3Int(tilePos.x - 1, tilePos.y, tilePos.z);
                        if (!WaterTileMap.HasTile( left1 ))
                            WaterTileMap.SetTile(left1, lightWater[3]);
                    }
                    // 1 right 1 left
                    else if (up && right && !left && down) // missing left/gap
                    {
                        setLandTile(LandTileMap, tilePos, isSandTile, UnityEngine.Random.Range(0, 100) >= 50 ? 3 : 12);
                        WaterTileMap.SetTile(tilePos, lightWater[4]);
                        Vector3Int left1 = new Vector3Int(tilePos.x - 1, tilePos.y, tilePos.z);
                        if (!WaterTileMap.HasTile( left1 ))
                            WaterTileMap.SetTile(left1, lightWater[3]);
                    }
                    // 2 left and under
                    else if (up && !down && !left && right)  // missing down and left
                    {
                        setLandTile(LandTileMap, tilePos, isSandTile, 6);
                        WaterTileMap.SetTile(tilePos, lightWater[4]);
                        Vector3Int bottom = new Vector3Int(tilePos.x, tilePos.y - 1, tilePos.z);
                        if (!WaterTileMap.HasTile( bottom ))
                            WaterTileMap.SetTile(bottom, lightWater[7]);
                        WaterTileMap.SetTile(new Vector3Int(tilePos.x - 1, tilePos.y - 1, tilePos.z), lightWater[6]);
                        Vector3Int left2 = new Vector3Int(tilePos.x - 1, tilePos.y, tilePos.z);
                        if (!WaterTileMap.HasTile( left2 ))
                            WaterTileMap.SetTile(left2, lightWater[3]);
                    }
                    // 2 left
                    else if (up && !down && left && right) // missing/gap down
                    {
                        setLandTile(LandTileMap, tilePos, isSandTile, UnityEngine.Random.Range(0, 100) >= 50 ? 7 : 11);
                        WaterTileMap.SetTile(tilePos, lightWater[4]);
                        Vector3Int bottom = new Vector3Int(tilePos.x, tilePos.y - 1, tilePos.z);
                        if (!WaterTileMap.HasTile( bottom ))
                            WaterTileMap.SetTile(bottom, lightWater[7]);
                    }
                    // 2 left and right
                    else if (up && !down && left && !right) // missing down and right
                    {
                        setLandTile(LandTileMap, tilePos, isSandTile, 8);
                        WaterTileMap.SetTile(tilePos, lightWater[4]);
                        Vector3Int bottom = new Vector3Int(tilePos.x, tilePos.y - 1, tilePos.z);
                        if (!WaterTileMap.HasTile( bottom ))
                            WaterTileMap.SetTile(bottom, lightWater[7]);
                        WaterTileMap.SetTile(new Vector3Int(tilePos.x + 1, tilePos.y - 1, tilePos.z), lightWater[8]);
                        Vector3Int right1 = new Vector3Int(tilePos.x + 1, tilePos.y, tilePos.z);
                        if (!WaterTileMap.HasTile( right1 ))
                            WaterTileMap.SetTile(right1, lightWater[5]);
                    }

                    // Walsl
                    if ((ContainsBuildings[0] || ContainsBuildings[1]) && tile > 1) // there is a wall tile addition to add
                    {
                        // down 1
                        bool upW = siblings[0] > 1, rightW = siblings[1] > 1, downW = siblings[2] > 1, leftW = siblings[3] > 1, upLeftW = siblings[4] > 1, upRightW = siblings[5] > 1, downRightW = siblings[6] > 1, downLeftW = siblings[7] > 1;
                        //// levle 1
                        if(!leftW && !rightW && upW && downW)
                        {
                            // Wall neighbours are those with a value above 1. Walls are drawn only
                            // when the grid holds a 2 or a 3, the same test that created
                            // WallsTileMap. Cells with three or four wall neighbours match no
                            // branch and get no wall piece. On a straight run, a value above 2
                            // picks piece 11 or 12 instead of 0 or 1.
                            if (tile > 2)
                            {
                                WallsTileMap.SetTile(tilePos, wallOptions[11]);
                            }
                            else
                            {
                                WallsTileMap.SetTile(tilePos, wallOptions[0]);
                            }
                        }
                        else if(leftW && rightW && !upW && !downW)
                        {
                            if (tile > 2)
                            {
                                WallsTileMap.SetTile(tilePos, wallOptions[12]);
                            }
                            else
                            {
                                WallsTileMap.SetTile(tilePos, wallOptions[1]);
                            }
                        }
                        // from ends
                        else if(!upW && downW && !leftW && rightW)
                        { 
                            // Corner and end pieces 2 to 9 are chosen by which single side or pair
                            // of adjacent sides holds walls.
                            WallsTileMap.SetTile(tilePos, wallOptions[2]);
                        }
                        else if(!upW && downW && leftW && !rightW)
                        {
                            WallsTileMap.SetTile(tilePos, wallOptions[3]);
                        }
                        else if(upW && !downW && leftW && !rightW )
                        {
                            WallsTileMap.SetTile(tilePos, wallOptions[4]);
                        }
                        else if(upW && !downW && !leftW && rightW )
                        {
                            WallsTileMap.SetTile(tilePos, wallOptions[5]);
                        }
                        else if ( !upW && !downW && !leftW && !rightW)
                        {
                            // A wall cell with no wall neighbours on any side.
                            WallsTileMap.SetTile(tilePos, wallOptions[10]);
                        }
                        else if ( !upW && downW && !leftW && !rightW)
                        {
                            WallsTileMap.SetTile(tilePos, wallOptions[6]);
                        }
                        else if( !upW && !downW && leftW && !rightW)
                        {
                            WallsTileMap.SetTile(tilePos, wallOptions[7]);
                        }
                        else if( upW && !downW && !leftW && !rightW)
                        {
                            WallsTileMap.SetTile(tilePos, wallOptions[8]);
                        }
                        else if( !upW && !downW && !leftW && rightW)
                        {
                            WallsTileMap.SetTile(tilePos, wallOptions[9]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Check If the grid comntains any buildings or buildings that cost multiple in materials
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private bool[] hasBuildings( byte [][] data)
    {
        // [0] is set by any cell equal to 2 and [1] by any cell equal to 3. Values above 3 set
        // neither.
        bool[] results = new bool[2] { false, false };

        foreach (var row in data)
            foreach (var col in row)
            {
                if (col == 2) // tile buildings
                {
                    results[0] = true;
                } else if (col == 3) // wall buildings
                {
                    results[1] = true;
                }
            }
        return results;
    }

    /// <summary>
    /// The land tile to the middle of the board, testing new
    /// </summary>
    /// <param name="map"></param>
    /// <param name="pos"></param>
    private void setLandMiddleTile(Tilemap map, Vector3Int pos, bool isSand)
    {
        // The integer Random.Range excludes its max, so every option can be picked. An empty list
        // throws.
        if( isSand )
        {
            map.SetTile(pos,  middleSandOptions[ UnityEngine.Random.Range( 0, middleSandOptions.Count ) ] );
        } else
        {
            map.SetTile(pos, middleLandOptions[UnityEngine.Random.Range(0, middleLandOptions.Count)]);
        }
    }

    /// <summary>
    /// Sets the tile at the position, based on whether it is of type sand or land
    /// </summary>
    /// <param name="map"></param>
    /// <param name="pos"></param>
    private void setLandTile(Tilemap map, Vector3Int pos, bool isSand, int tileId)
    {
        if( isSand )
        {
            // tileId indexes sand or land directly, and the same ids are used for both.
            map.SetTile(pos, sand[tileId]);
        }
        else
        {
            map.SetTile( pos, land[tileId] );
        }
    }

    /// <summary>
    /// Sets the tile that has an inverted edge at the position, based on whether it is of type sand or land
    /// </summary>
    /// <param name="map"></param>
    /// <param name="pos"></param>
    private void setInvertedLandTile(Tilemap map, Vector3Int pos, bool isSand, int tileId)
    {
        if( isSand )
        {
            map.SetTile(pos, invertedCornersSand[tileId]);
        }
        else
        {
            map.SetTile(pos, invertedCornersLand[tileId]);
        }
    }

    /// <summary>
    /// Count how many filled tiles there are in our data.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private int filledCount( byte[][] data )
    {
        // Counts cells with value 1 or more.
        int count = 0;
        foreach (var row in data)
            foreach (var col in row)
                count += col >= 1 ? 1 : 0; 
        return count;
    }

    /// <summary>
    /// Get the tiles in an area
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    private byte[] siblingsInArray( int x, int y, byte[][] data )
    {
        // Neighbours past an edge read as 0. Row lengths are checked per row on the diagonal
        // lookups.
        byte[] vals = new byte[] {
            y + 1 >= data[x].Length ? (byte)0 : data[x][y+1], // above
            x + 1 >= data.Length ? (byte)0 : data[x+1][y], // right
            y - 1 < 0 ? (byte) 0 : data[x][y-1], // below
            x - 1 < 0 ? (byte) 0 : data[x-1][y],
            x - 1 < 0 ? (byte)0 : y + 1 >= data[x-1].Length ? (byte) 0 : data[x-1][y+1], //top left
            x + 1 >= data.Length ? (byte) 0 : y + 1 >= data[x + 1].Length ? (byte) 0 : data[x+1][y+1],//top right
            x + 1 >= data.Length ? (byte) 0 : y - 1 < 0 ? (byte) 0 : data[x+1][y-1], //bottom right
            x - 1 < 0 ? (byte) 0 : y - 1 < 0 ? (byte) 0 : data[x-1][y-1]
        
        };
        return vals;
    }

    /// <summary>
    /// gets the siblings of the tile
    /// </summary>
    /// <param name="surrounding"></param>
    /// <returns></returns>
    private byte[] hasSiblings( byte[] surrounding)
    {
        // A byte is never negative, so every value is copied into the new array as is.
        byte[] vals = new byte[8];
        if (surrounding[0] > 0 )
            vals[0] = surrounding[0];
        if (surrounding[1] > 0)
            vals[1] = surrounding[1];
        if (surrounding[2] > 0)
            vals[2] = surrounding[2];
        if (surrounding[3] > 0)
            vals[3] = surrounding[3];
        if ( surrounding[4] > 0)
            vals[4] = surrounding[4];
        if (surrounding[5] > 0)
            vals[5] = surrounding[5];
        if (surrounding[6] > 0)
            vals[6] = surrounding[6];
        if (surrounding[7] > 0)
            vals[7] = surrounding[7];

        return vals;
    }

    /// <summary>
    /// Holds the layer objects of one island. walls stays null for two-layer islands.
    /// </summary>
    private class TileSet
    {
        public GameObject water, land, walls;
        public int ID = -1;

        public TileSet(int ID, GameObject water, GameObject land)
        { 
            this.ID = ID;
            this.water = water;
            this.land = land;
        }

        public TileSet(int ID, GameObject water, GameObject land, GameObject walls)
        {
            this.ID = ID;
            this.water = water;
            this.land = land;

            if (walls != null)
                this.walls = walls;
        }

        /// <summary>
        /// Destroy the Tile Set
        /// </summary>
        public void DestroySet()
        {
            // Each layer is checked for null, which covers the two-layer case.
            if (water != null)
                GamePrefabBatcher.Destroy(water);

            if (land != null)
                GamePrefabBatcher.Destroy(land);

            if (walls != null)
                GamePrefabBatcher.Destroy(walls);
        }
    }
}
