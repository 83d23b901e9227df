/*
 * Action that does nothing but finish once its duration has elapsed.
 */
using UnityEngine;

public class Delay : PELVABEX.Action
{
    public Delay (float delay) : base(delay)
    {
    }
	
    public override bool step(float dt)
    {
        return base.step(dt);
    }
}
