/*
 * Contract for touch handlers: a priority, a swallow flag, and begin, move, end and cancel
 * callbacks over MTouch arrays.
 */
using UnityEngine;

public interface ITouch
{
	float priority { get; }

	bool swallowsTouches { get; }
	
	bool touchedBegin(MTouch[] touches);

	void touchedMoved(MTouch[] touches);

	void touchedEnd(MTouch[] touches);

	void touchedCancel(MTouch[] touches);
}
