using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene objects and prefabs the game code looks up, set in the scene.
/// </summary>
public class Consts : MonoBehaviour
{
    public GameObject Entities; // parent of every spawned entity
    public GameObject Player, FloatingObject, KrackenUnderWater, ExplosiveBarrel, CannonBall;
    public GameObject CannonFireParticle, ExplosionPartcicle, SplashParticle, FrameworkPlaceholder;
    public GameObject leaderboard; // children "0" to "9" and "me", each with a Text
    public GameObject masterCamera;
    public Text playText;

    public static Consts instance;

    void Awake()
    {
        instance = this;
    }
}
