// Stand-in for UnityEngine's physics: colliders and rigidbodies keep their values (nothing moves by itself); a raycast
// hits the object the host's pointer is over (Input.SetPointer) when it has an enabled collider on a layer in the mask.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { VelocityChange }

    public abstract class Collider : Behaviour {}

    public class BoxCollider : Collider {}

    public class Rigidbody : Component
    {
        [NonSerialized] public Vector3 velocity;

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) { velocity += force; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;

        public Transform transform { get { return collider ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider ? collider.GetComponentInParent<Rigidbody>() : null; } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }
        // The default mask is every layer but "Ignore Raycast" (2), as in Unity.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = ~4)
        {
            hitInfo = default(RaycastHit);
            GameObject go = Input.PointerObject;
            if (!go || !go.activeInHierarchy || (layerMask & 1 << go.layer) == 0) return false;
            Collider c = go.GetComponents<Collider>().FirstOrDefault(x => x.enabled);
            if (c == null) return false;
            hitInfo.collider = c;
            hitInfo.point = go.transform.position;
            hitInfo.normal = -direction.normalized;
            return true;
        }
    }
}
