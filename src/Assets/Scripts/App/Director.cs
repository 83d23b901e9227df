/*
 * Acts as one shared hub for the app: it owns the data center, event dispatcher and HTTP handler,
 * opens a socket when first needed, and hands all of these out through the static Instance. Scene
 * changes go through loadScene, which saves the current controller's context on a stack and starts
 * an asynchronous load. onTick must be called every frame: it pumps HTTP, events and timers, and
 * once a load finishes it attaches the chosen component and restores any context popped by
 * popScene. Coroutines run on the App passed to init.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using PELVABEX;

public class Director {
    //Singleton
    private static Director s_director;

    //net
    private pelvabexSocket server = null;

    //data
    private DataCenter center = null;

    //EventDispatch
    private EventDispatcher dispatcher = null;

    //http处理
    private HttpHandler httpHandler = null;

    //scene manage
    private AsyncOperation asynLoadingScene = null;
    /// <summary>
    /// Last sampled load progress, so onTick adds only the increase since the previous frame to
    /// loginProgress.
    /// </summary>
    private float asynLoadedProgress = 0;
    /// <summary>
    /// Name of the scene in flight, set from loadScene until onTick sees the load finish, and used
    /// to spot a repeated or superseding request.
    /// </summary>
    private string loadingScene = null;
    private Type scriptCompnent = null;
    private App appInstance = null;

    public string correctIPAddress;
    /// <summary>
    /// Contexts of scenes that were left, with the most recent on top, so popScene returns to the
    /// scene left last.
    /// </summary>
    private Stack<SceneContext> sceneQueue;
    /// <summary>
    /// Context popped by popScene that has not yet been restored; while it is non-null, further
    /// pops are ignored.
    /// </summary>
    private SceneContext sceneLoadFromPop = null;

	//smart phone
	public float loginProgress = 0;
	public float scaler = 1;

	/// <summary>
	/// Cached controller of the active scene; loadScene clears it so the new scene's controller is
	/// picked up.
	/// </summary>
	private SceneController activeController = null;

    private Timer heartTicker = null;

    public Director()
    {
        dispatcher = new EventDispatcher();
        center = new DataCenter();
        httpHandler = new HttpHandler();
        sceneQueue = new Stack<SceneContext>();
        sceneLoadFromPop = null;
    }

    public void init(App instance)
    {
        appInstance = instance;
        // Runs before center.init, so save files from an older app version are deleted before the
        // data center starts.
        autoCleanupCache();
        center.init();
    }

    private void autoCleanupCache()
    {
        string ver = PlayerPrefs.GetString(AppConfig.VERSION);
        if (ver != Application.version) //app版本号变更
        {
            PlayerPrefs.SetString(AppConfig.VERSION, Application.version);
            // Passes false so only the files are removed; at this point in init the data center's
            // init has not run yet.
            cleanupLocalCache(false);
        }
    }

    public void cleanupLocalCache(bool reset = true)
    {
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
        // Only .sav files directly in the persistent data folder are matched; subfolders are not
        // searched.
        FileInfo[] files = dir.GetFiles("*.sav");
        foreach (var item in files)
        {
            File.Delete(item.FullName);
        }

        if (reset)
        {
            center.cleanup();
        }
    }

    //重置对象
    public void reset()
    {
        shutDownSocket();
    }

    public static Director Instance
    {
        get
        {
            if (s_director == null)
                s_director = new Director();
            return s_director;
        }
    }

    public DataCenter Center { get { return center; } }

    public EventDispatcher Dispatcher { get { return dispatcher; } }

    //http
    public void request(HttpRequestOrder order)
    {
        httpHandler.addRequest(order);
    }

    public bool loginSuccessfully
    {
        set { httpHandler.loginSuccessfully = value; }
    }

    //socket
    public void shutDownSocket()
    {
        if (server != null)
        {
            server.disconnect();
            // Clearing the reference makes the next sendDataToServer open a new connection.
            server = null;
        }
    }

    public void sendDataToServer(ByteArray data)
    {
        // The socket is opened on the first send and reused afterwards; received data is routed to
        // ReadSteamHandler.
        if (server == null)
        {
            server = new pelvabexSocket(AppConfig.serverIP, AppConfig.serverPort);
            server.setReceiveHandle(ReadSteamHandler.handleReceiveDataFromServer);
        }
        server.send(data);
    }

    //场景管理
    public SceneController getActiveSceneController()
    {
        return getActiveSceneController(SceneManager.GetActiveScene());
    }

    public SceneController getActiveSceneController(Scene currentScene) 
    {
        // Returns the cached controller even if a different scene is passed, until loadScene
        // clears the cache.
        if (null != activeController)
        {
            return activeController;
        }

        GameObject[] gameObjects = currentScene.GetRootGameObjects();
        foreach (var root in gameObjects)
        {
            // For each root, the root's own SceneController wins over one in its children, and the
            // first root that yields one ends the search; if none does, the cache stays null and
            // the next call scans again.
            activeController = root.GetComponent<SceneController>();
            if (null != activeController)
            {
                break;
            }
            else
            {
                activeController = root.GetComponentInChildren<SceneController>();
                if (null != activeController)
                {
                    break;
                }
            }
        }

        return activeController;
    }

    ///////////////
    //用于从赛后返回原场景
    //赛后界面播放完成点击退出按钮时调用此函数
    public void popScene()
    {
        if (sceneLoadFromPop != null || sceneQueue.Count <= 0)
        {
            return;
        }
        sceneLoadFromPop = sceneQueue.Pop();

        // fromPop is true, so the scene being left is not pushed and popping does not add a new
        // entry.
        loadScene(sceneLoadFromPop.sceneName, sceneLoadFromPop.sceneComponent, true);
    }
    //////////////


    public void loadScene(string sceneName, bool delayActive)
    {
        loadScene(sceneName, null, false, delayActive);
    }

    //加载场景
    public void loadScene(string sceneName, Type scriptCompnent = null, bool fromPop = false, bool delayActive = false)
    {
        // A second request for the scene already loading is dropped; a request for a different
        // scene unloads the pending one and replaces it.
        if (loadingScene != null)
        {
            if (loadingScene == sceneName)
            {
                return;
            }

            SceneManager.UnloadSceneAsync(loadingScene);
            loadingScene = null;
        }


        //////////////
        //离开原场景，处理原场景状态缓存
        if (!fromPop)
        {
            // The context is saved before activeController is cleared below, because this lookup
            // returns that cache.
            SceneController controller = getActiveSceneController();
            if (null != controller)
            {
                sceneQueue.Push(controller.saveSceneContext());
            }
        }
        ////////////

        activeController = null;
        loadingScene = sceneName;
        asynLoadingScene = SceneManager.LoadSceneAsync(loadingScene);
        asynLoadedProgress = 0;
        // With delayActive the loaded scene is not activated, and isDone stays false in onTick,
        // until setCurrentLoadedSceneActive is called.
        asynLoadingScene.allowSceneActivation = !delayActive;
        this.scriptCompnent = (null == scriptCompnent) ? typeof(SceneController) : scriptCompnent;
    }

    //显示设定的场景，需要预先延时显示场景调用
    public void setCurrentLoadedSceneActive()
    {
        if (null != asynLoadingScene)
        {
            asynLoadingScene.allowSceneActivation = true;
        }
    }

    //增加場景脚本控制组件，场景加载完成时调用
    public Component addCompnentToActiveScene(Type scriptCompnent, string targetName = "Canvas")
    {
        Scene activeScene = SceneManager.GetActiveScene();
        GameObject[] gameObjects = activeScene.GetRootGameObjects();
        GameObject target = null;
        foreach (GameObject root in gameObjects)
        {
            // Each root is checked by its own name first, then for a child of that name; the first
            // match wins, and if nothing matches the first root is used.
            if (targetName == root.name)
            {
                target = root;
                break;
            }

            Transform sub = root.transform.FindChild(targetName);
            if (null != sub)
            {
                target = sub.gameObject;
                break;
            }
        }
        target = (null == target) ? activeScene.GetRootGameObjects()[0] : target;

        Component cmp = null;
        // An existing component of the type is reused, so repeated calls do not attach duplicates.
        if (target.GetComponent(scriptCompnent))
        {
            cmp = target.GetComponent(scriptCompnent);
        }
        else
        {
            cmp = target.AddComponent(scriptCompnent);
        }
        return cmp;
    }

    ///////////////////
    public void startHeartBeat()
    {
        // Repeated calls do nothing until stopHeartBeat clears the timer.
        if (heartTicker != null)
            return;

        // One heartbeat is sent at once; the timer callback sends the later ones.
        HttpRequestOrder.create(HttpRequestOrder.REQUEST.HEART_BEAT).send();

        heartTicker = new Timer("heartTicker", 30, true, () =>
        {
            HttpRequestOrder.create(HttpRequestOrder.REQUEST.HEART_BEAT).send();
        });
        heartTicker.start();
    }

    public void stopHeartBeat()
    {
        if (heartTicker != null)
        {
            heartTicker.stop();
            heartTicker = null;
        }
    }
    ///////////////////

    // Update is called once per frame
    public void onTick()
    {
        httpHandler.onTick();
        dispatcher.onTick();
        TimerManager.Instance.onTick(Time.deltaTime);
        if (null != asynLoadingScene)
        {
            // isDone is checked before the progress branch, so the frame that completes the load
            // adds nothing to loginProgress.
            if (asynLoadingScene.isDone == true)
            {
                // Attaches the type chosen in loadScene to the Canvas object (or the first root)
                // and caches it as the active controller.
                activeController = addCompnentToActiveScene(scriptCompnent) as SceneController;

                /////////////
                //恢复原场景状态
                if (null != sceneLoadFromPop)
                {
                    // Only loads started by popScene restore state, and clearing the field lets
                    // the next popScene run.
                    activeController.recoverScene(sceneLoadFromPop);
                    sceneLoadFromPop = null;
                }
                ////////////

                Resources.UnloadUnusedAssets();
                asynLoadingScene = null;
                scriptCompnent = null;
                loadingScene = null;
            }
            else if (loadingScene == "NewMainScene")
            {
                // Maps load progress onto 60 points, e.g. a step from 0.3 to 0.6 adds 18. Unity
                // holds progress at 0.9 until activation, so a whole load adds about 54, and the
                // total is capped at 100.
                loginProgress += 60 * (asynLoadingScene.progress - asynLoadedProgress);
                asynLoadedProgress = asynLoadingScene.progress;
                loginProgress = Mathf.Min(100, loginProgress);
            }
        }
    }

    //协同程序
    public void StartCoroutine(IEnumerator func)
    {
        // Before init supplies the App, these coroutine calls do nothing.
        if (null != appInstance)
        {
            appInstance.StartCoroutine(func);
        }
    }

    public void StopCoroutine(IEnumerator func)
    {
        if (null != appInstance)
        {
            appInstance.StopCoroutine(func);
        }
    }

    public void StopAllCoroutines()
    {
        if (null != appInstance)
        {
            appInstance.StopAllCoroutines();
        }
    }

    /// <summary>
    /// This is an iterator, so nothing waits and func is never called unless the result is passed
    /// to StartCoroutine.
    /// </summary>
    public IEnumerator invoke(callback func, float delay)
    {
        yield return new WaitForSeconds(delay);
        func();
    }
}
