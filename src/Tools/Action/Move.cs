/*
 * Moves the target by progress from the position it has when run, read in local or world space
 * according to isLocal, to toOffset.
 */
using System;
using UnityEngine;

public class Move : PELVABEX.Action
{
    public Move(float duration, Vector3 toOffset, bool isLocal = false)
        : base(duration)
    {
        this.toOffset = toOffset;
        this.isLocal = isLocal;
    }

    public override void initWithTarget(GameObject target)
    {

        if (null != target)
        {
            // Captured at run time, not at construction, so a reused action starts from wherever
            // the target is then.
            startOffset = isLocal ? target.transform.localPosition : target.transform.position;
        }

        base.initWithTarget(target);
    }

    public override bool step(float dt)
    {
        if (!target.IsDestroyed())
        {
            if (isLocal)
            {
                target.transform.localPosition = lerp(dt);
            }
            else
            {
                target.transform.position = lerp(dt);
            }
        }

        return base.step(dt);
    }

    Vector3 lerp(float dt)
    {
        // Only x and y are interpolated; the new Vector3 sets z to 0, and Mathf.Lerp clamps
        // progress to 0..1.
        return new Vector3(Mathf.Lerp(startOffset.x, toOffset.x, dt), Mathf.Lerp(startOffset.y, toOffset.y, dt));
    }

    Vector3 startOffset;
    Vector3 toOffset;
    bool isLocal;
}
