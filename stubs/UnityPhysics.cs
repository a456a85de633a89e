// Stand-in for the Unity engine's physics, camera, rendering and audio: colliders are axis-aligned
// boxes, nothing is drawn and no sound device is used.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public abstract class Collider : Behaviour
    {
        public abstract Bounds bounds { get; }
    }

    // Boxes stay axis-aligned here: the transform's rotation is not applied to them.
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => new(transform.position + center, size);
    }

    public class CharacterController : Collider
    {
        const float Skin = 1e-4f;
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center;

        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        // The capsule is taken as its bounding box.
        public override Bounds bounds => new(transform.position + center, new Vector3(radius * 2f, height, radius * 2f));

        /// <summary>
        /// Moves along Y, then X, then Z, each as far as the boxes allow; a blocked downward move grounds it.
        /// </summary>
        public void Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            Vector3 moved = Vector3.zero;
            List<Bounds> solids = Physics.Colliders().OfType<BoxCollider>().Select(c => c.bounds).ToList();
            isGrounded = false;
            foreach (int axis in new[] { 1, 0, 2 })
            {
                Bounds self = new(start + moved + center, bounds.size);
                float d = motion[axis];
                foreach (Bounds b in solids.Where(b => Beside(self, b, axis)))
                {
                    if (d > 0f && self.max[axis] <= b.min[axis] + Skin) d = Mathf.Min(d, Mathf.Max(0f, b.min[axis] - self.max[axis]));
                    else if (d < 0f && self.min[axis] >= b.max[axis] - Skin) d = Mathf.Max(d, Mathf.Min(0f, b.max[axis] - self.min[axis]));
                }
                if (axis == 1 && motion.y < 0f && d > motion.y) isGrounded = true;
                moved[axis] = d;
            }
            transform.position = start + moved;
            velocity = Time.deltaTime > 0f ? moved / Time.deltaTime : Vector3.zero;
        }

        // Overlapping on the two other axes, so moving along this one can run into the box.
        static bool Beside(Bounds a, Bounds b, int axis) => Enumerable.Range(0, 3).All(i =>
            i == axis || (a.min[i] < b.max[i] - Skin && a.max[i] > b.min[i] + Skin));
    }

    public static class Physics
    {
        internal static IEnumerable<Collider> Colliders() => Object.FindObjectsOfType<Collider>().Where(c => c.enabled);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = ~0) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        /// <summary>
        /// The nearest box face the ray enters; a ray that starts inside a collider does not hit it.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                Bounds b = c.bounds;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int face = 0;
                for (int i = 0; i < 3; i++)
                {
                    if (Mathf.Abs(dir[i]) < 1e-8f)
                    {
                        if (origin[i] < b.min[i] || origin[i] > b.max[i]) exit = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > enter) (enter, face) = (t1, i);
                    exit = Mathf.Min(exit, t2);
                }
                if (enter < 0f || enter > exit || enter > maxDistance) continue;
                maxDistance = enter;
                Vector3 normal = Vector3.zero;
                normal[face] = -MathF.Sign(dir[face]);
                hitInfo = new RaycastHit { point = origin + dir * enter, normal = normal, distance = enter, collider = c };
            }
            return hitInfo.collider != null;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        // No screen here to take the aspect from: square until set.
        public float aspect = 1f;
        public RenderTexture targetTexture;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        public Ray ViewportPointToRay(Vector3 position)
        {
            float h = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 dir = transform.forward + transform.right * ((position.x * 2f - 1f) * h * aspect) + transform.up * ((position.y * 2f - 1f) * h);
            return new Ray(transform.position, dir);
        }
    }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        int w;
        bool created;

        public RenderTexture(int width, int height, int depth) => (w, this.height) = (width, height);

        // As in Unity, a created texture cannot change size until it is released.
        public int width
        {
            get => w;
            set => w = created ? throw new InvalidOperationException("Setting the size of a created RenderTexture is not supported.") : value;
        }

        public int height { get; }

        public bool Create() => created = true;
        public void Release() => created = false;
    }

    public class Shader : Object
    {
        // The built-in pipeline's shaders only: this stand-in has no HDRP.
        static readonly string[] builtIn = { "Standard", "Unlit/Color", "Unlit/Texture" };

        public static Shader Find(string name) => builtIn.Contains(name) ? new Shader { name = name } : null;
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;

        public Material(Shader shader) => this.shader = shader;
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class Canvas : Behaviour { }

    public class AudioClip : Object { }

    // No sound device: a source only keeps its settings and whether it is playing.
    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public AudioClip clip;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip oneShot) => isPlaying |= oneShot != null;
    }
}
