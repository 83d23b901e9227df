// Stand-in for the Spine runtime (spine-csharp 3.5) and spine-unity: no bones and no drawing; animations keep their names, last a fixed time and raise Complete.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class Skin { }
    public class AtlasPage { }
    public class Attachment { }
    public class RegionAttachment : Attachment { }
    public class MeshAttachment : Attachment { }
    public class BoundingBoxAttachment : Attachment { }
    public class PathAttachment : Attachment { }

    public class SkeletonData
    {
        public string name;
        // The art is missing: every skeleton gets the placeholder size of a standing character.
        public float width = 200, height = 300;
    }

    public class Animation
    {
        public string Name;
        public float Duration;
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data) { Data = data; }
        public SkeletonData Data { get; }
        public bool FlipX { get; set; }
        // No bones or slots here: there is no pose to reset.
        public void SetToSetupPose() { }
    }

    public class TrackEntry
    {
        public int TrackIndex;
        public Animation Animation;
        public bool Loop;
        public float TrackTime;
    }

    public class AnimationState
    {
        // Every animation lasts this long (the animation data is missing).
        const float duration = 1f;
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public event TrackEntryDelegate Complete;
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry { TrackIndex = trackIndex, Animation = new Animation { Name = animationName, Duration = duration }, Loop = loop };
            tracks[trackIndex] = entry;
            return entry;
        }

        // Complete comes at the end of a one-shot animation, and at the end of each loop of a looping one.
        public void Update(float delta)
        {
            foreach (var e in new List<TrackEntry>(tracks.Values))
            {
                float before = e.TrackTime, d = e.Animation.Duration;
                e.TrackTime += delta;
                bool complete = e.Loop ? (int)(e.TrackTime / d) > (int)(before / d) : before < d && e.TrackTime >= d;
                if (complete && null != Complete) Complete(e);
            }
        }
    }
}

namespace Spine.Unity
{
    // Loaded by Resources as a placeholder named after its path.
    public class SkeletonDataAsset : ScriptableObject
    {
        SkeletonData data;
        public SkeletonData GetSkeletonData(bool quiet)
        {
            return data ?? (data = new SkeletonData { name = name });
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        public string startingAnimation;
        public bool startingLoop;

        public Skeleton Skeleton { get; private set; }
        public SkeletonData SkeletonData => null == Skeleton ? null : Skeleton.Data;
        public AnimationState AnimationState { get; private set; }
        public bool IsValid => null != Skeleton;

        protected virtual void Awake()
        {
            if (!IsValid) Initialize(false);
        }

        public void Initialize(bool overwrite)
        {
            if ((IsValid && !overwrite) || null == skeletonDataAsset) return;
            var data = skeletonDataAsset.GetSkeletonData(false);
            if (null == data) return;
            Skeleton = new Skeleton(data);
            AnimationState = new AnimationState();
            if (!string.IsNullOrEmpty(startingAnimation))
                AnimationState.SetAnimation(0, startingAnimation, startingLoop);
        }

        public virtual void Update()
        {
            if (null != AnimationState) AnimationState.Update(Time.deltaTime);
        }
    }
}
