/*
 * Declares a global, parameterless, void-returning delegate type named callback.
 */
using UnityEngine;

public delegate void callback();
