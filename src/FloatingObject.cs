/*
 * Controls a floating marker with four alternative sprites, a set of tiles and a numeric text
 * label. Awake finds the children early and records each sprite's starting color. setToType shows
 * one sprite and setValue writes the label. visibility tints everything by a factor derived from a
 * percentage and hides the label unless that percentage is above 0.99.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloatingObject : MonoBehaviour
{

    private SpriteRenderer People, Cannon, Pole, Boat;
    private TextMesh tm;
    private MeshRenderer mr;
    private List<SpriteRenderer> tiles = new List<SpriteRenderer>();
    // The prefab's colors, so visibility scales from them instead of compounding on each call.
    private Color peopleBase, cannonBase, poleBase, boatBase;

    
    // Use this for initialization
    void Start()
    {
        // These lookups need child objects named Pole, Cannon, People, Boat and Amount. If one is
        // missing, Find returns null and the GetComponent call throws.
        Pole = transform.Find("Pole").GetComponent<SpriteRenderer>();
        Cannon = transform.Find("Cannon").GetComponent<SpriteRenderer>();
        People = transform.Find("People").GetComponent<SpriteRenderer>();
        Boat = transform.Find("Boat").GetComponent<SpriteRenderer>();
        tm = transform.Find("Amount").GetComponent<TextMesh>();
        mr = transform.Find("Amount").GetComponent<MeshRenderer>();
    }

    //so that we can call setToType without getting NRE if the object is not yet active in the scene
    void Awake()
    {
        Start();
        // The base colors are read only after Start has filled the renderer fields.
        peopleBase = People.color; cannonBase = Cannon.color; poleBase = Pole.color; boatBase = Boat.color;
        tm.text = "0";
        
        // This local mr hides the field of the same name. The label is drawn on the Player sorting
        // layer at order 50.
        var mr = tm.gameObject.GetComponent<MeshRenderer>();
        mr.sortingLayerName = "Player";
        mr.sortingOrder = 50;
    
        // The SpriteRenderers under Tiles are gathered once here, and later visibility calls tint
        // this fixed list.
        tiles.AddRange(transform.Find("Tiles").GetComponentsInChildren<SpriteRenderer>());
    }

    Vector4 colorFromVisibility(float percentage)
    {
        if (percentage > 0.99f)
        {
            return Vector4.one;
        }
        // A percentage of 0 gives an alpha factor of 0.2 and 0.5 gives 0.6, so the marker never
        // fades to fully transparent.
        return new Vector4(0.8f,0.9f,1f,0.2f + 0.8f*percentage);
    }

    Color scaleColor(Color c, Vector4 scale)
    {
        return new Color(c.r * scale.x, c.g * scale.y, c.b * scale.z, c.a * scale.w);
    }

    public void visibility(float percentage)
    {
        var scale = colorFromVisibility(percentage);
        foreach(var tile in tiles)
        {
            // Each tile's color is first set to the scale itself and then multiplied by it. At 0.5
            // a tile ends at (0.64, 0.81, 1, 0.36) whatever its earlier color was.
            var color = tile.color = colorFromVisibility(percentage);
            tile.color = scaleColor(color, scale);
        }

        // Scaling from the recorded base colors means repeated calls at the same percentage give
        // the same result.
        People.color = scaleColor(peopleBase, scale);
        Cannon.color = scaleColor(cannonBase, scale);
        Pole.color = scaleColor(poleBase, scale);
        Boat.color = scaleColor(boatBase, scale);

        // This is true only when colorFromVisibility returned Vector4.one, which happens above
        // 0.99.
        if (scale == Vector4.one)
        {
            tm.gameObject.SetActive(true);
        }
        else
        {
            tm.gameObject.SetActive(false);
        }
    }

    public void setValue(string amount)
    {
        if (tm == null)
        {
            // setValue can run before the label has been looked up, so the lookups are done on
            // demand.
            Start();
        }
        tm.text = amount;
    }

    /// <summary>
    /// People = 1, Cannon = 2, Pole = 3, Boat = 4
    /// </summary>
    public void setToType(int type)
    {
        // Only the sprite matching the code stays active. Any value other than 1 to 4 hides all
        // four sprites.
        People.gameObject.SetActive(type == 1);
        Cannon.gameObject.SetActive(type == 2);
        Pole.gameObject.SetActive(type == 3);
        Boat.gameObject.SetActive(type == 4);
    }
}
