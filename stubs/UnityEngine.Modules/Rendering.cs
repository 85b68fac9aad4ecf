// Stand-in for the engine's rendering types (renderers, sprites, materials, camera, screen, particles): they hold values and draw nothing.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum TransparencySortMode
    {
        Default,
        Perspective,
        Orthographic,
        CustomAxis
    }

    public sealed class Shader : Object
    {
        Shader()
        {
        }

        /// <summary>
        /// In this stub any name, known or not, gives a new Shader, and each call gives a distinct
        /// one; Unity returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
        }
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }

    public class Renderer : Component
    {
        // Kept outside the fields, so a clone makes its own copy.
        static readonly ConditionalWeakTable<Renderer, Material> copies = new ConditionalWeakTable<Renderer, Material>();

        public bool enabled = true;
        public Material sharedMaterial;

        // The renderer's own copy of the shared material, made on first use.
        public Material material
        {
            get
            {
                Material m;
                if (!copies.TryGetValue(this, out m) || m != sharedMaterial)
                {
                    // The copy keeps the source's name unchanged, whereas Unity appends "
                    // (Instance)" to the name of the material it makes.
                    m = sharedMaterial != null ? new Material(sharedMaterial) : new Material(Shader.Find("Default"));
                    copies.Remove(this);
                    copies.Add(this, m);
                    sharedMaterial = m;
                }
                return m;
            }
            set
            {
                sharedMaterial = value;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = new Vector2(1, 1);
    }

    public class TrailRenderer : Renderer
    {
        public float startWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        // No trail points are kept, so there is nothing to remove.
        public void Clear()
        {
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public static class Screen
    {
        /// <summary>
        /// These are plain settable fields with fixed starting values, whereas Unity's Screen.width
        /// and height are read-only and report the actual display.
        /// </summary>
        public static int width = 720;
        public static int height = 1280;
    }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();

        public float orthographicSize = 5f;
        public bool orthographic = true;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public TransparencySortMode transparencySortMode;

        public Camera()
        {
            all.Add(this);
        }

        // The first active camera tagged "MainCamera", else the first active one.
        public static Camera main
        {
            get
            {
                var live = ModuleLoop.Live(all).FindAll(c => c.isActiveAndEnabled);
                // Falling back to an untagged camera happens only in this stub; Unity's
                // Camera.main returns null when no enabled camera is tagged MainCamera.
                return live.Find(c => c.CompareTag("MainCamera")) ?? live.Find(c => true);
            }
        }

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        // Orthographic projection; z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // The orthographic flag is never read, so a camera set to perspective is still
            // projected orthographically here, unlike in Unity.
            float unit = orthographicSize / (pixelHeight * 0.5f);
            var local = new Vector3((p.x - pixelWidth * 0.5f) * unit, (p.y - pixelHeight * 0.5f) * unit, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float unit = orthographicSize / (pixelHeight * 0.5f);
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(local.x / unit + pixelWidth * 0.5f, local.y / unit + pixelHeight * 0.5f, local.z);
        }
    }

    public class ParticleSystem : Component
    {
        public struct CollisionModule
        {
            readonly ParticleSystem system;

            internal CollisionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.collisionEnabled; }
                set { system.collisionEnabled = value; }
            }
        }

        // Particles asked for by Emit, summed.
        public int emittedCount;
        public bool collisionEnabled;
        bool playing = true;

        public CollisionModule collision
        {
            get { return new CollisionModule(this); }
        }

        public bool isPlaying
        {
            get { return playing && gameObject.activeInHierarchy; }
        }

        public void Emit(int count)
        {
            emittedCount += count;
        }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
