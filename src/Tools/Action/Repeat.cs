/*
 * Reruns a wrapped action. Each time the inner step reports done and repeats remain (or
 * repeatTimes is -1, meaning forever), Repeat resets its own elapsed time and reinitializes the
 * inner action. Otherwise it finishes the inner action and reports done.
 */
using System;
using UnityEngine;

public class Repeat : PELVABEX.Action
{
    private int repeatTimes;

    private int repeats;

    public bool isReset;

    PELVABEX.Action repeatAction;
    public Repeat(int repeat, PELVABEX.Action action)
        : base(action.duration)
    {
        repeatTimes = repeat;
        repeatAction = action;
    }

    public override void initWithTarget(GameObject target)
    {
        repeats = repeatTimes;

        if (repeatAction != null)
        {
            repeatAction.initWithTarget(target);
        }
        base.initWithTarget(target);
    }

    bool isRepeatReduced()
    {
        if (repeats > 0)
        {
            repeats--;
            return true;
        }

        return false;
    }

    public override bool step(float dt)
    {
        if (repeatAction != null && repeatAction.step(dt))
        {
            // With repeat 2 the inner action completes three times: the counter goes from 2 to 1,
            // then from 1 to 0, then the action stops.
            if (repeatTimes == -1 || isRepeatReduced())
            {
                dt = 0;
                isReset = true;
                this.reset();
                repeatAction.initWithTarget(target);
            }
            else
            {
                dt = 1;
                repeatAction.finished();
            }
            return dt >= 1.0f;
        }
        return false;
    }

}
