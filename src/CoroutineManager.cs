using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Shared tweens, run as coroutines by whoever starts them (the caller's StartCoroutine, or this
/// object's for callers that may be switched off).
/// </summary>
public class CoroutineManager : MonoBehaviour
{
    public static CoroutineManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Scales the transform from its current local scale to scale over duration seconds, then
    /// calls onComplete.
    /// </summary>
    public IEnumerator Scale(Transform target, Vector3 scale, float duration, Action onComplete = null)
    {
        Vector3 start = target.localScale;
        float t = 0f;

        while (t < duration)
        {
            if (target == null)
            {
                yield break;
            }

            target.localScale = Vector3.Lerp(start, scale, t / duration);
            t += Time.deltaTime;
            yield return null;
        }

        if (target == null)
        {
            yield break;
        }

        target.localScale = scale;

        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Fades a text's top and bottom colours (color, color2) to top and bottom over duration
    /// seconds.
    /// </summary>
    public IEnumerator FadeGradient(tk2dTextMesh text, Color top, Color bottom, float duration)
    {
        Color startTop = text.color;
        Color startBottom = text.color2;
        float t = 0f;

        while (t < duration)
        {
            if (text == null)
            {
                yield break;
            }

            float f = t / duration;
            text.color = Color.Lerp(startTop, top, f);
            text.color2 = Color.Lerp(startBottom, bottom, f);
            t += Time.deltaTime;
            yield return null;
        }

        if (text == null)
        {
            yield break;
        }

        text.color = top;
        text.color2 = bottom;
    }

    /// <summary>
    /// Grows the transform to peak over upTime, then settles it to rest over downTime.
    /// </summary>
    public IEnumerator Bounce(Transform target, Vector3 peak, Vector3 rest, float upTime, float downTime)
    {
        yield return Scale(target, peak, upTime);
        yield return Scale(target, rest, downTime);
    }
}
