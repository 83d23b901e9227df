/*
 * Keeps one App alive across scene loads and passes Unity's lifecycle to Director: Awake
 * initialises it once, Update ticks it every frame, pause and resume reach its Center, and quit
 * resets it.
 */
using UnityEngine;

//游戏入口，挂在第一个场景上
public class App : MonoBehaviour
{
    static App instance = null;

    void Awake()
    {
        //回到登录场景(popScene)时场景里又有一个App: 留下原来的
        if (null != instance && this != instance)
        {
            Destroy(gameObject);
            // The return stops the duplicate before it can call Director.init a second time.
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        if (!PlayerPrefs.HasKey(AppConfig.LANGUAGE))
        {
            PlayerPrefs.SetString(AppConfig.LANGUAGE, AppConfig.LANGUAGE_CN);
        }
        Director.Instance.init(this);
    }

    void Update()
    {
        Director.Instance.onTick();
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Director.Instance.Center.onGamePause();
        }
        else
        {
            Director.Instance.Center.onGameResume();
        }
    }

    void OnApplicationQuit()
    {
        Director.Instance.reset();
    }
}
