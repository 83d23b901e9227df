/*
 * Drives the settings screen: account id, music and sound toggles, language choice, a tutorial
 * button, Game Center binding on iPhone, a team info panel and a rating link. Toggle state is kept
 * in SoundManager and the language key in PlayerPrefs. Changing the language clears localization
 * and central data, then pops the scene. Binding first authenticates the local Social user if
 * needed and then sends a BIND_PELVABEX_ID request, and updateBindStatus sets the button and a tip
 * from the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using UnityEngine.Events;

public class SettingView : MonoBehaviour
{
    private bool musicOnOrOff;
    private bool soundOnOrOff;
    /// <summary>
    /// Maps saved language keys to the names shown in the dropdown; both language methods depend on
    /// the display text matching an option.
    /// </summary>
    private static Dictionary<string, string> dictLanguage = new Dictionary<string, string>()
    {
        {"ch_cn", "简体中文"},
        {"ch_tw", "繁體中文"},
        {"en", "English"}
    };

    // Use this for initialization
    void Start()
    {
        transform.FindChild("acountValue").GetComponent<Text>().text = Director.Instance.Center.actor.pelvabexId;
        // Both toggles count as on unless a saved setting exists, in which case the SoundManager
        // flag and its label are used.
        musicOnOrOff = true;
        soundOnOrOff = true;
        if (PlayerPrefs.HasKey(AppConfig.SETTING_MUSIC))
        {
            musicOnOrOff = SoundManager.instance.musicEnable;
            transform.FindChild("musicToggle").FindChild("Text").GetComponent<Text>().text = transText(musicOnOrOff ? "打开" : "关闭");
        }
        if (PlayerPrefs.HasKey(AppConfig.SETTING_SOUND))
        {
            soundOnOrOff = SoundManager.instance.efxEnable;
            transform.FindChild("soundToggle").FindChild("Text").GetComponent<Text>().text = transText(soundOnOrOff ? "打开" : "关闭");
        }
        transform.FindChild("newbie").GetComponent<Button>().onClick.AddListener(() =>
        {
            SoundManager.instance.playSound(AppConfig.SOUND_BUTTON_CLICK);
            Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.SETTING_SHOW_NEWBIE));
        });
        Transform languageSelected = transform.FindChild("languageSelected");
        Dropdown drop = languageSelected.GetComponent<Dropdown>();
        // The dropdown is synced before the listener is added, so setting its value here does not
        // start a language change.
        resetTheDropDown(drop);
        drop.onValueChanged.AddListener((index) =>
        {
            handleLanguageSelected(drop, index);
        });
        // Off iPhone, the bind button is hidden, the account value moves into its place and the
        // bind setup below is skipped.
        if (Application.platform != RuntimePlatform.IPhonePlayer)
        {
            transform.FindChild("bind").gameObject.SetActive(false);
            transform.FindChild("acountValue").localPosition = new Vector3(187, 557);
            return;
        }
        Button bindBtn = transform.FindChild("bind").GetComponent<Button>();
        if (Director.Instance.Center.actor.bindPlatform == Actor.PLATFORM.NONE)
        {
            bindBtn.onClick.AddListener(() => {
                // The button stays disabled until updateBindStatus(false) re-enables it.
                bindBtn.interactable = false;
                bindBtn.GetComponentInChildren<Text>().text = transText("绑定中");
                // An unauthenticated user is authenticated first and binding continues in the
                // callback; a failed or throwing Authenticate reports failure.
                if (!Social.localUser.authenticated)
                {
                    try
                    {
                        Social.localUser.Authenticate((bool success) =>
                        {
                            if (success)
                            {
                                tryToBind(Social.localUser.id,
                                    Director.Instance.Center.actor.pelvabexId);
                            }
                            else
                            {
                                updateBindStatus(false);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(string.Format("catch a exception of run effect:---source:{0},description:{1}", ex.Source, ex.Message));
                        updateBindStatus(false);
                    }
                    return;
                }
                tryToBind(Social.localUser.id, Director.Instance.Center.actor.pelvabexId);
            });
            return;
        }
        // The account is already bound, so the button stays disabled.
        bindBtn.interactable = false;
        bindBtn.GetComponentInChildren<Text>().text = transText("已绑定");
    }

    private void resetTheDropDown(Dropdown node)
    {
        // The saved key must be one of dictLanguage's keys, or the indexer throws
        // KeyNotFoundException. If the caption already shows that language nothing changes;
        // otherwise the first option with the same text is selected.
        string currentLanguage = dictLanguage[PlayerPrefs.GetString(AppConfig.LANGUAGE)];
        if(currentLanguage == node.captionText.text)
        {
            return;
        }
        foreach(Dropdown.OptionData data in node.options)
        {
            if(data.text == currentLanguage)
            {
                node.value = node.options.IndexOf(data);
                break;
            }
        }
    }

    private void handleLanguageSelected(Dropdown node, int selectedIndex)
    {
        // Picking the current language does nothing. Otherwise the name is mapped back to its key
        // and saved, and the data are cleared before the scene is popped.
        string currentLanguage = dictLanguage[PlayerPrefs.GetString(AppConfig.LANGUAGE)];
        string language = node.options[selectedIndex].text;
        if (language == currentLanguage)
        {
            return;
        }
        foreach (var key in dictLanguage.Keys)
        {
            if (dictLanguage[key] == language)
            {
                PlayerPrefs.SetString(AppConfig.LANGUAGE, key);
                PELVABEX.Localization.cleanup();
                Director.Instance.Center.cleanup();
                Director.Instance.popScene();
                break;
            }
        }
    }

    public void updateBindStatus(bool bind)
    {
        // Only acts on iPhone: bound disables the button, unbound re-enables it, and a tip shows
        // the result.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Button button = transform.FindChild("bind").GetComponent<Button>();
            button.interactable = bind ? false : true;
            button.GetComponentInChildren<Text>().text = transText(bind ? "已绑定" : "绑定");
            Tools.showTips(transText(bind ? "绑定成功" : "绑定失败"), this.transform);
        }
    }

    /// <summary>
    /// 使用gamecenter绑定这个账户
    /// </summary>
    private void tryToBind(string gamecenterId, string pelvabexId)
    {
        // The Game Center id and account id are passed both to create the request and as its
        // context, tagged "setting".
        HttpRequestOrder order = HttpRequestOrder.create(HttpRequestOrder.REQUEST.BIND_PELVABEX_ID, gamecenterId, pelvabexId, 1);
        order.setOrderContext(gamecenterId, pelvabexId, 1, "setting");
        order.send();
    }

    public void onChangeMusicToggle(Button sender)
    {
        this.musicOnOrOff = !this.musicOnOrOff;
        // The click sound plays before the music flag changes.
        SoundManager.instance.playSound(AppConfig.SOUND_BUTTON_CLICK);
        sender.transform.FindChild("Text").GetComponent<Text>().text = transText(this.musicOnOrOff ? "打开" : "关闭");
        SoundManager.instance.musicEnable = this.musicOnOrOff;
    }

    public void onChangeSoundToggle(Button sender)
    {
        this.soundOnOrOff = !this.soundOnOrOff;
        sender.transform.FindChild("Text").GetComponent<Text>().text = transText(this.soundOnOrOff ? "打开" : "关闭");
        SoundManager.instance.efxEnable = this.soundOnOrOff;
        // Here the click sound plays only after the effects flag has changed.
        SoundManager.instance.playSound(AppConfig.SOUND_BUTTON_CLICK);
    }

    public void onClickTeamInfoBtn(Transform teamInfoPanel)
    {
        // Opening is ignored while the panel is already active. A Mark is added on each open and
        // removed on the click that hides the panel, so only one is attached at a time.
        if (teamInfoPanel.gameObject.activeSelf)
        {
            return;
        }
        teamInfoPanel.gameObject.SetActive(true);
        teamInfoPanel.gameObject.AddComponent<Mark>().onClicked = delegate (Vector3 offset)
        {
            teamInfoPanel.gameObject.SetActive(false);
            Destroy(teamInfoPanel.GetComponent<Mark>());
        };
    }

    public void onClickReatUs(Transform reatus)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            string URL = "";
            // Only on iPhone. Operating system strings that sort before "iPhone OS 7.0" get the
            // reviews page link, and all others get the app page link.
            if (string.Compare(SystemInfo.operatingSystem, "iPhone OS 7.0") < 0)
            {
                URL = String.Format("itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id={0}", "YOUR_APP_STORE_ID");
            }
            else
            {
                URL = String.Format("itms-apps://itunes.apple.com/app/id{0}", "YOUR_APP_STORE_ID");
            }
            Application.OpenURL(URL);
        }
    }

    private string transText(string text)
    {
        return PELVABEX.Localization.value(text);
    }
}
