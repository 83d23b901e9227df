/*
 * Ease wraps an inner action and takes on its duration; initWithTarget prepares the inner action
 * before resetting itself. The two subclasses feed the inner action a curved progress value while
 * finishing on the linear one.
 */
using System;
using UnityEngine;

public class Ease : PELVABEX.Action
{
    protected PELVABEX.Action innerAction;

    public Ease(PELVABEX.Action action) : base(action.duration)
    {
        innerAction = action;
    }


    public override void initWithTarget(GameObject target)
    {
        if (innerAction != null)
        {
            innerAction.initWithTarget(target);
        }
        base.initWithTarget(target);
    }
}


public class EaseExponentialOut : Ease
{
    public EaseExponentialOut(PELVABEX.Action action) : base(action)
    {
    }

    public override bool step(float dt)
    {
        if (innerAction != null)
        {
            innerAction.step(expoEaseOut(dt));
        }
        return base.step(dt);
    }

    private float expoEaseOut(float time)
    {
        // At time 0.5 this gives 1 - 2^-5 = 0.96875, so most of the motion happens early; time 1
        // returns exactly 1.
        return (time == 1) ? 1 : (-Mathf.Pow(2, -10 * time / 1) + 1);
    }
}


public class EaseExponentialIn : Ease
{
    public EaseExponentialIn(PELVABEX.Action action) : base(action)
    {
    }

    public override bool step(float dt)
    {
        if (innerAction != null)
        {
            innerAction.step(expoEaseIn(dt));
        }
        return base.step(dt);
    }

    private float expoEaseIn(float time)
    {
        // At time 0.5 this gives 2^-5 - 0.001 = 0.03025; time 1 gives 0.999, not 1.
        return (time == 0) ? 0 : Mathf.Pow(2, 10 * (time / 1 - 1)) - 0.001f;
    }
}
