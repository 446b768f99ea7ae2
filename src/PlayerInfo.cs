using UnityEngine;

/// <summary>
/// Shows one ship's state on its child objects: Ship (with Cannons), Name, Rank, Health and Debris.
/// </summary>
public class PlayerInfo : MonoBehaviour
{
    public Sprite[] skins;
    public int debrisAmount = 10;

    public int id = -1;
    public float lastDamageBuffer;
    public bool isColliding;

    public void setID(int id)
    {
        this.id = id;
    }

    /// <summary>
    /// Clears what a pooled ship kept from the ship that used it before.
    /// </summary>
    public void Reset()
    {
        lastDamageBuffer = 0;
        isColliding = false;
        Transform ship = transform.Find("Ship");
        ship.GetComponent<entitySmoothingScript>().reset();
        ship.eulerAngles = new Vector3(0, 0, 0);
        transform.Find("Debris").GetComponent<ParticleSystem>().particleCount = 0;
    }

    public void setName(string name)
    {
        transform.Find("Name").GetComponent<TextMesh>().text = name;
    }

    public void setSkin(int skin)
    {
        transform.Find("Ship").GetComponent<SpriteRenderer>().sprite = skins[skin];
    }

    public void setRank(int rank)
    {
        // Ranks count from 0 on the wire.
        transform.Find("Rank").GetComponent<TextMesh>().text = "#" + (rank + 1);
    }

    /// <summary>
    /// Shows the first amount cannons under Ship/Cannons and hides the rest.
    /// </summary>
    public void setCannonAmount(int amount)
    {
        Transform cannons = transform.Find("Ship").Find("Cannons");
        for (int i = 0; i < cannons.childCount; i++)
        {
            cannons.GetChild(i).gameObject.SetActive(i < amount);
        }
    }

    public void setSize(float size)
    {
        transform.Find("Ship").localScale = new Vector3(size, size, 1);
    }

    /// <summary>
    /// Fills the health bar by fraction, 0 to 1.
    /// </summary>
    public void updateHealth(float fraction)
    {
        Transform health = transform.Find("Health");
        health.localScale = new Vector3(fraction, health.localScale.y, 1);
    }

    public void spawnDebris()
    {
        transform.Find("Debris").GetComponent<ParticleSystem>().Emit(debrisAmount);
    }

    public void enableCollider()
    {
        GetComponent<Collider2D>().enabled = true;
    }

    public void disableCollider()
    {
        GetComponent<Collider2D>().enabled = false;
    }
}
