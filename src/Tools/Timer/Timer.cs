/*
 * 定时触发器 
 * 可以手动控制开关
 */
using UnityEngine;

namespace PELVABEX
{
	/// <summary>
	/// Driven by TimerManager.onTick. Several timers may share a name, and stopTimer(name) cancels
	/// all of them.
	/// </summary>
	public class Timer
	{
        // timer callback type
        public delegate void timeUpCallback();

		// interval in seconds
		public float timeInterval;
		// triggers the timer infinitely or just once
		bool repeat;
		// delay before the timer starts ticking
		float delay;

		bool isRunning;

        bool callImmediately;

        float timePassed;

        public string name;

        timeUpCallback callback;

		// Constructor without scheduling. Scheduling is done by the start method.
		public Timer( float timeInterval, timeUpCallback callback ) : this("default", timeInterval, false, callback)
		{
		}

        public Timer(string name, float timeInterval, timeUpCallback callback)
            : this(name, timeInterval, false, callback)
        {
        }

		// Constructor without scheduling. Scheduling is done by the start method.
		public Timer( float timeInterval, bool repeat, timeUpCallback callback ) : this("defalut", timeInterval, repeat, callback)
		{
		}

		public Timer( string name, float timeInterval, bool repeat, timeUpCallback callback )
		{
			this.timeInterval = timeInterval;
			this.repeat = repeat;

			this.delay = 0f;
			this.isRunning = false;

            this.name = name;
            this.callback = callback;
		}

		// use this method to cancel the timer at any point.
		public static void stopTimer( string name )
		{
			TimerManager.Instance.removeTimer( name );
		}

		// schedules the method call using TimerManager
		public void start( float delay = 0f, bool callImmediately = false )
		{
			// Ignored while running, so the same timer is never added to the manager twice.
			if( isRunning )
				return;

			this.isRunning = true;
			this.delay = delay;
            this.timePassed = 0;
            this.callImmediately = callImmediately;
			TimerManager.Instance.addTimer( this.name, this );
		}

		public void stop()
		{
			isRunning = false;
			TimerManager.Instance.removeTimer( this );
		}

        /// <summary>
        /// Returns true while delay remains. On the frame the delay runs out, that frame's whole dt
        /// also counts toward the interval.
        /// </summary>
        bool delayToTick(float dt)
        {
            if (delay <= 0f)
            {
                return false;
            }

            delay -= dt;
            return delay >= 0f;
        }

		public void step( float dt )
		{
			if( !isRunning )
				return;

            if (delayToTick(dt))
            {
                return;
            }

			// callImmediately first frame
			if( callImmediately && repeat )
			{
                callImmediately = false;

                if (this.callback != null)
                {
                    this.callback();
                }

				return;
			}

            this.timePassed += dt;
			if ( this.timePassed >= this.timeInterval )
			{
                // Carries the overshoot forward: interval 1 with 1.3 passed leaves 0.3. At most
                // one callback fires per step, even if dt spans several intervals.
                this.timePassed = Mathf.Max(0f, this.timePassed - this.timeInterval);

                if (this.callback != null)
                {
                    this.callback();
                }

				if( !repeat )
				{
					// A one-shot timer removes itself from the manager after its callback.
					this.stop();
				}
			}
		}
	}
}
