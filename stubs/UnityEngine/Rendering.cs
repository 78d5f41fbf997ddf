// Stand-in for the Unity engine: Renderer, Material, Shader, Sprite, ParticleSystem, Gizmos, Cursor (nothing is drawn). Not Unity's code; written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> _byName = new Dictionary<string, Shader>();

        Shader(string name) { this.name = name; }

        // The shader of that name: always found, one instance a name.
        public static Shader Find(string name)
        {
            if (!_byName.TryGetValue(name, out Shader s) || s == null) _byName[name] = s = new Shader(name);
            return s;
        }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Shader shader { get; set; }
    }

    public class Renderer : Component
    {
        Material _material;

        // This renderer's own material, made on first use.
        public Material material
        {
            get => _material ??= new Material(Shader.Find("Standard"));
            set => _material = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Sprite : Object
    {
        // Stand-in constructor: a blank sprite with that name.
        public Sprite(string name) { this.name = name; }
    }

    public class ParticleSystem : Component
    {
        public float startSpeed = 5f;
        public float startSize = 1f;
        public float gravityModifier;
    }

    public static class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
