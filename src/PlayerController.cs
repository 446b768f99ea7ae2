using UnityEngine;

/// <summary>
/// The local player's controls: the speed sent with each position and the cannon charge, which
/// builds back up to 1 after each shot.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public float velocity;
    public float chargeTime = 1f; // seconds from a shot to a full charge

    public static PlayerController instance;

    private GameObject player;
    private float charge = 1f;

    void Awake()
    {
        instance = this;
    }

    public void setPlayer(GameObject go)
    {
        player = go;
    }

    void Update()
    {
        charge = Mathf.Min(1f, charge + Time.deltaTime / chargeTime);
        MobileFireButton.instance.updateRotation(charge);
    }

    public void onMobileFireDown()
    {
        Networking.tryFire(charge);
        charge = 0f;
    }
}
