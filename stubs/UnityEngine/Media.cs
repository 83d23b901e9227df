// Stand-in for the Unity engine (UnityEngine.dll): art, sound and particles, kept as plain placeholders.
namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
    public class Material : Object { }
    public class Font : Object { }
    public class AudioClip : Object { }
    public class AudioSource : Behaviour { }
    public class ParticleSystem : Component { }
    public struct ParticleCollisionEvent { }
    public struct Touch { }
}
