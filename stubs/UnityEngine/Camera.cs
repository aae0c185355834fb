// Stand-in for UnityEngine.Camera: Camera.main and the conversions between the world and a Screen.width x Screen.height
// screen for a pinhole (or orthographic) camera looking along its transform's forward. Nothing is rendered.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum TransparencySortMode { Default, Orthographic = 2 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public TransparencySortMode transparencySortMode;

        // The enabled camera tagged "MainCamera", else the first enabled one.
        public static Camera main
        {
            get
            {
                Camera[] all = FindObjectsOfType<Camera>();
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }

        // Half the screen's height in world units at the given distance.
        float HalfHeight(float depth)
        {
            return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * (depth == 0f ? 1e-5f : depth);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = Screen.height * 0.5f, s = h / HalfHeight(p.z);
            return new Vector3(Screen.width * 0.5f + p.x * s, h + p.y * s, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = Screen.height * 0.5f, s = HalfHeight(position.z) / h;
            var p = new Vector3((position.x - Screen.width * 0.5f) * s, (position.y - h) * s, position.z);
            return transform.position + transform.rotation * p;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, orthographic ? transform.forward : near - transform.position);
        }
    }
}
