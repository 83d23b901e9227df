/*
 * Plays a frame animation on a UI Image by stepping through Sprites loaded from Resources, and
 * parses a JSON frame description into FrameInfo records. A SpriteAnimation is built with create,
 * loads its frames in Start, and advances in FixedUpdate once delayToPlay has counted down the
 * start delay; play only stores the delay and callbacks. resetCircle switches animations by
 * appending the new frames after the unplayed rest of the current one, which
 * clearFramesWaitedForRemoved trims later. eventCallback reports frames and finishes and applies
 * loop counts and removal.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;

public sealed class FrameInfo
{
    public string frameName;
    public bool rotated;
    public bool trimmed;
    public Vector2 FrameSize;
    public Vector2 size;

    public FrameInfo (string name)
    {
        frameName = name;
    }

    /// <summary>
    /// Returns null when the text asset is missing and an empty dictionary when the JSON has no
    /// frames object. Entries are keyed by frame name; FrameSize comes from spriteSourceSize and
    /// size from sourceSize, both read as w and h.
    /// </summary>
    public static Dictionary<string, FrameInfo> load (string filePath)
    {
        TextAsset asset = Resources.Load (filePath, typeof(TextAsset)) as TextAsset;
        if (null == asset) {
            return null;
        }
        Dictionary<string, FrameInfo> result = new Dictionary<string, FrameInfo> ();
        Dictionary<string, object> json = Json.Deserialize (asset.text) as Dictionary<string, object>;
        if ((json != null) && (json.Count > 0)) {
            if (json.ContainsKey ("frames")) {
                Dictionary<string, object> framesJson = json ["frames"] as Dictionary<string, object>;
                foreach (string name in framesJson.Keys) {
                    Dictionary<string, object> frameJson = framesJson [name] as Dictionary<string, object>;
                    FrameInfo info = new FrameInfo (name);
                    info.rotated = ((Extension.toBool (frameJson ["rotated"])));
                    info.trimmed = ((Extension.toBool (frameJson ["trimmed"])));
                    Dictionary<string, object> spriteSourceSize = frameJson ["spriteSourceSize"] as Dictionary<string, object>;
                    info.FrameSize = (new Vector2 (Extension.toInt (spriteSourceSize ["w"])
                    , Extension.toInt (spriteSourceSize ["h"])));
                    Dictionary<string, object> sourceSize = frameJson ["sourceSize"] as Dictionary<string, object>;
                    info.size = (new Vector2 (Extension.toInt (sourceSize ["w"])
                    , Extension.toInt (sourceSize ["h"])));
                    result [name] = info;
                }
            }
        }
        return result;
    }
}

public class SpriteAnimation : MonoBehaviour
{
    private float deltaTime = 0f;
    /// <summary>
    /// Seconds each frame is shown; FixedUpdate advances one frame per this much accumulated time.
    /// </summary>
    private float frameSecondes = 0.0416666675f;
    public bool loop = false;
    public bool hiddenInDelayTime = false;
    public bool finishedToRemoved = false;
    public bool reverse = false;
    public bool flipX = false;
    /// <summary>
    /// Position captured in Start or set through localPosition; the localPosition getter returns
    /// this rather than the live transform.
    /// </summary>
    private Vector3 originalOffset = Vector3.zero;
    public string path;
    public string aniamtionName;
    private Image render = null;
    private bool isRunning;
    private List<Sprite> frames = null;
    private Dictionary<string, FrameInfo> frameDict = null;
    /// <summary>
    /// Unplayed frames of the previous animation that still sit at the front of frames after
    /// resetCircle.
    /// </summary>
    private List<Sprite> waitedForRemoved;
    private int currentFrame;
    /// <summary>
    /// Start delay, where -1 marks that the delay is over. It begins at zero, so the first
    /// FixedUpdate starts playback even if play was never called.
    /// </summary>
    private float delayTime;
    /// <summary>
    /// Remaining loop count; Start turns zero or negative values into -1, meaning no count.
    /// </summary>
    private int repeatTimes;
    private animationFrameCallback frameCallback = null;
    private animationFinished finishedCallback = null;
    private initFinished initCallback = null;

    public static SpriteAnimation create (string name, string path, float frameDeley = 0.0416666675f)
    {
        GameObject target = new GameObject (name);
        SpriteAnimation component = target.AddComponent<SpriteAnimation> ();
        target.AddComponent<Image> ();
        component.path = path;
        component.aniamtionName = name;
        component.frameSecondes = frameDeley;
        return component;
    }

    /// <summary>
    /// Reuses target when given, adding an Image only if it has none; a null target gets a new
    /// GameObject.
    /// </summary>
    public static SpriteAnimation create (string name, string path, GameObject target, float frameDeley = 0.0416666675f)
    {
        target = ((null == target) ?
        (new GameObject (name)) : target);
        SpriteAnimation component = target.AddComponent<SpriteAnimation> ();
        if (null == target.GetComponent<Image> ()) {
            target.AddComponent<Image> ();
        }
        component.path = path;
        component.aniamtionName = name;
        component.frameSecondes = frameDeley;
        return component;
    }

    public int totalFrames {
        get {
            return (((frames != null)
                        ? (frames.Count)
                        : 0));
        }
    }

    public Vector2 size {
        get {
            return gameObject.GetComponent<RectTransform> ().sizeDelta;
        }
    }

    /// <summary>
    /// Zero until Start has found the Image and a sprite is shown.
    /// </summary>
    public Vector2 sizeToWorldSpace {
        get {
            if ((null != this.render) && (null != this.render.sprite)) {
                return (gameObject.GetComponent<RectTransform> ().sizeDelta / this.render.sprite.pixelsPerUnit);
            }
            return Vector2.zero;
        }
    }

    /// <summary>
    /// SetNativeSize resizes the Image to each sprite, so frames of different sizes change the
    /// RectTransform.
    /// </summary>
    private void resetCurrentFrameToIndex (int index)
    {
        this.render.sprite = this.frames [index];
        render.SetNativeSize ();
    }

    /// <summary>
    /// Shows the first frame, then removes this component (not the GameObject) and empties the
    /// frame list.
    /// </summary>
    public void resetAndStop ()
    {
        this.stop ();
        if (this.frames.Count > 0) {
            this.resetCurrentFrameToIndex (0);
        }
        Destroy (this);
        this.clear ();
    }

    /// <summary>
    /// Does nothing unless running with a different name or path. Example: 10 frames at
    /// currentFrame 4 and a new 8-frame animation: the 4 played frames are removed, the 6 left are
    /// recorded as waiting, and the new frames follow them for 14 in all; once the 6 play out they
    /// are removed and index 0 is the new animation. Both callbacks are dropped.
    /// </summary>
    public void resetCircle (string name, string path)
    {
        if (((this.isRunning && (null != this.frames)) &&
            ((name != this.aniamtionName) || (path != this.path)))) {
            if (null == this.waitedForRemoved) {
                this.waitedForRemoved = new List<Sprite> ();
            }
            this.aniamtionName = name;
            this.path = path;
            this.frames.RemoveRange (0, this.currentFrame);
            this.currentFrame = 0;
            this.waitedForRemoved.AddRange (this.frames);
            this.initFrames (this.aniamtionName, path);
            this.finishedCallback = null;
            this.frameCallback = null;
        }
    }

    /// <summary>
    /// A name ending in {n} loads path+name+0, +1 and so on until a load returns no sprites, then
    /// sorts them with FrameNameComparer; e.g. walk{n} under anim/ loads anim/walk0, anim/walk1,
    /// and onward. Other names load every sprite at path+name at once. Frames are appended, and
    /// reverse flips only the appended range.
    /// </summary>
    private void initFrames (string animation, string path)
    {
        if (null == this.frames) {
            this.frames = new List<Sprite> ();
        }
        int start = this.frames.Count;
        if (animation.EndsWith ("{n}")) {
            int length = animation.IndexOf ("{n}");
            animation = animation.Substring (0, length);
            List<Sprite> list = new List<Sprite> ();
            int index = 0;
            while (true) {
                List<Sprite> collection = new List<Sprite> (Resources.LoadAll<Sprite> (path + animation + index));
                if ((collection == null) || (collection.Count <= 0)) {
                    break;
                }
                list.AddRange (collection);
                index++;
            }
            list.Sort (new FrameNameComparer ());
            this.frames.AddRange (list);
            list.Clear ();
        } else {
            frames.AddRange (Resources.LoadAll<Sprite> (path + animation));
        }
        if (this.reverse) {
            this.frames.Reverse (start, this.frames.Count - start);
        }
    }

    /// <summary>
    /// When a name is set but no frames are found it logs and returns before initCallback runs and
    /// before flipX is applied.
    /// </summary>
    private void Start ()
    {
        this.repeatTimes = ((this.repeatTimes > 0)
                    ? this.repeatTimes
                    : -1);
        this.isRunning = false;
        this.render = base.gameObject.GetComponent<Image> ();
        this.originalOffset = base.transform.localPosition;
        if ((this.aniamtionName != null) && (string.Empty != this.aniamtionName)) {
            this.initFrames (this.aniamtionName, this.path);
            this.currentFrame = 0;
            if (this.frames.Count <= 0) {
                Debug.Log ("frames is empty:" + this.aniamtionName);
                return;
            }
            this.resetCurrentFrameToIndex (this.currentFrame);
        }
        if (this.initCallback != null) {
            this.initCallback ();
        }
        Vector3 localScale = base.transform.localScale;
        // The sign of the x scale follows flipX while its size is kept.
        localScale.x = this.flipX ?
        (-1f * Mathf.Abs (localScale.x)) : Mathf.Abs (localScale.x);
        base.transform.localScale = localScale;
    }

    public void play (float delay)
    {
        this.play (delay, null, null);
    }

    public void play ()
    {
        this.play (0.0416666675f);
    }

    /// <summary>
    /// A positive count turns on looping for that many cycles; zero or less leaves looping off.
    /// </summary>
    public void play (int repeatTimes, animationFinished finished)
    {
        this.repeatTimes = repeatTimes;
        this.loop = repeatTimes > 0;
        this.play (finished);
    }

    public void play (animationFrameCallback callback)
    {
        this.play (0.0416666675f, callback, null);
    }

    public void play (animationFinished finished)
    {
        this.play (0.0416666675f, null, finished);
    }

    public void play (float delay, animationFinished finished)
    {
        this.play (delay, null, finished);
    }

    /// <summary>
    /// Reverses the whole list and clears isRunning so the following play takes the new frame
    /// callback; the finish callback becomes null.
    /// </summary>
    public void reversePlaying (animationFrameCallback callback)
    {
        if (((this.frames != null) && (this.frames.Count)> 0)) {
            this.frames.Reverse ();
            this.currentFrame = 0;
            this.isRunning = false;
            this.play (callback);
        }
    }

    public void addInitFinishedCallback (initFinished callback)
    {
        this.initCallback += callback;
    }

    public void addAnimationFinishedListener (animationFinished callback)
    {
        this.finishedCallback += callback;
    }

    public void play (float delay, animationFrameCallback callback)
    {
        this.play (delay, callback, null);
    }

    /// <summary>
    /// Ignored while running. It stores only callbacks and the delay; delayToPlay sets isRunning
    /// when the delay ends, and currentFrame is not reset.
    /// </summary>
    public void play (float delay, animationFrameCallback callback, animationFinished finished)
    {
        if (!this.isRunning) {
            this.frameCallback = callback;
            this.finishedCallback = finished;
            this.delayTime = delay;
        }
    }

    public void stop ()
    {
        this.isRunning = false;
    }

    public void clear ()
    {
        this.frames.Clear ();
    }

    public void destroy ()
    {
        this.stop ();
        Destroy (base.gameObject);
        this.clear ();
    }

    public void resume ()
    {
        this.isRunning = true;
    }

    private void setRenderAlpha (float a)
    {
        if (null != this.render) {
            Color color = this.render.color;
            color.a = a;
            this.render.color = color;
        }
    }

    /// <summary>
    /// Returns true while the delay is still counting, which makes FixedUpdate skip that tick.
    /// Example with delay 0.05 and step 0.02: it counts to 0.03, 0.01, then 0, and on the fourth
    /// tick starts playback, reports frame 0 and returns false so frames advance in that same tick.
    /// </summary>
    private bool delayToPlay (float dt)
    {
        if (this.delayTime <= -1f) {
            return false;
        }
        if (this.delayTime <= 0f) {
            this.delayTime = -1f;
            this.setRenderAlpha (1f);
            this.isRunning = true;
            this.eventCallback (STATUS.FRAME, 0);
            return false;
        }
        if (this.hiddenInDelayTime) {
            this.setRenderAlpha (0f);
        }
        this.delayTime = Mathf.Max (0f, (this.delayTime - dt));
        return true;
    }

    /// <summary>
    /// The finish callback runs only while repeatTimes is negative. Example for play(3, cb):
    /// repeatTimes counts down to 0 on the third finish, where the animation stops or is destroyed,
    /// loop goes off, repeatTimes becomes -1 and cb runs once. With loop on and repeatTimes -1 it
    /// never stops and the callback runs every cycle.
    /// </summary>
    private void eventCallback (STATUS status, int frameIndex)
    {
        if (status == STATUS.FRAME) {
            if (null != this.frameCallback) {
                this.frameCallback (frameIndex);
            }
        } else {
            if (loop) {
                if (repeatTimes >= 0) {
                    --repeatTimes;
                    if (repeatTimes <= 0) {
                        if (finishedToRemoved) {
                            this.destroy ();
                        } else {
                            this.stop ();
                        }
                        loop = false;
                        repeatTimes = -1;
                    }
                }
            } else {
                if (finishedToRemoved) {
                    this.destroy ();
                }
            }
            if ((finishedCallback != null) && (repeatTimes < 0)) {
                this.finishedCallback ();
            }
        }
    }

    /// <summary>
    /// Resets scale to one and local position to zero; originalOffset is left unchanged.
    /// </summary>
    public void setParent (Transform parent)
    {
        gameObject.transform.SetParent (parent);
        gameObject.transform.localScale = Vector3.one;
        gameObject.transform.localPosition = Vector3.zero;
    }

    public Vector3 localPosition {
        set {
            originalOffset = value;
            gameObject.transform.localPosition = value;
        }
        get{
            return (((originalOffset)));
        }
    }

    public Vector3 position {
        set {
            gameObject.transform.position = value;
        }
    }

    public Vector3 angle {
        set {
            base.transform.localRotation = Quaternion.Euler (value);
        }
    }

    public Vector3 localScale {
        get {
            return (((gameObject.transform.localScale)));
        }
        set {
            gameObject.transform.localScale = value;
        }
    }

    public void localScaleWithScale (float scale)
    {
        Vector3 localScale = gameObject.transform.localScale;
        localScale = new Vector3 (localScale.x * scale, localScale.y * scale, localScale.z);
        gameObject.transform.localScale = localScale;
    }

    /// <summary>
    /// Once the index passes the waiting frames, they are cut from the front and the index is
    /// shifted back by their count, so it points into the new animation.
    /// </summary>
    private void clearFramesWaitedForRemoved (ref int frame)
    {
        if (((this.waitedForRemoved != null) && (this.waitedForRemoved.Count > 0)) &&
            (frame >= this.waitedForRemoved.Count)) {
            this.frames.RemoveRange (0, this.waitedForRemoved.Count);
            frame -= this.waitedForRemoved.Count;
            this.waitedForRemoved.Clear ();
        }
    }

    /// <summary>
    /// Advances as many frames as the accumulated time covers and keeps the remainder; e.g. 0.1 s
    /// with 0.04 s frames moves two frames and carries 0.02. The frame callback may receive an
    /// index equal to the frame count before wrapping or clamping.
    /// </summary>
    private void FixedUpdate ()
    {
        if (((this.delayToPlay (Time.fixedDeltaTime)) || (!this.isRunning)) || (this.totalFrames <= 0)) {
        } else {
            this.deltaTime += Time.fixedDeltaTime;
            int currentFrame = this.currentFrame;
            while (this.deltaTime >= this.frameSecondes) {
                this.deltaTime -= this.frameSecondes;
                currentFrame++;
                this.clearFramesWaitedForRemoved (ref currentFrame);
                this.eventCallback (STATUS.FRAME, currentFrame);
                if (currentFrame >= this.frames.Count) {
                    this.eventCallback (STATUS.FINISHED, currentFrame);
                }
                // A finish that stopped or destroyed the animation returns here, so the shown
                // sprite and currentFrame are not updated.
                if (!isRunning) {
                    return;
                }
                // Looping wraps to the start; otherwise the last frame is held and playback stops.
                if (this.loop) {
                    currentFrame %= this.frames.Count;
                }
                else if (currentFrame >= this.frames.Count) {
                    currentFrame = this.frames.Count - 1;
                    this.isRunning = false;
                    break;
                }
            }
            if (this.currentFrame != currentFrame) {
                this.currentFrame = currentFrame;
                this.resetCurrentFrameToIndex (this.currentFrame);
            }
        }
    }

    public enum STATUS
    {
        FRAME,
        FINISHED
    }

    public delegate void animationFinished ();

    public delegate void animationFrameCallback (int frameIndex);

    public delegate void initFinished ();
}
