/*
 * While enabled, shows dialog_1 and dialog_2 at once and then every 10 seconds, and hides each one
 * 6 seconds later.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPView : MonoBehaviour 
{
	void OnEnable()
	{
		InvokeRepeating("showDialogs", 0.0f, 10.0f);
	}

	void OnDisable()
	{
		CancelInvoke("showDialogs");
	}

	void showDialogs()
	{
		showDialog(transform.FindChild("dialog_1").gameObject);
		showDialog(transform.FindChild("dialog_2").gameObject);
	}

	void showDialog(GameObject target)
	{
		target.SetActive(true);

		Delay delay = new Delay(6.0f);
		CallFunc hide = new CallFunc(delegate() {
			target.SetActive(false);
		});
		target.runAction(new Sequence(delay, hide));
	}

	public void onClick(UnityEngine.Events.UnityAction callback)
	{
		Button btn = transform.FindChild("icon").GetComponent<Button>();
		// Clearing runtime listeners first makes repeated calls replace the callback instead of
		// stacking it.
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener(callback);
	}
}
