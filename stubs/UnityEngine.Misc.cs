// Stand-in for the Unity engine API (UnityEngine): input, screen, application, camera, physics
// raycasts, renderers, materials, sprites, particles, text meshes and audio. Nothing is drawn or
// heard: these keep the values the scripts set and record what would happen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    /// <summary>Input as the host fed it through PlayerLoop.Touch / PressKey; it lasts one frame.</summary>
    public static class Input
    {
        public static Touch[] touches => (Touch[])PlayerLoop.s_Touches.Clone();
        public static Vector3 mousePosition => PlayerLoop.s_MousePosition;
        /// <summary>
        /// Only "Fire1" is known here, and it reads the host's click; any other name gives false,
        /// whereas Unity reads whatever buttons the project's input settings define.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => buttonName == "Fire1" && PlayerLoop.s_Click;
        public static bool GetKeyDown(KeyCode key) => PlayerLoop.s_Keys.Contains(key);
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1080 by 1920 portrait whatever the host is, and safeArea below
        /// covers the whole of it; Unity reports the real display's size and safe area.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11,
    }

    public static class Application
    {
        /// <summary>The stand-in plays the mobile (Android) build.</summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(PlayerLoop.DataPath); return PlayerLoop.DataPath; }
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
            PlayerLoop.LastOpenedUrl = url;
        }

        public static void Quit() => PlayerLoop.Quit();
    }

    public sealed class WWW
    {
        public static string EscapeURL(string s) => HttpUtility.UrlEncode(s, Encoding.UTF8);
    }

    public struct LayerMask
    {
        /// <summary>The layer's index; the scripts ask only for Unity's built-in "UI" layer (5).</summary>
        public static int NameToLayer(string layerName) => layerName == "UI" ? 5 : -1;
    }

    /// <summary>Orthographic camera whose screen points are world points with the same x and y.</summary>
    public sealed class Camera : Behaviour
    {
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] bool m_Orthographic = true;
        [SerializeField] Rect m_Rect = new Rect(0, 0, 1, 1);

        /// <summary>The first enabled live camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in PlayerLoop.s_Components)
                {
                    if (!(c is Camera cam) || c.m_Destroyed || !cam.enabled || !c.m_GameObject.IsLive || !c.m_GameObject.activeInHierarchy) continue;
                    if (c.m_GameObject.tag == "MainCamera") return cam;
                }
                return null;
            }
        }

        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public Rect rect { get => m_Rect; set => m_Rect = value; }

        /// <summary>
        /// orthographicSize and rect play no part: the pixel position becomes the world x and y
        /// unchanged, while Unity maps pixels through the camera's view.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos) => new Ray(new Vector3(pos.x, pos.y, transform.position.z), Vector3.forward);    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);

        /// <summary>The nearest enabled collider on an active object in layerMask whose bounds the ray enters.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = float.PositiveInfinity;
            foreach (var c in PlayerLoop.s_Components)
            {
                if (!(c is Collider col) || c.m_Destroyed || !col.enabled) continue;
                var go = c.m_GameObject;
                if (!go.IsLive || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                if (Enter(ray, col.bounds, maxDistance, out float d) && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = col };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>
        /// A ray that starts inside the bounds hits at distance 0 here, while Unity skips colliders
        /// that hold the ray's origin. The test is also made against the axis-aligned bounds rather
        /// than the collider's own shape, so a rotated box is hit over its larger enclosing box.
        /// </summary>
        static bool Enter(Ray ray, Bounds b, float maxDistance, out float dist)
        {
            float tmin = 0f, tmax = maxDistance;
            dist = 0f;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] mn = { b.min.x, b.min.y, b.min.z }, mx = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            dist = tmin;
            return true;
        }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 size { get => m_Size; set => m_Size = value; }

        /// <summary>World-space box around the transformed local box.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 h = m_Size * 0.5f, min = Vector3.one * float.PositiveInfinity, max = Vector3.one * float.NegativeInfinity;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
                    var p = transform.TransformPoint(corner);
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class Material : Object
    {
        [SerializeField] Color m_Color = Color.white;

        internal Material() { }
        public Material(Material source) { m_Color = source.m_Color; name = source.name; }

        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        bool m_OwnsMaterial;

        /// <summary>This renderer's own material: copied from the shared one on first use, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (!m_OwnsMaterial)
                {
                    m_Material = m_Material != null ? new Material(m_Material) { name = m_Material.name + " (Instance)" } : new Material { name = "Default-Material (Instance)" };
                    m_OwnsMaterial = true;
                }
                return m_Material;
            }
            set { m_Material = value; m_OwnsMaterial = true; }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Color m_Color = Color.white;

        public Color color { get => m_Color; set => m_Color = value; }
    }

    public sealed class TrailRenderer : Renderer
    {
        [SerializeField] Color m_StartColor = Color.white;
        [SerializeField] Color m_EndColor = Color.white;

        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        public Color endColor { get => m_EndColor; set => m_EndColor = value; }
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>Would start the effect; nothing is drawn here.</summary>
        public void Play() { }
    }

    public sealed class TextMesh : Component
    {
        [SerializeField] string m_Text = "";

        public string text { get => m_Text; set => m_Text = value; }
    }

    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        /// <summary>
        /// The texture, rect and pivot are ignored and the sprite holds no image, where Unity
        /// builds the sprite from that region of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public sealed class AudioClip : Object
    {
        AudioClip() { }

        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    /// <summary>Keeps what would play: clip, volume, loop; PlayerLoop.PlayedClips lists every Play.</summary>
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_Loop;
        bool m_Playing;
        float m_StartedAt;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }

        public bool isPlaying =>
            m_Playing && m_Clip != null && (m_Loop || Time.unscaledTime - m_StartedAt < m_Clip.length);

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            m_Playing = true;
            m_StartedAt = Time.unscaledTime;
            PlayerLoop.PlayedClips.Add(m_Clip == null ? "" : m_Clip.name);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (!isActiveAndEnabled || clip == null) return;
            PlayerLoop.PlayedClips.Add(clip.name);
        }

        public void Stop() => m_Playing = false;
    }

    public sealed class Canvas : Behaviour { }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleLeft, MiddleRight,
    }
}
