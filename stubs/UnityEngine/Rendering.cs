// Stand-in for Unity's rendering assets and components: Renderer, MeshRenderer, Material, Shader, Sprite
// and ParticleSystem. Nothing is drawn or emitted; the values set are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object {}

    public class Shader : Object
    {
        public static int PropertyToID(string name) { return Animator.StringToHash(name); }
    }

    public class Material : Object
    {
        public Vector2 mainTextureScale = new Vector2(1f, 1f);
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public Color GetColor(int nameID) { return colors.TryGetValue(nameID, out Color c) ? c : default(Color); }
        public void SetColor(int nameID, Color value) { colors[nameID] = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[0];

        // The first material; a renderer without one gets a blank material.
        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : (materials = new[] { new Material() })[0]; }
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }
    }

    public class MeshRenderer : Renderer {}

    public struct ParticleCollisionEvent {}

    public class ParticleSystem : Component
    {
        public void Stop(bool withChildren) {}
        public void Clear(bool withChildren) {}
        public int GetSafeCollisionEventSize() { return 0; }
        public int GetCollisionEvents(GameObject go, ParticleCollisionEvent[] collisionEvents) { return 0; }
    }
}
