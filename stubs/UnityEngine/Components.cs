// Engine stand-in: camera, renderers, texts, colliders, 2D physics, animator and audio (see Engine.cs).
// Nothing is drawn or played; each keeps the state that the scripts set and read.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public const int pixelWidth = 720;
        public const int pixelHeight = 1280;

        public float orthographicSize = 5;

        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>The first camera of the scene.</summary>
        public static Camera main => Engine.objects.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x / pixelWidth - 0.5f) * 2 * orthographicSize * aspect,
                               c.y + (p.y / pixelHeight - 0.5f) * 2 * orthographicSize, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(((p.x - c.x) / (2 * orthographicSize * aspect) + 0.5f) * pixelWidth,
                               ((p.y - c.y) / (2 * orthographicSize) + 0.5f) * pixelHeight, p.z - c.z);
        }
    }

    /// <summary>A named blank placeholder for a picture.</summary>
    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string property, float value)
        {
            floats[property] = value;
        }
    }

    public class Renderer : Component
    {
        private Material instance;

        public int sortingOrder;

        /// <summary>This renderer's own material, made on first use.</summary>
        public Material material => instance ??= new Material();
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;

        public abstract Bounds bounds { get; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 p = transform.position;
                return new Bounds
                {
                    center = new Vector3(p.x + offset.x * s.x, p.y + offset.y * s.y, p.z),
                    size = new Vector3(System.Math.Abs(size.x * s.x), System.Math.Abs(size.y * s.y), 0)
                };
            }
        }
    }

    /// <summary>Overlap tests over the enabled colliders of active objects; the lowest z comes first.</summary>
    public static class Physics2D
    {
        private static IEnumerable<Collider2D> Overlapping(Vector2 a, Vector2 b)
        {
            float minX = System.Math.Min(a.x, b.x), maxX = System.Math.Max(a.x, b.x);
            float minY = System.Math.Min(a.y, b.y), maxY = System.Math.Max(a.y, b.y);
            return Engine.objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.GetComponents<Collider2D>())
                .Where(c => c.enabled && c.bounds.min.x <= maxX && c.bounds.max.x >= minX && c.bounds.min.y <= maxY && c.bounds.max.y >= minY)
                .OrderBy(c => c.transform.position.z);
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            return Overlapping(point, point).FirstOrDefault();
        }

        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB)
        {
            return Overlapping(pointA, pointB).FirstOrDefault();
        }

        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results)
        {
            int count = 0;
            foreach (Collider2D c in Overlapping(pointA, pointB).Take(results.Length))
            {
                results[count++] = c;
            }
            return count;
        }
    }

    /// <summary>Plays nothing: it records the triggers set on it.</summary>
    public class Animator : Behaviour
    {
        public readonly List<string> triggers = new List<string>();

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }
    }

    /// <summary>Plays nothing: it prints which source of its object played, and at what volume.</summary>
    public class AudioSource : Behaviour
    {
        public float volume = 1;

        public void Play()
        {
            int index = System.Array.IndexOf(GetComponents<AudioSource>(), this);
            Debug.Log("AudioSource " + index + " plays at volume " + volume);
        }
    }
}
