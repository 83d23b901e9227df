/*
 * Zero-duration action whose step calls the callback and returns true, so it fires once and then
 * finishes.
 */
using System;
using UnityEngine;

public class CallFunc : PELVABEX.Action
{
    public delegate void actionFinished();

    actionFinished callback;
    public CallFunc(actionFinished func) : base(0)
    {
        callback = func;
    }

    public override bool step(float dt)
    {
        if (callback != null)
        {
            callback();
        }
        return true;
    }
}
