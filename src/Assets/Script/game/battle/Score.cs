/*
 * Shows a new score on ownerScore when own is true, otherwise on enemyScore, then pulses it up to
 * double size and back; a missing object is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class Score : MonoBehaviour {
	public GameObject enemyScore;
	public GameObject ownerScore;
	
	public void updateScore(int score, bool own){
		GameObject item = own?ownerScore : enemyScore;
		
		if (null != item) {
			item.GetComponent<Text> ().text = score.ToString ();
			
			Scale big = new Scale (0.3f, new Vector3 (2f, 2f, 1f));
			Scale small = new Scale(0.2f, Vector3.one);
			item.runAction (new Sequence (big,small));
		}	
	}
}
