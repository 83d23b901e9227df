/*
 * Counts a round down one second at a time, shows the time left, and announces when it runs out.
 * start sets the count, finds the "value" child and the optional corner label, and schedules timer
 * every second. Each timer call subtracts one and refreshes the m:ss corner text and the number
 * display. At zero it cancels itself and sends ROUND_TIME_UP, carrying identify when one is given.
 * updateLeftTime moves the count while it runs, and stop, which needs start to have run first,
 * cancels it and hides the value.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoundTimer :MonoBehaviour {
	public enum TYPE:int{
		NORMAL = 0,
		TIP,
	}

	private GameObject tickValue;
	public TYPE type;
	public int roundSeconds;
	private string identify = null;
	private Text countdown;

	/// <summary>
	/// A seconds value of zero or less keeps the inspector-set roundSeconds; if that is also zero
	/// or less, the display is set up but no ticking is scheduled.
	/// </summary>
	public void start(int seconds = -1,string identify = null){
		if(seconds > 0){
			this.roundSeconds = seconds;
		}
			
		this.identify = identify;
		tickValue = gameObject.transform.FindChild("value").gameObject;
		if(this.type == TYPE.NORMAL){
			tickValue.GetComponent<NumberSprite> ().updateNumber (this.roundSeconds);
		}

		countdown = null;
		if (transform.FindChild ("topRightCorner")) {
			countdown = transform.FindChild ("topRightCorner").FindChild ("Text").gameObject.GetComponent<Text> ();
			countdown.text = "";
		}

		if(roundSeconds <= 0){
			return;
		}
		// The first tick comes one second after start, then one every second.
		InvokeRepeating("timer", 1, 1);
	}

	public void stop(){
		CancelInvoke ("timer");
		tickValue.SetActive (false);
	}

	void updateTheTopRightCorner(){
		if (null == countdown) {
			return;
		}

		int minutes = roundSeconds / 60;
		// For example, 125 gives minutes 2 and seconds 5, shown as "2:05"; a negative count clamps
		// seconds to 0.
		int seconds = Mathf.Max(0, roundSeconds - minutes * 60);
		string text = System.String.Empty;
		if (seconds > 9) {
			text = System.String.Format ("{0}:{1}", minutes, seconds);
		} else {
			text = System.String.Format ("{0}:0{1}", minutes, seconds);
		}

		countdown.text = text;
	}


	/// <summary>
	/// deta may be negative. Nothing is redrawn here; the new count shows on the next tick.
	/// </summary>
	public void updateLeftTime(int deta){
		roundSeconds += deta;
	}

	void timer(){
		roundSeconds -= 1;

		updateTheTopRightCorner ();

		switch(type){
		case TYPE.NORMAL:{
			tickValue.GetComponent<NumberSprite> ().updateNumber (this.roundSeconds);
		}break;
		case TYPE.TIP:{
			// TIP mode hides the number until ten seconds or fewer are left, then ticks and pops
			// it in on every second.
			if(roundSeconds <= 10){
				SoundManager.instance.playSound(AppConfig.SOUND_TIME_TICK, false);
				tickValue.GetComponent<NumberSprite> ().updateNumber (this.roundSeconds);
				tickValue.SetActive (true);
				tickValue.transform.localScale = new Vector3 (1.4f, 1.4f, 1f);
				tickValue.setAlpha (0f);

				Scale scale		= new Scale (0.15f, Vector3.one);
				Fade fade		= new Fade (0.15f, 1);

				tickValue.runAction (new Spawn (scale, fade));
			}else{
				tickValue.SetActive(false);
			}
		}break;
		}

		// Uses <= rather than == so a count pushed below zero by updateLeftTime still ends the
		// round once.
		if(roundSeconds <= 0){
			CancelInvoke ("timer");

			Event evt = new Event (Event.EVENT.ROUND_TIME_UP);
			if (null != identify) {
				evt.userInfo.Add (this.identify);
			}
			Director.Instance.Dispatcher.sendEvent (evt);
		}
	}
}
