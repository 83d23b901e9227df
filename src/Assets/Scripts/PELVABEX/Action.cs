/*
 * Tween actions: each captures the target's starting value in initWithTarget, and in step sets
 * start plus delta times dt, where dt is progress from 0 to 1, before deferring to the base step.
 */
using UnityEngine;
using PELVABEX;

public class Rotate: PELVABEX.Action{
	bool isLocal;
	Vector3 startEuler = Vector3.zero;
	Vector3 deltaEuler =  Vector3.zero;
	Vector3 toAngle = Vector3.zero;
	public Rotate(float duration,Vector3 toAngle,bool isLocal = false):base(duration){
		this.toAngle = toAngle;
		this.isLocal = isLocal;
	}

	public override void initWithTarget (GameObject target)
	{
		if (null != target) {
			startEuler = isLocal ? target.transform.localRotation.eulerAngles : target.transform.rotation.eulerAngles;
		}
		transAngle ();
		base.initWithTarget (target);
	}

	void transAngle(){
		Vector3 temAngle = toAngle;
		if (startEuler.x >= 180f) {
			// Adds 360 to a target component when the start is at or above 180, keeping both ends
			// in one range: start 270 and target 0 give 360, a delta of +90 rather than -270.
			temAngle.x = 360f - temAngle.x * -1;
		}
		if (startEuler.y >= 180f) {
			temAngle.y = 360f - temAngle.y * -1;
		}
		if (startEuler.z >= 180f) {
			temAngle.z = 360f - temAngle.z * -1;
		}
		deltaEuler = temAngle - startEuler;
	}

	public override bool step (float dt)
	{
		if (!target.IsDestroyed()) {
			Vector3 dest = startEuler + deltaEuler * dt;
			if (isLocal) {
				target.transform.localRotation = Quaternion.Euler(dest);
			}else{
				target.transform.rotation = Quaternion.Euler(dest);
			}
		}
		return base.step (dt);
	}


}

public class Scale:Action{
	Vector3 toScale = Vector3.one;
	Vector3 startScale = Vector3.one;
	Vector3 delta = Vector3.zero;
	public Scale(float duration,Vector3 scale):base(duration){
		toScale = scale;
	}

	public override void initWithTarget (GameObject target)
	{
		if (null != target) {
			startScale = target.transform.localScale;
			delta = toScale - startScale;
		}
		base.initWithTarget (target);
	}
	public override bool step (float dt)
	{

		if (!target.IsDestroyed()) {
			// Scaling from 1 to 3, a dt of 0.5 sets 2.
			Vector3 dest = startScale + delta * dt;
			target.transform.localScale = dest;
		}

		return base.step (dt);
	}
}
