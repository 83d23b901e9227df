/*
 * Composite actions: Sequence runs its children one after another across one overall progress
 * range, and Spawn runs them together, each finishing at its own share of the longest child's
 * time.
 */
using UnityEngine;
using PELVABEX;
using System.Collections.Generic;

public class Sequence:PELVABEX.Action {

	List<PELVABEX.Action> queue = new List<PELVABEX.Action>();
	PELVABEX.Action currentAction = null;
	float passedTime = 0;
	float split = 0;
	int currentActionIndex = 0;

	public Sequence(params PELVABEX.Action[] list):base(0f){
		queue.AddRange (list);
		// Total duration is the sum of the children's, and each child's split is its fraction of
		// that total.
		duration = 0f;
		split = 0f;
		foreach (var current in list) {
			duration += current.duration;
		}
	}

	Action next(){
		return queue.Count > 0 && currentActionIndex < queue.Count ? queue[currentActionIndex++]:null; 
	}

	public override void initWithTarget (GameObject target)
	{
		currentActionIndex = 0;
		passedTime = 0f;
		foreach (var current in queue) {
			current.reset();
		}
		currentAction = next();
		if (currentAction != null) {
			split = currentAction.duration/duration;
		}
		base.initWithTarget (target);
	}
	public override bool step (float dt)
	{
		// When the sequence is not running, every child from currentActionIndex on is applied at
		// once: initialised, stepped to full progress and finished.
		if (!isRunning) {
			for (int i = currentActionIndex; i < queue.Count; i++) {				
				queue [i].initWithTarget (target);
				queue[i].step(1);
				queue [i].finished ();
			}
			return true;
		} else {
			if(currentAction !=null && currentAction.isFinished){
				passedTime += split;
				currentAction = next();
			}

			if(currentAction == null){
				return true;
			}

			// A child whose target is still unset is initialised here, with its split of the
			// total.
			if (currentAction.target == null) {
				//START ACTION			
				split = currentAction.duration/duration;
				currentAction.initWithTarget(target);
			}

			// Maps overall progress to the child's own: with children of 1 and 3 seconds, the
			// second has split 0.75 and passedTime 0.25, so overall 0.625 gives (0.625 - 0.25) /
			// 0.75 = 0.5.
			float rawProgress = (float) System.Math.Round ((dt - passedTime)/split,2);
			float progress = Mathf.Min(rawProgress,1f);

			if(currentAction.step(progress)){
				currentAction.finished();
				if(currentActionIndex >= queue.Count){
					return true;
				}
			}else{
				if(currentAction is Repeat){
					if((currentAction as Repeat).isReset){
						elapsed -= currentAction.duration;
						(currentAction as Repeat).isReset = false;
					}
				}
			}
		}
		return false;
	}


}

public class Spawn:PELVABEX.Action{
	List<PELVABEX.Action> actions = new List<PELVABEX.Action>();
	public Spawn(params PELVABEX.Action[] list):base(0){
		actions.AddRange(list);
		duration = 0f;
		foreach (Action action in list) {
			duration = Mathf.Max(duration,action.duration);
		}
	}
	public override void initWithTarget (GameObject target)
	{
		foreach (Action action in actions) {
			action.initWithTarget(target);
		}
		base.initWithTarget (target);
	}
	public override bool step (float dt)
	{
		foreach (Action action in actions) {		
			if(action.isFinished)continue;
			// Share is the child's duration over the longest, rounded to two places: with children
			// of 1 and 2 seconds the first gets 0.5, so overall 0.25 drives it at 0.5, and from
			// 0.5 on it gets 1 and finishes.
			float share = (float) System.Math.Round ((action.duration/duration),2);
			float progress = dt < share ? dt / share : 1f;
			if(action.step(progress)){
				action.finished();
			}else{
				if(action is Repeat){
					if((action as Repeat).isReset){
						elapsed = 0;
						(action as Repeat).isReset = false;
					}
				}
			}
		}
		return base.step (dt);
	}	
}
