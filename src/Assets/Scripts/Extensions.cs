/*
 * Extension helpers for strings, colours, transforms, coroutines and sequences. The helpers stand
 * alone except the timed-coroutine pair. StartTimedCoroutine starts Timed, and Timed starts Run on
 * the same MonoBehaviour to wrap the caller's routine. Run raises a shared one-element flag when
 * the routine finishes. Timed checks that flag each frame until it is set or the time limit
 * passes, then stops Run if it had not finished.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ExtensionMethods
{
    public static class Extensions
    {
        public static string Md5Sum(this string str)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(str))).ToLowerInvariant();
        }

        public static string ToHex(this Color c)
        {
            return "#" + Byte(c.r) + Byte(c.g) + Byte(c.b) + Byte(c.a);
        }

        static string Byte(float f)
        {
            // Clamps to 0..1, scales and rounds half up: 0.5 gives 127.5 + 0.5 = 128, shown as 80,
            // and any value above 1 gives FF.
            return ((int)(Mathf.Clamp01(f) * 255f + 0.5f)).ToString("X2");
        }

        public static Color HexToColor(this string hex)
        {
            hex = hex.TrimStart('#');
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            // Six digits carry no alpha, so they are shifted up and made opaque: FF8000 becomes
            // FF8000FF, giving r 1, g 128/255, b 0, a 1. Any other length is read as red, green,
            // blue and alpha packed into the low 32 bits.
            if (hex.Length == 6)
                v = v << 8 | 0xFF;
            return new Color((v >> 24) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
        }

        public static void MoveTransform(this MonoBehaviour mb, float time, Vector3 pos, Quaternion rot, Transform parent, Vector3? scale = null)
        {
            mb.StartCoroutine(mb.DoMoveTransform(time, pos, rot, parent, scale));
        }

        // Reparents to parent (keeping the world pose), then moves to the given local pose over time seconds.
        public static IEnumerator DoMoveTransform(this MonoBehaviour mb, float time, Vector3 pos, Quaternion rot, Transform parent, Vector3? scale = null)
        {
            Transform t = mb.transform;
            t.parent = parent;
            Vector3 p0 = t.localPosition, s0 = t.localScale;
            Quaternion r0 = t.localRotation;
            // A time of zero or less skips the loop. The loop also stops before e reaches time, so
            // the exact target values are set after it.
            for (float e = 0f; e < time; e += Time.deltaTime)
            {
                if (!mb)
                    yield break;
                t.localPosition = Vector3.Lerp(p0, pos, e / time);
                t.localRotation = Quaternion.Lerp(r0, rot, e / time);
                if (scale.HasValue)
                    t.localScale = Vector3.Lerp(s0, scale.Value, e / time);
                yield return null;
            }
            if (!mb)
                yield break;
            t.localPosition = pos;
            t.localRotation = rot;
            if (scale.HasValue)
                t.localScale = scale.Value;
        }

        // Runs routine on mb; the returned coroutine ends when routine does, or after at most seconds (routine is then stopped).
        public static Coroutine StartTimedCoroutine(this MonoBehaviour mb, IEnumerator routine, float seconds)
        {
            return mb.StartCoroutine(Timed(mb, routine, seconds));
        }

        static IEnumerator Timed(MonoBehaviour mb, IEnumerator routine, float seconds)
        {
            // An array, because an iterator cannot take a ref parameter; Run sets done[0] once the
            // wrapped routine completes.
            bool[] done = { false };
            Coroutine c = mb.StartCoroutine(Run(routine, done));
            for (float end = Time.time + seconds; !done[0] && Time.time < end; )
                yield return null;
            if (!done[0])
                mb.StopCoroutine(c);
        }

        static IEnumerator Run(IEnumerator routine, bool[] done)
        {
            yield return routine;
            done[0] = true;
        }

        public static bool EqualEnumerables<T>(this IEnumerable<T> a, IEnumerable<T> b)
        {
            // Both null gives true, and exactly one null gives false.
            return a == null || b == null ? a == b : a.SequenceEqual(b);
        }
    }
}
