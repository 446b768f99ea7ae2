/*
 * Controls how a projectile sprite and its trail look. Awake and Reset give both full colors and
 * an empty trail. visibility fades them by a factor derived from a percentage. The first
 * visibility call after a reset also spawns a splash particle, gives it a two-second
 * RemoveAfterTime, and plays a random splash sound. hasSplashed limits that to once per reset.
 */
using UnityEngine;

public class Bullet : MonoBehaviour {

    SpriteRenderer sr;
    bool hasSplashed = false;

    void Awake()
    {
        // Clear removes any trail points already recorded before the colors are set.
        transform.GetChild(0).GetComponent<TrailRenderer>().Clear();
        sr = GetComponent<SpriteRenderer>();
        sr.color = new Color(1f * 255, 1f * 255, 1f * 255, 1f*255);

        var tr = transform.GetChild(0).GetComponent<TrailRenderer>();
        tr.startColor = new Color(1f * 255, 1f * 255, 1f * 255, 50f);
        tr.endColor = new Color(1f * 255, 1f * 255, 1f * 255, 0f * 255);
        hasSplashed = false;
    }

    /// <summary>
    /// Repeats Awake's setup so a reused bullet starts again with full colors, an empty trail and
    /// its splash still pending.
    /// </summary>
    public void Reset()
    {
        transform.GetChild(0).GetComponent<TrailRenderer>().Clear();
        sr = GetComponent<SpriteRenderer>();
        sr.color = new Color(1f * 255, 1f * 255, 1f * 255, 1f * 255);

        var tr = transform.GetChild(0).GetComponent<TrailRenderer>();
        tr.startColor = new Color(1f * 255, 1f * 255, 1f * 255, 50f);
        tr.endColor = new Color(1f * 255, 1f * 255, 1f * 255, 0f * 255);
        hasSplashed = false;
    }

    Vector4 colorFromVisibility(float percentage)
    {
        if (percentage > 0.99f)
        {
            return Vector4.one;
        }
        // For example, 0.5 gives (0.8, 0.9, 1, 0.35). At about 0.11 and below, the alpha factor is
        // zero or negative.
        return new Vector4(0.8f,0.9f,1f,0.9f*percentage - 0.1f);
    }

    Color scaleColor(Color c, Vector4 scale)
    {
        return new Color(c.r * scale.x, c.g * scale.y, c.b * scale.z, c.a * scale.w);
    }

    public void visibility(float percentage)
    {
        if (!hasSplashed)
        {
            var splash = GamePrefabBatcher.GetInstance(Consts.instance.SplashParticle, Consts.instance.Entities.transform, transform.position);
            ConstsSounds.instance.playBufferedSound(ConstsSounds.instance.getRandomSplashSound(), transform.position, 0.25f /* sec */, 1);

            // The component is added only when the instance lacks one, so a reused splash object
            // does not collect duplicates.
            if (splash.GetComponent<RemoveAfterTime>() == null)
            {
                splash.AddComponent<RemoveAfterTime>();
            }

            splash.GetComponent<RemoveAfterTime>().killTime = 2f;
            hasSplashed = true;
        }

        if (sr == null)
        {
            sr = GetComponent<SpriteRenderer>();
        }

        var scale = colorFromVisibility(percentage);

        // This scales the current color rather than a stored base, so repeated calls multiply
        // together. Two calls at 0.5 leave red at 0.64 of where it started.
        sr.color = scaleColor(sr.color, scale);

        var tr = transform.GetChild(0).GetComponent<TrailRenderer>();
        tr.startColor = scaleColor(tr.startColor, scale);
        var endColor = tr.endColor;
        endColor = scaleColor(endColor, scale);
        // The trail's end is forced fully transparent whatever the scale.
        endColor.a = 0f;
        tr.endColor = endColor;
    }
}
