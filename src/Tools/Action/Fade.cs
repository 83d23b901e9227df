/*
 * Fades the target's alpha linearly from the value read at initWithTarget to the given one; with
 * start 1 and target 0, progress 0.25 sets alpha 0.75. Destroyed targets are skipped.
 */
using System;
using UnityEngine;

public class Fade : PELVABEX.Action
{
    public Fade(float duration, float value)
        : base(duration)
    {
        toAlpha = value;
    }
    public override void initWithTarget(GameObject target)
    {
        startAlpha = target.getAlpha();
        deltaAlpha = toAlpha - startAlpha;
        base.initWithTarget(target);
    }

    public override bool step(float dt)
    {
        if (!target.IsDestroyed())
        {
            float alpha = startAlpha + deltaAlpha * dt;
            target.setAlpha(alpha);
        }
        
        return base.step(dt);
    }

    private float toAlpha;
    private float startAlpha;//cache first alpha
    private float deltaAlpha;
}
