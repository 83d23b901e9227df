/*
 * Throws the target from point_A to point_B along a parabola. initWithTarget shrinks the target,
 * places it at point_A, sets duration from the distance at shotSpeed and picks a start velocity.
 * step then evaluates the position from elapsed time.
 */
using UnityEngine;

public class ParabolaAB : PELVABEX.Action
{
    const float g = -10;
    Vector3 speed;
    Vector3 gravity;
    float shotSpeed = 1000f;
    Vector3 point_A;
    Vector3 point_B;
    bool isLocal;

    public ParabolaAB(Vector3 a, Vector3 b, bool isLocal = false) : base(0f)
    {
        point_A = a;
        point_B = b;
        this.isLocal = isLocal;
    }


    public override void initWithTarget(GameObject target)
    {
        base.initWithTarget(target);
        target.transform.localScale = new Vector3(0.2f, 0.2f, 1);
        duration = Vector3.Distance(point_A, point_B) / shotSpeed;
        target.transform.localPosition = point_A;
        // The extra 5*duration cancels the 0.5*g*T*T drop at time T, so the path ends exactly at
        // point_B; for example, a distance of 500 gives a duration of 0.5.
        speed = new Vector3((point_B.x - point_A.x) / duration, (point_B.y - point_A.y) / duration - (-5f * this.duration), 0);
        gravity = Vector3.zero;
    }

    public override bool step(float dt)
    {
        float time = dt * duration;
        gravity.y = 0.5f * g * time;
        Vector3 offset = point_A + (speed + gravity) * time;
        if (isLocal)
        {
            target.transform.localPosition = offset;
        }
        else
        {
            target.transform.position = offset;
        }

        return base.step(dt);
    }
}
