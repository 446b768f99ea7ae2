using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The skin picker; some skins stay locked behind their lock covers until the game is shared.
/// </summary>
public class SkinManager : MonoBehaviour
{
    public List<GameObject> shareLocks = new List<GameObject>();

    public static SkinManager instance;

    void Start()
    {
        instance = this;
        if (PlayerPrefs.GetInt("hasUnlockedWeb", 0) == 1)
            unlockSkins();
    }

    public void unlockSkins()
    {
        foreach (GameObject cover in shareLocks)
            cover.SetActive(false);
    }

    /// <summary>
    /// A skin button -> hook to Button Click with the skin's id.
    /// </summary>
    public void selectSkin(int id)
    {
        Networking.selectSkin(id);
    }
}
