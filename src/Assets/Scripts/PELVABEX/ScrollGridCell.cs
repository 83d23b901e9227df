/*
 * Base class for cells that ScrollGridView recycles. Every hook is an empty virtual and isEmpty
 * returns true, so a subclass must override isEmpty or the view never keeps the cell.
 */
using UnityEngine;

namespace PELVABEX{
	public class ScrollGridCell : MonoBehaviour
    {
        public int index;
        public virtual void reset()
        {

        }
        public virtual bool isEmpty()
	    {
		    return true;
	    }
        public virtual void reused()
        {

        }
        public virtual void selected()
        {

        }
        public virtual void unSelected()
        {

        }
        public virtual void resetContentSize(Vector2 newSize)
        {

        }
    }
}
