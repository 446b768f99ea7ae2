using UnityEngine;

/// <summary>
/// Grows or shrinks its object towards targetScale over a few frames.
/// </summary>
public class ScaleSmoother : MonoBehaviour
{
    public Vector3 targetScale = new Vector3(1, 1, 1);
    public float smoothing = 2f; // share of the difference covered each second

    void Update()
    {
        transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.deltaTime * smoothing);
    }
}
