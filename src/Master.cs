using UnityEngine;

/// <summary>
/// The class the engine starts: it runs the networking for the whole game.
/// </summary>
public class Master : MonoBehaviour
{
    public static Master instance;

    // The server host Networking connects to; the host program may point it elsewhere.
    public static string URLOverride = Networking.MainServerURL;

    void Start()
    {
        instance = this;
        StartCoroutine(new Networking().Start());
    }
}
