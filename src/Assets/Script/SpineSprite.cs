/*
 * Wraps a Spine SkeletonGraphic on a UI GameObject. create makes an empty child that carries this
 * component. The graphic itself is built on first use by init, which loads the skeleton asset
 * named by spineName from Resources and sizes the RectTransform to the skeleton. Animation
 * completions are routed through onAnimationCompleted to the finishedCallback chain. dragout moves
 * the sprite with a pointer and fades it as it goes downward; dragback puts it back.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Spine;
using Spine.Unity;

public class SpineSprite : MonoBehaviour {

	/// <summary>
	/// Return true to mark the completion as handled, and that callback is then removed from
	/// finishedCallback.
	/// </summary>
	public delegate bool animationFinished(String animationName);

	[HideInInspector]
	public string spineName;
	[HideInInspector]
	public string animationName;
	[HideInInspector]
	public Explorer role;
	[HideInInspector]
	public float scale = 1.0f;
	[HideInInspector]
	public bool isDragout = false;

	public animationFinished finishedCallback;

	private Vector3 originalOffset = Vector3.zero;

	public static SpineSprite create(string spineName, float scale, Transform parent) {
		GameObject node = new GameObject ();
		node.transform.SetParent (parent);
		node.transform.localPosition = Vector3.zero;
		SpineSprite sprite = node.AddComponent<SpineSprite> ();
		sprite.spineName = spineName;
		sprite.scale = scale;
		return sprite;
	}


	public string nodeName {
		set {
			gameObject.name = value;
		}
	}

	public Color spineColor {
		set {
			SkeletonGraphic graphic = gameObject.GetComponent<SkeletonGraphic> ();
			if (null != graphic) {
				graphic.color = value;
			}
		}
	}
	public bool flipX {
		get {
			SkeletonGraphic graphic = gameObject.GetComponent<SkeletonGraphic> ();
			if (null == graphic) {
				return false;		
			}
			return graphic.Skeleton.FlipX;
		}
		set {
			SkeletonGraphic graphic = gameObject.GetComponent<SkeletonGraphic> ();
			if (null != graphic) {
				graphic.Skeleton.FlipX = value;
			}
		}
	}
	public Vector3 position {
		get {
			return gameObject.transform.position;
		}
		set {
			gameObject.transform.position = value;
		}
	}

	public Vector3 localPosition {
		get {
			return gameObject.transform.localPosition;
		}
		set {
			gameObject.transform.localPosition = value;
		}
	}
	/// <summary>
	/// Runs only once: if a SkeletonGraphic already exists the call returns and ignores its
	/// arguments, so the first caller's skin and loop flag stay in effect.
	/// </summary>
	private void init(string animation, string skin, bool loop = true) {
		SkeletonGraphic graphic = gameObject.GetComponent<SkeletonGraphic> ();
		if (null != graphic) {
			return;
		}

		animationName = animation;
		graphic = gameObject.AddComponent<SkeletonGraphic> ();

		string path = "Spine/" + spineName + "/" + spineName + "_SkeletonData";
		SkeletonDataAsset asset = Resources.Load (path, typeof(SkeletonDataAsset)) as SkeletonDataAsset;
		graphic.skeletonDataAsset = asset;
		graphic.initialSkinName = skin;
		if (animation != null || String.Empty != animation) {
			graphic.startingAnimation = animation;
		}
		graphic.startingLoop = loop;
		graphic.Initialize (true);

		if (graphic.AnimationState != null)
			graphic.AnimationState.Complete += onAnimationCompleted;
		
		SkeletonData sd = graphic.SkeletonData;
		// The size comes from the skeleton data bounds before scaling; scale is applied separately
		// through localScale.
		gameObject.GetComponent<RectTransform> ().sizeDelta = new Vector2(sd.width, sd.height);
		gameObject.transform.localScale = new Vector3 (scale, scale, 1.0f);
	}

	public Vector2 pivot {
		set {
			gameObject.GetComponent<RectTransform> ().pivot = value;
		}
	}
	/// <summary>
	/// Adds callback to the chain without replacing earlier ones, then plays the animation once,
	/// without looping and with an empty skin name.
	/// </summary>
	public void playAnimation(String name, animationFinished callback) {
		finishedCallback += callback;
		playAnimation (name, "", false);
	}

	public void playAnimation(String name) {
		playAnimation (name, "default", false);
	}

	public void playAnimation(String name, bool loop) {
		playAnimation (name, "default", loop);
	}

	/// <summary>
	/// The first call builds the graphic with this animation as its starting one and stores
	/// animationName, so the equality check below returns at once. Later calls that name the
	/// animation already playing are also ignored, even if loop differs.
	/// </summary>
	public void playAnimation(String name, String skin, bool loop) {
		init (name, skin, loop);
		if (name == animationName)
			return;
		
		animationName = name;
		SkeletonGraphic graphic = gameObject.GetComponent<SkeletonGraphic> ();
		graphic.AnimationState.SetAnimation (0, name, loop);
		// Removing before adding leaves a single subscription of onAnimationCompleted, since init
		// has already subscribed it.
		graphic.AnimationState.Complete -= onAnimationCompleted;
		graphic.AnimationState.Complete += onAnimationCompleted;
	}

	/// <summary>
	/// Calls the callbacks in order with the current animation name and stops at the first that
	/// returns true, removing only that one; callbacks that return false stay for later
	/// completions.
	/// </summary>
	private void onAnimationCompleted(TrackEntry trackEntry) {
		if (finishedCallback != null) {
			var callbacks = finishedCallback.GetInvocationList ();
			animationFinished handledCallback = null;
			foreach (animationFinished item in callbacks) {
				if (item(animationName)) {
					handledCallback = item;
					break;
				}
			}
			if (handledCallback != null) {
				finishedCallback -= handledCallback;
			}
		}
	}

	public void SetToSetupPose() {
		init ("", "default");
		animationName = "";
		SkeletonGraphic graphic = gameObject.GetComponent<SkeletonGraphic> ();
		if (null != graphic) {
			graphic.Skeleton.SetToSetupPose ();
		}
	}

	public Vector2 viewSize {
		get {
			SkeletonGraphic graphic = gameObject.GetComponent<SkeletonGraphic> ();
			if (null == graphic) {
				return Vector2.zero;
			}
			SkeletonData sd = graphic.SkeletonData;
			return new Vector2 (sd.width, sd.height) * scale;
		}
	}
	public float alpha {
		get {
			return gameObject.getAlpha ();
		}
		set {
			gameObject.setAlpha (value);
		}
	}

	/// <summary>
	/// The position at the first dragout call is kept in originalOffset until dragback. Below that
	/// point, alpha falls five times faster than the share of the distance to edgeY already
	/// covered: with originalOffset.y 10 and edgeY 0, y 9 gives 0.5, and y 8 or lower gives 0.
	/// </summary>
	public void dragout(Vector2 offset, float edgeY) {
		if (!isDragout)
			originalOffset = gameObject.transform.position;
		
		isDragout = true;
		offset = gameObject.screenToWorldPosition (offset);
		gameObject.transform.position = offset;
		float alpha = 1.0f;
		if (offset.y < originalOffset.y) {
			alpha = Mathf.Max (0f, 1.0f - (originalOffset.y - offset.y) / (originalOffset.y - edgeY) * 5);
		}
		this.alpha = alpha;
	}

	public void dragback() {
		if (!isDragout)
			return;
		isDragout = false;
		alpha = 1.0f;
		gameObject.transform.position = originalOffset;
	}
}
