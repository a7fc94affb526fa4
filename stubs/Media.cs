// A stand-in for the Unity engine: sound, rendering and camera types. Nothing is drawn or heard;
// the values are kept so the host can print them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public static class AudioSettings
    {
        // The audio clock runs on in real time, paused or not, and a new scene does not reset it.
        public static double dspTime { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public int timeSamples;
        // The host's: the last clip asked for and when the scheduled play begins.
        public AudioClip lastClip;
        public double scheduledTime = -1;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1) => lastClip = clip;
        public void PlayScheduled(double time) => scheduledTime = time;
        public void Play()
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1)
        {
        }
    }

    public class Texture : Object
    {
    }

    public enum RenderTextureFormat
    {
        ARGB32,
    }

    public enum RenderTextureReadWrite
    {
        sRGB,
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
        }
    }

    public class Material : Object
    {
        public Color color = new Color(1, 1, 1);
        public Texture mainTexture;
        // The host's: texture offsets and floats by name or property ID.
        public readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
        public readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            textureOffsets = new Dictionary<string, Vector2>(source.textureOffsets);
            floats = new Dictionary<int, float>(source.floats);
        }

        public void SetTextureOffset(string propertyName, Vector2 offset) => textureOffsets[propertyName] = offset;
        public void SetFloat(int propertyID, float value) => floats[propertyID] = value;
    }

    public static class Shader
    {
        static readonly List<string> _properties = new List<string>();

        public static int PropertyToID(string propertyName)
        {
            if (!_properties.Contains(propertyName))
            {
                _properties.Add(propertyName);
            }
            return _properties.IndexOf(propertyName);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [System.NonSerialized] bool _ownMaterial;

        public Material material
        {
            get
            {
                if (!_ownMaterial)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    _ownMaterial = true;
                }
                return sharedMaterial;
            }
        }
    }

    public class Sprite : Object
    {
    }

    public class Animation : Behaviour
    {
        public bool isPlaying;

        public bool Play() => isPlaying = true;
    }

    public class Camera : Behaviour
    {
        const float PIXEL_WIDTH = 1920;
        const float PIXEL_HEIGHT = 1080;

        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public RenderTexture targetTexture;

        public float aspect => PIXEL_WIDTH / PIXEL_HEIGHT;

        public static Camera main => Engine.gameObjects.Where(g => g.activeInHierarchy && g.tag == "MainCamera")
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        float HalfViewTangent => Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2) / Mathf.Cos(fieldOfView * Mathf.Deg2Rad / 2);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var scale = HalfViewTangent * local.z;
            return new Vector3((local.x / (scale * aspect) + 1) / 2 * PIXEL_WIDTH, (local.y / scale + 1) / 2 * PIXEL_HEIGHT, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var local = new Vector3((position.x / PIXEL_WIDTH * 2 - 1) * HalfViewTangent * aspect,
                (position.y / PIXEL_HEIGHT * 2 - 1) * HalfViewTangent, 1);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}
