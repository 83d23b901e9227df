/*
 * Sets a status icon from a texture under UI/Battle and drives its child TimeProgress bar. reset
 * hides the bar when time is zero or less. updateLeftTime shows the bar again and passes on time
 * minus the bar's deltaTime.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusIcon : MonoBehaviour {
	public void reset(string icon, float time){
		RawImage rightIcon = gameObject.transform.FindChild ("icon").gameObject.GetComponent<RawImage> ();
		rightIcon.texture = Resources.Load ("UI/Battle/" + icon, typeof(Texture2D)) as Texture2D;
		
		GameObject bar = gameObject.transform.FindChild ("TimeProgress").gameObject;

		if (time > 0) {
			bar.GetComponent<TimeProgress> ().reset (time, null);
		} else {
			bar.SetActive (false);
		}
	}

	public void updateLeftTime(float time){
		GameObject bar = gameObject.transform.FindChild ("TimeProgress").gameObject;
		bar.SetActive (true);
		TimeProgress progress = bar.GetComponent<TimeProgress> ();
		// Floored at zero: time 5 with deltaTime 2 gives 3, while time 1 with deltaTime 2 gives 0.
		float newTime = Mathf.Max (0, time - progress.deltaTime);
		progress.updateLeftTime (newTime);
	}

	public Vector2 viewSize {
		get{
			return gameObject.GetComponent<RectTransform> ().sizeDelta;
		}	
	}
}
