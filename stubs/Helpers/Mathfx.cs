// Stand-in for the Mathfx easing helper script (Unify wiki): interpolations from start to end at t in [0, 1].
using System;
using UnityEngine;

public static class Mathfx
{
    // Eases in and out (Hermite: 3t^2 - 2t^3).
    public static float SmoothStep(float start, float end, float t)
    {
        t = Mathf.Clamp01(t);
        return Mathf.Lerp(start, end, t * t * (3f - 2f * t));
    }

    // Eases in.
    public static float Coserp(float start, float end, float t)
    {
        return Mathf.Lerp(start, end, 1f - (float)Math.Cos(t * Math.PI * 0.5));
    }

    // Eases out.
    public static float Sinerp(float start, float end, float t)
    {
        return Mathf.Lerp(start, end, (float)Math.Sin(t * Math.PI * 0.5));
    }
}
