/*
 * GameObject helpers for UI hit tests, conversion between screen and world positions, starting and
 * stopping named actions through PELVABEX.ActionManager, alpha across a whole hierarchy, and
 * finding and removing children. The hit test and both conversions read the active scene's canvas
 * from Director.Instance. They convert through its camera only when the canvas renders in
 * ScreenSpaceCamera mode. setAlpha and getAlpha recurse through every descendant, and childByName
 * searches the whole subtree.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public static class GameObjectExtension
{
    public static bool containsPoint( this GameObject target, Vector2 point )
    {
        if( null == target )
            return false;

        var rect = target.GetComponent<RectTransform>();
        if( null == rect )
            return false;

        // The size is the RectTransform's rect scaled by Director.Instance.scaler and by the
        // object's local scale. The position is the world position, or the screen point in camera
        // mode.
        var bounds = rect.rect;
        Vector2 size = new Vector2( bounds.size.x, bounds.size.y ) * Director.Instance.scaler;
        size.x *= target.transform.localScale.x;
        size.y *= target.transform.localScale.y;
        Vector2 pos = target.transform.position.toVector2();
        
        Canvas topCanvas = Director.Instance.getActiveSceneController().findCanvas();
        if( topCanvas.renderMode == RenderMode.ScreenSpaceCamera )
        {
            pos = topCanvas.worldCamera.WorldToScreenPoint( target.transform.position ).toVector2();
        }

        // Shifts from the pivot to the lower-left corner. With scaler and scale at 1, a 100x50
        // rect with pivot (0.5, 0.5) at (200, 300) covers (150, 275) to (250, 325).
        pos = pos - new Vector2( size.x * rect.pivot.x, size.y * rect.pivot.y );
        bounds = new Rect( pos, size );
        return bounds.Contains( point );
    }

    public static Vector3 screenToWorldPosition( this GameObject target, Vector3 position )
    {
        Canvas topCanvas = Director.Instance.getActiveSceneController().findCanvas();
        // Other render modes return the position unchanged; in camera mode z is replaced by the
        // target's z.
        if( topCanvas.renderMode == RenderMode.ScreenSpaceCamera )
        {
            position = topCanvas.worldCamera.ScreenToWorldPoint( position );
            position.z = target.transform.position.z;
        }
        return position;
    }

    public static Vector3 worldToScreenPosition( this GameObject target, Vector3 position )
    {
        Canvas topCanvas = Director.Instance.getActiveSceneController().findCanvas();
        if( topCanvas.renderMode == RenderMode.ScreenSpaceCamera )
        {
            // Here too the screen z is replaced by the target's world z.
            position = topCanvas.worldCamera.WorldToScreenPoint( position );
            position.z = target.transform.position.z;
        }
        return position;
    }

    public static void runAction( this GameObject target, PELVABEX.Action action )
    {
        if( null == action )
        {
            return;
        }

        // The object is activated first so the action runs on an active object.
        target.SetActive( true );
        action.run( target );
    }

    public static void runAction( this GameObject target, PELVABEX.Action action, string actionName )
    {
        if( null == action )
        {
            return;
        }

        // This name is what containsAction and stopAction pass to ActionManager to find the
        // action.
        action.name = actionName;

        target.SetActive( true );
        action.run( target );
    }

    public static bool containsAction( this GameObject target, string actionName )
    {
        return PELVABEX.ActionManager.Instance.containAction( target, actionName );
    }

    public static void stopAction( this GameObject target, string actionName )
    {
        PELVABEX.ActionManager.Instance.stopActionByName( target, actionName );
    }

    public static void stopAllAction( this GameObject target )
    {
        PELVABEX.ActionManager.Instance.stopAllAction( target );
    }

    public static void setAlpha( this GameObject target, float alpha )
    {
        // The alpha is clamped to 0..1 and applied alike to every Graphic, to a SpriteRenderer and
        // to all descendants.
        alpha = Mathf.Min( alpha, 1f );
        alpha = Mathf.Max( 0f, alpha );

        foreach( var g in target.GetComponents<Graphic>() )
        {
            g.canvasRenderer.SetAlpha( alpha );
        }

        var spriteRender = target.GetComponent<SpriteRenderer>();

        if( null != spriteRender )
        {
            var c = spriteRender.color;
            c.a = alpha;
            spriteRender.color = c;
        }

        foreach( Transform child in target.transform )
        {
            child.gameObject.setAlpha( alpha );
        }
    }

    public static float getAlpha( this GameObject target )
    {
        // Starts at 1 and keeps the minimum over the object and all descendants, so an object with
        // no Graphic or SpriteRenderer reports 1.
        float alpha = 1f;
        foreach( var g in target.GetComponents<Graphic>() )
        {
            alpha = Mathf.Min( alpha, g.canvasRenderer.GetAlpha() );
        }

        var spriteRender = target.GetComponent<SpriteRenderer>();

        if( null != spriteRender )
        {
            alpha = Mathf.Min( spriteRender.color.a, alpha );
        }

        foreach( Transform child in target.transform )
        {
            alpha = Mathf.Min( alpha, child.gameObject.getAlpha() );
        }
        return alpha;
    }

    public static void removeAllChild( this GameObject target )
    {
        foreach( Transform child in target.transform )
        {
            // Object.Destroy takes effect after the current frame, so the children stay in the
            // hierarchy until then.
            Object.Destroy( child.gameObject );
        }
    }

    public static List<GameObject> getAllChildren( this GameObject target )
    {
        List<GameObject> result = new List<GameObject>();

        foreach( Transform child in target.transform )
        {
            result.Add( child.gameObject );
        }

        return result;
    }

    public static GameObject findChildByTag( this GameObject target, string tag, GameObject exception = null )
    {
        // Only direct children are searched, and exception lets the caller skip one of them.
        foreach( Transform c in target.transform )
        {
            if( c.gameObject != exception && c.CompareTag( tag ) )
            {
                return c.gameObject;
            }
        }
        return null;
    }

    public static GameObject childByName( this GameObject target, string name )
    {
        if( null == name || string.Empty == name || target.transform.childCount <= 0 )
            return null;

        // Depth-first: each child is compared by name before its subtree is searched, and the
        // first match wins.
        foreach( Transform c in target.transform )
        {
            if( c.name == name )
            {
                return c.gameObject;
            }
            else
            {
                GameObject result = c.gameObject.childByName( name );
                if( null != result )
                {
                    return result;
                }
            }
        }
        return null;
    }

    public static void removeChildByName( this GameObject target, string name )
    {
        if( null == name || target.transform.childCount <= 0 )
            return;
        // Matches are collected first and destroyed afterwards, and only direct children are
        // checked.
        List<Transform> matches = new List<Transform>();
        foreach( Transform child in target.transform )
        {
            if( child.name == name )
            {
                matches.Add( child );
            }
        }
        foreach( Transform child in matches )
        {
            Object.Destroy( child.gameObject );
        }
    }

    public static void invoke( this GameObject target, float delay, callback func )
    {
        // Starts Director.Instance's invoke coroutine with func and delay.
        Director.Instance.StartCoroutine( Director.Instance.invoke( func, delay ) );
    }

    public static bool IsDestroyed( this GameObject gameObject )
    {
        // UnityEngine overloads the == opeator for the GameObject type
        // and returns null when the object has been destroyed, but 
        // actually the object is still there but has not been garbage
        // collected yet. Since we're using the == operator, the GC has
        // no chance to resolve it.
        //
        // The Object.ReferenceEquals bypasses all Unity checks and returns
        // true if the object has been deleted.
        // This will return true if the object has been deleted
        return gameObject == null && !object.ReferenceEquals( gameObject, null );
    }
}
