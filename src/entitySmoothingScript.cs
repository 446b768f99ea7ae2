using UnityEngine;

/// <summary>
/// Moves its transform towards the last position and angle the server sent, so entities glide
/// between packets; the first target after a reset is taken at once.
/// </summary>
public class entitySmoothingScript : MonoBehaviour
{
    public float smoothing = 10f; // share of the distance covered each second

    private Vector3 targetPosition, targetAngle;
    private bool hasPosition, hasAngle;

    public void SetPosition(Vector3 position)
    {
        targetPosition = position;
        if (!hasPosition)
            transform.position = position;
        hasPosition = true;
    }

    public void SetAngle(Vector3 angle)
    {
        targetAngle = angle;
        if (!hasAngle)
            transform.eulerAngles = angle;
        hasAngle = true;
    }

    public void reset()
    {
        hasPosition = false;
        hasAngle = false;
    }

    void Update()
    {
        float t = Time.deltaTime * smoothing;
        if (hasPosition)
            transform.position = Vector3.Lerp(transform.position, targetPosition, t);
        if (hasAngle)
        {
            // The angle turns the short way round.
            Vector3 angle = transform.eulerAngles;
            float turn = ((targetAngle.z - angle.z) % 360 + 540) % 360 - 180;
            angle.z += turn * Mathf.Clamp01(t);
            transform.eulerAngles = angle;
        }
    }
}
