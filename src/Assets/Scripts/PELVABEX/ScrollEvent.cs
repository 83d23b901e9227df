/*
 * Serializable UnityEvent types, one with an argument, one without.
 */
using System;
using UnityEngine.Events;

namespace PELVABEX{
	[Serializable]
	public sealed class ScrollEvent<T> : UnityEvent<T>{}
	[Serializable]
	public sealed class ScrollEvent : UnityEvent{}
}
