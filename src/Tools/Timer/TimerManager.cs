/*
 * Holds every started Timer, grouped in lists by name so several timers may share one name. Each
 * onTick call steps all registered timers by dt. removeTimer by name drops the whole group;
 * removeTimer by instance removes only that timer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PELVABEX
{
    public sealed class TimerManager {

        private Dictionary<string, List<Timer>> timers;

        private static TimerManager t_manager;
        public static TimerManager Instance
        {
            get
            {
                if (t_manager == null)
                {
                    t_manager = new TimerManager();
                }
                return t_manager;
            }
        }
        public TimerManager()
        {
            timers = new Dictionary<string, List<Timer>>();
        }

        List<Timer> tickingTimers = new List<Timer>();
        public void clear()
        {
            timers.Clear();
        }
        public void addTimer(string name, Timer timer)
        {
            if (!timers.ContainsKey(name))
            {
                timers[name] = new List<Timer>() { timer };
            }
            else
            {
                timers[name].Add(timer);
            }
        }

        public void removeTimer(string name)
        {
            if (timers.ContainsKey(name))
            {
                timers.Remove(name);
            }
        }

        public void removeTimer(Timer timer)
        {
            // The name's list stays in place even when it becomes empty.
            if (timers.ContainsKey(timer.name))
            {
                timers[timer.name].Remove(timer);
            }
        }

        public void onTick(float dt)
        {
            // Steps a snapshot of all timers, because a timer's step can call stop and remove
            // itself from its list mid-loop, which would break enumeration of the live lists.
            tickingTimers.Clear();
            foreach (var item in timers.Values)
            {
                tickingTimers.AddRange(item);
            }
            foreach (var item in tickingTimers)
            {
                item.step(dt);
            }
        }
    }
}
