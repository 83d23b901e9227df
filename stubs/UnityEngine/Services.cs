// Stand-in for the Unity engine's web requests, billing (answers unpaid) and sign-in (never authenticates).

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
