/*
 * Keeps one lazily created registry that maps each running ActionComponent to its target
 * GameObject, so actions can be queried and stopped per target or by name. Components are added
 * through Action.run and remove themselves through removeAction when they finish on their own. The
 * stop methods remove entries and call the component's stop, which destroys it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PELVABEX
{
    public class ActionManager 
    {
        public static ActionManager a_instance = null;

        /// <summary>
        /// Keyed by component, so one target can have several actions at once.
        /// </summary>
        Dictionary<ActionComponent, GameObject> actionList;
        public ActionManager()
        {
            actionList = new Dictionary<ActionComponent, GameObject>();
        }

        public static ActionManager Instance
        {
            get
            {
                if (a_instance == null)
                {
                    a_instance = new ActionManager();
                }
                return a_instance;
            }
        }

        public void addAction(GameObject target, ActionComponent action)
        {
            // A component that is already registered keeps its first target.
            if (actionList.ContainsKey(action))
            {
                return;
            }

            actionList[action] = target;
        }

        public void stopAllAction(GameObject target)
        {
            // Matches are gathered first because removing dictionary keys while enumerating them
            // throws.
            List<ActionComponent> stopComponents = new List<ActionComponent>();
            foreach (var item in actionList.Keys)
            {
                if (actionList[item] == target)
                {
                    stopComponents.Add(item);
                }
            }

            foreach (var item in stopComponents)
            {
                item.stop();
                actionList.Remove(item);
            }

            stopComponents.Clear();
        }

        public bool containAction(GameObject target, string actionName)
        {
            // A null target or an empty name never matches.
            if (null == target || string.IsNullOrEmpty(actionName))
            {
                return false;
            }

            foreach (var item in actionList.Keys)
            {
                if (actionList[item] == target && item.info.name == actionName)
                {
                    return true;
                }
            }

            return false;
        }

        public void stopActionByName(GameObject target, string name)
        {
            List<ActionComponent> stopComponents = new List<ActionComponent>();
            foreach (var item in actionList.Keys)
            {
                if (actionList[item] == target && item.info.name == name)
                {
                    stopComponents.Add(item);
                }
            }
            foreach (var item in stopComponents)
            {
                actionList.Remove(item);
                item.stop();
            }

            stopComponents.Clear();
        }

        /// <summary>
        /// Called by ActionComponent after an action finishes normally; removing a key that is not
        /// present does nothing.
        /// </summary>
        public void removeAction(ActionComponent action)
        {
            actionList.Remove(action);
        }
    }
}
