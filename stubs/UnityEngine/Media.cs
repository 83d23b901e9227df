// Stand-in for the Unity engine (UnityEngine.dll): art, sound, particles and animation, kept as plain placeholders (no drawing, no sound;
// an animator only times the end event of its clip).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public Vector2 texelSize => new Vector2(1f / width, 1f / height);
    }

    // Missing art: a blank texture (100x100 unless made with a size).
    public class Texture2D : Texture
    {
        public Texture2D() : this(100, 100) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; } = new Texture2D();
        public Rect rect => new Rect(0, 0, texture.width, texture.height);
        public float pixelsPerUnit { get; private set; } = 100;
    }

    public class Shader : Object { }

    public class Material : Object { }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public struct CharacterInfo
    {
        public int advance { get; set; }
    }

    // No glyphs: a character's advance is its font size (half of it for ASCII), enough for the game's line counts.
    public class Font : Object
    {
        public int fontSize { get; set; } = 14;
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname, fontSize = size };
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            if (size <= 0) size = fontSize;
            info = new CharacterInfo { advance = ch < 128 ? size / 2 : size };
            return true;
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
    }

    // Keeps the alpha and colour a graphic is drawn with.
    public class CanvasRenderer : Component
    {
        float alpha = 1;
        public void SetAlpha(float alpha) => this.alpha = alpha;
        public float GetAlpha() => alpha;
    }

    public class AudioClip : Object { }

    // Keeps its clip, volume, loop, mute and playing state; plays nothing.
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public Material material { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    [RequireComponent(typeof(Renderer))]
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; } = true;
        public void Stop() => isPlaying = false;
        // No particles fly, so nothing collides.
        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents) { collisionEvents.Clear(); return 0; }
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; set; }
    }

    // Plays no frames: its clip is a length and the name of the event at its end (both from the layout). Once enabled,
    // after that length it sends the event to its game object's scripts, as an animation event does.
    public class Animator : MonoBehaviour
    {
        public float length;
        public string onFinished;

        void OnEnable() => Invoke("finished", length);

        void finished()
        {
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
                if (b != this) Engine.send(b, onFinished);
        }
    }
}
