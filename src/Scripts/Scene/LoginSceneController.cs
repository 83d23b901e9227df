/*
 * Runs the login screen. Start asks the server for the current version, and the CHECK_VERSION
 * reply either shows an update alert or starts login after half a second. On iPhone the saved user
 * name chooses tourist registration or login; other platforms register with the device ID. A LOGIN
 * event loads the main scene, and login or register errors either show a notice or re-enable the
 * button. Update mirrors Director's login progress onto the bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;
using MiniJSON;

public class LoginSceneController :  SceneController
{
	Transform progressBar = null;
	float  progress = 0.0f;
	public LoginSceneController()
	{

	}

	public override void Start()
	{
		base.Start();
		progressBar = transform.FindChild("progress");
		HttpRequestOrder.create(HttpRequestOrder.REQUEST.CHECK_VERSION).send();
		SoundManager.instance.playMusic ("background-scene",true);
	}
	
	IEnumerator initAndShowLoginPanel()
	{
		yield return new WaitForSeconds (0.5f);
		login ();
	}

	private void OnEnable()
	{
		dispatcher.addEventListeners(eventHandle,new Event.EVENT[]{Event.EVENT.CHECK_VERSION,Event.EVENT.LOGIN, Event.EVENT.LOGIN_ERROR,Event.EVENT.REGISTER_ERROR});
	}
	
	public override void eventHandle(Event e)
	{
		switch (e.name) {
		case Event.EVENT.CHECK_VERSION:
			if(e.userInfo.Count > 0)
			{
				string version = e.userInfo[0] as string;
				string newVersionUrl = e.userInfo[1] as string;
				if(Application.version != version)
				{
					// Only a newer server version blocks login: this break leaves the switch
					// before the login coroutine starts, and the alert's button opens the given
					// URL. If the versions differ but the server's is older, login goes ahead.
					if(new Version(version) > new Version(Application.version)){
						AlertView alert = AlertView.create(AlertView.TYPE.SURE,transform,"alertView",delegate(int index, AlertView alertView) {
							Application.OpenURL(newVersionUrl);
						});
						alert.resetContent(Localization.value("有新的版本内容更新啦!"));
						break;
					}

				}
				StartCoroutine(initAndShowLoginPanel());
			}
			else
			{
				StartCoroutine(initAndShowLoginPanel());
			}
			break;
		case Event.EVENT.LOGIN:
			Director.Instance.loginProgress += 10.0f;

			Director.Instance.loadScene("NewMainScene");
			break;
		case Event.EVENT.LOGIN_ERROR:
				Transform notice = transform.FindChild("notice");
				if(null != notice){
					notice.gameObject.SetActive(false);
					HttpRequestOrder httpOrder = e.userInfo[0] as HttpRequestOrder;
					// A 403 while not out of time shows the notice, with people_ahead when
					// positive; the break skips re-enabling the login button and removing the
					// loading view.
					if(null != httpOrder && httpOrder.errorCode == 403 && !Director.Instance.Center.isOutOfTime)
					{
						notice.gameObject.SetActive(true);
						
						Dictionary<string,object>errorInfo =  Json.Deserialize(httpOrder.errorDescription) as Dictionary<string, object>;
						string text = "前方进入妖星的人数众多，请排队等待";
						if(null != errorInfo && errorInfo.ContainsKey("people_ahead"))
						{
							int count = (errorInfo["people_ahead"]).toInt();
							if(count > 0)
							{
								 text = string.Format("前方进入妖星的人数众多，请排队等待,前方还有{0}人",count);
							}

						}
						notice.GetComponent<Text>().text = text;
						break;
					}

				}
				// Any other failure, or a missing notice node, lets the player press login again.
				GameObject.Find("loginBtn").GetComponent<Button>().interactable = true;
				destoryLoading();
			break;
		case Event.EVENT.REGISTER_ERROR:
			goto case Event.EVENT.LOGIN_ERROR;
		default:
			break;
		}
	}
	
	public override void Update()
	{
		if(progress >= 100.0f )
		{
			return;
		}
		
		// Redraws only when the shared progress value has changed; once it reaches 100 the bar
		// stops updating.
		if(progress == Director.Instance.loginProgress )
		{
			return;
		}
		
		progress = Mathf.Min(Director.Instance.loginProgress,100.0f);
		progressBar.FindChild("Text").GetComponent<Text>().text = String.Format("{0}%",progress);
		RectTransform valueRect = progressBar.FindChild("value").GetComponent<RectTransform>();
		// The bar is 720 units wide at full: progress 35 gives 252.
		valueRect.sizeDelta = new Vector2(720.0f * (progress/100.0f), valueRect.sizeDelta.y);
	}
	
	//可以绑定或修改名字
	private void bindOrRegisterTheGameCenterID(string gameCenterID)
	{
		string name = PlayerPrefs.GetString(AppConfig.loginUserName);
		// With no saved name, the Game Center ID is registered; otherwise the ID is bound to the
		// saved name.
		if(null == name || string.Empty == name)
		{
			//注册
			HttpRequestOrder.create(HttpRequestOrder.REQUEST.REGISTER, gameCenterID,1).send();
		}
		else
		{
			HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.BIND_PELVABEX_ID, gameCenterID, name,1) ;
			order.setOrderContext(new object[]{gameCenterID, name,1,"login"});
			order.send();
		}
	}
	
	private void regiserAsTouristOrLogin()
	{
		string name = PlayerPrefs.GetString(AppConfig.loginUserName);
		if(string.IsNullOrEmpty(name))
		{
			HttpRequestOrder.create(HttpRequestOrder.REQUEST.REGISTER_AS_TOURIST).send();
		}
		else
		{
			HttpRequestOrder.create(HttpRequestOrder.REQUEST.LOGIN, name).send();
		}
	}
	
	void onClick(Button sender)
	{
		SoundManager.instance.playSound	(AppConfig.SOUND_BUTTON_CLICK);
		// The button stays disabled until an error handler re-enables it.
		sender.interactable = false;
		showLoading();
		login();
	}
	
	void login()
	{
		if( Application.platform == RuntimePlatform.IPhonePlayer)
		{
			regiserAsTouristOrLogin();
		}
		else
		{
			// Register type is 2 on Android and 3 on any other non-iPhone platform.
			int type = Application.platform == RuntimePlatform.Android ? 2 : 3;
			HttpRequestOrder.create(HttpRequestOrder.REQUEST.REGISTER,SystemInfo.deviceUniqueIdentifier,type).send();
		}
	}
}
