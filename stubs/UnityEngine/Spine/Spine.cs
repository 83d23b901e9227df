// Stand-in for the Spine runtime (spine-csharp) and spine-unity: skeletons keep their animation names and raise Complete.
namespace Spine
{
    public class Skin { }
    public class AtlasPage { }
    public class Attachment { }
    public class RegionAttachment : Attachment { }
    public class MeshAttachment : Attachment { }
    public class BoundingBoxAttachment : Attachment { }
    public class PathAttachment : Attachment { }
    public class TrackEntry { }
}

namespace Spine.Unity
{
}
namespace Spine.Unity { public class SkeletonGraphic : UnityEngine.MonoBehaviour { } }
