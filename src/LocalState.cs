/// <summary>
/// What the server last told about the local player.
/// </summary>
public static class LocalState
{
    public static int gold;
    public static int skinID;
    public static string name;
    public static int cannonLevel, sailLevel, crewLevel, hullLevel;
    public static float viewRadius;
    public static int reloadSpeed;
    public static float maxDistance;
}
