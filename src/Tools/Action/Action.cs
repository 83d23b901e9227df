/*
 * Runs timed actions on GameObjects. run initializes an Action on its target, attaches an
 * ActionComponent and registers that component with ActionManager. On each Update the component
 * adds the frame time to elapsed, turns it into progress clamped to 0..1 and passes it to step.
 * When step returns true, the action is finished, unregistered and its component destroyed. stop
 * instead forces step(1f), so the target snaps to its end state. The Action fields are shared
 * state, read and written by the component and by subclasses.
 */
using System;
using UnityEngine;

namespace PELVABEX
{
    public class Action
    {
        public float duration;
        public bool isRunning;
        public bool isFinished;
        public string name;
        public GameObject target;
        public float elapsed = 0f;

        /// <summary>
        /// Makes the first Update keep elapsed at 0 instead of adding that frame's time. reset sets
        /// it again, so a restarted action begins at progress 0.
        /// </summary>
        public bool firstTick = true;

        public Action(float duration)
        {
            this.duration = duration;
            isRunning = false;
            isFinished = false;
        }

        public void run(GameObject target, string actionName)
        {
            initWithTarget(target);
            this.name = actionName;
            ActionComponent com = target.AddComponent<ActionComponent>();
            com.run(this);
            ActionManager.Instance.addAction(target, com);
        }

        public void run(GameObject target)
        {
            run(target, string.IsNullOrEmpty(this.name) ? "default" : this.name);
        }

        public virtual void initWithTarget(GameObject target)
        {
            reset();
            this.target = target;
        }

        public void reset()
        {
            this.elapsed = 0;
            this.firstTick = true;
            this.isFinished = false;
        }

        public virtual bool step(float dt)
        {
            // The action is done once progress rounds to 1 at two decimals, so 0.996 counts as
            // finished while 0.994 does not.
            return ((float)Math.Round(dt, 2) >= 1.0f);
        }

        public virtual void finished()
        {
            isRunning = false;
            isFinished = true;
            this.target = null;
        }
    }

    public class ActionComponent : MonoBehaviour
    {
        /// <summary>
        /// Floor for the divisor, so a zero-duration action gets progress 0 on its first frame and
        /// 1 once any time has elapsed, instead of dividing by zero.
        /// </summary>
        private const float FLT_EPSILON = 1.192092896e-07F; 

        public Action info;

        public void run(Action info)
        {
            this.info = info;
            this.info.isRunning = true;
        }
        public void stop()
        {
            if (!info.isRunning)
            {
                return;
            }
            info.isRunning = false;

            float dt = Mathf.Max(0f,
                Mathf.Min(1,
                    info.elapsed / Mathf.Max(info.duration, ActionComponent.FLT_EPSILON)
                )
            );
            dt = (float)Math.Round(dt, 2);
            if (dt <= 1f)
            {
                    info.step(1f);
            }

            UnityEngine.Object.Destroy(this);
        }

        public float passedTime
        {
            get
            {
                return info.elapsed;
            }
        }


        void Update()
        {
            if (info == null || !info.isRunning)
            {
                return;
            }

            if (info.firstTick)
            {
                info.firstTick = false;
                info.elapsed = 0;
            }
            else
            {
                info.elapsed += Time.deltaTime;
            }

            float dt = Mathf.Max(0f,
                Mathf.Min(1,
                    info.elapsed / Mathf.Max(info.duration, ActionComponent.FLT_EPSILON)
                )
            );

            if (info.step(dt))
            {
                info.finished();
                ActionManager.Instance.removeAction(this);
                UnityEngine.Object.Destroy(this);
            }
        }
    }
}
