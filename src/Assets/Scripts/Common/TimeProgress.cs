/*
 * Drains an Image fill from 1 to 0 over a given number of seconds in FixedUpdate, calls an
 * optional callback when it empties and, in loop mode, refills and continues.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TimeProgress : MonoBehaviour
{
    private Image mark;
    private float duration = -1;
    [HideInInspector]
    public float deltaTime = 0f;
    private timeProgressFinished callback;
    private bool isFinished = true;
    private bool loop = false;
    // Use this for initialization
    void Start()
    {
        mark = gameObject.GetComponent<Image>();
        // Uses an Image on this object, or else one on a child called mark.
        if (null == mark && null != gameObject.transform.FindChild("mark"))
        {
            mark = gameObject.transform.FindChild("mark").gameObject.GetComponent<Image>();
        }
    }

    public void reset(float time, timeProgressFinished callback = null)
    {
        isFinished = false;
        duration = time;
        deltaTime = time;
        this.callback = callback;
    }

    public void startLoop(float time, timeProgressFinished callback = null)
    {
        isFinished = false;
        loop = true;
        duration = time;
        deltaTime = time;
        this.callback = callback;
    }

    public void stop()
    {
        isFinished = true;
        loop = false;
    }

    /// <summary>
    /// Shifts both the total and the remaining time by the same delta, so the fill fraction changes
    /// without restarting.
    /// </summary>
    public void updateLeftTime(float delta)
    {
        duration += delta;
        deltaTime += delta;
    }


    public void FixedUpdate()
    {
        if (isFinished)
        {
            return;
        }
        deltaTime -= Time.fixedDeltaTime;
        // Fill is remaining over total rounded to three places: 10 seconds total with 2.5 left
        // gives 0.25.
        float fillAmount = (float)Math.Round(deltaTime / duration, 3);
        mark.fillAmount = fillAmount;

        isFinished = fillAmount <= 0;
        if (isFinished)
        {
            if (this.callback != null)
            {
                this.callback();
            }
            // A callback that calls stop clears loop first, so the bar then stays finished.
            if (loop)
            {
                isFinished = false;
                deltaTime = duration;
            }
        }
    }

    //完成回调函数
    public delegate void timeProgressFinished();
}
