using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A UI element that runs fade animations on its CanvasGroup and fits itself to the screen.
/// </summary>
public class SmartUI : MonoBehaviour
{
    public Vector2 referenceResolution = new Vector2(1920, 1080);

    private List<UIAnimation> animations = new List<UIAnimation>();

    public void addAnimation(UIAnimation animation, Action onDone = null)
    {
        animation.onDone = onDone;
        animations.Add(animation);
    }

    void Update()
    {
        foreach (UIAnimation animation in animations.ToArray())
        {
            animation.elapsed += Time.deltaTime;
            float progress = Mathf.Clamp01(animation.elapsed / animation.seconds);
            GetComponent<CanvasGroup>().alpha = animation.alpha(progress);
            if (progress >= 1)
            {
                animations.Remove(animation);
                if (animation.onDone != null)
                    animation.onDone();
            }
        }
    }

    /// <summary>
    /// Scales the element from the reference resolution to the screen; keepAspect scales both
    /// axes by the smaller factor.
    /// </summary>
    public void updateSize(bool keepAspect)
    {
        float x = Screen.width / referenceResolution.x, y = Screen.height / referenceResolution.y;
        if (keepAspect)
            x = y = Mathf.Min(x, y);
        transform.localScale = new Vector3(x, y, 1);
    }
}

/// <summary>
/// An animation of a SmartUI's alpha over some seconds.
/// </summary>
public abstract class UIAnimation
{
    public float seconds, elapsed;
    public Action onDone;

    protected UIAnimation(float seconds)
    {
        this.seconds = seconds;
    }

    public abstract float alpha(float progress);
}

public class fadeIn : UIAnimation
{
    public fadeIn(float seconds) : base(seconds) { }

    public override float alpha(float progress)
    {
        return progress;
    }
}

public class fadeOut : UIAnimation
{
    public fadeOut(float seconds) : base(seconds) { }

    public override float alpha(float progress)
    {
        return 1 - progress;
    }
}
