/*
 * Delegate types and an ACTION enum for callbacks; TreasureBox.open passes the box's world
 * position through callback_position.
 */
using UnityEngine;
using System.Collections;

namespace IDelegate
{
	public enum ACTION
	{
		WILL, MOVED, CANCEL, DID, CLICK
	};

	public delegate void callback_0();
	public delegate void callback_goods(Goods thing);
	public delegate void callback_index(int index);

	public delegate void callback_Node(GameObject node);
	public delegate void callback_NodeOffset(GameObject node, Vector3 offset);
	public delegate void callback_position(Vector3 offset);
	public delegate void onHandleAction(ACTION action, ArrayList context);
}
