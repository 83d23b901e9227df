// Stand-in for the Unity engine's scene manager, web requests, billing (answers unpaid) and sign-in (never authenticates).
namespace UnityEngine.SceneManagement
{
    public struct Scene { }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest { }
}

namespace UnityEngine.Purchasing
{
    public interface IStoreController { }
    public interface IExtensionProvider { }
}

namespace UnityEngine.SocialPlatforms
{
}
namespace UnityEngine.SocialPlatforms { public interface ILocalUser { } }
